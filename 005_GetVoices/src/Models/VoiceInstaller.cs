using FSLogging;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace GetVoices.Models
{
  /// <summary>
  /// Drives the VoiceInstaller.exe helper over a named pipe. Each call sends one command message
  /// and reads back one message holding an integer result.
  /// </summary>
  internal class VoiceInstaller : IDisposable
  {
    /// <summary>
    /// Read chunk size. Longer replies are gathered over several reads until the message is
    /// complete.
    /// </summary>
    private static readonly int MaxBufferSize = 300;
    /// <summary>
    /// Used both for the connect wait at startup and for the exit wait on dispose.
    /// </summary>
    private static readonly int StartStopTimeout = 3000;  // milliseconds
    
    public VoiceInstaller ()
    {
      try
      {
        // Set up the named pipe used to communicate with the worker process.
        m_installerPipe = new NamedPipeServerStream ("FS-GetVoices-Pipe", PipeDirection.InOut, 1, 
                                                     PipeTransmissionMode.Message, PipeOptions.Asynchronous);
        // Listening starts before the helper is launched so that its connect attempt finds the
        // pipe ready.
        m_installerPipe.BeginWaitForConnection(new AsyncCallback(WaitForConnectionCallBack), this);

        // Start the worker process.
        StartWorkerProcess ();

        // Wait for worker process to connect to named pipe.
        if (!m_workerStarted.WaitOne(StartStopTimeout))
        {
          // The constructor closes the pipe and rethrows if the helper has not connected within
          // StartStopTimeout.
          throw new Exception ("Timeout waiting on worker process.");
        }        
      }
      catch (Exception ex)
      {
        Logging.FSLogError (Logger.General, "An error occurred while attempting to initialize the VoiceInstaller.");
        Logging.FSLogError (Logger.General, ex);
        m_installerPipe?.Close ();
        throw;
      }
    }
    public int InstallVoice (string installerPath)
    {
      // Send a command to the voice installer process.
      string command = "install|" + installerPath;
      SendCommand (command);

      // Process the response.
      return ProcessResponse ();
    }

    public int UninstallVoice (string productCode)
    {
      // Send a command to the voice installer process.
      string command = "uninstall|" + productCode;
      SendCommand (command);

      // Process the response.
      return ProcessResponse ();
    }

    /// <summary>
    /// Returns the parsed integer reply, or -1 when the read fails or the text is not an integer.
    /// </summary>
    private int ProcessResponse ()
    {
      StringBuilder sb = new StringBuilder ();

      // Process response.
      int response;
      try
      {
        // Wait for the full response.
        string receivedString = string.Empty;
        byte[] messageBytes = new byte[MaxBufferSize];
        do
        {
          // Accumulate message.
          m_installerPipe.Read (messageBytes, 0, messageBytes.Length);
          receivedString = Encoding.UTF8.GetString (messageBytes);
          sb.Append (receivedString);
        } while (!m_installerPipe.IsMessageComplete);
      }
      catch (Exception ex)
      {
        Logging.FSLogError (Logger.General, "Failed to process response.");
        Logging.FSLogError (Logger.General, ex);
      }

      // Send the response to the client.
      if (int.TryParse (sb.ToString(), out response))
        return response;
      return -1;      
    }

    /// <summary>
    /// Write failures are logged and not rethrown, so callers only see them through the reply.
    /// </summary>
    private void SendCommand (string command)
    {
      try
      {
        byte[] commandBytes = Encoding.UTF8.GetBytes (command);
        m_installerPipe.Write (commandBytes, 0, commandBytes.Length);
        m_installerPipe.Flush ();        
      }
      catch (Exception ex)
      {
        Logging.FSLogError (Logger.General, "Failed to send command: {0}", command);
        Logging.FSLogError (Logger.General, ex);
      }
    }

    private void StartWorkerProcess ()
    {
      try
      {
        // Remove the trailing "GetVoices.exe" from the exe path and append "VoiceInstaller.exe".
        string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        string workerPath = Path.Combine (exePath, "VoiceInstaller.exe");
        ProcessStartInfo processStartInfo = new ProcessStartInfo
        {
          FileName = workerPath,
          WindowStyle = ProcessWindowStyle.Hidden,
          CreateNoWindow = true
        };
        // If the start fails, m_workerProcess stays null and the constructor then times out
        // waiting for the connection.
        m_workerProcess = Process.Start (processStartInfo);
      }
      catch (Exception ex)
      {
        Logging.FSLogError (Logger.General, ex);
      }
    }

    private void StopWorkerProcess ()
    {
      try
      {
        // Send an exit command to the worker process and wait for it to exit.
        SendCommand ("exit");
        // No reply to "exit" is read; this waits up to StartStopTimeout for the helper to end.
        m_workerProcess.WaitForExit (StartStopTimeout);
      }
      catch (Exception ex)
      {
        Logging.FSLogError (Logger.General, ex);
      }
    }

    private void WaitForConnectionCallBack (IAsyncResult result)
    {
      try
      {
        m_installerPipe.EndWaitForConnection (result);

        // Signal the main thread that the worker process has connected
        m_workerStarted.Set ();
      }
      catch (Exception ex)
      {
        Logging.FSLogError (Logger.General, ex);
      }
    }

    private NamedPipeServerStream m_installerPipe;
    private Process m_workerProcess;
    private ManualResetEvent m_workerStarted = new ManualResetEvent (false);

    #region IDisposable Support
    private bool disposed = false;

    /// <summary>
    /// Sends exit and waits before disposing the process and pipe, so the helper can still read the
    /// command.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          // Get rid of the managed state (managed objects).
          StopWorkerProcess ();

          m_workerProcess.Dispose ();
          m_installerPipe.Dispose ();
        }

        // There are no unmanaged resources to release, but
        // if we add them, they need to be released here.
        disposed = true;
      }
    }

    // This code added to correctly implement the disposable pattern.
    public void Dispose ()
    {
      // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
