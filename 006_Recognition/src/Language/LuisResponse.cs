namespace Recognition.Language
{
    using Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime.Models;
    using Newtonsoft.Json.Linq;
    using Recognition.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using Recognition.Log;

    /// <summary>
    /// This is returned as a response from a recognition attempt
    /// This is expected to parse a JSON response based on the Microsoft LUIS schema
    /// </summary>
    internal class LuisResponse : ILanguageRecognitionResponse
    {
        private string _speechText;
        private CultureInfo _culture;
        private Prediction _prediction;

        /// <summary>
        /// prediction must not be null, because its Prediction is read unconditionally. An unknown
        /// locale is swallowed and leaves _culture null.
        /// </summary>
        public LuisResponse(string speechText, string locale, PredictionResponse prediction)
        {
            _speechText = speechText;
            _prediction = prediction.Prediction;
            try
            {
                _culture = new CultureInfo(locale);
            }
            catch { }
        }

        public string GetTopIntent()
        {
            return _prediction?.TopIntent;
        }

        public IReadOnlyDictionary<string, double?> GetIntents()
        {
            Dictionary<string, double?> intents = new Dictionary<string, double?>();
            foreach (var kvp in _prediction?.Intents ?? new Dictionary<string, Intent>())
            {
                // Keys come from a dictionary, so Add cannot hit a duplicate.
                intents.Add(kvp.Key, kvp.Value.Score);
            }

            return new ReadOnlyDictionary<string, double?>(intents);
        }

        public IReadOnlyDictionary<string, IReadOnlyList<EntityInfo>> GetEntities()
        {
            if (_prediction?.Entities == null)
            {
                return null;
            }

            // The service puts per-occurrence metadata (start index, length, model type) under
            // this key, keyed by entity name. The values live under the entity names themselves.
            string instanceKey = "$instance";
            object instanceObj = null;
            // Any missing or unparsable piece of metadata makes the whole result null rather than
            // empty, so callers must check for null.
            if (!_prediction.Entities.TryGetValue(instanceKey, out instanceObj))
            {
                return null;
            }

            JObject instance = instanceObj as JObject;
            if (instance == null)
            {
                return null;
            }

            var instanceJson = DeserializeJToken<Dictionary<string, List<EntityJson>>>(instance);
            if (instanceJson == null)
            {
                return null;
            }

            // Convert the above generic dictionary into our more specific dictionary
            // First, go through the generic object obtained by raw JSON deserialization
            // and convert it to the convenient EntityInfo.
            // This is the outer Dictionary.
            Dictionary<string, IReadOnlyList<EntityInfo>> entitiesDict = GetEntitiesDictionary(instanceJson);
            if (entitiesDict == null)
            {
                return null;
            }

            // Metadata is built first so that each value can be attached to its matching
            // EntityInfo in the loop below.
            foreach (var entityKVP in _prediction.Entities)
            {
                string entityName = entityKVP.Key;
                if (entityName == instanceKey)
                {
                    continue;
                }

                // Only array-shaped values are handled. Any other shape is skipped, leaving that
                // entity's infos without values.
                JArray entityValueArrayJSON = entityKVP.Value as JArray;
                if (entityValueArrayJSON == null)
                {
                    continue;
                }

                // This stays 0 when the entity has no metadata, which lands in the default branch
                // and is logged.
                long modelTypeId = 0;
                if (entitiesDict.ContainsKey(entityName))
                {
                    var entityList = entitiesDict[entityName];
                    if (entityList.Count > 0)
                    {
                        // Assume that all the values have the same type, so we can just use the first one.
                        modelTypeId = entityList[0].ModelTypeId;
                    }
                }

                // The model type values are constants defined here:
                // https://docs.microsoft.com/en-us/azure/cognitive-services/luis/model-overview#entities-list
                switch(modelTypeId)
                {
                    // Type 2 values arrive as a flat list of strings, one per occurrence.
                    case 2:
                        ExtractEntityValuesFromStringList(entityName, entityValueArrayJSON, entitiesDict);
                        break;

                    // Type 5 values arrive as a list of string lists, one inner list per
                    // occurrence.
                    case 5:
                        ExtractEntityValuesFromStringListList(entityName, entityValueArrayJSON, entitiesDict);
                        break;

                    case 8:
                        // Regex entities are expressed as a List<string>
                        ExtractEntityValuesFromStringList(entityName, entityValueArrayJSON, entitiesDict);
                        break;

                    default:
                        FSLogging.Logging.FSLogError(LogSpeechControl.General, "Unrecognized entity model type " + modelTypeId + " for utterance " + _speechText);
                        break;
                }
            }

            return entitiesDict;
        }

        private Dictionary<string, IReadOnlyList<EntityInfo>> GetEntitiesDictionary(Dictionary<string, List<EntityJson>> instanceJson)
        {
            if (instanceJson == null)
            {
                return null;
            }

            Dictionary<string, IReadOnlyList<EntityInfo>> entitiesDict = new Dictionary<string, IReadOnlyList<EntityInfo>>();
            foreach(var kvp in instanceJson)
            {
                string entityName = kvp.Key;
                List<EntityInfo> entityList = new List<EntityInfo>();
                foreach (var entityJson in kvp.Value)
                {
                    // Values start empty. The extract methods use an empty Values list to mark an
                    // info that is still unfilled.
                    EntityInfo entityInfo = new EntityInfo();
                    entityInfo.StartIndex = entityJson.startIndex;
                    entityInfo.Length = entityJson.length;
                    entityInfo.ModelTypeId = entityJson.modelTypeId;
                    entityList.Add(entityInfo);
                }

                entitiesDict.Add(entityName, entityList);
            }

            return entitiesDict;
        }

        private bool ExtractEntityValuesFromStringList(string entityName, JArray entityValueArrayJSON, Dictionary<string, IReadOnlyList<EntityInfo>> entitiesDict)
        {
            if (string.IsNullOrWhiteSpace(entityName))
            {
                return false;
            }

            if (entityValueArrayJSON == null)
            {
                return false;
            }

            if (entitiesDict == null)
            {
                return false;
            }

            List<string> entityValueInstances = DeserializeJToken<List<string>>(entityValueArrayJSON);
            if (entityValueInstances == null)
            {
                return false;
            }

            // Values are paired with infos in order, each going to the first info that has no
            // values yet. With values "a","b" and two infos, "a" fills the first and "b" the
            // second. A third value finds no empty info and is dropped.
            foreach (string entityValue in entityValueInstances)
            {
                // Every entity value instance should match up with an EntityInfo instance.
                if (entitiesDict.ContainsKey(entityName))
                {
                    foreach(EntityInfo entryInfo in entitiesDict[entityName])
                    {
                        // Each entity value instance should be assocaited with precisely one
                        // EntityInfo instance.
                        if (entryInfo.Values.Count == 0)
                        {
                            entryInfo.Values.Add(entityValue);
                            break;
                        }
                    }
                }
            }

            return true;
        }

        private bool ExtractEntityValuesFromStringListList(string entityName, JArray entityValueArrayJSON, Dictionary<string, IReadOnlyList<EntityInfo>> entitiesDict)
        {
            if (string.IsNullOrWhiteSpace(entityName))
            {
                return false;
            }

            if (entityValueArrayJSON == null)
            {
                return false;
            }

            if (entitiesDict == null)
            {
                return false;
            }

            List<List<string>> entityValueInstances = DeserializeJToken<List<List<string>>>(entityValueArrayJSON);
            if (entityValueInstances == null)
            {
                return false;
            }

            // For list entities, each string instance can have multiple values due to synonyms.
            // Each of the entity value instances should have a string prediction as the first entry,
            // followed by that value's list of synonyms.
            foreach (List<string> valuesList in entityValueInstances)
            {
                // Every entity value instance should match up with an EntityInfo instance.
                if (entitiesDict.ContainsKey(entityName))
                {
                    foreach (EntityInfo entryInfo in entitiesDict[entityName])
                    {
                        // Each entity value instance should be assocaited with precisely one
                        // EntityInfo instance.
                        if (entryInfo.Values.Count == 0)
                        {
                            // A value list that is empty leaves the info empty, so the next list
                            // fills the same info.
                            entryInfo.Values.AddRange(valuesList);
                            break;
                        }
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// A failed conversion returns null, logged against the utterance, so each caller treats
        /// null as "could not parse".
        /// </summary>
        private T DeserializeJToken<T>(JToken jToken) where T : class
        {
            T entityJObject;

            entityJObject = default(T);
            try
            {
                entityJObject = jToken.ToObject<T>();
            }
            catch (Exception e)
            {
                ExceptionLogging.Log(_speechText, e);
            }
            return entityJObject;
        }
    }

    /// <summary>
    /// The property names are lower-case to match the JSON field names of the service's "$instance"
    /// entries for deserialization.
    /// </summary>
    internal class EntityJson
    {
        public string type { get; set; }

        public string text { get; set; }

        /// <summary>
        /// The index and length are character positions in the query text, kept as long to match
        /// the JSON numbers.
        /// </summary>
        public long startIndex { get; set; }

        public long length { get; set; }

        public long modelTypeId { get; set; }

        // For the time being, we don't want to expose this.  Someday, the
        // consumer may want it.  But until then, if we try to read it out
        // we'll be throwing away useful information (because we don't know
        // all the types that the common library right now supports.
        public string modelType { get; set; }

        public List<string> recognitionSources { get; set; }
    }
}
