using System.ComponentModel;
using System.Windows;

namespace GetVoices.Localization
{
  // Designated point of contact for all localized messages.
  class Localizer
  {
    private static bool DesignMode
    {
      // A fresh DependencyObject reports design mode only inside the WPF designer. At run time
      // every call therefore goes to LocalizerDotNetAPI.
      get { return DesignerProperties.GetIsInDesignMode (designTester); }
    }

    public static string Localize (string message)
    {
      // Avoid trying to localize in the designer.
      if (DesignMode) return message;

      return LocalizerDotNetAPI.Localizer.Localize (message);
    }

    public static string Localize (string context, string message)
    {
      // Avoid trying to localize in the designer.
      if (DesignMode) return message;
      return LocalizerDotNetAPI.Localizer.Localize (context, message);
    }

    // Design tester object, used to prevent localization of messages in WPF designer.
    private static DependencyObject designTester = new DependencyObject ();
  }
}
