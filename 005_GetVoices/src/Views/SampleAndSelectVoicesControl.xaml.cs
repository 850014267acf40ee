/*
 * Code-behind for a StackPanel-based panel that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace GetVoices.Views
{
    /// <summary>
    /// Interaction logic for SampleAndSelectVoicesControl.xaml
    /// </summary>
    public partial class SampleAndSelectVoicesControl : StackPanel
    {
        public SampleAndSelectVoicesControl()
        {
            InitializeComponent();
        }
    }
}
