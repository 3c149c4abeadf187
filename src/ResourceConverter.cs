/*
 * Converts a bound number to a double shifted by the converter parameter; for example, a value of
 * 120 with the parameter "-8" gives 112. A null value gives 0, and ConvertBack throws, so the
 * converter works only from source to target.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using RENVEBEX.Base;

namespace RENVEBEX
{
    [ValueConversion(typeof(double), typeof(double))]
    public class ResourceConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value == null)
                {
                    return 0d;
                }
                var adjustWidth = 0.0;

                if (parameter != null)
                {
                    // A missing parameter leaves the offset at 0, so the value passes through
                    // unchanged.
                    adjustWidth = System.Convert.ToDouble(parameter);
                }

                var width = System.Convert.ToDouble(value);
                width += adjustWidth;
                return width;
            }
            catch (System.Windows.ResourceReferenceKeyNotFoundException ex)
            {
                LogHelper.WriteException(ex);
                return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
