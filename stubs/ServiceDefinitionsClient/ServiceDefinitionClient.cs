// Stand-in for the key-service client's ServiceDefinitionClient (ServiceDefinitionsClient): asks
// the key service over HTTP. The address of each environment is a setting in
// ServiceDefinitionsClient.json beside this assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServiceDefinitionsClient
{
    public class ServiceDefinitionClient
    {
        public enum Environment
        {
            Production,
            Staging
        }

        private readonly Uri _address;

        private ServiceDefinitionClient(Uri address)
        {
            _address = address;
        }

        public static ServiceDefinitionClient CreateClient(Environment environment)
        {
            string settingsFile = Path.Combine(Path.GetDirectoryName(typeof(ServiceDefinitionClient).Assembly.Location), "ServiceDefinitionsClient.json");
            JObject settings = JObject.Parse(File.ReadAllText(settingsFile));
            return new ServiceDefinitionClient(new Uri((string)settings[environment.ToString()]));
        }

        /// <summary>
        /// The voice assistant's services for the product, language and version. A refused
        /// connection or a failing status throws HttpRequestException.
        /// </summary>
        public List<ServiceDefinition> VoiceAssistServices(string product, string language, string major, string minor)
        {
            string query = "voiceassist/services?product=" + Uri.EscapeDataString(product) + "&language=" + Uri.EscapeDataString(language)
                + "&major=" + Uri.EscapeDataString(major) + "&minor=" + Uri.EscapeDataString(minor);
            using (HttpClient http = new HttpClient())
            {
                string json = http.GetStringAsync(new Uri(_address, query)).ConfigureAwait(false).GetAwaiter().GetResult();
                return JsonConvert.DeserializeObject<List<ServiceDefinition>>(json);
            }
        }
    }
}
