using System;
using System.Windows.Forms;

namespace IxvaDor.Forms
{
    /// <summary>
    /// User screen with a button that closes the application.
    /// </summary>
    public partial class ClosingForm : Form
    {
        /// <summary>
        /// Reference to <see cref="ParentForm"/> that hosts this screen.
        /// </summary>
        private readonly ParentForm m_parent;

        /// <summary>
        /// The accessible properties are copied after InitializeComponent, because the button text
        /// only exists once the resources are applied.
        /// </summary>
        public ClosingForm(ParentForm parent)
        {
            InitializeComponent();
            m_parent = parent;
            LocalizeAccessibleProperties();
        }

        /// <summary>
        /// Localize the accessible name and description of our buttons.
        /// </summary>
        public void LocalizeAccessibleProperties()
        {
            CloseButton.AccessibleName = CloseButton.Text;
            CloseButton.AccessibleDescription = CloseButton.Text;
        }

        /// <summary>
        /// Closes the parent form.
        /// </summary>
        private void CloseButton_Click(object sender, EventArgs e)
        {
            // ParentForm is the form passed to Application.Run, so closing it ends the message
            // loop and the application.
            m_parent.Close();
        }
    }
}
