/*
 * Runs an SslServer and an SslClient through sessions on the loopback port given as the only
 * argument. The steps cover connecting, plain and TLS 1.2 messages, disconnecting, a client that
 * validates the certificate, attaching existing TcpClients, and timeouts. A server call that waits
 * for the client runs on a pool task. The client side runs on the main thread, and the task's
 * Result is read after it. Each step prints its uint result in hex with the name of the matching
 * SslStreamEncryptionErrors constant.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static EncryptDecryptManaged.SslStreamEncryption;

namespace EncryptDecryptManaged.Example
{
    class Program
    {
        const string Host = "localhost";
        const int Timeout = 5000;

        static int Main(string[] args)
        {
            int port;
            // Exactly one argument that parses as an int is accepted; anything else prints the
            // usage and returns 2.
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: EncryptDecryptManaged.Example <port>");
                return 2;
            }

            byte[] data;
            using (SslServer server = new SslServer())
            using (SslClient client = new SslClient())
            {
                Console.WriteLine("Connect");
                // The server's Connect waits for a client, so it runs on a task while the main
                // thread connects the client.
                Task<uint> accept = Task.Run(() => server.Connect(port, Timeout));
                Show("client Connect", ConnectWhenListening(client, port));
                Show("server Connect", accept.Result);
                // This shows what a second Connect returns on a client that is already connected.
                Show("client Connect again", client.Connect(Host, port, Timeout));
                Console.WriteLine($"   server {server.LocalEndPoint} <-> {server.RemoteEndPoint} client");

                Console.WriteLine("Plain messages");
                Show("client WriteConnection", client.WriteConnection(Encoding.UTF8.GetBytes("hello in plain text")));
                Show("server ReadConnection", server.ReadConnection(out data), data);
                Show("server Read before Encrypt", server.Read(out data));

                Console.WriteLine("Secure the connection");
                // The TLS handshake needs both sides at once, so the server's Encrypt runs on a
                // task.
                Task<uint> secure = Task.Run(() => server.Encrypt(EncryptionProtocol.Tls12));
                // With false, the client accepts the server's certificate, which the validating
                // client further down refuses as self-signed.
                Show("client Encrypt(Tls12, validateCertificate: false)", client.Encrypt(EncryptionProtocol.Tls12, false));
                Show("server Encrypt(Tls12) with a CryptoExtension certificate", secure.Result);
                Console.WriteLine($"   client CertificateValidation: {client.CertificateValidation}");

                Console.WriteLine("Encrypted messages");
                Show("client Write", client.Write(Encoding.UTF8.GetBytes("hello over TLS")));
                Show("server Read", server.Read(out data), data);
                // This builds 100 × 1024 = 102400 bytes whose values wrap through 0–255, because
                // (byte)256 is 0.
                byte[] large = Enumerable.Range(0, 100 * 1024).Select(i => (byte)i).ToArray();
                Show("server Write 100 KiB", server.Write(large));
                Show("client Read", client.Read(out data), data);
                // The null check keeps SequenceEqual from throwing when data stayed null.
                Console.WriteLine($"   the 100 KiB arrived whole: {data != null && data.SequenceEqual(large)}");
                Show("client Write empty buffer", client.Write(new byte[0]));

                Console.WriteLine("Disconnect");
                client.Disconnect();
                Console.WriteLine($"   client Connected: {client.Connected}, Encrypted: {client.Encrypted}");
                Show("server Read after the client left", server.Read(out data));
                server.Dispose();
                Show("server Read after Dispose", server.Read(out data));

                Console.WriteLine("A validating client refuses the self-signed certificate");
                // A new session starts on the same objects, and the client again retries until the
                // server listens.
                accept = Task.Run(() => server.Connect(port, Timeout));
                Show("client Connect", ConnectWhenListening(client, port));
                Show("server Connect", accept.Result);
                secure = Task.Run(() => server.Encrypt(EncryptionProtocol.Tls12));
                Show("client Encrypt(Tls12, validateCertificate: true)", client.Encrypt(EncryptionProtocol.Tls12, true));
                Show("server Encrypt(Tls12)", secure.Result);
                Console.WriteLine($"   client CertificateValidation: {client.CertificateValidation}");
                // Only the text before the first '\n' of LastError is printed.
                Console.WriteLine($"   client LastError: {client.LastError.Split('\n')[0]}");
                server.Disconnect();
                client.Disconnect();

                Console.WriteLine("Attach");
                // A plain TcpListener accepts the connection that the TcpClient below opens, so
                // the server side gets a connected socket to attach.
                TcpListener listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                Task<TcpClient> accepted = listener.AcceptTcpClientAsync();
                TcpClient connection = new TcpClient(Host, port);
                // These show what Attach returns for null and for a TcpClient that never
                // connected.
                Show("server Attach(null)", server.Attach(null));
                Show("server Attach(not connected)", server.Attach(new TcpClient()));
                Show("server Attach", server.Attach(accepted.Result));
                // The server already holds the accepted socket, so this shows the result of
                // attaching a second connection; the client then attaches that connection's own
                // end.
                Show("server Attach again", server.Attach(connection));
                Show("client Attach", client.Attach(connection));
                // Stopping the listener closes only the listening socket; the two attached
                // connections stay open for the handshake below.
                listener.Stop();
                secure = Task.Run(() => server.Encrypt(EncryptionProtocol.Tls12));
                Show("client Encrypt", client.Encrypt(EncryptionProtocol.Tls12, false));
                Show("server Encrypt", secure.Result);
                Show("server Write", server.Write(Encoding.UTF8.GetBytes("hello over an attached connection")));
                Show("client Read", client.Read(out data), data);
                server.Disconnect();
                client.Disconnect();

                Console.WriteLine("Timeouts");
                // No client connects within 1000 ms, so this shows the server's timeout result.
                Show("server Connect with no client (1 s)", server.Connect(port, 1000));
                // Nothing listens on the port now, so the client's Connect fails and FAILED()
                // reports it.
                Show("client Connect with no server", client.Connect(Host, port, Timeout));
                Console.WriteLine($"   FAILED: {client.LastErrorCode.FAILED()}, LastErrorCode: {client.LastErrorCode:X8}");
            }

            return 0;
        }

        /// <summary>
        /// Retries only while Connect returns E_TCP_CLIENT_CONNECT_WAIT_EXCEPTION, with 50 ms
        /// sleeps. Counting the loop through, that is at most 101 calls and 100 sleeps; any other
        /// result returns at once.
        /// </summary>
        static uint ConnectWhenListening(SslClient client, int port)
        {
            uint result;
            // The server listens once its task runs: until then the client is refused.
            for (int attempt = 0; (result = client.Connect(Host, port, Timeout)) == SslStreamEncryptionErrors.E_TCP_CLIENT_CONNECT_WAIT_EXCEPTION && attempt < 100; attempt++)
            {
                Thread.Sleep(50);
            }
            return result;
        }

        static void Show(string step, uint result, byte[] data = null)
        {
            // Finds the first public static field of SslStreamEncryptionErrors whose value equals
            // result; when none matches, the name is null and prints as empty.
            string name = typeof(SslStreamEncryptionErrors).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => (uint)f.GetValue(null) == result)?.Name;
            Console.WriteLine($"   {step}: {result:X8} {name}");

            // Data is printed only when it is given and the step did not fail: over 64 bytes only
            // its length, otherwise its UTF-8 text.
            if (data != null && !result.FAILED())
            {
                Console.WriteLine(data.Length > 64 ? $"      received {data.Length} bytes" : $"      received \"{Encoding.UTF8.GetString(data)}\"");
            }
        }
    }
}
