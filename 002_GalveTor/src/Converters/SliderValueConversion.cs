/*
 * Maps a slider position to a likelihood label by comparing the value's string form with "1" to
 * "4". Null and every other value, including "0" or a fractional reading such as "2.5", keep the
 * "Extremely unlikely" fallback.
 */
using System;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class SliderValueConversion : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            string answer = "Extremely unlikely";
            if (value != null)
            {
                // These are separate ifs, but each compares against a different literal, so at
                // most one can match.
                if ("1".Equals(value.ToString()))
                {
                    answer = "Unlikely";
                }
                if ("2".Equals(value.ToString()))
                {
                    answer = "Neither unlikely or likely";
                }
                if ("3".Equals(value.ToString()))
                {
                    answer = "Likely";
                }
                if ("4".Equals(value.ToString()))
                {
                    answer = "Extremely likely";
                }
            }
            return answer;
        }





    }
}
