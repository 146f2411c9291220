/*
 * Makes a short upper-case label of at most four characters from reminder text, falling back to
 * CUST.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class GarageCustomReminderText : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // CUST is returned for null and for an empty string.
            string retVal = "CUST";

            if (value != null)
            {
                string reminderText = (string)value;
                if(reminderText.Length > 0)
                {
                    // Longer text is cut to its first four characters, so "service" becomes
                    // "SERV", while "mot" is only upper-cased to "MOT". ToUpper follows the
                    // current culture.
                    if (reminderText.Length > 4)
                    {
                        retVal = reminderText.Substring(0, 4).ToUpper();
                    }
                    else
                    {
                        retVal = reminderText.ToUpper();
                    }
                }
            }

            return retVal;
        }
    }
}
