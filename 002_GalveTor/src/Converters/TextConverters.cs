/*
 * Provides two display-text converters: one turns a write-off record's cause-of-damage indicator
 * letter into a word, and the other formats an MOT identifier. Both return fixed fallback text for
 * null input. Both cast the value directly, so binding a different type throws.
 */
using System;
using Xamarin.Forms;
using Calrira;

namespace GalveTor.Converters
{
    public class CauseOfDamage : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {

            string caseOfDamageString = "Unknown";

            if (value != null)
            {
                // Only records flagged as carrying indicator information are examined. Letters are
                // compared case-insensitively, so "A" and "a" both give "Accident", and any letter
                // other than a, f, v or w leaves "Unknown".
                if (((VehicleCheckWrittenOffDetail)value).HasDamageIndicatorInformation)
                {
                    if (((VehicleCheckWrittenOffDetail)value).Indicator_CauseOfDamage.ToLower().Equals("a"))
                    {
                        caseOfDamageString = "Accident";
                    }

                    if (((VehicleCheckWrittenOffDetail)value).Indicator_CauseOfDamage.ToLower().Equals("f"))
                    {
                        caseOfDamageString = "Fire";
                    }

                    if (((VehicleCheckWrittenOffDetail)value).Indicator_CauseOfDamage.ToLower().Equals("v"))
                    {
                        caseOfDamageString = "Vandalism";
                    }

                    if (((VehicleCheckWrittenOffDetail)value).Indicator_CauseOfDamage.ToLower().Equals("w"))
                    {
                        caseOfDamageString = "Water";
                    }
                }                
            }


            return caseOfDamageString;

        }
        


    }




    public class MotNumberConverter : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            string motNumStr = "";

            if (value != null)
            {
                // A non-null MotReference is shown as it is. Otherwise MotNumber is formatted in
                // groups of four digits from the right, so a numeric 123456789012 becomes "1234
                // 5678 9012".
                if (((MotData)value).MotReference != null)
                {
                    motNumStr = ((MotData)value).MotReference;                    
                }
                else
                {
                    motNumStr = String.Format("{0:#### #### ####}", ((MotData)value).MotNumber);
                }
                
            }

            return motNumStr;
        }


    }



}
