using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using System.Xaml;

namespace GetVoices.Localization
{
  /// <summary>
  /// XAML markup extension: {Localize Some text} supplies the localized text for the target
  /// element.
  /// </summary>
  [MarkupExtensionReturnType (typeof (string))]
  internal class LocalizeExtension : MarkupExtension
  {
    public LocalizeExtension ()
    {
      // Set the Message to null so we can trap lack of error
      Message = null;
    }

    public LocalizeExtension (string message)
    {
      Message = message;
    }

    public string Message { get; set; }

    /// <summary>
    /// Returns the untranslated Message when there is no service provider, the target is not a
    /// FrameworkElement, the designer is active, or the localizer returns null.
    /// </summary>
    public override object ProvideValue (System.IServiceProvider serviceProvider)
    {
      // Raise an exception if required properties are invalid.
      if (string.IsNullOrEmpty (Message))
        throw new System.InvalidOperationException ("Required property Message is invalid.");

      // Skip localization if there is no service provider.
      if (serviceProvider == null)
        return Message;

      // Get the target object. Skip localization if we don't have a framework element.
      if (!(serviceProvider.GetService (typeof (IProvideValueTarget)) is IProvideValueTarget provideValueTarget))
        return Message;

      // Targets that are not FrameworkElements, such as a Run or a Setter, get Message unchanged.
      if (!(provideValueTarget.TargetObject is FrameworkElement targetElement))
        return Message;

      // Skip localization if we're in design mode.
      if (DesignerProperties.GetIsInDesignMode (targetElement))
        return Message;

      // Extract the UI object that contains the control we're trying 
      // to localize.  If we find this, we can construct a key
      // of the form <UIObject>:<target object name>
      string localizationKey = null;
      IRootObjectProvider rootObjectProvider = null;
      if (serviceProvider != null) 
      {
        rootObjectProvider = serviceProvider.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider;
      }

      string uiContainerName = null;
      if (rootObjectProvider != null)
      {
        if (rootObjectProvider.RootObject != null)
        {
          uiContainerName = rootObjectProvider.RootObject.GetType().ToString();
        }
      }

      // Attempt to form the context string.
      if (!string.IsNullOrEmpty(uiContainerName))
      {
        // A Button named OkButton in GetVoices.Views.MainWindow gives the key
        // "GetVoices.Views.MainWindow:OkButton". Unnamed elements are localized by Message alone.
        string objectName = targetElement.Name;
        if (!string.IsNullOrEmpty(objectName))
          localizationKey = string.Format("{0}:{1}", uiContainerName, objectName);
      }

      // Localize the provided message.
      string localizedMessage = (localizationKey == null) ? 
        Localizer.Localize (Message) : 
        Localizer.Localize (localizationKey, Message);
      return localizedMessage ?? Message;
    }
  }
}
