/*
 * Builds the shared lists of Speech and LUIS endpoint definitions used for recognition.
 * GatherFromKeyService asks the key service for exactly two definitions and turns the
 * SpeechService and LuisService entries into endpoint objects. It adds these to the two lists or
 * updates existing entries, then applies local override settings on top and writes a diagnostic
 * record of the result. Both lists live on the single Instance, so every caller shares them, and
 * HasGathered makes later gathers return early until Clear empties them. Overrides are merged
 * after the key service results so they win, and within the override list the order decides which
 * fallback values apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VoiceAssistant.Shared;
using VoiceAssistant.Shared.Diagnostic;

using ServiceDefinitionsClient;
using ServiceDef = ServiceDefinitionsClient.ServiceDefinitionClient;

using ClientUtilities;

using FSLogging;
using Recognition.Log;

namespace Recognition
{
    /// <summary>
    /// This class gets the service definition with gather from key service then override with local overrides.
    /// </summary>
    public sealed class ServiceDefinitionsGatherer
    {
        /// <summary>
        /// The only instance, created when the type is first used; the private constructor stops
        /// other instances, so the lists below are shared by every caller.
        /// </summary>
        public static ServiceDefinitionsGatherer Instance { get; } = new ServiceDefinitionsGatherer();
        /// <summary>
        /// Receives the record built by OutputDiagnostic after each gather that passes the early
        /// return and does not throw inside the key service try block.
        /// </summary>
        private DiagnosticLog _diagnosticLog = new DiagnosticLog();
        /// <summary>
        /// Speech endpoints, identified in practice by product plus language and compared
        /// case-insensitively by the update helpers; filled first from the key service and then
        /// from overrides.
        /// </summary>
        private List<SpeechEndpointServiceDefinition> _speechServiceDefinitions = new List<SpeechEndpointServiceDefinition>();
        /// <summary>
        /// LUIS endpoints, identified in practice by product plus language in the same way as the
        /// speech list and filled in the same order.
        /// </summary>
        private List<LuisEndpointServiceDefinition> _luisServiceDefinitions = new List<LuisEndpointServiceDefinition>();


        // Hide the constructor to ensure it is a singleton
        private ServiceDefinitionsGatherer()
        {
        }

        /// <summary>
        /// Logs each definition on two lines numbered from 1, so a reply with two definitions
        /// writes lines prefixed "1." and "2."; null entries log empty fields through the
        /// null-conditional access, and only the first six characters of the service key are
        /// written.
        /// </summary>
        private void FSLogServices(List<ServiceDefinition> services)
        {
            int counter = 0;
            Logging.FSLogInformation(LogSpeechControl.General, "Services gathered from the keyservice.");
            foreach (ServiceDefinition sdef in services)
            {
                counter++;
                Logging.FSLogInformation(LogSpeechControl.General, $"{counter}. serviceName:{sdef?.ServiceName}, Description {sdef?.Description}, ProductsSupported {sdef?.ProductsSupported}, Language {sdef?.Language}, endPointName {sdef?.EndPointName}");
                Logging.FSLogInformation(LogSpeechControl.General, $"{counter}. endPoint:{sdef?.EndPoint}, appId {sdef?.AppId},Region {sdef?.Region},Key {sdef?.ServiceKey?.Substring(0, 6)}, Version {sdef?.Version}");
            }
        }

        /// <summary>
        /// Converts a key service SpeechService entry into a speech endpoint. Returns null when the
        /// entry is null or its Region or ServiceKey is null, and GatherFromKeyService then reports
        /// the speech service as missing. Empty strings pass, since only null is tested.
        /// </summary>
        private SpeechEndpointServiceDefinition GetSpeechEndpointFromKeyServiceDefinition(string product, string language, ServiceDefinition definition)
        {
            if (definition == null)
            {
                return null;
            }

            SpeechEndpointServiceDefinition speechEndpoint = new SpeechEndpointServiceDefinition();

            if (definition.Region == null)
            {
                Logging.FSLogError(LogSpeechControl.General, "SpeechService Region cannot be empty.");
                return null;
            }

            if (definition.ServiceKey == null)
            {
                Logging.FSLogError(LogSpeechControl.General, "SpeechService ServiceKey cannot be empty.");
                return null;
            }

            speechEndpoint.friendlyName = "SpeechService definition from Keyservice";
            speechEndpoint.source = ServiceDefinitionSource.KeyService;
            // Language and product come from the request arguments rather than from the returned
            // definition, so later override matching compares against the values the caller asked
            // for.
            speechEndpoint.language = language;
            speechEndpoint.product = product;
            speechEndpoint.subscriptionKeyRegion = definition.Region;
            speechEndpoint.subscriptionKey = definition.ServiceKey;


            return speechEndpoint;
        }

        /// <summary>
        /// Same conversion for the LuisService entry, but AppId, Region, ServiceKey and EndPoint
        /// must all be non-null, or the method logs which one is missing and returns null. Region
        /// is checked here but not copied into the endpoint.
        /// </summary>
        private LuisEndpointServiceDefinition GetLuisEndpointFromKeyServiceDefinition(string product, string language, ServiceDefinition definition)
        {
            if (definition == null)
            {
                return null;
            }

            LuisEndpointServiceDefinition luisEndpoint = new LuisEndpointServiceDefinition();

            if (definition.AppId == null)
            {
                Logging.FSLogError(LogSpeechControl.General, "LuisService AppId cannot be empty.");
                return null;
            }

            if (definition.Region == null)
            {
                Logging.FSLogError(LogSpeechControl.General, "LuisService Region cannot be empty.");
                return null;
            }

            if (definition.ServiceKey == null)
            {
                Logging.FSLogError(LogSpeechControl.General, "LuisService ServiceKey cannot be empty.");
                return null;
            }

            if (definition.EndPoint == null)
            {
                Logging.FSLogError(LogSpeechControl.General, "LuisService Endpoint cannot be empty.");

                return null;
            }

            luisEndpoint.friendlyName = "Luis service definition from Keyservice";
            luisEndpoint.source = ServiceDefinitionSource.KeyService;
            luisEndpoint.language = language;
            luisEndpoint.product = product;
            luisEndpoint.appId = definition.AppId;
            // The slot is fixed here; an override with a non-blank slot can replace it later
            // through UpdateLuisEndpoint.
            luisEndpoint.slot = "production";
            luisEndpoint.key = definition.ServiceKey;
            luisEndpoint.endpoint = definition.EndPoint;

            return luisEndpoint;

        }

        /// <summary>
        /// Chooses the key service environment from settings: the value "staging" in any letter
        /// case, such as "Staging", selects Staging, and any other value, such as an empty string,
        /// selects Production.
        /// </summary>
        private ServiceDefinitionClient.Environment GetKeyServiceEnvironment()
        {
            ServiceDefinitionClient.Environment environment = ServiceDefinitionClient.Environment.Production;
            if (AdditionalVoiceAssistantSettings.Instance.GetKeyserviceEnvironment().Equals("staging", StringComparison.OrdinalIgnoreCase))
            {
                environment = ServiceDefinitionClient.Environment.Staging;
            }

            return environment;
        }
          
        /// <summary>
        /// Gather service definitions for all of the enpoints in a product parameters file. 
        /// </summary>
        /// <param name="product">The name of the product from the parameter file</param>
        /// <param name="version">The version of product</param>
        /// <param name="language">The cumulative list of language on all parameter files</param>
        /// <returns>false if the key service request failed, otherwise true</returns>
        public bool GatherFromKeyService(string product, Version version, string language)
        {
            // if we have already done this, just return
            if (HasGathered)
            {
                // Returns true at once when an earlier gather built both endpoints, so neither the
                // key service nor the overrides are consulted again until Clear resets
                // HasGathered.
                return true;
            }

            // IsGathering is true only while this call runs and is reset on both the exception
            // path and the normal path.
            IsGathering = true;
            try
            {
                ServiceDefinitionClient client = ServiceDefinitionClient.CreateClient(GetKeyServiceEnvironment());
                // The version is sent as separate major and minor strings, so version 2.5 goes out
                // as "2" and "5"; build and revision are not sent.
                List<ServiceDefinition> definitions = client.VoiceAssistServices(product, language, 
                    version.Major.ToString(), version.Minor.ToString());

                SpeechEndpointServiceDefinition speech = null;
                LuisEndpointServiceDefinition luis = null;

                // Logging happens before the count check, so a reply with the wrong number of
                // services still appears in the log.
                FSLogServices(definitions);
                // Exactly two definitions are required. A reply with one or three logs an error
                // and leaves HasGathered false, yet still goes on to merge overrides and return
                // true, so only an exception makes this method return false.
                if (definitions.Count == 2)
                {
                    foreach (var d in definitions)
                    {
                        // Only the names SpeechService and LuisService are used, compared
                        // case-sensitively. If both entries carry the same name, the later one
                        // replaces the earlier result, and the other endpoint stays null, which
                        // fails the checks below.
                        if (d?.ServiceName == "SpeechService")
                        {
                            speech = GetSpeechEndpointFromKeyServiceDefinition(product, language, d);
                        }
                        else if (d?.ServiceName == "LuisService")
                        {
                            luis = GetLuisEndpointFromKeyServiceDefinition(product, language, d);
                        }
                    }

                    bool haveSpeech = false;
                    if (speech != null)
                    {
                        // When an entry for the same product and language already exists, for
                        // example from an earlier gather that did not set HasGathered, it is
                        // updated in place instead of added a second time.
                        if (!UpdateMatchingSpeechEndpoint(speech))
                        {
                            _speechServiceDefinitions.Add(speech);
                        }

                        haveSpeech = true;
                    }
                    else
                    {
                        Logging.FSLogError(LogSpeechControl.General, "KeyService Error. Need both Speech and Luis. SpeechService is empty.");
                    }

                    bool haveLuis = false;
                    if (luis != null)
                    {
                        if (!UpdateMatchingLuisEndpoint(luis))
                        {
                            _luisServiceDefinitions.Add(luis);
                        }

                        haveLuis = true;
                    }
                    else
                    {
                        Logging.FSLogError(LogSpeechControl.General, "KeyService Error. Need both Speech and Luis. Luis service is empty.");
                    }

                    // HasGathered becomes true only when both endpoints were built; if either is
                    // missing, the next call repeats the key service request.
                    HasGathered = haveSpeech && haveLuis;
                }
                else
                {
                    Logging.FSLogError(LogSpeechControl.General, $"KeyService Error. Got only {definitions.Count} services when expecting 2 services.");
                }
            }
            catch (Exception ex)
            {
                // Any failure in the request, the logging or the conversion ends the call here, so
                // overrides are not merged and no diagnostic record is written for this attempt.
                Logging.FSLogFatal(LogSpeechControl.General, "Error in GatherFromKeyService " + ex.Message);
                IsGathering = false;
                return false;
            }

            // Overrides are merged after the key service results so they replace key service
            // values; they are merged even when the reply held the wrong number of services.
            MergeFromOverridesFile(product, version, language);

            IsGathering = false;

            // The diagnostic record describes the lists after merging.
            OutputDiagnostic();

            return true;
        }

        /// <summary>
        /// This function will clear everything out so it can be regathered.
        /// </summary>
        public void Clear()
        {
            // Resets HasGathered and empties both lists, so the next GatherFromKeyService call
            // queries the key service again; IsGathering is left as it is.
            HasGathered = false;
            _speechServiceDefinitions?.Clear();
            _luisServiceDefinitions?.Clear();
        }

        public bool HasGathered { get; set; }

        public bool IsGathering { get; set; }

        /// <summary>
        /// Speech overrides are merged before LUIS overrides inside one try block, so an exception
        /// while merging speech also skips the LUIS overrides. The error is logged and not
        /// rethrown, which leaves the lists partly merged. The product, version and language
        /// arguments are not used here.
        /// </summary>
        private void MergeFromOverridesFile(string product, Version version, string language)
        {
            try
            {
                MergeSpeechEndpointsFromOverridesFile(AdditionalVoiceAssistantSettings.Instance.GetSpeechEndpointSettings());
                MergeLuisEndpointsFromOverridesFile(AdditionalVoiceAssistantSettings.Instance.getLuisEndpointSettings());

            }
            catch (Exception ex)
            {
                Logging.FSLogError(LogSpeechControl.General, "Error in Merging " + ex.Message);
            }
        }

        /// <summary>
        /// Applies each speech override in list order. An override whose product and language match
        /// an existing entry updates that entry. Otherwise, "*" for both sets a global default, "*"
        /// for language alone updates every entry of that product, "*" for product alone updates
        /// every entry of that language, and anything else is added as a new entry.
        /// </summary>
        private void MergeSpeechEndpointsFromOverridesFile(List<SpeechEndpointServiceDefinition> speechOverrides)
        {
            // Set some defaults
            SpeechEndpointServiceDefinition speechEndpoint = new SpeechEndpointServiceDefinition();
            // Holds the key and region of a "*"/"*" override so that later new entries with blank
            // fields can borrow them. Only overrides after it in the list see these values: with
            // [entry for P/L without key, then "*"/"*" with key K], the P/L entry gets a null key.
            speechEndpoint.language = "*";
            speechEndpoint.product = "*";

            foreach (var speechOverride in speechOverrides)
            {
                // if it as a language and product, update the matching lanugage/product
                if (!string.IsNullOrEmpty(speechOverride?.language))
                {
                    if (!string.IsNullOrEmpty(speechOverride?.product))
                    {
                        // A match updates the entry and ends this override. With no match the
                        // override falls through to the wildcard checks, so an exact product and
                        // language with no existing entry becomes a new entry in the last branch.
                        if (UpdateMatchingSpeechEndpoint(speechOverride))
                        {
                            continue;
                        }
                    }
                }

                // A "*"/"*" override first updates every existing speech entry and is then
                // remembered as the default; it is never added to the list itself.
                if (speechOverride?.language == "*")
                {
                    if (speechOverride?.product == "*")
                    {
                        // This is the all product/language default
                        // Update existing ones to the same key and regions.

                        UpdateAllSpeechEndpoints(speechOverride);

                        // These defaults are read only when a later override creates a new entry
                        // with a blank key or region.
                        speechEndpoint.subscriptionKey = speechOverride?.subscriptionKey;
                        speechEndpoint.subscriptionKeyRegion = speechOverride?.subscriptionKeyRegion;
                        speechEndpoint.source = speechOverride.source;

                        // save this one to use as default all, all
                         continue;


                    }
                }

                // At this point at most one of language and product is "*".
                if (speechOverride?.language == "*")
                {
                    // Update all the similar products
                    UpdateAllMatchingSpeechEndpoints(speechOverride, matchProduct: true, matchLanguage: false);
                }
                else if (speechOverride?.product == "*")
                {
                    // Update all the similar language
                    UpdateAllMatchingSpeechEndpoints(speechOverride, matchProduct: false, matchLanguage: true);
                }
                else
                {
                    // create a new one

                    SpeechEndpointServiceDefinition definitionCopy = new SpeechEndpointServiceDefinition();
                    definitionCopy.source = speechOverride.source;
                    definitionCopy.product = speechOverride?.product;
                    definitionCopy.language = speechOverride?.language;
                    // Blank or whitespace values fall back to the remembered "*"/"*" default. With
                    // an earlier default of key K and region R, an override for P/L that gives
                    // region S and no key becomes key K with region S. The friendly name is not
                    // copied in this branch.
                    definitionCopy.subscriptionKey = !string.IsNullOrWhiteSpace(speechOverride?.subscriptionKey) ? speechOverride?.subscriptionKey : speechEndpoint.subscriptionKey;
                    definitionCopy.subscriptionKeyRegion = !string.IsNullOrWhiteSpace(speechOverride?.subscriptionKeyRegion) ? speechOverride.subscriptionKeyRegion : speechEndpoint.subscriptionKeyRegion;
                    _speechServiceDefinitions.Add(definitionCopy);
                }
            }
        }

        /// <summary>
        /// Updates only the first entry whose product and language both equal the override's,
        /// ignoring letter case, and reports whether it found one; GatherFromKeyService adds its
        /// definition when this returns false.
        /// </summary>
        private bool UpdateMatchingSpeechEndpoint(SpeechEndpointServiceDefinition speechOverride)
        {
            foreach(var speech in _speechServiceDefinitions)
            {
                if (speech.product.Equals(speechOverride.product, StringComparison.OrdinalIgnoreCase) && speech.language.Equals(speechOverride.language, StringComparison.OrdinalIgnoreCase))
                {
                    UpdateSpeechEndpoint( speech, speechOverride);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Selects entries by product, by language, or by both. With matchProduct alone, update is
        /// the product match. With matchLanguage alone, (update || !matchProduct) is true, so
        /// update is the language match. With both set, an entry must match product and language.
        /// </summary>
        private void UpdateAllMatchingSpeechEndpoints(SpeechEndpointServiceDefinition speechOverride, bool matchProduct, bool matchLanguage)
        {
            _speechServiceDefinitions.ForEach(speech =>
            {
                bool update = false;
                if (matchProduct)
                {
                    update = speech.product.Equals(speechOverride.product, StringComparison.OrdinalIgnoreCase);
                }

                if (matchLanguage)
                {
                    // For example, with matchProduct false and an override language of en-US, an
                    // entry with language EN-us is updated whatever its product.
                    update = (update || !matchProduct) && string.Equals(speech.language, speechOverride.language, StringComparison.OrdinalIgnoreCase);
                }

                if (update)
                {
                    UpdateSpeechEndpoint(speech, speechOverride);

                }
            });
        }

        /// <summary>
        /// Always copies the source tag, but copies key, region and friendly name only when they
        /// are non-blank, so an override that gives just a region keeps the existing key. The
        /// destination's product and language never change.
        /// </summary>
        private void UpdateSpeechEndpoint(SpeechEndpointServiceDefinition destination, SpeechEndpointServiceDefinition source)
        {
            destination.source = source.source;
            if (!string.IsNullOrWhiteSpace(source.subscriptionKey))
            {
                destination.subscriptionKey = source.subscriptionKey;
            }

            if (!string.IsNullOrWhiteSpace(source.subscriptionKeyRegion))
            {
                destination.subscriptionKeyRegion = source.subscriptionKeyRegion;
            }

            if (!string.IsNullOrWhiteSpace(source.friendlyName))
            {
                destination.friendlyName = source.friendlyName;
            }
        }

        /// <summary>
        /// Used for the "*"/"*" override: every existing entry takes its non-blank values,
        /// regardless of product or language.
        /// </summary>
        private void UpdateAllSpeechEndpoints(SpeechEndpointServiceDefinition speechOverride)
        {
            _speechServiceDefinitions.ForEach(speech =>
            {
                UpdateSpeechEndpoint(speech, speechOverride);
            });
        }


        /// <summary>
        /// Follows the same rules and order as the speech merge, with endpoint, appId, key and slot
        /// as the values that can be overridden instead of key and region.
        /// </summary>
        private void MergeLuisEndpointsFromOverridesFile(List<LuisEndpointServiceDefinition> luisOverrides)
        {
            // Set some defaults
            LuisEndpointServiceDefinition luisEndpoint = new LuisEndpointServiceDefinition();
            // Remembers endpoint, appId, key and slot from a "*"/"*" LUIS override as fallbacks
            // for new entries added after it in the list; source and friendly name are not kept.
            luisEndpoint.language = "*";
            luisEndpoint.product = "*";

            foreach (var luisOverride in luisOverrides)
            {
                // if it as a language and product, update the matching lanugage/product
                if (!string.IsNullOrEmpty(luisOverride?.language))
                {
                    if (!string.IsNullOrEmpty(luisOverride?.product))
                    {
                        if (UpdateMatchingLuisEndpoint(luisOverride))
                        {
                            continue;
                        }
                    }
                }

                if (luisOverride?.language == "*")
                {
                    if (luisOverride?.product == "*")
                    {
                        // This is the all product/language default
                        // Update existing ones to the same key and regions.

                        UpdateAllLuisEndpoints(luisOverride);

                        luisEndpoint.endpoint = luisOverride?.endpoint;
                        luisEndpoint.appId = luisOverride?.appId;
                        luisEndpoint.key = luisOverride?.key;
                        luisEndpoint.slot = luisOverride?.slot;

                        continue;


                    }
                }

                if (luisOverride?.language == "*")
                {
                    // Update all the similar products
                    UpdateAllMatchingLuisEndpoints(luisOverride, matchProduct: true, matchLanguage: false);
                }
                else if (luisOverride?.product == "*")
                {
                    // Update all the similar language
                    UpdateAllMatchingLuisEndpoints(luisOverride, matchProduct: false, matchLanguage: true);
                }
                else
                {
                    // create a new one

                    LuisEndpointServiceDefinition definitionCopy = new LuisEndpointServiceDefinition();


                    definitionCopy.friendlyName = luisOverride?.friendlyName;
                    definitionCopy.source = luisOverride.source;
                    definitionCopy.product = luisOverride?.product;
                    definitionCopy.language = luisOverride?.language;

                    // Each blank field falls back to the default. If no "*"/"*" override came
                    // earlier, the fallback is null, so a new entry that gives only an appId ends
                    // with null endpoint, key and slot.
                    definitionCopy.endpoint = !string.IsNullOrWhiteSpace(luisOverride?.endpoint) ? luisOverride?.endpoint : luisEndpoint.endpoint;
                    definitionCopy.key = !string.IsNullOrWhiteSpace(luisOverride?.key) ? luisOverride?.key : luisEndpoint.key;
                    definitionCopy.slot = !string.IsNullOrWhiteSpace(luisOverride?.slot) ? luisOverride?.slot : luisEndpoint.slot;
                    definitionCopy.appId = !string.IsNullOrWhiteSpace(luisOverride?.appId) ? luisOverride?.appId : luisEndpoint.appId;
                    _luisServiceDefinitions.Add(definitionCopy);
                }
            }

        }

        /// <summary>
        /// Same selection rules as the speech version: product only, language only, or both must
        /// match, ignoring letter case.
        /// </summary>
        private void UpdateAllMatchingLuisEndpoints(LuisEndpointServiceDefinition luisOverride, bool matchProduct, bool matchLanguage)
        {
            _luisServiceDefinitions.ForEach(luis =>
            {
                bool update = false;
                if (matchProduct)
                {
                    update = luis.product.Equals(luisOverride.product, StringComparison.OrdinalIgnoreCase);
                }

                if (matchLanguage)
                {
                    update = (update || !matchProduct) && string.Equals(luis.language, luisOverride.language, StringComparison.OrdinalIgnoreCase);
                }

                if (update)
                {
                    UpdateLuisEndpoint(luis, luisOverride);

                }
            });
        }

        private void UpdateAllLuisEndpoints(LuisEndpointServiceDefinition luisOverride)
        {
            _luisServiceDefinitions.ForEach(luis =>
            {
                UpdateLuisEndpoint(luis, luisOverride);
            });
        }

        /// <summary>
        /// Source is always replaced; endpoint, appId, key, slot and friendly name change only when
        /// the override value is non-blank.
        /// </summary>
        private void UpdateLuisEndpoint(LuisEndpointServiceDefinition destination, LuisEndpointServiceDefinition source)
        {
            destination.source = source.source;
            if (!string.IsNullOrWhiteSpace(source.endpoint))
            {
                destination.endpoint = source.endpoint;
            }

            if (!string.IsNullOrWhiteSpace(source.appId))
            {
                destination.appId = source.appId;
            }

            if (!string.IsNullOrWhiteSpace(source.key))
            {
                destination.key = source.key;
            }

            if (!string.IsNullOrWhiteSpace(source.slot))
            {
                destination.slot = source.slot;
            }

            if (!string.IsNullOrWhiteSpace(source.friendlyName))
            {
                destination.friendlyName = source.friendlyName;
            }
        }

        /// <summary>
        /// Updates the first LUIS entry that matches both product and language, ignoring letter
        /// case, and reports whether it found one; GatherFromKeyService adds its definition when
        /// this returns false.
        /// </summary>
        private bool UpdateMatchingLuisEndpoint(LuisEndpointServiceDefinition luisOverride)
        {
            foreach (var luis in _luisServiceDefinitions)
            {
                if (luis.product.Equals(luisOverride.product, StringComparison.OrdinalIgnoreCase) && luis.language.Equals(luisOverride.language, StringComparison.OrdinalIgnoreCase))
                {
                    UpdateLuisEndpoint(luis, luisOverride);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fills the two caller-supplied lists with summaries of the current endpoints and reports
        /// the key service environment name. The lists are cleared first, so earlier content is
        /// replaced. If an exception occurs part way, it is logged and the lists keep whatever was
        /// added before it.
        /// </summary>
        private void GetEndpointDiagnosticInfo(ref List<DiagnosticRecord.ConnectionsDiagnosticSection.LanguageRecognitionServiceInfo> languageRecognitionServicesInfo,
            ref List<DiagnosticRecord.ConnectionsDiagnosticSection.SpeechRecognitionServiceInfo> speechRecognitionServicesInfo, out string keyServiceEnvironmentStr)
        {
            // Stays empty if reading the environment throws.
            keyServiceEnvironmentStr = "";
            try
            {
                // First get the current key service environment being used.
                ServiceDefinitionClient.Environment keyServiceEnvironment = GetKeyServiceEnvironment();
                keyServiceEnvironmentStr = keyServiceEnvironment.ToString();

                // Next clear all the lists of endpoints
                languageRecognitionServicesInfo.Clear();
                speechRecognitionServicesInfo.Clear();
                
                // For each speech endpoint add to the list of speechRecognitionServicesInfo
                for(int endpointIndex=0; endpointIndex < _speechServiceDefinitions.Count; endpointIndex++)
                {
                    // Null entries are skipped rather than summarised.
                    if (_speechServiceDefinitions[endpointIndex] != null)
                    {
                        // Id holds at most the first six characters of the subscription key; Take
                        // copes with shorter keys, so a four-character key gives a four-character
                        // Id.
                        DiagnosticRecord.ConnectionsDiagnosticSection.SpeechRecognitionServiceInfo endpointInfo =
                            new DiagnosticRecord.ConnectionsDiagnosticSection.SpeechRecognitionServiceInfo()
                            {
                                FriendlyName = _speechServiceDefinitions[endpointIndex].friendlyName,
                                Product = _speechServiceDefinitions[endpointIndex].product,
                                Language = _speechServiceDefinitions[endpointIndex].language,
                                Id = new string(_speechServiceDefinitions[endpointIndex].subscriptionKey.Take(6).ToArray()),
                                Region = _speechServiceDefinitions[endpointIndex].subscriptionKeyRegion,
                                Source = _speechServiceDefinitions[endpointIndex].source.ToString()
                            };
                        speechRecognitionServicesInfo.Add(endpointInfo);
                    }
                }

                // For each luis endpoint add to the list of languageRecognitionServicesInfo
                for (int endpointIndex = 0; endpointIndex < _luisServiceDefinitions.Count; endpointIndex++)
                {
                    if (_luisServiceDefinitions[endpointIndex] != null)
                    {
                        // The LUIS summary carries the app id and slot but neither the key nor the
                        // endpoint.
                        DiagnosticRecord.ConnectionsDiagnosticSection.LanguageRecognitionServiceInfo endpointInfo =
                            new DiagnosticRecord.ConnectionsDiagnosticSection.LanguageRecognitionServiceInfo()
                            {
                                FriendlyName = _luisServiceDefinitions[endpointIndex].friendlyName,
                                Product = _luisServiceDefinitions[endpointIndex].product,
                                Language = _luisServiceDefinitions[endpointIndex].language,
                                AppId = _luisServiceDefinitions[endpointIndex].appId,
                                Slot = _luisServiceDefinitions[endpointIndex].slot,
                                Source = _luisServiceDefinitions[endpointIndex].source.ToString()
                            };
                        languageRecognitionServicesInfo.Add(endpointInfo);
                    }
                }
            }
            catch(Exception ex)
            {
                Logging.FSLogError(LogSpeechControl.General, "GetEndpointDiagnosticInfo Failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds an AssistantLoaded diagnostic record with internet status, the key service
        /// environment and both endpoint summaries, then hands it to the diagnostic log. A failure
        /// while collecting is attached to the record, which is still submitted.
        /// </summary>
        private void OutputDiagnostic()
        {
            var record = new DiagnosticRecord(DiagnosticRecord.RunReason.AssistantLoaded);
            
            try
            {

                var connections = new DiagnosticRecord.ConnectionsDiagnosticSection();

                bool connectedToInternet = false;
                int result = NetworkHelper.GetIsConnectedToInternet(out connectedToInternet);
                // A negative result counts as failure and the connection is taken as absent;
                // ToString("X") prints the value's bits in hex, so -1 is logged as 0xFFFFFFFF.
                if (result < 0)
                {
                    Logging.FSLogError(LogSpeechControl.General, "Failed to determine if connected to the internet. Error: 0x" + result.ToString("X"));
                    // default to no connection
                    connectedToInternet = false;
                }
                connections.InternetConnected = connectedToInternet;
       
                List<DiagnosticRecord.ConnectionsDiagnosticSection.LanguageRecognitionServiceInfo> languageRecognitionServicesInfo = new
                    List<DiagnosticRecord.ConnectionsDiagnosticSection.LanguageRecognitionServiceInfo>();
                List<DiagnosticRecord.ConnectionsDiagnosticSection.SpeechRecognitionServiceInfo> speechRecognitionServicesInfo = new
                    List<DiagnosticRecord.ConnectionsDiagnosticSection.SpeechRecognitionServiceInfo>();
                string keyServiceEnvironmentStr;
                // Instance is this same object, since only one is ever constructed.
                Instance.GetEndpointDiagnosticInfo(ref languageRecognitionServicesInfo, ref speechRecognitionServicesInfo, out keyServiceEnvironmentStr);
                connections.LanguageRecognitionServices = languageRecognitionServicesInfo;
                connections.SpeechRecognitionServices = speechRecognitionServicesInfo;
                connections.KeyServiceEnvironment = keyServiceEnvironmentStr;

                record.Connections = connections;
            }
            catch (Exception ex)
            {
                Logging.FSLogError(LogSpeechControl.General, "Failed gathering diagnostic data.");
                record.Error = ex;
            }

            // Sits outside the try, so the record is submitted on both the success and the failure
            // path.
            _diagnosticLog.AddRecordAsync(record);
        }

        /// <summary>
        /// Returns the internal list itself, not a copy, so callers see later merges and Clear, and
        /// changes they make alter the shared list.
        /// </summary>
        public List<SpeechEndpointServiceDefinition> GetSpeechServiceDefinitions()
        {
            return _speechServiceDefinitions;
        }

        /// <summary>
        /// Returns the internal LUIS list itself, shared in the same way as the speech list.
        /// </summary>
        public List<LuisEndpointServiceDefinition> GetLuisServiceDefinitions()
        {
            return _luisServiceDefinitions;
        }
    }
}
