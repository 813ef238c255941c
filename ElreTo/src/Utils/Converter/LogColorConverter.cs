/*
 * Turns a log line into a display color for XAML bindings. The text is upper-cased so matching
 * ignores case, and ERROR is tested before INFO, so a line with both gets the ERROR color. Null,
 * empty or unmatched text gives white. ProvideValue returns this same instance, so XAML can use
 * the converter inline as a markup extension.
 */
using System;
using System.Linq;
using System.Globalization;
using Xamarin.Forms;

namespace ElreTo.Utils.Converter
{
    public class LogColorConverter : IValueConverter, Xamarin.Forms.Xaml.IMarkupExtension
    {
        public object Convert(object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // A non-string value throws on this cast, while null falls through to the white
            // branch.
            string log = (string)value;
            log = log?.ToUpper();

            if (!string.IsNullOrEmpty(log))
            {
                if (log.Contains("ERROR"))
                {
                    return Color.FromHex("#f54029");
                }
                else if (log.Contains("INFO"))
                {
                    return Color.FromHex("#00b15e");
                }
                else
                {
                    return Color.White;
                }
            }
            else
            {
                return Color.White;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
