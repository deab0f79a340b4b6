using System;
using System.Globalization;
using System.Windows.Data;
using Telbeno.Lmo.Helper;
using Telbeno.Lmo.Logger;

namespace Telbeno.Lmo.Dialogs
{
    /// <summary>
    /// Converts a Base64 image string bound from XAML into an image source. One way only.
    /// </summary>
    public class ImageConverter : IValueConverter
    {
        /// <summary>
        /// Convert to Converts the Base64 Encoded string to a BitmapImage to be used as Image source in Xaml.
        /// </summary>
        /// <param name="value">object</param>
        /// <param name="targetType">Type</param>
        /// <param name="parameter">object</param>
        /// <param name="culture">CultureInfo</param>
        /// <returns>Object</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Values that are not strings become null here and produce no image.
                string base64String = value as string;
                if (!string.IsNullOrEmpty(base64String))
                {
                    // A decode failure is logged and yields null, so the image is left blank
                    // instead of breaking the binding.
                    return ImagingFunctions.DecodeBase64Image(base64String);
                }
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
            }

            return null;
        }

        /// <summary>
        /// ConvertBack
        /// </summary>
        /// <param name="value">object</param>
        /// <param name="targetType">Type</param>
        /// <param name="parameter">object</param>
        /// <param name="culture">CultureInfo</param>
        /// <returns>object</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Back conversion is unsupported. It is logged, not thrown, and null is returned.
            AddInTrace.WriteException(new NotSupportedException());

            return null;
        }
    }
}
