// Stand-in for the LUIS runtime's LUISRuntimeClient
// (Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime): a REST client of the prediction API.
using System;
using System.Net.Http;
using Microsoft.Rest;

namespace Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime
{
    public class LUISRuntimeClient : ServiceClient<LUISRuntimeClient>
    {
        public LUISRuntimeClient(ServiceClientCredentials credentials, params DelegatingHandler[] handlers) : base(handlers)
        {
            Credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
            Prediction = new PredictionOperations(this);
        }

        /// <summary>
        /// The service's address, for example https://westus.api.cognitive.microsoft.com.
        /// </summary>
        public string Endpoint { get; set; }

        public ServiceClientCredentials Credentials { get; }

        public IPrediction Prediction { get; }
    }
}
