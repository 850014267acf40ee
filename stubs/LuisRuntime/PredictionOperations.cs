// Stand-in for the LUIS runtime's prediction operations
// (Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime): POSTs the v3 slot prediction request.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime.Models;
using Microsoft.Rest;
using Newtonsoft.Json;

namespace Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime
{
    internal class PredictionOperations : IPrediction
    {
        private readonly LUISRuntimeClient _client;

        internal PredictionOperations(LUISRuntimeClient client)
        {
            _client = client;
        }

        /// <summary>
        /// A failing status throws HttpOperationException; a connection that fails throws
        /// HttpRequestException from the HTTP client.
        /// </summary>
        public async Task<PredictionResponse> GetSlotPredictionAsync(Guid appId, string slotName, PredictionRequest predictionRequest,
            bool? verbose = null, bool? showAllIntents = null, bool? log = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            List<string> options = new List<string>();
            AddOption(options, "verbose", verbose);
            AddOption(options, "show-all-intents", showAllIntents);
            AddOption(options, "log", log);
            // A null Endpoint or slotName throws NullReferenceException or ArgumentNullException
            // here, and a null predictionRequest is posted as JSON null, while the SDK throws
            // ValidationException for each before sending.
            string url = $"{_client.Endpoint.TrimEnd('/')}/luis/prediction/v3.0/apps/{appId}/slots/{Uri.EscapeDataString(slotName)}/predict";
            if (options.Count > 0)
            {
                url += "?" + String.Join("&", options);
            }

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
            string requestContent = JsonConvert.SerializeObject(predictionRequest);
            request.Content = new StringContent(requestContent, Encoding.UTF8, "application/json");
            await _client.Credentials.ProcessHttpRequestAsync(request, cancellationToken).ConfigureAwait(false);

            HttpResponseMessage response = await _client.HttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpOperationException($"Operation returned an invalid status code '{response.StatusCode}'")
                {
                    Request = new HttpRequestMessageWrapper(request, requestContent),
                    Response = new HttpResponseMessageWrapper(response, responseContent)
                };
            }
            // JSON that fails to parse throws Newtonsoft's JsonException here, while the SDK wraps
            // it in SerializationException.
            return JsonConvert.DeserializeObject<PredictionResponse>(responseContent);
        }

        private static void AddOption(List<string> options, string name, bool? value)
        {
            if (value != null)
            {
                options.Add(name + "=" + (value.Value ? "true" : "false"));
            }
        }
    }
}
