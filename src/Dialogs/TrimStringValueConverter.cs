/*
 * Trims leading and trailing whitespace from string values on their way from a binding source to a
 * WPF target. Back conversion is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Telbeno.Lmo.Logger;

namespace Telbeno.Lmo.Dialogs
{
    [ValueConversion(typeof(string), typeof(string))]
    public class TrimStringValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Any value that is not a string becomes null; null and empty strings pass through
                // unchanged, and for example "  abc " becomes "abc".
                string input = value as string;
                if (!string.IsNullOrEmpty(input))
                {
                    input = input.Trim();
                }

                return input;
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }

            return null;
        }

        /// <summary>
        /// Back conversion is unsupported. It is logged and Binding.DoNothing is returned, so edits
        /// are not written back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            AddInTrace.WriteException(new NotSupportedException());

            return Binding.DoNothing;
        }
    }
}
