/*
 * Modal message dialog with an owner, a title and a message. The style decides whether Cancel is
 * shown and whether the buttons read Yes and No. The buttons report the choice through
 * DialogResult, true for OK or Yes and false for Cancel or No.
 */
using System.Windows;
using System.Globalization;

using GetVoices.Localization;

namespace GetVoices.Views
{
    /// <summary>
    /// Interaction logic for SimpleDialog.xaml
    /// </summary>
    public partial class SimpleDialog : Window
    {
        public SimpleDialog(Window owner, string title, string message, SimpleDialogStyle style = SimpleDialogStyle.OK) 
        {
            // Must run before the constructor touches Message or the buttons, which the XAML
            // defines.
            InitializeComponent();

            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }

            Owner = owner;
            Title = title;
            Message.Text = message;
            ApplyStyle(style);
        }

        /// <summary>
        /// These properties are write-only and exist to restyle the XAML buttons.
        /// </summary>
        public string OKText { set { OKButton.Content = value; } }
        public string CancelText { set { CancelButton.Content = value; } }
        public Visibility CancelVisibility { set { CancelButton.Visibility = value; } }

        private void ApplyStyle(SimpleDialogStyle style)
        {
            // A style not listed here leaves the buttons as the XAML defines them.
            switch (style)
            {
                case SimpleDialogStyle.OK:
                    CancelVisibility = Visibility.Collapsed;
                    break;
                case SimpleDialogStyle.OKCancel:
                    CancelVisibility = Visibility.Visible;
                    break;
                case SimpleDialogStyle.YesNo:
                    // In WPF button text, the underscore marks the following letter as the access
                    // key.
                    OKText = Localizer.Localize("_Yes");
                    CancelText = Localizer.Localize("_No");
                    CancelVisibility = Visibility.Visible;
                    break;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult can be set only on a window shown with ShowDialog.
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
