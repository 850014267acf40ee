using FSLogging;
using System;
using System.Threading;

namespace GetVoices.Models
{
  /// <summary>
  /// Tells a running speech product that the installed voices changed. The product opens the
  /// named event VoicesChangedEventName and waits on it; this sets it.
  /// </summary>
  internal static class ProductHelper
  {
    private static readonly string VoicesChangedEventName = "FS-GetVoices-VoicesChanged";

    public static void NotifyVoicesChanged ()
    {
      try
      {
        // The event exists only while a product holds it open; without one there is no one to
        // tell.
        EventWaitHandle voicesChanged;
        if (!EventWaitHandle.TryOpenExisting (VoicesChangedEventName, out voicesChanged))
        {
          Logging.FSLogInformation (Logger.General, "No running product to notify of the voice change.");
          return;
        }

        using (voicesChanged)
        {
          voicesChanged.Set ();
        }
      }
      catch (Exception ex)
      {
        Logging.FSLogError (Logger.General, "Failed to notify the product of the voice change.");
        Logging.FSLogError (Logger.General, ex);
      }
    }
  }
}
