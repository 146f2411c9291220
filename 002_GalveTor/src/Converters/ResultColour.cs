/*
 * Maps a vehicle check to a status colour from the application resources. It uses StatusRed for
 * any failing condition, StatusAmber for warnings only, and StatusGreen when neither applies.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace GalveTor.Converters
{
    public class ResultColour : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // White is returned only when nothing is bound. It is the one result that does not
            // come from the resource dictionary.
            Color retVal = Color.White;

            if (value != null)
            {
                VehicleCheck vehicleCheck = (VehicleCheck)value;

                // Tiers are tested in the same order as in CheckResult and ResultText, so a
                // failing condition outranks any warning. Every nested object read here must be
                // non-null.
                if (vehicleCheck.Stolen.IsStolen || vehicleCheck.WrittenOff.IsWrittenOff || vehicleCheck.Scrapped.IsScrapped || vehicleCheck.Unscrapped.IsUnscrapped || vehicleCheck.VicInspected.HasVicTestResult || vehicleCheck.Finance.IsOutstanding)
                {
                    // Each resource key must exist and hold a Color for the cast to succeed.
                    retVal = (Color)Application.Current.Resources["StatusRed"];
                }
                else if (vehicleCheck.Imported.IsImported || vehicleCheck.Exported.IsExported || vehicleCheck.QPlate == true || vehicleCheck.DetailedInfo.BasicInformation.MileageIssueIdentified == true)
                {
                    retVal = (Color)Application.Current.Resources["StatusAmber"];
                }
                else
                {
                    retVal = (Color)Application.Current.Resources["StatusGreen"];
                }
            }

            return retVal;
        }
    }
}
