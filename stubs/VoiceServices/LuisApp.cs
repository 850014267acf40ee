// Stand-in for a LUIS application: intents with example phrases, list entities with canonical
// forms and synonyms, and regex entities, as given in luis-apps.json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace VoiceServices
{
    public class LuisApp
    {
        static readonly Regex _word = new Regex(@"[\p{L}\p{N}']+");

        public string Key { get; set; }

        /// <summary>
        /// Example phrases by intent name.
        /// </summary>
        public Dictionary<string, List<string>> Intents { get; set; }

        /// <summary>
        /// By entity name: synonyms by canonical form.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> ListEntities { get; set; } = new Dictionary<string, Dictionary<string, List<string>>>();

        /// <summary>
        /// Pattern by entity name.
        /// </summary>
        public Dictionary<string, string> RegexEntities { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// An intent scores the best share of words its examples have in common with the query
        /// (common words over all words of both); the top intent scores highest.
        /// </summary>
        public JObject Predict(string query, bool verbose, bool showAllIntents)
        {
            HashSet<string> words = Words(query);
            // Unlike LUIS, whose scores come from a model trained on the examples, this stub
            // scores by word overlap alone, so a query that shares no word with any example scores
            // 0 for every intent. For example, the query "turn on the light" against the example
            // "turn on light" shares 3 words out of 4 distinct ones, which gives 0.75.
            Dictionary<string, double> scores = Intents.ToDictionary(i => i.Key, i => i.Value
                .Select(example => Words(example))
                .Select(example => example.Count(words.Contains) / (double)example.Union(words).Count())
                .DefaultIfEmpty(0).Max());
            string topIntent = scores.OrderByDescending(s => s.Value).First().Key;

            JObject intents = new JObject();
            foreach (KeyValuePair<string, double> score in scores.Where(s => showAllIntents || s.Key == topIntent))
            {
                intents[score.Key] = new JObject(new JProperty("score", Math.Round(score.Value, 4)));
            }
            JObject entities = new JObject();
            JObject instances = new JObject();
            foreach (KeyValuePair<string, Dictionary<string, List<string>>> entity in ListEntities)
            {
                List<Match> found = new List<Match>();
                List<JArray> values = new List<JArray>();
                // Longer forms first, so "living room" keeps its words from "room".
                foreach (var form in entity.Value
                    .SelectMany(item => Forms(item).Select(text => new { Text = text, Values = Forms(item) }))
                    .OrderByDescending(f => f.Text.Length))
                {
                    foreach (Match match in Regex.Matches(query, @"\b" + Regex.Escape(form.Text) + @"\b", RegexOptions.IgnoreCase))
                    {
                        if (!found.Any(f => match.Index < f.Index + f.Length && f.Index < match.Index + match.Length))
                        {
                            found.Add(match);
                            values.Add(new JArray(form.Values));
                        }
                    }
                }
                Add(entities, instances, entity.Key, found, values, 5, "List Entity Extractor");
            }
            foreach (KeyValuePair<string, string> entity in RegexEntities)
            {
                List<Match> found = Regex.Matches(query, entity.Value, RegexOptions.IgnoreCase).ToList();
                Add(entities, instances, entity.Key, found, found.Select(m => (JToken)m.Value).ToList(), 8, "Regex Entity Extractor");
            }
            if (verbose)
            {
                entities["$instance"] = instances;
            }
            return new JObject(new JProperty("topIntent", topIntent), new JProperty("intents", intents), new JProperty("entities", entities));
        }

        private static void Add<T>(JObject entities, JObject instances, string name, List<Match> found, List<T> values, int modelTypeId, string modelType) where T : JToken
        {
            if (found.Count == 0)
            {
                return;
            }
            int[] order = Enumerable.Range(0, found.Count).OrderBy(i => found[i].Index).ToArray();
            entities[name] = new JArray(order.Select(i => values[i]));
            instances[name] = new JArray(order.Select(i => new JObject(
                new JProperty("type", name),
                new JProperty("text", found[i].Value),
                new JProperty("startIndex", found[i].Index),
                new JProperty("length", found[i].Length),
                new JProperty("modelTypeId", modelTypeId),
                new JProperty("modelType", modelType),
                new JProperty("recognitionSources", new JArray("model")))));
        }

        /// <summary>
        /// The canonical form, then its synonyms.
        /// </summary>
        private static IEnumerable<string> Forms(KeyValuePair<string, List<string>> item)
        {
            return item.Value.Prepend(item.Key).Distinct(StringComparer.OrdinalIgnoreCase);
        }

        private static HashSet<string> Words(string text)
        {
            return new HashSet<string>(_word.Matches(text.ToLowerInvariant()).Select(m => m.Value));
        }
    }
}
