/*
 * Shared state and message framing for both ends of the channel. One TcpClient and, after a
 * handshake, one SslStream are held under a single lock. Subclasses fill them through Connect and
 * Encrypt, or Attach can adopt an existing connection instead. Read and Write exchange messages as
 * a 4-byte length followed by the payload over the TLS stream, and ReadConnection and
 * WriteConnection use the same format on the raw network stream. Public operations return error
 * codes and record exception text and codes under a separate lock, and Disconnect, which Dispose
 * also runs, cancels pending work, closes the socket and disposes the TLS stream.
 */
namespace EncryptDecryptManaged
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Authentication;
    using System.Threading;

    public abstract class SslStreamEncryption : IDisposable
    {
        /// <summary>
        /// ConvertProtocol accepts only this member, so any new value also needs a mapping there,
        /// or Encrypt returns E_UNSUPPORTED_PROTOCOL.
        /// </summary>
        public enum EncryptionProtocol
        {
            Tls12
        }

        /// <summary>
        /// Target host name that the client presents during its handshake.
        /// </summary>
        protected const string HostName = "SslServer";

        /// <summary>
        /// True only when a TcpClient is stored and still reports connected; TcpClient.Connected
        /// reflects the last socket operation, so a peer that has gone away may not show until a
        /// read or write fails.
        /// </summary>
        public bool Connected
        {
            get
            {
                lock (m_connectionLock)
                {
                    return m_connection != null && m_connection.Connected;
                }
            }
        }

        /// <summary>
        /// Tracks only whether an SslStream is stored, not whether the socket under it is still
        /// open.
        /// </summary>
        public bool Encrypted
        {
            get
            {
                lock (m_connectionLock)
                {
                    return m_ssl != null;
                }
            }
        }

        /// <summary>
        /// GetStream throws when the client is not connected; the Encrypt methods call this inside
        /// a try, so that case becomes a stream-creation error.
        /// </summary>
        protected Stream Connection
        {
            get
            {
                lock (m_connectionLock)
                {
                    return m_connection == null ? null : m_connection.GetStream();
                }
            }
        }

        public string LastError
        {
            get
            {
                lock (m_lastErrorLock)
                {
                    return this.m_lastError;
                }
            }
        }

        public uint LastErrorCode
        {
            get
            {
                lock (m_lastErrorLock)
                {
                    return this.m_lastErrorCode;
                }
            }
        }

        public IPEndPoint LocalEndPoint
        {
            get
            {
                lock (m_connectionLock)
                {
                    // Null when no connection is stored or the socket's endpoint is not an IP
                    // endpoint.
                    return this.m_connection?.Client?.LocalEndPoint as IPEndPoint;
                }
            }
        }

        public IPEndPoint RemoteEndPoint
        {
            get
            {
                lock (m_connectionLock)
                {
                    return this.m_connection?.Client?.RemoteEndPoint as IPEndPoint;
                }
            }
        }

        /// <summary>
        /// Adopts a TcpClient that is already connected instead of calling Connect. The checks run
        /// in order, so a stored live connection is reported before a null or disconnected
        /// argument. Linger settings are left as the caller set them.
        /// </summary>
        public uint Attach(TcpClient connection)
        {
            lock (m_connectionLock)
            {
                if (Connected)
                {
                    return SslStreamEncryptionErrors.E_ALREADY_CONNECTED;
                }

                if (connection == null)
                {
                    return SslStreamEncryptionErrors.E_NO_CONNECTION_SUPPLIED;
                }

                if (!connection.Connected)
                {
                    return SslStreamEncryptionErrors.E_SUPPLIED_CONNECTION_NOT_CONNECTED;
                }

                this.m_connection = connection;

                return SslStreamEncryptionErrors.S_OK;
            }
        }

        /// <summary>
        /// Cancel closes and clears the TcpClient, then DisconnectSsl disposes the stored
        /// SslStream; the lock is reentrant, so the nested locks in both helpers do not deadlock.
        /// </summary>
        public void Disconnect()
        {
            lock (m_connectionLock)
            {
                this.Cancel();
                this.DisconnectSsl();
            }
        }

        /// <summary>
        /// Reads one framed message: 4 length bytes, then exactly that many payload bytes. The
        /// stream is captured under the lock and read outside it, so a blocking read does not hold
        /// up Disconnect or other calls that take the lock.
        /// </summary>
        public uint Read(out byte[] data)
        {
            data = null;

            SslStream ssl = null;

            lock (m_connectionLock)
            {
                if (!Connected)
                {
                    return SslStreamEncryptionErrors.E_NOT_CONNECTED;
                }

                if (!Encrypted)
                {
                    return SslStreamEncryptionErrors.E_NOT_ENCRYPTED;
                }

                if (!m_ssl.CanRead)
                {
                    return SslStreamEncryptionErrors.E_CANT_READ;
                }

                ssl = this.m_ssl;
            }

            byte[] lengthBuffer = new byte[4];

            try
            {
                lengthBuffer = ReadPayload(ssl, lengthBuffer.Length);

                if (lengthBuffer == null)
                {
                    return SslStreamEncryptionErrors.E_PEER_DISCONNECT;
                }
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_READ_SIZE_FAILED;
            }

            int length = 0;

            try
            {
                // BitConverter uses the machine's byte order, so this matches the peer's Write
                // only if both share that order; for example, bytes 2C 01 00 00 read as 300 on a
                // little-endian machine.
                length = BitConverter.ToInt32(lengthBuffer, 0);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_GET_SIZE_FAILED;
            }

            // Zero and negative lengths, which Write never produces, are rejected before any
            // payload is read.
            if (length < 1)
            {
                return SslStreamEncryptionErrors.E_READ_EMPTY_PACKET;
            }

            try
            {
                data = ReadPayload(ssl, length);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_READ_FAILED;
            }

            // ReadPayload returns null when the stream ends before all the promised bytes arrive,
            // and that is reported as the peer closing.
            if (data == null)
            {
                return SslStreamEncryptionErrors.E_PEER_DISCONNECT;
            }

            return SslStreamEncryptionErrors.S_OK;
        }

        /// <summary>
        /// Sends one frame as two writes, the length and then the data; the stream is captured
        /// under the lock, so both writes run outside it.
        /// </summary>
        public uint Write(byte[] data)
        {
            if (data == null || data.Length < 1)
            {
                return SslStreamEncryptionErrors.E_EMPTY_BUFFER;
            }

            SslStream ssl = null;

            lock (m_connectionLock)
            {
                if (!Connected)
                {
                    return SslStreamEncryptionErrors.E_NOT_CONNECTED;
                }

                if (!Encrypted)
                {
                    return SslStreamEncryptionErrors.E_NOT_ENCRYPTED;
                }

                if (!m_ssl.CanWrite)
                {
                    return SslStreamEncryptionErrors.E_CANT_WRITE;
                }

                ssl = this.m_ssl;
            }

            byte[] lengthBuffer = new byte[4];

            try
            {
                // GetBytes on an int yields 4 bytes, so a 300-byte buffer gives 2C 01 00 00 on a
                // little-endian machine.
                BitConverter.GetBytes(data.Length).CopyTo(lengthBuffer, 0);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_CREATE_SIZE_FAILED;
            }

            try
            {
                ssl.Write(lengthBuffer);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_WRITE_SIZE_FAILED;
            }

            try
            {
                ssl.Write(data);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_WRITE_FAILED;
            }

            return SslStreamEncryptionErrors.S_OK;
        }

        /// <summary>
        /// Same framing as Read, but on the plain network stream and without needing a handshake,
        /// so it works before Encrypt.
        /// </summary>
        public uint ReadConnection(out byte[] data)
        {
            data = null;

            Stream stream = null;

            lock (m_connectionLock)
            {
                if (!Connected)
                {
                    return SslStreamEncryptionErrors.E_NOT_CONNECTED;
                }

                stream = this.Connection;
            }

            byte[] lengthBuffer = new byte[4];

            try
            {
                lengthBuffer = ReadPayload(stream, lengthBuffer.Length);

                if (lengthBuffer == null)
                {
                    return SslStreamEncryptionErrors.E_PEER_DISCONNECT;
                }
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_READ_SIZE_FAILED;
            }

            int length = 0;

            try
            {
                length = BitConverter.ToInt32(lengthBuffer, 0);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_GET_SIZE_FAILED;
            }

            if (length < 1)
            {
                return SslStreamEncryptionErrors.E_READ_EMPTY_PACKET;
            }

            try
            {
                data = ReadPayload(stream, length);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_READ_FAILED;
            }

            if (data == null)
            {
                return SslStreamEncryptionErrors.E_PEER_DISCONNECT;
            }

            return SslStreamEncryptionErrors.S_OK;
        }

        /// <summary>
        /// Plain-stream counterpart of Write; it does not check Encrypted.
        /// </summary>
        public uint WriteConnection(byte[] data)
        {
            if (data == null || data.Length < 1)
            {
                return SslStreamEncryptionErrors.E_EMPTY_BUFFER;
            }

            Stream stream = null;

            lock (m_connectionLock)
            {
                if (!Connected)
                {
                    return SslStreamEncryptionErrors.E_NOT_CONNECTED;
                }

                stream = this.Connection;
            }

            byte[] lengthBuffer = new byte[4];

            try
            {
                BitConverter.GetBytes(data.Length).CopyTo(lengthBuffer, 0);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_CREATE_SIZE_FAILED;
            }

            try
            {
                stream.Write(lengthBuffer, 0, lengthBuffer.Length);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_WRITE_SIZE_FAILED;
            }

            try
            {
                stream.Write(data, 0, data.Length);
            }
            catch (Exception e)
            {
                this.HandleException(e);
                return SslStreamEncryptionErrors.E_WRITE_FAILED;
            }

            return SslStreamEncryptionErrors.S_OK;
        }

        /// <summary>
        /// Only disconnects, so the object can connect again afterwards, because Connect checks
        /// only Connected.
        /// </summary>
        public void Dispose()
        {
            this.Disconnect();
        }

        /// <summary>
        /// Guards m_connection, m_ssl and m_cancellationToken; Monitor locks are reentrant, so
        /// members already holding this lock can call Connected, Encrypted and the cleanup helpers.
        /// </summary>
        protected readonly object m_connectionLock = new object();

        protected TcpClient m_connection;
        protected SslStream m_ssl;

        /// <summary>
        /// Starts empty so that HandleError can test its length without a null check.
        /// </summary>
        private string m_lastError = "";
        private readonly object m_lastErrorLock = new object();
        private uint m_lastErrorCode = 0;

        /// <summary>
        /// Source from the latest connect attempt; each CreateCancelToken call replaces it.
        /// </summary>
        private CancellationTokenSource m_cancellationToken;

        /// <summary>
        /// Disposes the SslStream, then closes the TcpClient if it still reports connected, and
        /// clears both fields.
        /// </summary>
        private void DisconnectSsl()
        {
            lock (m_connectionLock)
            {
                this.DisconnectSsl(m_ssl);
                m_ssl = null;

                if (m_connection != null)
                {
                    if (m_connection.Connected)
                    {
                        m_connection.Close();
                    }

                    m_connection = null;
                }
            }
        }

        /// <summary>
        /// Dispose errors go to LastError instead of being thrown, so the cleanup paths in Encrypt
        /// and Disconnect run to the end.
        /// </summary>
        protected void DisconnectSsl(SslStream ssl)
        {
            try
            {
                if (ssl == null)
                {
                    return;
                }

                ssl.Dispose();
            }
            catch (Exception e)
            {
                this.HandleException(e);
            }
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than requested. The chunk buffer holds
        /// at most 81920 bytes, so a 200000-byte message takes at least three reads: 81920, 81920
        /// and 36160. A zero-byte read means end of stream and yields null, dropping any partial
        /// data.
        /// </summary>
        private static byte[] ReadPayload(Stream stream, int length)
        {
            byte[] chunk = new byte[Math.Min(length, 81920)];

            using (MemoryStream payload = new MemoryStream())
            {
                int remaining = length;

                while (remaining > 0)
                {
                    int bytes = stream.Read(chunk, 0, Math.Min(chunk.Length, remaining));

                    if (bytes == 0)
                    {
                        return null;
                    }

                    payload.Write(chunk, 0, bytes);
                    remaining -= bytes;
                }

                return payload.ToArray();
            }
        }

        protected void ClearError()
        {
            lock (m_lastErrorLock)
            {
                this.m_lastError = "";
                this.m_lastErrorCode = SslStreamEncryptionErrors.S_OK;
            }
        }

        /// <summary>
        /// Replaces earlier text rather than appending to it; HResult is kept as its unsigned bit
        /// pattern, so a negative HRESULT becomes a large uint.
        /// </summary>
        protected void HandleException(Exception exception)
        {
            lock (m_lastErrorLock)
            {
                this.m_lastError = "Exception: " + exception.ToString();

                if (exception.InnerException != null)
                {
                    this.m_lastError += "\nInner Exception: " + exception.InnerException.ToString();
                }

                this.m_lastErrorCode = (uint)(exception.HResult);
            }
        }

        /// <summary>
        /// Appends on a new line to whatever text is already present and leaves LastErrorCode
        /// unchanged.
        /// </summary>
        protected void HandleError(uint result)
        {
            lock (m_lastErrorLock)
            {
                if (this.m_lastError.Length > 0)
                {
                    this.m_lastError += "\n";
                }

                this.m_lastError += "Last error: " + result.ToString("X");
            }
        }

        /// <summary>
        /// Any value other than Tls12 returns false and leaves SslProtocols.Default in the out
        /// parameter.
        /// </summary>
        protected bool ConvertProtocol(EncryptionProtocol protocol, out SslProtocols sslProtocol)
        {
            sslProtocol = SslProtocols.Default;

            if (protocol == EncryptionProtocol.Tls12)
            {
                sslProtocol = SslProtocols.Tls12;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates a fresh source for the current connect attempt and registers the action that
        /// closes the pending socket or listener when Cancel fires it.
        /// </summary>
        protected CancellationTokenSource CreateCancelToken(Action cancellationAction)
        {
            lock (m_connectionLock)
            {
                m_cancellationToken = new CancellationTokenSource();

                m_cancellationToken.Token.Register(cancellationAction);

                return m_cancellationToken;
            }
        }

        /// <summary>
        /// CancellationTokenSource.Cancel runs the registered action synchronously on this thread,
        /// so the pending socket or listener is closed before the stored TcpClient is closed and
        /// cleared; m_ssl is left alone here.
        /// </summary>
        protected void Cancel()
        {
            lock (m_connectionLock)
            {
                m_cancellationToken?.Cancel();
                m_connection?.Close();
                m_connection = null;
            }
        }
    }
}
