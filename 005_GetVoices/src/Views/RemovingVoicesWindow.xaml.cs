/*
 * Window that hosts the voice-removal view model, taken from its XAML resources under the key
 * ViewModel. The constructor wires the view model's events to window behaviour: close, an error
 * dialog that ends with a false DialogResult, and a success dialog that ends with a true one.
 * Right-to-left layout follows the UI culture.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Globalization;

using GetVoices.Localization;
using GetVoices.ViewModels;
using GetVoices.ViewModels.Events;

namespace GetVoices.Views
{
    /// <summary>
    /// Interaction logic for RemovingVoicesWindow.xaml
    /// </summary>
    public partial class RemovingVoicesWindow : Window
    {
        public RemovingVoicesWindow() 
        {
            InitializeComponent();

            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }

            // OnLoaded is deferred until the window is loaded, so removal work starts only once
            // the window exists on screen.
            Loaded += (d, e) => { ViewModel.OnLoaded(); };
            ViewModel.RequestClose += (d, e) => Close();
            ViewModel.RequestShowError += ShowError;
            ViewModel.Succeeded += ShowSuccess;
        }

        public List<VoiceUninstallOption> Voices {  get { return ViewModel.Voices; } }

        /// <summary>
        /// Looked up from the resource dictionary on every access rather than cached.
        /// </summary>
        private RemovingVoicesViewModel ViewModel { get { return (RemovingVoicesViewModel)Resources["ViewModel"]; } }
        private void ShowError(object sender, RequestShowErrorEventArgs e)
        {
            var dialog = new SimpleDialog(this, e.ErrorTitle, e.ErrorText);
            dialog.ShowDialog();
            // Setting DialogResult on a window opened with ShowDialog also closes it.
            DialogResult = false;
        }

        private void ShowSuccess(object sender, EventArgs e)
        {
            string msg = Localizer.Localize("Your voices have been successfully removed.");
            if (ViewModel.RestartRequired)
            {
                // The restart note is appended only when the view model reports that a restart is
                // required.
                msg += Localizer.Localize(" Some changes will not take effect until you restart your computer.");
            }            
            var dialog = new SimpleDialog(this, Localizer.Localize("Uninstall Complete"), msg);
            dialog.ShowDialog();
            DialogResult = true;
        }
        
    }
}
