/*
 * Returns true when a finance record shows neither outstanding finance nor warning messages, and
 * false otherwise.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class FinanceCheck : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Starting at true means a null record counts as clear.
            bool retVal = true;

            if(value != null)
            {
                VehicleCheckFinance vehicleCheckFinance = (VehicleCheckFinance)value;

                // Either flag on its own is enough to return false. A non-null value that is not a
                // VehicleCheckFinance throws on the cast above.
                if(vehicleCheckFinance.IsOutstanding || vehicleCheckFinance.IsWarningMessages)
                {
                    retVal = false;
                }
            }

            return retVal;
        }
    }
}
