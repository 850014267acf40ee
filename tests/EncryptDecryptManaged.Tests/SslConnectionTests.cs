/*
 * Checks the result codes of an SslServer and SslClient joined over loopback TCP as the connection
 * is made, secured with TLS 1.2, used and closed. xUnit builds a new instance for each test, so
 * each test gets a fresh pair, disposed in Dispose. Connect and Encrypt pair the two ends'
 * blocking calls, with the server's half on its own thread. The order needed is Connect or Attach,
 * then Encrypt, then Write and Read.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static EncryptDecryptManaged.SslStreamEncryption;
using static EncryptDecryptManaged.SslStreamEncryptionErrors;

namespace EncryptDecryptManaged.Tests
{
    public class SslConnectionTests : IDisposable
    {
        const string Host = "localhost";
        const int Timeout = 10000;

        readonly SslServer server = new SslServer();
        readonly SslClient client = new SslClient();

        public void Dispose()
        {
            client.Dispose();
            server.Dispose();
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener stops at once, so only the
            // number is passed on.
            TcpListener listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The server's side runs on its own thread: blocking waits on the few pool threads would slow each step.
        static Task<uint> OnOwnThread(Func<uint> step) => Task.Factory.StartNew(step, TaskCreationOptions.LongRunning);

        static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text);

        void Connect()
        {
            int port = FreePort();
            Task<uint> accept = OnOwnThread(() => server.Connect(port, Timeout));
            uint result;
            // The server listens once its task runs: until then the client is refused.
            for (int attempt = 0; (result = client.Connect(Host, port, Timeout)) == E_TCP_CLIENT_CONNECT_WAIT_EXCEPTION && attempt < 100; attempt++)
            {
                // Connect runs before the attempt check, so there are at most 101 tries with 100
                // pauses of 50 ms, about 5 seconds, and the last try's code is the one asserted.
                Thread.Sleep(50);
            }
            Assert.Equal(S_OK, result);
            Assert.Equal(S_OK, accept.Result);
        }

        uint Encrypt(bool validateCertificate = false)
        {
            Task<uint> secure = OnOwnThread(() => server.Encrypt(EncryptionProtocol.Tls12));
            uint result = client.Encrypt(EncryptionProtocol.Tls12, validateCertificate);
            // Only the client's code is returned; the wait just gives the server time to finish
            // its half of the handshake.
            secure.Wait(Timeout);
            return result;
        }

        [Fact]
        public void ConnectJoinsTheTwoEndsAndASecondConnectIsRefused()
        {
            Connect();

            Assert.True(server.Connected && client.Connected);
            // The ports cross, so the two objects are the two ends of one connection.
            Assert.Equal(server.LocalEndPoint.Port, client.RemoteEndPoint.Port);
            Assert.Equal(client.LocalEndPoint.Port, server.RemoteEndPoint.Port);
            // Connecting either end again, even to the same port, gives E_ALREADY_CONNECTED.
            Assert.Equal(E_ALREADY_CONNECTED, client.Connect(Host, client.RemoteEndPoint.Port, Timeout));
            Assert.Equal(E_ALREADY_CONNECTED, server.Connect(server.LocalEndPoint.Port, Timeout));
        }

        [Fact]
        public void EachEndFailsWithItsOwnCodeWhenThePeerIsMissing()
        {
            int port = FreePort();

            Assert.Equal(E_TCP_SERVER_ACCEPT_TIMEOUT, server.Connect(port, 200));
            Assert.False(server.Connected);

            // The port no longer listens, so this is the refusal that Connect's retry loop waits
            // past.
            uint result = client.Connect(Host, port, Timeout);
            Assert.Equal(E_TCP_CLIENT_CONNECT_WAIT_EXCEPTION, result);
            Assert.True(result.FAILED());
            Assert.False(S_OK.FAILED());
            Assert.True(client.LastErrorCode.FAILED());
            Assert.Contains("refused", client.LastError);
            Assert.False(client.Connected);
        }

        [Fact]
        public void EncryptWithTheServersOwnCertificateCarriesMessagesBothWaysWhole()
        {
            Connect();
            // Write needs Encrypt even on a live connection, unlike WriteConnection.
            Assert.Equal(E_NOT_ENCRYPTED, server.Write(Bytes("too early")));

            Assert.Equal(S_OK, Encrypt());
            Assert.True(server.Encrypted && client.Encrypted);
            // With validation off, the client records Passed even for the certificate that a
            // validating client rejects with ChainErrors.
            Assert.Equal(SslClient.CertificateValidationResult.Passed, client.CertificateValidation);

            // 200 KiB of i*7 truncated to a byte (i = 37 gives 259, kept as 3), well above one TLS
            // record, so Read must join many records into one message.
            byte[] large = Enumerable.Range(0, 200 * 1024).Select(i => (byte)(i * 7)).ToArray();
            byte[] data;
            // All three messages are written before any Read, so each Read must return exactly one
            // message, in order, neither merged with the next nor cut short.
            Assert.Equal(S_OK, client.Write(Bytes("first")));
            Assert.Equal(S_OK, client.Write(large));
            Assert.Equal(S_OK, server.Write(Bytes("reply")));
            Assert.Equal(S_OK, server.Read(out data));
            Assert.Equal("first", Encoding.UTF8.GetString(data));
            Assert.Equal(S_OK, server.Read(out data));
            Assert.Equal(large, data);
            Assert.Equal(S_OK, client.Read(out data));
            Assert.Equal("reply", Encoding.UTF8.GetString(data));
            Assert.Equal(E_EMPTY_BUFFER, client.Write(new byte[0]));
            Assert.Equal(E_EMPTY_BUFFER, client.Write(null));
            // A second Encrypt reuses E_ALREADY_CONNECTED.
            Assert.Equal(E_ALREADY_CONNECTED, client.Encrypt(EncryptionProtocol.Tls12, false));
        }

        [Fact]
        public void AValidatingClientRefusesTheSelfSignedCertificate()
        {
            Connect();

            // The server's certificate fails chain validation, so the handshake fails on the
            // client and the client stays unencrypted.
            Assert.Equal(E_SSL_AUTHENTICATION_FAILED, Encrypt(validateCertificate: true));
            Assert.Equal(SslClient.CertificateValidationResult.ChainErrors, client.CertificateValidation);
            Assert.False(client.Encrypted);
            Assert.Contains("AuthenticationException", client.LastError);
        }

        [Fact]
        public void AValidatingClientRefusesATrustedCertificateForAnotherHost()
        {
            // A certificate for another name, valid from a day ago to a day ahead.
            using (RSA key = RSA.Create(2048))
            using (X509Certificate2 created = new CertificateRequest("CN=OtherHost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
            using (X509Certificate2 certificate = new X509Certificate2(created.Export(X509ContentType.Pfx)))
            using (X509Store root = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                root.Open(OpenFlags.ReadWrite);
                // Trusting it leaves its name, OtherHost rather than localhost, as the only
                // failure, reported as PolicyErrors; finally removes it again even when an assert
                // fails.
                root.Add(created);
                try
                {
                    Connect();
                    Task<uint> secure = OnOwnThread(() => server.Encrypt(certificate, EncryptionProtocol.Tls12));

                    Assert.Equal(E_SSL_AUTHENTICATION_FAILED, client.Encrypt(EncryptionProtocol.Tls12, true));
                    secure.Wait(Timeout);
                    Assert.Equal(SslClient.CertificateValidationResult.PolicyErrors, client.CertificateValidation);
                }
                finally
                {
                    root.Remove(created);
                }
            }
        }

        [Fact]
        public void PlainMessagesUseTheSameFramingBeforeEncryption()
        {
            Connect();
            byte[] large = Enumerable.Range(0, 100 * 1024).Select(i => (byte)i).ToArray();
            byte[] data;

            // The unencrypted calls keep the same one-message-per-call framing as Write and Read,
            // for large messages as well.
            Assert.Equal(S_OK, server.WriteConnection(large));
            Assert.Equal(S_OK, server.WriteConnection(Bytes("second")));
            Assert.Equal(S_OK, client.WriteConnection(Bytes("back")));
            Assert.Equal(S_OK, client.ReadConnection(out data));
            Assert.Equal(large, data);
            Assert.Equal(S_OK, client.ReadConnection(out data));
            Assert.Equal("second", Encoding.UTF8.GetString(data));
            Assert.Equal(S_OK, server.ReadConnection(out data));
            Assert.Equal("back", Encoding.UTF8.GetString(data));
            Assert.Equal(E_EMPTY_BUFFER, server.WriteConnection(new byte[0]));
        }

        [Fact]
        public void ALengthHeaderArrivingInTwoPartsIsReadWhole()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task<TcpClient> accept = listener.AcceptTcpClientAsync();
            // A raw socket plays the far end; NoDelay sends each small write at once instead of
            // holding it back.
            TcpClient peer = new TcpClient(Host, ((IPEndPoint)listener.LocalEndpoint).Port) { NoDelay = true };
            Assert.Equal(S_OK, client.Attach(accept.Result));
            listener.Stop();

            // The frame is a 4-byte length from BitConverter, in the machine's byte order,
            // followed by the 5 text bytes.
            byte[] message = BitConverter.GetBytes(5).Concat(Bytes("hello")).ToArray();
            byte[] data = null;
            // Only 2 of the 4 length bytes go first, and the pause lets ReadConnection see them
            // alone, so it must keep reading until the length is whole.
            peer.GetStream().Write(message, 0, 2);
            Task<uint> read = OnOwnThread(() => client.ReadConnection(out data));
            Thread.Sleep(200);
            peer.GetStream().Write(message, 2, message.Length - 2);

            Assert.Equal(S_OK, read.Result);
            Assert.Equal("hello", Encoding.UTF8.GetString(data));
            peer.Close();
        }

        [Fact]
        public void AttachTakesAConnectedClientOnlyOnce()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task<TcpClient> accept = listener.AcceptTcpClientAsync();
            TcpClient connection = new TcpClient(Host, ((IPEndPoint)listener.LocalEndpoint).Port);
            TcpClient accepted = accept.Result;
            listener.Stop();

            // Attach refuses null and an unconnected TcpClient with separate codes, and an end
            // that is already attached refuses a further connection.
            Assert.Equal(E_NO_CONNECTION_SUPPLIED, client.Attach(null));
            Assert.Equal(E_SUPPLIED_CONNECTION_NOT_CONNECTED, client.Attach(new TcpClient()));
            Assert.Equal(S_OK, client.Attach(connection));
            Assert.Equal(S_OK, server.Attach(accepted));
            Assert.Equal(E_ALREADY_CONNECTED, server.Attach(connection));

            Assert.Equal(S_OK, Encrypt());
            byte[] data;
            Assert.Equal(S_OK, server.Write(Bytes("attached")));
            Assert.Equal(S_OK, client.Read(out data));
            Assert.Equal("attached", Encoding.UTF8.GetString(data));
        }

        [Fact]
        public void DisconnectEndsBothSidesUseOfTheConnection()
        {
            byte[] data;
            Assert.Equal(E_NOT_CONNECTED, server.Read(out data));

            Connect();
            Assert.Equal(S_OK, Encrypt());
            Task<uint> read = OnOwnThread(() => server.Read(out data));
            // The pause lets the server's Read start waiting, so the disconnect ends a Read in
            // progress with E_PEER_DISCONNECT.
            Thread.Sleep(100);
            client.Disconnect();

            Assert.False(client.Connected || client.Encrypted);
            Assert.Null(client.LocalEndPoint);
            Assert.Equal(E_NOT_CONNECTED, client.Write(Bytes("gone")));
            Assert.Equal(E_PEER_DISCONNECT, read.Result);

            // The class's Dispose calls this again after the test, so a second Dispose must not
            // throw.
            server.Dispose();
            Assert.False(server.Connected || server.Encrypted);
            Assert.Equal(E_NOT_CONNECTED, server.Read(out data));
        }
    }
}
