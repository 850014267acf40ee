/*
 * Client side of a length-framed TCP channel that can be upgraded to TLS. Connect opens the TCP
 * connection on a background task bounded by a timeout. Encrypt then wraps the stored connection
 * in an SslStream and runs the client handshake. Calls must come in that order, because Encrypt
 * returns an error until Connected is true. Each failure returns a code from the error table and
 * records details through the base class, and the result of the certificate checks stays in
 * CertificateValidation for the caller to inspect after a failed handshake.
 */
namespace EncryptDecryptManaged
{
    using System;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Threading.Tasks;

    public class SslClient : SslStreamEncryption, IDisposable
    {
        /// <summary>
        /// Stays None until a handshake invokes one of the validation callbacks; Encrypt never
        /// resets it, so it reflects the last callback that ran.
        /// </summary>
        public CertificateValidationResult CertificateValidation { get; private set; }

        public uint Connect(string host, int port, int timeout)
        {
            if (Connected)
            {
                return SslStreamEncryptionErrors.E_ALREADY_CONNECTED;
            }

            TcpClient connection = new TcpClient();
            // Linger enabled with zero seconds makes Close reset the socket at once instead of
            // waiting for unsent data to drain.
            connection.LingerState = new LingerOption(true, 0);
            CancellationTokenSource cancellationToken = null;

            try
            {
                // The registered action closes this TcpClient, so a Cancel on timeout unblocks the
                // Connect running on the task; the source is stored in the base class, so
                // Disconnect can fire it too.
                cancellationToken = this.CreateCancelToken(() => { connection.Close(); });
            }
            catch (Exception e)
            {
                this.Cancel();
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_TCP_CLIENT_CREATE_CANCELLATION_EXCEPTION;
            }

            Task connect = null;

            try
            {
                // The task is created here and started separately, so a failure to construct it
                // and a failure to schedule it map to distinct error codes.
                connect = new Task(() => connection.Connect(host, port), cancellationToken.Token);
            }
            catch (Exception e)
            {
                this.Cancel();
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_TCP_CLIENT_CREATE_TASK_EXCEPTION;
            }

            try
            {
                connect.Start();
            }
            catch (Exception e)
            {
                this.Cancel();
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_TCP_CLIENT_START_TASK_EXCEPTION;
            }

            try
            {
                // timeout is in milliseconds, and -1 waits forever; a connect that fails, such as
                // a refused one, surfaces from Wait as an exception and takes the catch path
                // rather than the timeout path.
                if (!connect.Wait(timeout))
                {
                    this.Cancel();
                    return SslStreamEncryptionErrors.E_TCP_CLIENT_CONNECT_TIMEOUT;
                }
            }
            catch (Exception e)
            {
                this.Cancel();
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_TCP_CLIENT_CONNECT_WAIT_EXCEPTION;
            }

            // The connection is published only after the connect has completed, so Connected stays
            // false on each failure path above.
            lock (m_connectionLock)
            {
                this.m_connection = connection;
            }

            return SslStreamEncryptionErrors.S_OK;
        }

        /// <summary>
        /// Picks either the strict callback or the accept-everything callback and defers to the
        /// callback overload, which repeats the state checks.
        /// </summary>
        public uint Encrypt(EncryptionProtocol protocol, bool validateCertificate)
        {
            if (Encrypted)
            {
                return SslStreamEncryptionErrors.E_ALREADY_CONNECTED;
            }

            if (!Connected)
            {
                return SslStreamEncryptionErrors.E_NOT_CONNECTED;
            }

            RemoteCertificateValidationCallback callback;

            if (validateCertificate)
            {
                callback = ValidateCertificate;
            }
            else
            {
                callback = AlwaysPassCertificate;
            }

            return Encrypt(callback, protocol);
        }

        public uint Encrypt(RemoteCertificateValidationCallback callback, EncryptionProtocol protocol)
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
                // leaveInnerStreamOpen is true, so disposing the SslStream does not close the
                // network stream; the TcpClient is closed separately on disconnect. The -1
                // timeouts make reads and writes block indefinitely.
                ssl = new SslStream(
                    this.Connection,
                    true,
                    callback,
                    null,
                    EncryptionPolicy.RequireEncryption);

                ssl.ReadTimeout = -1;
                ssl.WriteTimeout = -1;
            }
            catch (Exception e)
            {
                this.HandleException(e);
                this.DisconnectSsl(ssl);
                return SslStreamEncryptionErrors.E_SSL_STREAM_CREATION_FAILED;
            }

            try
            {
                // The fixed HostName constant is sent as the target host, so under strict
                // validation the server certificate's name is checked against it; the final true
                // turns on revocation checking.
                ssl.AuthenticateAsClient(HostName, null, sslProtocol, true);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                this.DisconnectSsl(ssl);
                return SslStreamEncryptionErrors.E_SSL_AUTHENTICATION_FAILED;
            }

            // A successful handshake wipes any error recorded by earlier failed calls.
            this.ClearError();

            lock (m_connectionLock)
            {
                this.m_ssl = ssl;
            }

            return SslStreamEncryptionErrors.S_OK;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins: first any chain element whose
        /// status is not NoError, then X509Certificate2.Verify, then the policy errors reported by
        /// SslStream. Example: a certificate whose root is not trusted fails at the chain step and
        /// is recorded as ChainErrors before Verify is reached.
        /// </summary>
        private bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (chain.ChainStatus != null)
            {
                foreach (X509ChainStatus chainStatus in chain.ChainStatus)
                {
                    if (chainStatus.Status != X509ChainStatusFlags.NoError)
                    {
                        this.CertificateValidation = CertificateValidationResult.ChainErrors;
                        return false;
                    }
                }
            }

            if (certificate is X509Certificate2 certificate2)
            {
                if (!certificate2.Verify())
                {
                    this.CertificateValidation = CertificateValidationResult.VerifyFailed;
                    return false;
                }
            }

            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                this.CertificateValidation = CertificateValidationResult.PolicyErrors;
                return false;
            }

            this.CertificateValidation = CertificateValidationResult.Passed;

            return true;
        }

        /// <summary>
        /// Accepts any server certificate and still reports Passed, so CertificateValidation cannot
        /// tell an unchecked certificate from a verified one.
        /// </summary>
        private bool AlwaysPassCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            this.CertificateValidation = CertificateValidationResult.Passed;
            return true;
        }

        public enum CertificateValidationResult
        {
            None,
            Passed,
            ChainErrors,
            VerifyFailed,
            PolicyErrors
        }
    }
}
