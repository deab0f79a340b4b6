/*
 * Turns a Base64 text into a WPF image.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Telbeno.Lmo.Helper
{
    public static class ImagingFunctions
    {
        /// <summary>
        /// The image that a Base64 text holds.
        /// </summary>
        public static ImageSource DecodeBase64Image(string base64Image)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole stream at EndInit, and Freeze makes the image read-only so
            // other threads can use it; invalid Base64 throws FormatException.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(Convert.FromBase64String(base64Image));
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
