/*
 * Hosts the install view model taken from the XAML resources and turns its events into window
 * actions. An error or a success each shows a modal SimpleDialog, then sets DialogResult to false
 * or true, which closes the window. The owner fills Voices before calling ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

using GetVoices.Localization;
using GetVoices.ViewModels;
using GetVoices.ViewModels.Events;

namespace GetVoices.Views
{
    /// <summary>
    /// Interaction logic for InstallingVoicesWindow.xaml
    /// </summary>
    public partial class InstallingVoicesWindow : Window
    {
        /// <summary>
        /// The view model comes from the XAML resource. Loaded starts the downloads and installs,
        /// Unloaded cancels what is still running.
        /// </summary>
        public InstallingVoicesWindow()
        {
            // This must come first, because ViewModel reads Resources, which the XAML fills.
            InitializeComponent();

            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }

            Loaded += (d, e) => { ViewModel.OnLoaded(); };
            Unloaded += (d, e) => { ViewModel.OnUnloaded(); };
            ViewModel.RequestClose += (d, e) => Close();
            ViewModel.RequestShowError += ShowError;
            ViewModel.Succeeded += ShowSuccess;
        }

        /// <summary>
        /// This returns the view model's own list, so a caller's AddRange fills the model directly.
        /// </summary>
        public List<VoiceInstallOption> Voices { get { return ViewModel.Voices; } }

        private InstallingVoicesViewModel ViewModel { get { return (InstallingVoicesViewModel)Resources["ViewModel"]; } }

        private void ShowError(object sender, RequestShowErrorEventArgs e)
        {
            var dialog = new SimpleDialog(this, e.ErrorTitle, e.ErrorText);
            dialog.ShowDialog();
            // Setting DialogResult works only on a window shown with ShowDialog; it closes the
            // window and becomes ShowDialog's return value.
            DialogResult = false;
        }

        private void ShowSuccess(object sender, EventArgs e)
        {
            var dialog = new SimpleDialog(this, Localizer.Localize("Installation Complete"),
                Localizer.Localize("Your voices have been successfully installed."));
            dialog.ShowDialog();
            DialogResult = true;
        }
    }
}
