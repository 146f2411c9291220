/*
 * Value converters that turn written-off records, MOT results, mileage rows and the shared
 * VelmeVikModel into booleans for visibility, colours, fonts, padding and display text. Most
 * colours come from the application's resource dictionary by key (StatusRed, StatusAmber,
 * StatusGreen, PlateBlue and the DarkGradient variants), so those keys must exist when a converter
 * runs. Each converter starts from a default and overrides it as conditions match, and null input
 * leaves the default. Most cast the value directly, so a non-null value of another type throws.
 * The date-based colours compare a due date with today and with a window ending 30 days from the
 * current clock time.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using Calrira;

namespace GalveTor.Converters
{
    /// <summary>
    /// Returns true when any detail in the bound collection has the category "salvage" in any
    /// letter case. An empty collection or null gives false. The value must be a
    /// RangeObservableCollection of details for the cast to succeed.
    /// </summary>
    public class IsTCCSalvage : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {

            bool isSalvage = false;

            if (value != null)
            {
                // The loop continues after a match, but nothing ever sets the flag back to false,
                // so the result is the same.
                foreach (VehicleCheckWrittenOffDetail detail in (RangeObservableCollection<VehicleCheckWrittenOffDetail>)value)
                {
                    if (detail.WrittenOffCategory.ToLower().Equals("salvage"))
                    {
                        isSalvage = true;
                    }
                }

            }

            return isSalvage;
        }


    }


    /// <summary>
    /// Builds a new collection of the non-salvage details in their original order, and null input
    /// gives an empty collection rather than null. A fresh collection is made on each conversion,
    /// so items added to the bound collection afterwards are not copied into it.
    /// </summary>
    public class IsTCCWriteOffNotSalvageFilteredList : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            RangeObservableCollection<VehicleCheckWrittenOffDetail> filteredData = new RangeObservableCollection<VehicleCheckWrittenOffDetail>();

            if (value != null)
            {
                foreach (VehicleCheckWrittenOffDetail detail in (RangeObservableCollection<VehicleCheckWrittenOffDetail>)value)
                {
                    if (!detail.WrittenOffCategory.ToLower().Equals("salvage"))
                    {
                        filteredData.Add(detail);
                    }

                }
            }

            return filteredData;
        }


    }

    /// <summary>
    /// Returns true only when the record is flagged IsWrittenOff and at least one detail has a
    /// category other than "salvage". For example, details "Salvage" and "B" give true, while
    /// salvage-only or empty details give false.
    /// </summary>
    public class IsTCCWriteOffNotSalvage : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {

            bool isNotSalvage = false;

            if (value != null)
            {
                if (((VehicleCheckWrittenOff)value).IsWrittenOff)
                {
                    foreach (VehicleCheckWrittenOffDetail detail in ((VehicleCheckWrittenOff)value).Details)
                    {
                        if (!detail.WrittenOffCategory.ToLower().Equals("salvage"))
                        {
                            isNotSalvage = true;
                        }

                    }
                }
            }

            return isNotSalvage;
        }


    }



    /// <summary>
    /// Returns the exact negation of IsTCCWriteOffNotSalvage for every input, including null (true
    /// here, false there). A written-off record whose details are all salvage therefore counts as
    /// not written off.
    /// </summary>
    public class IsTCCNotWrittenOff : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {

            bool notWrittenOff = true;

            if (value != null)
            {
                if (((VehicleCheckWrittenOff)value).IsWrittenOff)
                {

                    foreach (VehicleCheckWrittenOffDetail detail in ((VehicleCheckWrittenOff)value).Details)
                    {
                        if (!detail.WrittenOffCategory.ToLower().Equals("salvage"))
                        {
                            notWrittenOff = false;
                        }

                    }

                }
            }

            return notWrittenOff;
        }


    }

    /// <summary>
    /// Three-way MOT status: a failed test or null gives StatusRed, a pass with no advisory items
    /// gives StatusGreen, and a pass with one or more advisories gives StatusAmber. The amber check
    /// runs after green is set, so advisories override a plain pass. AdvisoryNoticeItems must be
    /// non-null for a passed test.
    /// </summary>
    public class MotDataColourConverter : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            Color tableDataColour = (Color)Application.Current.Resources["StatusRed"];

            if (value != null)
            {
                if (((MotData)value).TestResult)
                {
                    tableDataColour = (Color)Application.Current.Resources["StatusGreen"];
                    if(((MotData)value).AdvisoryNoticeItems.Count > 0)
                    {
                        tableDataColour = (Color)Application.Current.Resources["StatusAmber"];
                    }
                }

            }

            return tableDataColour;
        }


    }
    
    /// <summary>
    /// Uses the same decision as MotDataColourConverter but returns the DarkGradient variant of
    /// each status key. The two must be changed together to stay consistent.
    /// </summary>
    public class MotDataGradientColourConverter : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            Color tableDataColour = (Color)Application.Current.Resources["StatusRedDarkGradient"];

            if (value != null)
            {
                if (((MotData)value).TestResult)
                {
                    tableDataColour = (Color)Application.Current.Resources["StatusGreenDarkGradient"];
                    if (((MotData)value).AdvisoryNoticeItems.Count > 0)
                    {
                        tableDataColour = (Color)Application.Current.Resources["StatusAmberDarkGradient"];
                    }
                }

            }

            return tableDataColour;
        }


    }

    /// <summary>
    /// Returns "Pass" when TestResult is true and "Fail" otherwise, including for null input, so a
    /// missing MOT record is shown as a failure.
    /// </summary>
    public class MotDataStatusConverter : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {

            string testResult = "Fail";

            if (value != null)
            {
                if (((MotData)value).TestResult)
                {
                    testResult = "Pass";
                }

            }

            return testResult;
        }


    }


    /// <summary>
    /// Sets the text colour for a mileage row. Kilometre rows always get StatusAmber. For mile
    /// rows, a negative difference turns the text red, and IsSalvage, checked second, turns it
    /// white whatever the difference. That white sits on the #660000 background that
    /// MotDataMileageBackgroundColourDifference picks for the same row. Other rows stay black.
    /// </summary>
    public class MotDataMileageColourDifference : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {

            Color difference = Color.Black;


            if (value != null )
            {
                if(!((MileageTableData)value).IsKMs)
                {
                    // Negativity is detected in the text, so Difference must be a non-null string;
                    // for example, "-120" turns red and "120" stays black.
                    if (((MileageTableData)value).Difference.Contains("-"))
                    {
                        difference = Color.Red;
                    }


                    if (((MileageTableData)value).IsSalvage)
                    {
                        difference = Color.White;
                    }
                }
                else
                {
                    difference = (Color)Application.Current.Resources["StatusAmber"];
                }
                
            }

            
            return difference;
        }


    }

    /// <summary>
    /// Uses italics for kilometre rows and for mile rows that are negative or salvage, the same
    /// rows the colour converters highlight. All other rows get no attributes.
    /// </summary>
    public class MotDataMileageFontDifference : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {

            FontAttributes fontAttr = FontAttributes.None;


            if (value != null)
            {
                if (!((MileageTableData)value).IsKMs)
                {
                    if (((MileageTableData)value).Difference.Contains("-") || ((MileageTableData)value).IsSalvage)
                    {
                        fontAttr = FontAttributes.Italic;
                    }

                }
                else
                {
                    fontAttr = FontAttributes.Italic;
                }
            }

                return fontAttr;
        }


    }

    /// <summary>
    /// Picks the row background: kilometre rows get #FFF8F4, and mile rows with a negative
    /// difference get #FFF0F0. Salvage mile rows get #660000, which wins over the negative tint
    /// because it is checked last. Everything else, including null, is white.
    /// </summary>
    public class MotDataMileageBackgroundColourDifference : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {

            Color backgroundColor = Color.White;


            if (value != null)
            {
                if(!((MileageTableData)value).IsKMs)
                {
                    if (((MileageTableData)value).Difference.Contains("-"))
                    {
                        backgroundColor = Color.FromHex("#FFF0F0");
                    }


                    if (((MileageTableData)value).IsSalvage)
                    {
                        backgroundColor = Color.FromHex("#660000");
                    }
                }
                else
                {
                    backgroundColor = Color.FromHex("#FFF8F4");
                }
                
            }


            return backgroundColor;
        }


    }


    /// <summary>
    /// When DVLA results exist, the IsSorn flag decides, and null or false means not SORN. Without
    /// DVLA results, a known tax due date means not SORN. For any non-null model, exactly one of
    /// IsNotSORN and IsSORN is true; for null, both are false.
    /// </summary>
    public class IsNotSORN : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            bool _IsNotSORN = false;

            if (value != null)
            {
                VelmeVikModel vdm = (VelmeVikModel)value;

                if (vdm.VehicleDetails.DvlaResults != null)
                {
                    if (vdm.VehicleDetails.IsSorn == null || !vdm.VehicleDetails.IsSorn.Value)
                    {
                        _IsNotSORN = true;
                    }
                }
                else if (vdm.VehicleDetails.TaxDueDate.HasValue)
                {
                    _IsNotSORN = true;
                }
                
            }


            return _IsNotSORN;
        }


    }

    /// <summary>
    /// Mirrors IsNotSORN. With DVLA results, only an explicit IsSorn of true counts as SORN.
    /// Without them, a missing tax due date counts as SORN.
    /// </summary>
    public class IsSORN : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            bool _IsSORN = false;

            if (value != null)
            {
                VelmeVikModel vdm = (VelmeVikModel)value;
                 
                if (vdm.VehicleDetails.DvlaResults != null)
                {
                   
                    if (vdm.VehicleDetails.IsSorn != null)
                    {
                        if (vdm.VehicleDetails.IsSorn.Value)
                        {
                            _IsSORN = true;
                        }
                    }
                    
                }
                else if (!vdm.VehicleDetails.TaxDueDate.HasValue)
                {
                    _IsSORN = true;
                }
                
            }


            return _IsSORN;
        }


    }





    // Misc

    public class CustomPadding : BaseConverter
    {


        /// <summary>
        /// On Android only, a model with at least one of the eight custom reminder due dates set
        /// drops the right padding to 0 (left, top, right, bottom = 5, 5, 0, 5). Other platforms,
        /// non-model values and null keep 5 on every side.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            Thickness padding = new Thickness(5,5,5,5);

            if(Device.RuntimePlatform.Equals("Android"))
            {
                if (value != null && value is VelmeVikModel)
                {
                    VelmeVikModel vdm = (VelmeVikModel)value;

                    if (vdm.PVD.CustomReminderData.CustomReminderDueDate1 != null ||
                        vdm.PVD.CustomReminderData.CustomReminderDueDate2 != null ||
                        vdm.PVD.CustomReminderData.CustomReminderDueDate3 != null ||
                        vdm.PVD.CustomReminderData.CustomReminderDueDate4 != null ||
                        vdm.PVD.CustomReminderData.CustomReminderDueDate5 != null ||
                        vdm.PVD.CustomReminderData.CustomReminderDueDate6 != null ||
                        vdm.PVD.CustomReminderData.CustomReminderDueDate7 != null ||
                        vdm.PVD.CustomReminderData.CustomReminderDueDate8 != null)
                    {

                        padding = new Thickness(5, 5, 0, 5);

                    }


                }
            }
            

            

            return padding;
        }


    }


    /// <summary>
    /// Works with DisplayCustomRemindersFull so that, when any of the eight reminder dates is set,
    /// exactly one of the two returns true. Phones narrower than 750 get the partial layout, and so
    /// do idioms other than phone and tablet. Wider phones and all tablets get the full one. With
    /// no reminder dates, or a value that isn't a model, this returns false.
    /// </summary>
    public class DisplayCustomRemindersPartial : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            bool visible = false;

            if (value != null)
            {
                if (value is VelmeVikModel)
                {
                    VelmeVikModel vdm = (VelmeVikModel)value;

                    if (vdm.PVD.CustomReminderData.CustomReminderDueDate1 != null ||
                    vdm.PVD.CustomReminderData.CustomReminderDueDate2 != null ||
                    vdm.PVD.CustomReminderData.CustomReminderDueDate3 != null ||
                    vdm.PVD.CustomReminderData.CustomReminderDueDate4 != null ||
                    vdm.PVD.CustomReminderData.CustomReminderDueDate5 != null ||
                    vdm.PVD.CustomReminderData.CustomReminderDueDate6 != null ||
                    vdm.PVD.CustomReminderData.CustomReminderDueDate7 != null ||
                    vdm.PVD.CustomReminderData.CustomReminderDueDate8 != null)
                    {
                        
                        // MainDisplayInfo.Width is in physical pixels, so a phone 720 pixels wide
                        // shows the partial layout and one 1080 pixels wide shows the full layout,
                        // whatever its density.
                        DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
                        

                        double screenWidth = displayInfo.Width;



                        if (Device.Idiom == TargetIdiom.Phone)
                        {

                            if(screenWidth < 750.0)
                            {
                                visible = true;
                            }
                            
                        }
                        else if (Device.Idiom == TargetIdiom.Tablet)
                        {
                            visible = false;
                        }
                        else
                        {
                            visible = true;
                        }


                    }

                    
                }
            }

            return visible;
        }


    }

    /// <summary>
    /// Unlike the partial converter, this casts without a type check, so a non-null value that
    /// isn't a VelmeVikModel throws.
    /// </summary>
    public class DisplayCustomRemindersFull : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            bool visible = false;

            if (value != null)
            {
                VelmeVikModel vdm = (VelmeVikModel)value;

                if (vdm.PVD.CustomReminderData.CustomReminderDueDate1 != null ||
                    vdm.PVD.CustomReminderData.CustomReminderDueDate2 != null ||
                    vdm.PVD.CustomReminderData.CustomReminderDueDate3 != null ||
                    vdm.PVD.CustomReminderData.CustomReminderDueDate4 != null ||
                    vdm.PVD.CustomReminderData.CustomReminderDueDate5 != null ||
                    vdm.PVD.CustomReminderData.CustomReminderDueDate6 != null ||
                    vdm.PVD.CustomReminderData.CustomReminderDueDate7 != null ||
                    vdm.PVD.CustomReminderData.CustomReminderDueDate8 != null)
                {

                    DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;

                    double screenWidth = displayInfo.Width;


                    if (Device.Idiom == TargetIdiom.Phone)
                    {

                        if (screenWidth >= 750.0)
                        {
                            visible = true;
                        }

                    }
                    else if (Device.Idiom == TargetIdiom.Tablet)
                    {
                        visible = true;
                    }
                    else
                    {
                        visible = false;
                    }
                }
            }


            return visible;
        }


    }




    /// <summary>
    /// Colours the MOT tile from the due date computed by Utility.CalcMotDueDate.
    /// NoMotResultsReturnedByDvla is always green. The NoMotDataHeldByDvla branch and the remaining
    /// branch apply the same rules: no due date gives green, a date before today gives red, a date
    /// from today up to now plus 30 days gives amber, and a later date gives green. The pale
    /// #F8F9F9 default appears only for null.
    /// </summary>
    public class GarageMotBackgroundColour : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            Color backgroundColour = Color.FromHex("#F8F9F9");

            if (value != null)
            {
                VelmeVikModel vdm = (VelmeVikModel)value;

                // The due date is computed before the flags are checked, so CalcMotDueDate runs
                // even when NoMotResultsReturnedByDvla makes it unused.
                DateTime? motDueDate = Utility.CalcMotDueDate(vdm);

                if (vdm.VehicleDetails.NoMotResultsReturnedByDvla)
                    {
                    backgroundColour = (Color)Application.Current.Resources["StatusGreen"];
                }
                
                else if (vdm.VehicleDetails.NoMotDataHeldByDvla)
                {
                    if (!motDueDate.HasValue)
                    {
                        backgroundColour = (Color)Application.Current.Resources["StatusGreen"];
                    }
                    else
                    {
                        
                        // The upper bound includes the current time of day while the lower bound
                        // is today's midnight. A date-only due date exactly 30 days ahead is
                        // therefore earlier than now plus 30 days and shows amber, while one 31
                        // days ahead shows green.
                        DateTime futureDate = DateTime.Now.AddDays(30);

                        int isTodayOrFuture = DateTime.Compare(motDueDate.Value, DateTime.Today);

                        int isInNext30Days = DateTime.Compare(motDueDate.Value, futureDate);

                        if (isTodayOrFuture >= 0)
                        {

                            if (isInNext30Days <= 0)
                            {
                                backgroundColour = (Color)Application.Current.Resources["StatusAmber"];
                            }
                            else
                            {
                                backgroundColour = (Color)Application.Current.Resources["StatusGreen"];
                            }
                        }
                        else
                        {
                            backgroundColour = (Color)Application.Current.Resources["StatusRed"];
                        }
                    }
                }
                else
                {
                    if (!motDueDate.HasValue)
                    {
                        backgroundColour = (Color)Application.Current.Resources["StatusGreen"];
                    }
                    else
                    {
                        DateTime futureDate = DateTime.Now.AddDays(30);

                        int isTodayOrFuture = DateTime.Compare(motDueDate.Value, DateTime.Today);

                        int isInNext30Days = DateTime.Compare(motDueDate.Value, futureDate);

                        if (isTodayOrFuture >= 0)
                        {

                            if (isInNext30Days <= 0)
                            {
                                backgroundColour = (Color)Application.Current.Resources["StatusAmber"];
                            }
                            else
                            {
                                backgroundColour = (Color)Application.Current.Resources["StatusGreen"];
                            }
                        }
                        else
                        {
                            backgroundColour = (Color)Application.Current.Resources["StatusRed"];
                        }
                    }
                }
            }

            return backgroundColour;
        }


    }

    /// <summary>
    /// Colours the tax tile. With a tax due date, the day before it is tested against the same red,
    /// amber and green windows. Without one, NotTaxedForOnRoadUse set to true gives green, while
    /// false or null keeps the grey #9AA4AA default.
    /// </summary>
    public class GarageTaxBackgroundColour : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            Color backgroundColour = Color.FromHex("#9AA4AA");

            if (value != null)
            {
                VelmeVikModel vdm = (VelmeVikModel)value;

                if (vdm.VehicleDetails.TaxDueDate.HasValue)
                {

                    if (vdm.VehicleDetails.TaxDueDate.HasValue)
                    {
                        DateTime futureDate = DateTime.Now.AddDays(30);

                        // Shifting back a day means tax due today compares as yesterday and shows
                        // red, while tax due tomorrow compares as today and shows amber.
                        int isTodayOrFuture = DateTime.Compare(vdm.VehicleDetails.TaxDueDate.Value.AddDays(-1), DateTime.Today);

                        int isInNext30Days = DateTime.Compare(vdm.VehicleDetails.TaxDueDate.Value.AddDays(-1), futureDate);

                        if (isTodayOrFuture >= 0)
                        {

                            if (isInNext30Days <= 0)
                            {
                                backgroundColour = (Color)Application.Current.Resources["StatusAmber"];
                            }
                            else
                            {
                                backgroundColour = (Color)Application.Current.Resources["StatusGreen"];
                            }
                        }
                        else
                        {
                            backgroundColour = (Color)Application.Current.Resources["StatusRed"];
                        }

                    }

                }
                else if (vdm.VehicleDetails.NotTaxedForOnRoadUse == true)
                {
                    backgroundColour = (Color)Application.Current.Resources["StatusGreen"];
                }

            }

            return backgroundColour;
        }


    }

    /// <summary>
    /// Applies the 30-day rule directly to a bound nullable date. Null keeps #F8F9F9, and a
    /// non-null value must be a DateTime for the cast.
    /// </summary>
    public class GarageTabBackgroundColour : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            Color backgroundColour = Color.FromHex("#F8F9F9");

            if (value != null)
            {
                DateTime? originalDate = (DateTime?)value;

                DateTime futureDate = DateTime.Now.AddDays(30);

                int isTodayOrFuture = DateTime.Compare(originalDate.Value, DateTime.Today);

                int isInNext30Days = DateTime.Compare(originalDate.Value, futureDate);

                if (isTodayOrFuture >= 0)
                {

                    if (isInNext30Days <= 0)
                    {
                        backgroundColour = (Color)Application.Current.Resources["StatusAmber"];
                    }
                    else
                    {
                        backgroundColour = (Color)Application.Current.Resources["StatusGreen"];
                    }
                }
                else
                {
                    backgroundColour = (Color)Application.Current.Resources["StatusRed"];
                }
            }

            return backgroundColour;
        }


    }


    /// <summary>
    /// Returns white for any non-null value and grey for null. When bound to the same value, the
    /// text is therefore white exactly when GarageTabBackgroundColour picks a status colour.
    /// </summary>
    public class GarageTabTextColour : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            Color textColour = Color.Gray;

            if (value != null )
            {
                textColour = Color.White;
            }

            return textColour;
        }


    }

    #region Vehicle Details Page Converters

    /// <summary>
    /// Shortens make names by case-sensitive substring: "HARLEY", "VOLKSWAGEN" and "BENZ" become
    /// HARLEY, VW and MERCEDES, so "MERCEDES-BENZ" gives "MERCEDES". The checks run in sequence and
    /// a later match overwrites an earlier one. Other names pass through unchanged, and null gives
    /// "NOT AVAILABLE".
    /// </summary>
    public class MakeText : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            string outputText = "NOT AVAILABLE";


            if (value != null)
            {

                outputText = (string)value;

                if(((string)value).Contains("HARLEY"))
                {
                    outputText = "HARLEY";
                }

                if (((string)value).Contains("VOLKSWAGEN"))
                {
                    outputText = "VW";
                }

                if (((string)value).Contains("BENZ"))
                {
                    outputText = "MERCEDES";
                }
            }

            return outputText;
        }


    }


    /// <summary>
    /// Rewrites the text only when it contains "VOLKSWAGEN". In that case, text containing
    /// "TRANSPORTER" or "T-SPORTER T30" becomes "T-SPORTER", so "VOLKSWAGEN TRANSPORTER T30" gives
    /// "T-SPORTER". Other text passes through unchanged, and null gives a single space.
    /// </summary>
    public class ModelText : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            string outputText = " ";


            if (value != null)
            {
                if (((string)value).Contains("VOLKSWAGEN"))
                {
                    if (((string)value).Contains("TRANSPORTER"))
                    {
                        outputText = "T-SPORTER";
                    }
                    else if (((string)value).Contains("T-SPORTER T30"))
                    {
                        outputText = "T-SPORTER";
                    }
                    else
                    {
                        outputText = (string)value;
                    }
                }
                else
                {
                    outputText = (string)value;
                }
            }

            return outputText;
        }


    }

    /// <summary>
    /// The plate starts as PlateBlue. A fuel of "ELECTRICITY" or "ELECTRIC" in any case turns it
    /// StatusGreen, and Fuel must be non-null for the comparison.
    /// </summary>
    public class NumberPlateColour : BaseConverter
    {


        public override object Convert(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            Color plateColour = (Color)Application.Current.Resources["PlateBlue"];

            if (value != null)
            {
                VelmeVikModel vdm = (VelmeVikModel)value;

                if (vdm.VehicleDetails.Fuel.ToUpper().Equals("ELECTRICITY") || vdm.VehicleDetails.Fuel.ToUpper().Equals("ELECTRIC"))
                {
                    plateColour = (Color)Application.Current.Resources["StatusGreen"];
                }

                // Checked last, so a failed lookup shows red even for an electric vehicle.
                if (!vdm.Success)
                {
                    plateColour = (Color)Application.Current.Resources["StatusRed"];
                }
            }

            return plateColour;
        }


    }


    #endregion

}
