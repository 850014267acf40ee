using System;
using System.Windows.Forms;
using LocalizerDotNetAPI;

namespace IxvaDor.Forms
{
    public partial class WelcomeForm : Form
    {
        private readonly ParentForm m_parent;

        public WelcomeForm(ParentForm parent)
        {
            m_parent = parent;

            // Windows Forms Form Designer Generated Method
            InitializeComponent();
            // Accessible Properties Localization
            LocalizeAccessibleProperties();
        }

        // Accessible Name and Description Localization Method
        public void LocalizeAccessibleProperties()
        {
            // Accessible names copy the localized button text so that screen readers announce the
            // same words the user sees. This must run after InitializeComponent.
            ContinueButton.AccessibleName = ContinueButton.Text;
            ContinueButton.AccessibleDescription = ContinueButton.Text;

            ExitButton.AccessibleName = ExitButton.Text;
            ExitButton.AccessibleDescription = ExitButton.Text;
        }

        // On Continue Button Click Event
        private void ContinueButton_Click(object sender, EventArgs e)
        {
            // The collection form replaces this one inside the parent's container panel.
            m_parent.ShowForm(new CollectionForm(m_parent));
        }

        // On Exit Button Click Event
        private void ExitButton_Click(object sender, EventArgs e)
        {
            m_parent.Close();
        }
    }
}
