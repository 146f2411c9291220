/*
 * Turns a vehicle check into a one-sentence summary of failed, warnings, or passed all checks,
 * with empty text when nothing is bound.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class ResultText : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string retVal = "";

            if (value != null)
            {
                VehicleCheck vehicleCheck = (VehicleCheck)value;

                // The failing conditions are stolen, written off, scrapped, unscrapped, a VIC test
                // result, or outstanding finance. Any one of them yields the failure sentence,
                // whatever warnings also apply.
                if (vehicleCheck.Stolen.IsStolen || vehicleCheck.WrittenOff.IsWrittenOff || vehicleCheck.Scrapped.IsScrapped || vehicleCheck.Unscrapped.IsUnscrapped || vehicleCheck.VicInspected.HasVicTestResult || vehicleCheck.Finance.IsOutstanding)
                {
                    retVal = "This vehicle has failed one or more checks.";
                }
                else if (vehicleCheck.Imported.IsImported || vehicleCheck.Exported.IsExported || vehicleCheck.QPlate == true || vehicleCheck.DetailedInfo.BasicInformation.MileageIssueIdentified == true)
                {
                    // This sentence is reached only when no failing condition holds and at least
                    // one of these holds: imported, exported, a true QPlate, or an identified
                    // mileage issue.
                    retVal = "This vehicle has one or more warnings.";
                }
                else
                {
                    retVal = "This vehicle has passed all checks.";
                }
            }

            return retVal;
        }
    }
}
