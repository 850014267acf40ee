using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace GetVoices.Views
{
  /// <summary>
  /// Progress bar that screen readers announce: it is a polite live region whose name is the
  /// percentage complete.
  /// </summary>
  public class AccessibleProgressBar : ProgressBar
  {
    public AccessibleProgressBar ()
    {
      AutomationProperties.SetLiveSetting (this, AutomationLiveSetting.Polite);
    }

    protected override void OnValueChanged (double oldValue, double newValue)
    {
      base.OnValueChanged (oldValue, newValue);

      int percent = (Maximum > Minimum) ? (int) (100 * (newValue - Minimum) / (Maximum - Minimum)) : 0;
      AutomationProperties.SetName (this, string.Format ("{0}%", percent));
      UIElementAutomationPeer.FromElement (this)?.RaiseAutomationEvent (AutomationEvents.LiveRegionChanged);
    }
  }
}
