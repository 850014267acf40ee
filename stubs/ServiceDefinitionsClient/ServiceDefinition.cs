// Stand-in for the key-service client's ServiceDefinition (ServiceDefinitionsClient): one service
// as the key service describes it.
namespace ServiceDefinitionsClient
{
    public class ServiceDefinition
    {
        public string ServiceName { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The products served, separated by commas.
        /// </summary>
        public string ProductsSupported { get; set; }

        /// <summary>
        /// The language served, or * for every language.
        /// </summary>
        public string Language { get; set; }

        public string EndPointName { get; set; }

        public string EndPoint { get; set; }

        public string AppId { get; set; }

        public string Region { get; set; }

        public string ServiceKey { get; set; }

        /// <summary>
        /// The lowest product version served, as major.minor.
        /// </summary>
        public string Version { get; set; }
    }
}
