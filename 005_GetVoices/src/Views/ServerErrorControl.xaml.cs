using System.Windows.Controls;

namespace GetVoices.Views
{
    /// <summary>
    /// Interaction logic for ServerErrorControl.xaml
    /// </summary>
    public partial class ServerErrorControl : Grid
    {
        /// <summary>
        /// ServerError text is visible only while the inherited DataContext reports HasServerError
        /// as true.
        /// </summary>
        public ServerErrorControl() 
        {
            InitializeComponent();
        }
    }
}
