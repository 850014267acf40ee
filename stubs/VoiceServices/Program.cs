// Stand-in for the cloud key service and LUIS service: starts both on 127.0.0.1 at the port
// given on the command line, with the data files beside this program.
using System;
using System.Threading;

namespace VoiceServices
{
    class Program
    {
        static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !Int32.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: VoiceServices PORT");
                return 2;
            }
            using (VoiceServer server = new VoiceServer(port, AppContext.BaseDirectory))
            {
                server.Start();
                Console.WriteLine("Key service and LUIS listening at " + server.Address + " (Ctrl+C stops)");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
