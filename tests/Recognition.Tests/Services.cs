using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using VoiceServices;
using Xunit;

// The gatherer is one per process and the settings files are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Recognition.Tests
{
    /// <summary>
    /// Starts the stand-in key service and LUIS on free loopback ports and points the key-service
    /// client's settings at them. Each test starts with no local settings and nothing gathered.
    /// </summary>
    static class Services
    {
        static readonly string Folder = AppContext.BaseDirectory;
        static VoiceServer _shared;

        public static VoiceServer Start()
        {
            VoiceServer server = new VoiceServer(FreePort(), Folder);
            server.Start();
            return server;
        }

        /// <summary>
        /// Production is the given server; staging is a port nothing listens on.
        /// </summary>
        public static void Use(VoiceServer server)
        {
            File.WriteAllText(Path.Combine(Folder, "ServiceDefinitionsClient.json"), new JObject(
                new JProperty("Production", server.Address),
                new JProperty("Staging", "http://127.0.0.1:" + FreePort() + "/")).ToString());
            File.Delete(Path.Combine(Folder, "VoiceAssistantSettings.json"));
            ServiceDefinitionsGatherer.Instance.Clear();
        }

        public static VoiceServer Reset()
        {
            Use(_shared = _shared ?? Start());
            return _shared;
        }

        public static void Settings(string json)
        {
            File.WriteAllText(Path.Combine(Folder, "VoiceAssistantSettings.json"), json.Replace('\'', '"'));
        }

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
