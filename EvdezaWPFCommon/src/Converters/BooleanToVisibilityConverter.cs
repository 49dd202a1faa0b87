/*
 * Closes BooleanConverter over Visibility, letting XAML choose both output visibilities.
 */
using System.Windows;

namespace Evdeza.WPF.Common.Converters
{
    public class BooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        
    }
}
