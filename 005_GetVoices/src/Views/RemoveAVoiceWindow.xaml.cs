using System.Globalization;
using System.Windows;

using GetVoices.ViewModels;
using GetVoices.ViewModels.Events;

namespace GetVoices.Views
{
    /// <summary>
    /// Interaction logic for RemoveAVoiceWindow.xaml
    /// </summary>
    public partial class RemoveAVoiceWindow : Window
    {
        /// <summary>
        /// The view model comes from the XAML resource and lists the installed voices once the
        /// window is loaded; the voices checked are removed in RemovingVoicesWindow.
        /// </summary>
        public RemoveAVoiceWindow()
        {
            InitializeComponent();

            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }

            Loaded += (d, e) => { ViewModel.OnLoaded(); };
            ViewModel.RequestClose += (d, e) => Close();
            ViewModel.RequestShowError += ShowError;
            ViewModel.RequestRemoveVoices += RemoveVoices;
        }

        private RemoveAVoiceViewModel ViewModel { get { return (RemoveAVoiceViewModel)Resources["ViewModel"]; } }

        private void ShowError(object sender, RequestShowErrorEventArgs e)
        {
            var dialog = new SimpleDialog(this, e.ErrorTitle, e.ErrorText);
            dialog.ShowDialog();
        }

        private void RemoveVoices(object sender, RequestRemoveVoicesEventArgs e)
        {
            var window = new RemovingVoicesWindow { Owner = this };
            window.Voices.AddRange(e.Voices);
            e.DialogResult = window.ShowDialog();
        }
    }
}
