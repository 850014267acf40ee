/*
 * Specializes BooleanConverter so that true shows an element and false collapses it, which also
 * removes it from layout.
 */
using System.Windows;
using System.Windows.Data;

namespace GetVoices.ViewModels.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed class BooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public BooleanToVisibilityConverter() :
            base(Visibility.Visible, Visibility.Collapsed)
        { }
    }
}
