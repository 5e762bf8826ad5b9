/*
 * Combines several bound values with a logical AND for a multi-binding, returning false at the
 * first value that is a boolean false. Values that are not booleans are ignored, so an empty array
 * gives true; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ObveNor
{
    public class BoolAndConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (var value in values)
                if (value is bool && !(bool)value)
                    return false;
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
