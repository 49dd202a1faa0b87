/*
 * Maps a bool binding source to one of two configurable values of type TValue, set in XAML or
 * code, for one-way bindings only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Evdeza.WPF.Common.Converters
{
    public class BooleanConverter<TValue> : IValueConverter
    {
        public TValue TrueValue { get; set; }
        public TValue FalseValue { get; set; }

        public virtual object Convert(object pValue, Type pTargetType, object pParameter, CultureInfo pCulture)
        {
            // Non-bool inputs, null included, yield null rather than FalseValue, so an unset
            // source produces neither configured value.
            if (pValue is bool tBool) return tBool ? TrueValue : FalseValue;
            return null;
        }

        public virtual object ConvertBack(object pValue, Type pTargetType, object pParameter, CultureInfo pCulture)
        {
            // Conversion is one-way; a TwoWay binding that writes back through this converter
            // throws.
            throw new NotSupportedException();
        }
    }
}
