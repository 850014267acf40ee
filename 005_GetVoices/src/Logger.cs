using System.Diagnostics.Tracing;
using FSLogging;

namespace GetVoices
{
  /// <summary>
  /// Logging definitions for the voice installer.
  /// </summary>
  [EventSource (Name = "CALBETOR/GetVoices", Guid = "AB47C9E3-3B3D-4DB6-87D9-CF6DD668BDE7")]
  internal class Logger : LogComponent
  {
    private Logger () : base () { }
    /// <summary>
    /// Single instance that owns every subcomponent below.
    /// </summary>
    private static Logger Base = new Logger ();

    /// <summary>
    /// All of the program's logging writes through this subcomponent, numbered 1.
    /// </summary>
    public static LogSubcomponent General = new LogSubcomponent (Base, 1, "General");
  }
}
