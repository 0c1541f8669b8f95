/*
 * A one-way XAML value converter that turns a bound byte array into an ImageSource read from a
 * memory stream. A null value yields no image, and converting back throws NotImplementedException.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace LanroRen.Utilites.Xaml
{
    public class ByteToImageFieldConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource imageSource = null;
            if (value != null)
            {
                var imageAsBytes = (byte[])value;
                // The factory opens a new stream over the same bytes each time the image source is
                // read.
                imageSource = ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
            }
            return imageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
