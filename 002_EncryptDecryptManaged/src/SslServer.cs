/*
 * Server side of the same framed channel. Connect listens on every local interface for one
 * incoming client within a timeout, then stops listening and keeps that client. Encrypt either
 * takes a certificate from the caller or first asks the native library for a new self-signed
 * certificate made with random store, subject and password strings. It loads that certificate and
 * runs the server handshake over the accepted connection. As on the client, Encrypt returns
 * E_NOT_CONNECTED until Connect or Attach has supplied a connection.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace EncryptDecryptManaged
{
    public class SslServer : SslStreamEncryption, IDisposable
    {
        /// <summary>
        /// Number of random bytes behind each generated string; RandomString and RandomBase64String
        /// show the resulting lengths.
        /// </summary>
        private const int RandomDataLength = 64;

        public uint Connect(int port, int timeout)
        {
            if (Connected)
            {
                return SslStreamEncryptionErrors.E_ALREADY_CONNECTED;
            }

            // IPAddress.Any lets the client arrive on any local interface.
            TcpListener listener = new TcpListener(IPAddress.Any, port);

            try
            {
                listener.Start();
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_TCP_SERVER_START_EXCEPTION;
            }

            CancellationTokenSource cancellationToken = null;

            try
            {
                // The cancel action stops the listener, which makes a blocked AcceptTcpClient
                // throw, so the task ends when Cancel runs on timeout or on Disconnect.
                cancellationToken = this.CreateCancelToken(() => { listener.Stop(); });
            }
            catch (Exception e)
            {
                this.Cancel();
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_TCP_SERVER_CREATE_CANCELLATION_EXCEPTION;
            }

            Task<TcpClient> accept = null;

            try
            {
                accept = new Task<TcpClient>(() => listener.AcceptTcpClient(), cancellationToken.Token);
            }
            catch (Exception e)
            {
                this.Cancel();
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_TCP_SERVER_CREATE_TASK_EXCEPTION;
            }

            try
            {
                accept.Start();
            }
            catch (Exception e)
            {
                this.Cancel();
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_TCP_SERVER_START_TASK_EXCEPTION;
            }

            try
            {
                // A timeout cancels and stops the listener; an accept that throws surfaces here as
                // the wait exception.
                if (!accept.Wait(timeout))
                {
                    this.Cancel();
                    return SslStreamEncryptionErrors.E_TCP_SERVER_ACCEPT_TIMEOUT;
                }
            }
            catch (Exception e)
            {
                this.Cancel();
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_TCP_SERVER_ACCEPT_WAIT_EXCEPTION;
            }

            try
            {
                // Connect accepts only one client, so the listener is stopped as soon as that
                // client has been handed over.
                listener.Stop();
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_TCP_SERVER_STOP_EXCEPTION;
            }

            lock (m_connectionLock)
            {
                this.m_connection = accept.Result;
                // Zero-second linger matches the client: closing resets the connection instead of
                // draining it.
                this.m_connection.LingerState = new LingerOption(true, 0);
            }

            return SslStreamEncryptionErrors.S_OK;
        }

        public uint Encrypt(EncryptionProtocol protocol)
        {
            if (Encrypted)
            {
                return SslStreamEncryptionErrors.E_ALREADY_CONNECTED;
            }

            if (!Connected)
            {
                return SslStreamEncryptionErrors.E_NOT_CONNECTED;
            }

            // Fresh random values are made on every call; the password is needed again below to
            // load the returned bytes.
            string keyStoreName = RandomString();
            string subjectName = RandomString();
            string password = RandomBase64String();

            IntPtr certificateData = IntPtr.Zero;
            uint size = 0;

            uint result = Native.CreateSelfSignedCertificate(keyStoreName, subjectName, password, out certificateData, out size);

            // On a native failure the hex result is appended to LastError, while the code returned
            // is the generic creation failure.
            if (result.FAILED())
            {
                this.HandleError(result);
                return SslStreamEncryptionErrors.E_CERTIFICATE_CREATION_FAILED;
            }

            byte[] certificateBytes = new byte[size];

            Marshal.Copy(certificateData, certificateBytes, 0, (int)size);

            // The native buffer is overwritten with zeros before release and is freed with
            // FreeCoTaskMem, so the native side must have allocated it with the COM task
            // allocator.
            for (int i = 0; i < size; i++)
            {
                Marshal.WriteByte(certificateData, i, 0);
            }

            Marshal.FreeCoTaskMem(certificateData);
            certificateData = IntPtr.Zero;

            // The bytes are loaded with the same random password that was passed to the native
            // call; an exception from loading propagates to the caller instead of becoming an
            // error code.
            X509Certificate certificate = new X509Certificate2(certificateBytes, password);

            return Encrypt(certificate, protocol);

        }

        public uint Encrypt(X509Certificate certificate, EncryptionProtocol protocol)
        {
            if (Encrypted)
            {
                return SslStreamEncryptionErrors.E_ALREADY_CONNECTED;
            }

            if (!Connected)
            {
                return SslStreamEncryptionErrors.E_NOT_CONNECTED;
            }

            SslProtocols sslProtocol;
            if (!this.ConvertProtocol(protocol, out sslProtocol))
            {
                return SslStreamEncryptionErrors.E_UNSUPPORTED_PROTOCOL;
            }

            SslStream ssl = null;

            try
            {
                // No validation callback is passed. leaveInnerStreamOpen is true, which leaves the
                // network stream for DisconnectSsl to close.
                ssl = new SslStream(this.Connection, true, null, null, EncryptionPolicy.RequireEncryption);
                ssl.ReadTimeout = -1;
                ssl.WriteTimeout = -1;
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_SSL_STREAM_CREATION_FAILED;
            }

            try
            {
                // false means no client certificate is requested, and true turns on revocation
                // checking.
                ssl.AuthenticateAsServer(certificate, false, sslProtocol, true);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                this.DisconnectSsl(ssl);
                return SslStreamEncryptionErrors.E_SSL_AUTHENTICATION_FAILED;
            }

            // Clears errors left by earlier failed attempts once the handshake succeeds.
            this.ClearError();

            lock (m_connectionLock)
            {
                this.m_ssl = ssl;
            }

            return SslStreamEncryptionErrors.S_OK;
        }

        /// <summary>
        /// Hex-encodes 64 random bytes with the unpadded X format, so each byte adds one or two
        /// characters: 0x0A gives A and 0xFF gives FF. The result is therefore 64 to 128 characters
        /// long. ret starts null, and concatenation treats that as empty.
        /// </summary>
        private string RandomString()
        {
#pragma warning disable CA5394
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                string ret = null;

                byte[] randomData = new byte[RandomDataLength];
                rng.GetBytes(randomData);

                foreach (byte b in randomData)
                {
                    ret += b.ToString("X");
                }

                return ret;
            }
#pragma warning restore CA5394
        }

        /// <summary>
        /// 64 random bytes encode to an 88-character Base64 string that ends in two padding
        /// characters.
        /// </summary>
        private string RandomBase64String()
        {
#pragma warning disable CA5394
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                byte[] randomData = new byte[RandomDataLength];
                rng.GetBytes(randomData);
                return Convert.ToBase64String(randomData);
            }
#pragma warning restore CA5394
        }
    }
}
