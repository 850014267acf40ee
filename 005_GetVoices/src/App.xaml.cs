using System.Windows;

namespace GetVoices
{
    /// <summary>
    /// Interaction logic for App.xaml. StartupUri opens the main window.
    /// </summary>
    public partial class App : Application
    {
    }
}
