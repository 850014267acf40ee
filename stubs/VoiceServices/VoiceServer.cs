// Stand-in for the cloud key service and LUIS service: answers service definitions from
// services.json and slot predictions from the app models in luis-apps.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServiceDefinitionsClient;

namespace VoiceServices
{
    public sealed class VoiceServer : IDisposable
    {
        static readonly Regex _predictPath = new Regex(@"^/luis/prediction/v3\.0/apps/([^/]+)/slots/(production|staging)/predict$", RegexOptions.IgnoreCase);

        private readonly HttpListener _listener = new HttpListener();
        private readonly List<ServiceDefinition> _definitions;
        private readonly Dictionary<Guid, LuisApp> _apps;

        public VoiceServer(int port, string dataFolder)
        {
            Address = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Address);
            _definitions = JsonConvert.DeserializeObject<List<ServiceDefinition>>(File.ReadAllText(Path.Combine(dataFolder, "services.json")));
            _apps = JsonConvert.DeserializeObject<Dictionary<Guid, LuisApp>>(File.ReadAllText(Path.Combine(dataFolder, "luis-apps.json")));
        }

        public string Address { get; }

        public void Start()
        {
            _listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            JToken answer;
            int status;
            try
            {
                status = Answer(request, out answer);
            }
            catch (Exception ex)
            {
                status = 400;
                answer = Error(status, ex.Message);
            }
            Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.Url.PathAndQuery, status);
            byte[] body = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private int Answer(HttpListenerRequest request, out JToken answer)
        {
            Match predict = _predictPath.Match(request.Url.AbsolutePath);
            if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/voiceassist/services")
            {
                answer = Services(request.QueryString["product"], request.QueryString["language"],
                    new Version(Int32.Parse(request.QueryString["major"]), Int32.Parse(request.QueryString["minor"])));
                return 200;
            }
            // Only POST is answered here; the LUIS v3 prediction endpoint also takes GET with the
            // query in the query string, which this stub answers with 404.
            if (request.HttpMethod != "POST" || !predict.Success)
            {
                answer = Error(404, "Not found.");
                return 404;
            }
            Guid appId;
            LuisApp app;
            if (!Guid.TryParse(predict.Groups[1].Value, out appId) || !_apps.TryGetValue(appId, out app))
            {
                answer = Error(404, "The application was not found.");
                return 404;
            }
            // The key is read only from this header; LUIS also accepts it as a subscription-key
            // query parameter, which this stub rejects with 401.
            if (request.Headers["Ocp-Apim-Subscription-Key"] != app.Key)
            {
                answer = Error(401, "Access denied due to invalid subscription key.");
                return 401;
            }
            JObject body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = JObject.Parse(reader.ReadToEnd());
            }
            string query = (string)body["query"] ?? throw new ArgumentException("The query is missing.");
            answer = new JObject(
                new JProperty("query", query),
                new JProperty("prediction", app.Predict(query, request.QueryString["verbose"] == "true", request.QueryString["show-all-intents"] == "true")));
            return 200;
        }

        /// <summary>
        /// For each service, the definition of the product and language with the highest version
        /// not above the one asked for. A LUIS definition without an address gets this server's.
        /// </summary>
        private JArray Services(string product, string language, Version version)
        {
            IEnumerable<ServiceDefinition> matching = _definitions
                .Where(d => d.ProductsSupported.Split(',').Any(p => p.Trim().Equals(product, StringComparison.OrdinalIgnoreCase)))
                .Where(d => d.Language == "*" || d.Language.Equals(language, StringComparison.OrdinalIgnoreCase))
                .Where(d => Version.Parse(d.Version) <= version)
                .GroupBy(d => d.ServiceName)
                .Select(g => g.OrderByDescending(d => Version.Parse(d.Version)).First());
            JArray services = JArray.FromObject(matching);
            foreach (JObject service in services)
            {
                if ((string)service["ServiceName"] == "LuisService" && String.IsNullOrEmpty((string)service["EndPoint"]))
                {
                    service["EndPoint"] = Address.TrimEnd('/');
                }
            }
            return services;
        }

        private static JObject Error(int code, string message)
        {
            return new JObject(new JProperty("error", new JObject(new JProperty("code", code.ToString()), new JProperty("message", message))));
        }
    }
}
