/*
 * Returns true only when a vehicle check has warnings but no failing condition, for bindings that
 * show warning content.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class ResultIsWarning : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null input returns false, as does a passing check.
            bool retVal = false;

            if (value != null)
            {
                VehicleCheck vehicleCheck = (VehicleCheck)value;

                // A failing condition is tested first and forces false, so a vehicle that is both
                // stolen and imported is not treated as a warning. This keeps the tiers in line
                // with CheckResult and ResultColour.
                if (vehicleCheck.Stolen.IsStolen || vehicleCheck.WrittenOff.IsWrittenOff || vehicleCheck.Scrapped.IsScrapped || vehicleCheck.Unscrapped.IsUnscrapped || vehicleCheck.VicInspected.HasVicTestResult || vehicleCheck.Finance.IsOutstanding)
                {
                    retVal = false;
                }
                else if (vehicleCheck.Imported.IsImported || vehicleCheck.Exported.IsExported || vehicleCheck.QPlate == true || vehicleCheck.DetailedInfo.BasicInformation.MileageIssueIdentified == true)
                {
                    retVal = true;
                }
                else
                {
                    retVal = false;
                }
            }

            return retVal;
        }
    }
}
