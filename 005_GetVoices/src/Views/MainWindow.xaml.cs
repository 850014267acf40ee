/*
 * Answers the main view model's requests with modal windows owned by this one. Errors show a
 * SimpleDialog, and install requests open InstallingVoicesWindow. Remove requests open either the
 * voice chooser or, after a yes/no confirmation, RemovingVoicesWindow. The child window's
 * ShowDialog result goes back into the event arguments' DialogResult.
 */
using System.Globalization;
using System.Windows;

using GetVoices.Localization;
using GetVoices.ViewModels;
using GetVoices.ViewModels.Events;

namespace GetVoices.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The view model is created by the XAML resource; the window answers its requests with
        /// dialogs and closes when it raises RequestClose.
        /// </summary>
        public MainWindow()
        {
            // This must come before ViewModel is used, because the resource it reads comes from
            // the XAML.
            InitializeComponent();

            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }

            ViewModel.RequestClose += (d, e) => Close();
            ViewModel.RequestShowError += ShowError;
            ViewModel.RequestInstallVoices += InstallVoices;
            ViewModel.RequestRemoveVoices += RemoveVoices;
        }

        private GetVoicesViewModel ViewModel { get { return (GetVoicesViewModel)Resources["ViewModel"]; } }

        private void ShowError(object sender, RequestShowErrorEventArgs e)
        {
            var dialog = new SimpleDialog(this, e.ErrorTitle, e.ErrorText);
            dialog.ShowDialog();
        }

        private void InstallVoices(object sender, RequestInstallVoicesEventArgs e)
        {
            // The note is shown first and only informs; installation goes ahead whatever the user
            // does with it.
            if (e.AreOnlyVE1VoicesInstalled)
            {
                var note = new SimpleDialog(this, Localizer.Localize("Note"),
                    Localizer.Localize("Only version 1 voices are installed on this computer. The selected voices are version 2 voices and are installed beside them."));
                note.ShowDialog();
            }

            var window = new InstallingVoicesWindow { Owner = this };
            // Voices is the install view model's list, so it is filled before ShowDialog raises
            // Loaded and starts the work.
            window.Voices.AddRange(e.Voices);
            e.DialogResult = window.ShowDialog();
        }

        /// <summary>
        /// Null voices ask for the chooser; a list is confirmed first and then removed.
        /// </summary>
        private void RemoveVoices(object sender, RequestRemoveVoicesEventArgs e)
        {
            if (e.Voices == null)
            {
                var chooser = new RemoveAVoiceWindow { Owner = this };
                // The chooser does its own removal, and its dialog result passes straight back.
                e.DialogResult = chooser.ShowDialog();
                return;
            }

            string question = e.AreVoicesCompact ?
                Localizer.Localize("Are you sure you want to remove all Compact voices?") :
                Localizer.Localize("Are you sure you want to remove all voices?");
            var confirm = new SimpleDialog(this, Localizer.Localize("Remove Voices"), question, SimpleDialogStyle.YesNo);
            // Only an explicit Yes goes on; No or closing the dialog leaves e.DialogResult as it
            // was.
            if (confirm.ShowDialog() != true) return;

            var window = new RemovingVoicesWindow { Owner = this };
            window.Voices.AddRange(e.Voices);
            e.DialogResult = window.ShowDialog();
        }
    }
}
