using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;

namespace IxvaDor.Tests
{
    /// <summary>
    /// Gives the tests their own mono registry and an explorer.exe on PATH that records its argument.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string ExplorerRecord;

        static TestEnvironment()
        {
            // One folder, emptied at each run: the test host is ended before its own clean-up runs.
            string folder = Path.Combine(Path.GetTempPath(), "IxvaDor.Tests");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            // Mono reads MONO_REGISTRY_PATH once, at the first registry access.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));

            ExplorerRecord = Path.Combine(folder, "explorer.txt");
            string explorer = Path.Combine(folder, "explorer.exe");
            File.WriteAllText(explorer, "#!/bin/sh\necho \"$1\" >> '" + ExplorerRecord + "'\n");
            Process.Start("chmod", "+x \"" + explorer + "\"").WaitForExit();
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>Sets or, given null, removes the IxvaDor URL override.</summary>
        public static void SetUrlOverride(string url)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\NordaVo\UrlOverrides"))
            {
                if (url == null)
                    key.DeleteValue("IxvaDor", false);
                else
                    key.SetValue("IxvaDor", url);
            }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
