/*
 * Sends text to the LUIS runtime service for slot prediction and turns the reply into an
 * ILanguageRecognitionResponse. Initialize only stores the product name, version and language, and
 * the first GetPredictionAsync call builds the client. That call gathers endpoint definitions from
 * the shared ServiceDefinitionsGatherer singleton, and CreateClient picks the matching one and
 * builds the client, which later calls reuse. Started, Stopped and Canceled events report
 * progress, with Canceled carrying a reason. Destroy clears this state, and Initialize must run
 * again before the next prediction.
 */
#define DEBUG

namespace Recognition.Language
{
    using Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime;
    using Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime.Models;
    using Recognition.Interfaces;
    using Recognition.Log;
    using System;
    using System.Diagnostics;
    using System.Net.Http;
    using System.Linq;
    using System.Threading.Tasks;
    using VoiceAssistant.Shared;
    using Microsoft.Rest;

    /// <summary>
    /// This is the interface to Microsoft LUIS speech processing cloud service.
    /// </summary>
    internal class LuisConnection : ILanguageRecognition
    {
        /// <summary>
        /// Stays Guid.Empty until CreateClient parses the appId of the matched definition.
        /// </summary>
        private Guid _currentAppId = Guid.Empty;
        /// <summary>
        /// Slot name from the matched definition, sent with every prediction request; it is not
        /// checked for null.
        /// </summary>
        private string _predictionSlot;
        private string _productName;
        private Version _productVersion;
        private string _predictionLanguage;

        /// <summary>
        /// Created once on first use and then reused; a non-null client means CreateClient passed
        /// all its checks and set the app id and slot.
        /// </summary>
        private LUISRuntimeClient _luisClient;

        #region ILanguageRecognition


        /// <summary>
        /// Occurs when [language recognition started].
        /// </summary>
        public event System.EventHandler LanguageRecognitionStarted;

        /// <summary>
        /// Occurs when [language recognition stopped].
        /// </summary>
        public event System.EventHandler LanguageRecognitionStopped;

        /// <summary>
        /// Occurs when [language recognition canceled].
        /// </summary>
        public event System.EventHandler<RecognitionCanceledEventArgs> LanguageRecognitionCanceled;

        /// <summary>
        /// This initializes the LUIS connection.
        /// </summary>
        /// <param name="productName"></param>
        /// <param name="productVersion"></param>
        /// <param name="predictionLanguage"></param>
        /// <returns></returns>
        public bool Initialize(string productName, Version productVersion, string predictionLanguage)
        {
            // Nothing is contacted here, so this always returns true; the product name must be
            // non-null because CreateClient calls Equals on it.
            _productName = productName;
            _productVersion = productVersion;
            if (predictionLanguage != null)
            {
                _predictionLanguage = predictionLanguage;
            }
            else
            {

                // A null language falls back to "en-US", which must then match a definition's
                // language for a client to be created.
                _predictionLanguage =  "en-US";

            }

            return true;
        }

        public bool Destroy()
        {
            // Clearing the product name means a prediction after Destroy, without a new
            // Initialize, would fail inside CreateClient's comparison.
            _currentAppId = Guid.Empty;
            _predictionSlot = null;
            _productName = null;
            _productVersion = null;
            _predictionLanguage = null;

            if (_luisClient != null)
            {
                _luisClient.Dispose();
                _luisClient = null;
            }

            // The gatherer is a shared instance, so this clears its definitions for every user,
            // not just this connection.
            ServiceDefinitionsGatherer.Instance.Clear();

            return true;
        }

        /// <summary>
        /// This creates a LUIS client from the endpoint definition matching the product and prediction language.
        /// </summary>
        /// <param name="luisEndpointServiceDefinitions"></param>
        /// <returns></returns>
        private bool CreateClient(System.Collections.Generic.List<LuisEndpointServiceDefinition> luisEndpointServiceDefinitions)
        {
            // An existing client is kept even if different definitions are passed in later.
            if (_luisClient != null)
            {
                // We're already got a client
                return true;
            }


            if (luisEndpointServiceDefinitions == null)
            {
                FSLogging.Logging.FSLogFatal(LogSpeechControl.General, "Failed to create LUIS client, missing service definitions.");
                return false;
            }

            LuisEndpointServiceDefinition matchingEndpoint = null;
            // The first definition whose product and language match wins, ignoring case, so
            // "EN-US" matches a stored "en-US".
            foreach (LuisEndpointServiceDefinition luisEndpoint in luisEndpointServiceDefinitions)
            {
                if (_productName.Equals(luisEndpoint.product, StringComparison.OrdinalIgnoreCase) &&
                    _predictionLanguage.Equals(luisEndpoint.language, StringComparison.OrdinalIgnoreCase))
                {
                    matchingEndpoint = luisEndpoint;
                    break;
                }
            }

            if (matchingEndpoint == null)
            {
                FSLogging.Logging.FSLogError(LogSpeechControl.General, $"Cannot find endpoint for PredictionLanguage {_predictionLanguage} for {_productName}.  We have problem.");
                return false;
            }

            // Each failed check logs and returns false with _luisClient still null, which the
            // caller turns into a RuntimeError cancel.
            if (matchingEndpoint.key == null)
            {
                FSLogging.Logging.FSLogError(LogSpeechControl.General, "Cannot find key for LUIS connection.");
                return false;
            }

            if (matchingEndpoint.endpoint == null)
            {
                FSLogging.Logging.FSLogError(LogSpeechControl.General, "Cannot find endpoint for LUIS connection.");
                return false;
            }

            try
            {
                // Guid.Parse throws on a null or malformed appId; that is caught so a bad
                // definition gives false instead of an exception.
                _currentAppId = Guid.Parse(matchingEndpoint.appId);
            }
            catch (Exception e)
            {
                FSLogging.Logging.FSLogError(LogSpeechControl.General, $"Cannot parse appId {matchingEndpoint.appId}. {e.Message}  We have problem.");
                return false;
            }

            _predictionSlot = matchingEndpoint.slot;
            FSLogging.Logging.FSLogInformation(LogSpeechControl.General, $"Endpoint details: {matchingEndpoint.endpoint},{matchingEndpoint.slot},{matchingEndpoint.appId}" + $"{ matchingEndpoint.appId} ");

            // The client is built last, after the app id and slot are set, so no half-configured
            // client is ever stored.
            ApiKeyServiceClientCredentials creds = new ApiKeyServiceClientCredentials(matchingEndpoint.key);
            _luisClient = new LUISRuntimeClient(creds)
            {
                Endpoint = matchingEndpoint.endpoint
            };

            return true;
        }
        #endregion

        #region ILanguageRecognition Implementation

        /// <summary>
        /// Returns null on every failure path, always after raising LanguageRecognitionCanceled
        /// with a reason; on success it raises Started, then Stopped, and returns a LuisResponse.
        /// </summary>
        public async Task<ILanguageRecognitionResponse> GetPredictionAsync(string message)
        {
            if (_luisClient == null)
            {
                // Definitions are gathered from the key service only if nothing has been gathered
                // yet, so repeated failed attempts do not refetch.
                if (!ServiceDefinitionsGatherer.Instance.HasGathered)
                {
                    ServiceDefinitionsGatherer.Instance.GatherFromKeyService(_productName, _productVersion, _predictionLanguage);
                }

                System.Collections.Generic.List<LuisEndpointServiceDefinition> luisEndpointServiceDefinitions = ServiceDefinitionsGatherer.Instance.GetLuisServiceDefinitions();
                // Both null and an empty list mean there is nothing to match, so this cancels with
                // KeyServiceError instead of the generic error.
                if (luisEndpointServiceDefinitions == null || !luisEndpointServiceDefinitions.Any())
                {
                    FSLogging.Logging.FSLogFatal(LogSpeechControl.General, $"No luis definitions found anywhere.");
                    this.LanguageRecognitionCanceled?.Invoke(this,
                        new RecognitionCanceledEventArgs(CancellationErrors.KeyServiceError));
                    return null;
                }
                // The return value is ignored here. A failure shows up as _luisClient still being
                // null, which falls through to the RuntimeError at the end.
                this.CreateClient(luisEndpointServiceDefinitions);
            }

            if (_luisClient != null)
            {
                // DatetimeReference gives the service the current local time as its reference
                // point for date and time entities.
                var requestOptions = new PredictionRequestOptions()
                {
                     DatetimeReference = DateTime.Now,
                     PreferExternalEntities = true
                };

                PredictionRequest predictionRequest = new PredictionRequest()
                {
                    Query = message,
                    Options = requestOptions
                };

                // Started is raised only once a client exists, so a cancel for missing definitions
                // arrives without a preceding Started.
                this.LanguageRecognitionStarted?.Invoke(this, EventArgs.Empty);
                PredictionResponse predictionResponse = null;
                try
                {
                    // ConfigureAwait(false) lets the rest of the method, including event raising,
                    // run on a thread-pool thread rather than the caller's context.
                    predictionResponse = await _luisClient.Prediction.GetSlotPredictionAsync(_currentAppId,
                        _predictionSlot, predictionRequest,true,true,true).ConfigureAwait(false);
                }
                catch (System.Exception ex)
                {
                    // Filter -- human usability
                    var reason = CancellationErrors.RuntimeError;
                    // Network-level HTTP failures are reported as ServiceTimeout. Every other
                    // exception becomes the generic RuntimeError.
                    if (ex is HttpRequestException)
                    {
                        // For example, an unreachable host throws HttpRequestException and is
                        // reported as ServiceTimeout, while a service error response falls through
                        // as RuntimeError.
                        reason = CancellationErrors.ServiceTimeout;
                    }
                    this.LanguageRecognitionCanceled?.Invoke(this, new RecognitionCanceledEventArgs(reason));
                    ExceptionLogging.Log("GetSlotPredictionAsync Exception", ex);
                    return null;
                }

                if (predictionResponse != null)
                {
                    // Stopped is raised before the logging below and before the response object is
                    // built.
                    this.LanguageRecognitionStopped?.Invoke(this, EventArgs.Empty);

                    #region Debugging
                    // Logs each intent as "name:score", for example "PlayMusic:0.93".
                    foreach (var intent in predictionResponse?.Prediction?.Intents)
                    {
                        FSLogging.Logging.FSLog(LogSpeechControl.General, $"{intent.Key}:{intent.Value.Score}");
                    }

                    foreach (var entity in predictionResponse?.Prediction?.Entities)
                    {

                        FSLogging.Logging.FSLog(LogSpeechControl.General, $"{entity.Key}:{entity.Value}");
                    }
                    #endregion

                    // The language string, not the product, is passed on for the response's
                    // culture.
                    return new LuisResponse(message, _predictionLanguage, predictionResponse);
                }

            }

            // Reached when client creation failed or the service returned a null response.
            this.LanguageRecognitionCanceled?.Invoke(this, new RecognitionCanceledEventArgs(CancellationErrors.RuntimeError));
            return null;
        }

        #endregion

        /// <summary>
        /// With DEBUG defined at the top, calls to this method are compiled in for this file.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugOutput(Prediction prediction)
        {
            if (prediction != null)
            {
                string msg = string.Format("Intent={0}; Entities=\n", prediction.TopIntent);

                foreach (System.Collections.Generic.KeyValuePair<string, object> kvp in prediction.Entities)
                {
                    // The "$instance" entry holds metadata for the other entities rather than a
                    // value of its own, so it is left out of the message.
                    if (kvp.Key == "$instance") continue;
                    msg = string.Format("{0} {1}={2}", msg, kvp.Key, kvp.Value);
                }

            }
        }

    }
}
