/*
 * Closes BooleanConverter over bool, letting XAML choose both output booleans.
 */
namespace Evdeza.WPF.Common.Converters
{
    public class BooleanToBooleanConverter : BooleanConverter<bool>
    {
        
    }
}
