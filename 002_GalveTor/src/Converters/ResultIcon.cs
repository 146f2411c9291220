/*
 * Turns a vehicle check into one icon glyph string: a cross for the serious findings, a warning
 * triangle for lesser ones, and otherwise a check mark.
 */
using System;
using System.Globalization;

namespace GalveTor.Converters
{
    public class ResultIcon : BaseConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string icon = "";
            // A null value leaves the result as the empty string rather than a glyph.
            if (value != null)
            {
                VehicleCheck check = (VehicleCheck)value;

                // Serious findings are tested first, so a check that also has warning conditions
                // still gets the cross.
                if (check.Stolen.IsStolen || check.WrittenOff.IsWrittenOff || check.Scrapped.IsScrapped || check.Unscrapped.IsUnscrapped || check.VicInspected.HasVicTestResult || check.Finance.IsOutstanding)
                {
                    icon = "\uF057"; // Times Circle
                }
                else if ((check.Imported.IsImported || check.Exported.IsExported) || ((check.QPlate == true || (check.DetailedInfo.BasicInformation.MileageIssueIdentified.HasValue && check.DetailedInfo.BasicInformation.MileageIssueIdentified == true))))
                {
                    icon = "\uF071"; // Exclamation Triangle
                }
                else
                {
                    icon = "\uF058"; // Check Circle
                }
            }
            return icon;
        }
    }
}
