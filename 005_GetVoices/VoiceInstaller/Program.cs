using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace VoiceInstaller
{
  /// <summary>
  /// Helper process of GetVoices. It connects to GetVoices' pipe and answers each command with one
  /// message holding the Windows Installer exit code:
  ///   install|&lt;path&gt;          installs the package silently
  ///   uninstall|&lt;productCode&gt; removes the product, whose code is given without braces
  ///   exit                    ends the helper
  /// </summary>
  internal static class Program
  {
    private static readonly string PipeName = "FS-GetVoices-Pipe";
    private static readonly int ConnectTimeout = 3000;  // milliseconds

    private static int Main ()
    {
      try
      {
        using (NamedPipeClientStream pipe = new NamedPipeClientStream (".", PipeName, PipeDirection.InOut))
        {
          pipe.Connect (ConnectTimeout);
          pipe.ReadMode = PipeTransmissionMode.Message;

          string command;
          while ((command = ReadMessage (pipe)) != null && command != "exit")
          {
            int separator = command.IndexOf ('|');
            string verb = (separator < 0) ? command : command.Substring (0, separator);
            string argument = (separator < 0) ? "" : command.Substring (separator + 1);

            int result;
            if (verb == "install")
              result = RunWindowsInstaller (string.Format ("/i \"{0}\" /qn /norestart", argument));
            else if (verb == "uninstall")
              result = RunWindowsInstaller (string.Format ("/x {{{0}}} /qn /norestart", argument));
            else
              result = -1;

            byte[] reply = Encoding.UTF8.GetBytes (result.ToString ());
            pipe.Write (reply, 0, reply.Length);
            pipe.Flush ();
          }
        }
        return 0;
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine (ex);
        return 1;
      }
    }

    /// <summary>
    /// Returns the next whole message, or null once GetVoices has closed the pipe.
    /// </summary>
    private static string ReadMessage (NamedPipeClientStream pipe)
    {
      MemoryStream message = new MemoryStream ();
      byte[] buffer = new byte[300];
      do
      {
        int count = pipe.Read (buffer, 0, buffer.Length);
        if (count == 0) return null;
        message.Write (buffer, 0, count);
      } while (!pipe.IsMessageComplete);
      return Encoding.UTF8.GetString (message.ToArray ());
    }

    /// <summary>
    /// Runs msiexec without a window and returns its exit code; 3010 means a restart is needed.
    /// Returns -1 when msiexec cannot be started.
    /// </summary>
    private static int RunWindowsInstaller (string arguments)
    {
      ProcessStartInfo startInfo = new ProcessStartInfo ("msiexec.exe", arguments)
      {
        UseShellExecute = false,
        CreateNoWindow = true
      };
      try
      {
        using (Process process = Process.Start (startInfo))
        {
          process.WaitForExit ();
          return process.ExitCode;
        }
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine (ex);
        return -1;
      }
    }
  }
}
