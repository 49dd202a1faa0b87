/*
 * Looks up a binding value by its string form in a ResourceDictionary declared in XAML.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Evdeza.WPF.Common.Converters
{
    /// <summary>
    /// The ContentProperty attribute lets dictionary entries be written directly as the converter's
    /// XAML children.
    /// </summary>
    [ContentProperty("Items")]
    public class ObjectToObjectConverter : IValueConverter
    {
        public ResourceDictionary Items { get; set; }
        public object DefaultValue { get; set; }

        public virtual object Convert(object pValue, Type pTargetType, object pParameter, CultureInfo pCulture)
        {
            // Lookup keys come from ToString, so an enum value Visibility.Collapsed matches the
            // key "Collapsed" and true matches "True".
            var key = pValue?.ToString();
            if (key != null && Items != null && Items.Contains(key)) return Items[key];
            // Without a match, DefaultValue wins; if it is null, the input itself passes through
            // unchanged.
            return DefaultValue ?? pValue;
        }

        public virtual object ConvertBack(object pValue, Type pTargetType, object pParameter, CultureInfo pCulture)
        {
            throw new NotSupportedException();
        }
    }
}
