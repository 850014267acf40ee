using System.Collections.Generic;

namespace Recognition.Interfaces
{
    /// <summary>
    /// Provide methods to get intents and entities of the query when querying with LUIS.
    /// </summary>
    public interface ILanguageRecognitionResponse
    {
        /// <summary>
        /// Gets the intent ranked as most relevant to the query.
        /// </summary>
        /// <returns>The intent ranked as most relevant to the query.</returns>
        string GetTopIntent();

        /// <summary>
        /// Gets intents, defined for the application, along with the score for each.
        /// </summary>
        /// <returns>Intents, defined for the application, along with the score for each.</returns>
        IReadOnlyDictionary<string, double?> GetIntents();

        /// <summary>
        /// Entities, defined for the application, recognized in the query. The results are passed in as a dictionary where the entity name is the key. The value of an entity is an object that has a value for each entity type.
        /// </summary>
        /// <returns>Entities, defined for the application, recognized in the query.</returns>
        IReadOnlyDictionary<string, IReadOnlyList<EntityInfo>> GetEntities();
    }
}
