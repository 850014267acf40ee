// Stand-in for the LUIS runtime's prediction operations
// (Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime).
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime.Models;

namespace Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime
{
    public interface IPrediction
    {
        /// <summary>
        /// The SDK declares this as an extension method instead.
        /// </summary>
        Task<PredictionResponse> GetSlotPredictionAsync(Guid appId, string slotName, PredictionRequest predictionRequest,
            bool? verbose = null, bool? showAllIntents = null, bool? log = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
