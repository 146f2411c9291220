/*
 * Works out the annual tax figure shown on the page from Vdm.VehicleDetails. As a side effect, it
 * fills the page's single-payment, direct-debit, total-cost and premium members from the price
 * tables in the other part of the class. All of this happens inside the Rate getter: an if/else
 * chain picks one table by exemption, vehicle kind, registration period, revenue weight, type
 * approval, fuel and CO2 figure, then copies entries by fixed position. Reading Rate is what
 * populates those members, so it has to be read before them, and every read runs the whole chain
 * again. Failure comes back as the string 'Error'.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Extensions;
using System.Text.RegularExpressions;
using GalveTor.Services;

namespace GalveTor
{
    /// <summary>
    /// Page to display results of tax calulation.
    /// </summary>
    public partial class VehicleTaxPage : BaseContentPage
    {
        /// <summary>
        /// Returns entry 0 of the chosen table (the twelve-month single payment), '£0' for a
        /// historic exemption, or 'Error'. Branches copy different subsets of entries, and members
        /// a branch does not assign keep whatever an earlier read stored in them. The Prem members
        /// are assigned only for cars outside the 2001–2017 window.
        /// </summary>
        public string Rate
        {
            get
            {
                // Starts as 'Error' so that every path which assigns nothing returns that string
                // without extra code. Such paths include an unparsable year, CO2 text holding
                // 'NOT' or no digits, a goods vehicle outside the weight bands, and a vehicle of
                // no known kind.
                string rateToReturn = "Error";

                // Any exception in the chain lands in the catch below. An example is ToUpper
                // called on a null Fuel, Wheelplan, VehicleTypeApproval or CO2Emissions string,
                // which throws NullReferenceException. The caller then gets 'Error' instead of the
                // exception.
                try
                {
                    int year = 0;
                    // Only whether Year parses matters; the parsed number is not read again. A
                    // non-numeric or empty Year skips the whole chain and reaches the final return
                    // with 'Error', and no payment member is touched.
                    if (int.TryParse(Vdm.VehicleDetails.Year, out year))
                    {
                        // Checked before vehicle kind, so a historic-exempt vehicle returns '£0'
                        // whatever its kind, fuel or age. This path assigns no payment member, so
                        // those members keep any values from a previous read.
                        if (IsHistoricExempt)
                        {
                            return "£0";
                        }
                        else
                        #region Motorbike and trike calculations
                        if (IsMotorbike || IsTrike)
                        {
                            // Motorbikes get four cylinder-capacity bands; trikes, handled after
                            // the motorbike block, get three. Both paths return straight away, so
                            // the weight, goods-vehicle and car checks below never run for them.
                            if (IsMotorbike)
                            {
                                // Contains on the upper-cased fuel matches any text holding
                                // ELECTRIC, such as 'ELECTRICITY' or a description that names
                                // another fuel alongside it. The test runs before capacity, so
                                // such a bike gets the £0 table whatever its cc.
                                if (Vdm.VehicleDetails.Fuel.ToUpper().Contains("ELECTRIC"))
                                {
                                    //electrice zero emission
                                    DirectDebitMonthly = PricesMotorcyclesElectric[3];
                                    // The zero-rate path assigns only the monthly instalment, its
                                    // total and the returned rate. The six-month and twelve-month
                                    // members are left as they were.
                                    TotalCostDirectDebitMonthly = PricesMotorcyclesElectric[2];
                                    rateToReturn = PricesMotorcyclesElectric[0];
                                }
                                else if (Vdm.VehicleDetails.CylinderCapacity <= 150)
                                {
                                    //not over 150cc
                                    DirectDebitMonthly = PricesMotorcyclesNotOver150cc[3];
                                    // Capacity up to and including 150 cc. Only entries 3, 2 and 0
                                    // are copied: £2.19 a month, £26.25 in total by monthly debit
                                    // (25 × 1.05), and a £25 rate.
                                    TotalCostDirectDebitMonthly = PricesMotorcyclesNotOver150cc[2];
                                    rateToReturn = PricesMotorcyclesNotOver150cc[0];
                                }
                                else if (Vdm.VehicleDetails.CylinderCapacity >= 151 && Vdm.VehicleDetails.CylinderCapacity <= 400)
                                {
                                    //151 to 400cc      
                                    DirectDebitMonthly = PricesMotorcycles151to400cc[3];
                                    // Covers 151 to 400 inclusive and copies the same three
                                    // entries as the bands above: £4.81 a month, £57.75 in total
                                    // and a £55 rate. The six-month entries in this table are not
                                    // read on this path.
                                    TotalCostDirectDebitMonthly = PricesMotorcycles151to400cc[2];
                                    rateToReturn = PricesMotorcycles151to400cc[0];
                                }
                                else if (Vdm.VehicleDetails.CylinderCapacity >= 401 && Vdm.VehicleDetails.CylinderCapacity <= 600)
                                {
                                    //401 to 600cc
                                    SinglePaymentSixMonths = PricesMotorcycles401to600cc[4];
                                    // From 401 cc upward every standard payment member is
                                    // assigned. The twelve-month single payment and its total both
                                    // take entry 0, and the twelve-month direct debit and its
                                    // total both take entry 1, so each pair shows £84 here.
                                    SinglePaymentTwelveMonths = PricesMotorcycles401to600cc[0];
                                    DirectDebitMonthly = PricesMotorcycles401to600cc[3];
                                    DirectDebitSixMonths = PricesMotorcycles401to600cc[6];
                                    DirectDebitTwelveMonths = PricesMotorcycles401to600cc[1];
                                    TotalCostDirectDebitMonthly = PricesMotorcycles401to600cc[2];
                                    // Entry 7 is twice the rounded entry 6: 44.10 × 2 = 88.20
                                    // here, equal to the monthly total. For over 600 cc, 61.43 × 2
                                    // = 122.86 comes out one penny above that table's 122.85.
                                    TotalCostDirectDebitSixMonths = PricesMotorcycles401to600cc[7];
                                    TotalCostDirectDebitTwelveMonths = PricesMotorcycles401to600cc[1];
                                    TotalCostSinglePaymentSixMonths = PricesMotorcycles401to600cc[5];
                                    TotalCostSinglePaymentTwelveMonths = PricesMotorcycles401to600cc[0];
                                    rateToReturn = PricesMotorcycles401to600cc[0];
                                }
                                else
                                {
                                    //Over 600cc
                                    SinglePaymentSixMonths = PricesMotorcyclesOver600cc[4];
                                    // Takes every capacity not caught by the three comparisons
                                    // above, which for a whole-number capacity means anything over
                                    // 600 cc: £117 a year, £10.24 a month or £64.35 for six months
                                    // at once.
                                    SinglePaymentTwelveMonths = PricesMotorcyclesOver600cc[0];
                                    DirectDebitMonthly = PricesMotorcyclesOver600cc[3];
                                    DirectDebitSixMonths = PricesMotorcyclesOver600cc[6];
                                    DirectDebitTwelveMonths = PricesMotorcyclesOver600cc[1];
                                    TotalCostDirectDebitMonthly = PricesMotorcyclesOver600cc[2];
                                    TotalCostDirectDebitSixMonths = PricesMotorcyclesOver600cc[7];
                                    TotalCostDirectDebitTwelveMonths = PricesMotorcyclesOver600cc[1];
                                    TotalCostSinglePaymentSixMonths = PricesMotorcyclesOver600cc[5];
                                    TotalCostSinglePaymentTwelveMonths = PricesMotorcyclesOver600cc[0];
                                    rateToReturn = PricesMotorcyclesOver600cc[0];
                                }
                                // Returning here stops a motorbike from running on into the trike
                                // code that follows, which would reassign the same members using
                                // the trike bands.
                                return rateToReturn;
                            }

                            // Trike path, reached only when IsTrike is true and IsMotorbike is
                            // false. It uses the same electric and 150 cc tests as motorbikes,
                            // with the same substring match on fuel.
                            if (Vdm.VehicleDetails.Fuel.ToUpper().Contains("ELECTRIC"))
                            {
                                //electrice zero emission
                                DirectDebitMonthly = PricesMotorcyclesElectric[3];
                                TotalCostDirectDebitMonthly = PricesMotorcyclesElectric[2];
                                rateToReturn = PricesMotorcyclesElectric[0];
                            }
                            else if (Vdm.VehicleDetails.CylinderCapacity <= 150)
                            {
                                //not over 150cc
                                DirectDebitMonthly = PricesMotorcyclesNotOver150cc[3];
                                // A trike up to 150 cc is priced exactly like a motorbike of that
                                // size: £25 a year, with only the monthly pair and the rate
                                // assigned.
                                TotalCostDirectDebitMonthly = PricesMotorcyclesNotOver150cc[2];
                                rateToReturn = PricesMotorcyclesNotOver150cc[0];
                            }
                            else
                            {
                                // Every trike above 150 cc is priced from the over-600 cc table
                                // with no intermediate bands. Example: a 250 cc trike gets £117,
                                // where a 250 cc motorbike gets £55.
                                SinglePaymentSixMonths = PricesMotorcyclesOver600cc[4];
                                SinglePaymentTwelveMonths = PricesMotorcyclesOver600cc[0];
                                DirectDebitMonthly = PricesMotorcyclesOver600cc[3];
                                DirectDebitSixMonths = PricesMotorcyclesOver600cc[6];
                                DirectDebitTwelveMonths = PricesMotorcyclesOver600cc[1];
                                TotalCostDirectDebitMonthly = PricesMotorcyclesOver600cc[2];
                                TotalCostDirectDebitSixMonths = PricesMotorcyclesOver600cc[7];
                                TotalCostDirectDebitTwelveMonths = PricesMotorcyclesOver600cc[1];
                                TotalCostSinglePaymentSixMonths = PricesMotorcyclesOver600cc[5];
                                TotalCostSinglePaymentTwelveMonths = PricesMotorcyclesOver600cc[0];
                                rateToReturn = PricesMotorcyclesOver600cc[0];
                            }
                            // Returns whichever of the three trike rates was chosen; like the
                            // motorbike return, this keeps the later categories from running.
                            return rateToReturn;
                        }
                        #endregion
                        else
                        #region Pre March 2001 calculations (not motorbike or trike)
                        if (IsRegisteredPreMarch2001 && Vdm.VehicleDetails.RevenueWeight <= 3500)
                        {
                            // This block takes any pre-March-2001 vehicle up to 3500 kg revenue
                            // weight that is not a motorbike or trike, since it is tested before
                            // the goods-vehicle and car checks. Cylinder capacity alone picks the
                            // band, and 1549 cc itself falls in the lower one: 1549 cc gives £210,
                            // 1550 cc gives £345.
                            if (Vdm.VehicleDetails.CylinderCapacity <= 1549)
                            {
                                // Lower pre-2001 band: £115.50 for six months at once, £18.38 a
                                // month (220.50 / 12 = 18.375 rounded), and £110.25 per six-month
                                // debit.
                                SinglePaymentSixMonths = PricesRegisteredBeforeMarch2001Under1549cc[4];
                                SinglePaymentTwelveMonths = PricesRegisteredBeforeMarch2001Under1549cc[0];
                                DirectDebitMonthly = PricesRegisteredBeforeMarch2001Under1549cc[3];
                                DirectDebitSixMonths = PricesRegisteredBeforeMarch2001Under1549cc[6];
                                DirectDebitTwelveMonths = PricesRegisteredBeforeMarch2001Under1549cc[1];
                                TotalCostDirectDebitMonthly = PricesRegisteredBeforeMarch2001Under1549cc[2];
                                TotalCostDirectDebitSixMonths = PricesRegisteredBeforeMarch2001Under1549cc[7];
                                TotalCostDirectDebitTwelveMonths = PricesRegisteredBeforeMarch2001Under1549cc[1];
                                TotalCostSinglePaymentSixMonths = PricesRegisteredBeforeMarch2001Under1549cc[5];
                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredBeforeMarch2001Under1549cc[0];
                                rateToReturn = PricesRegisteredBeforeMarch2001Under1549cc[0];
                            }
                            else
                            {
                                // Upper pre-2001 band: £345 a year, £362.25 by monthly debit at
                                // £30.19 a month, or £189.75 for six months at once. It does not
                                // return early, so control goes on to the final return.
                                SinglePaymentSixMonths = PricesRegisteredBeforeMarch2001over1549cc[4];
                                SinglePaymentTwelveMonths = PricesRegisteredBeforeMarch2001over1549cc[0];
                                DirectDebitMonthly = PricesRegisteredBeforeMarch2001over1549cc[3];
                                DirectDebitSixMonths = PricesRegisteredBeforeMarch2001over1549cc[6];
                                DirectDebitTwelveMonths = PricesRegisteredBeforeMarch2001over1549cc[1];
                                TotalCostDirectDebitMonthly = PricesRegisteredBeforeMarch2001over1549cc[2];
                                TotalCostDirectDebitSixMonths = PricesRegisteredBeforeMarch2001over1549cc[7];
                                TotalCostDirectDebitTwelveMonths = PricesRegisteredBeforeMarch2001over1549cc[1];
                                TotalCostSinglePaymentSixMonths = PricesRegisteredBeforeMarch2001over1549cc[5];
                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredBeforeMarch2001over1549cc[0];
                                rateToReturn = PricesRegisteredBeforeMarch2001over1549cc[0];
                            }
                        }
                        #endregion
                        else
                        #region Pre March 2001, revenue weight over 3500 and wheelplan is two axel rigid body
                        if (IsRegisteredPreMarch2001 && Vdm.VehicleDetails.Wheelplan.ToUpper().Contains("2 AXLE RIGID BODY") && Vdm.VehicleDetails.RevenueWeight > 3500 && Vdm.VehicleDetails.RevenueWeight <= 7500 && !IsLGVorHGV && !IsCar)
                        {
                            // Reached only by a pre-March-2001 vehicle whose wheelplan text
                            // contains '2 AXLE RIGID BODY', whose revenue weight is over 3500 and
                            // at most 7500, and which is neither a goods vehicle nor a car. Such a
                            // vehicle is priced from the same table as an N2 goods vehicle: £165 a
                            // year or £14.44 a month.
                            SinglePaymentSixMonths = PricesHGVA0[4];
                            SinglePaymentTwelveMonths = PricesHGVA0[0];
                            DirectDebitMonthly = PricesHGVA0[3];
                            DirectDebitSixMonths = PricesHGVA0[6];
                            DirectDebitTwelveMonths = PricesHGVA0[1];
                            TotalCostDirectDebitMonthly = PricesHGVA0[2];
                            TotalCostDirectDebitSixMonths = PricesHGVA0[7];
                            TotalCostDirectDebitTwelveMonths = PricesHGVA0[1];
                            TotalCostSinglePaymentSixMonths = PricesHGVA0[5];
                            TotalCostSinglePaymentTwelveMonths = PricesHGVA0[0];
                            rateToReturn = PricesHGVA0[0];
                        }
                        #endregion
                        else
                        #region Light goods and heavy goods vehicles
                        if (IsLGVorHGV)
                        {
                            // The three goods-vehicle bands each test type approval OR weight, in
                            // order, so the first true test wins. Example: approval 'N3' with
                            // revenue weight 3000 takes this first branch, because the weight test
                            // succeeds. Approval 'N1' with weight 9000 also lands here, because
                            // the N1 substring is checked before any heavier band.
                            if (Vdm.VehicleDetails.VehicleTypeApproval.ToUpper().Contains("N1") || Vdm.VehicleDetails.RevenueWeight <= 3500)
                            {
                                // Unlike the motorcycle test, this compares the whole upper-cased
                                // fuel text for equality. Only exactly 'ELECTRIC' or 'ELECTRICITY'
                                // selects the zero table; a longer description containing the word
                                // falls to the standard £335 table.
                                if (Vdm.VehicleDetails.Fuel.ToUpper() == "ELECTRIC" || Vdm.VehicleDetails.Fuel.ToUpper() == "ELECTRICITY")
                                {
                                    // All ten standard members are assigned from the all-zero
                                    // table, so every payment option for an electric light goods
                                    // vehicle reads £0.
                                    SinglePaymentSixMonths = PricesLGVRegisteredPostMarch2001Electric[4];
                                    SinglePaymentTwelveMonths = PricesLGVRegisteredPostMarch2001Electric[0];
                                    DirectDebitMonthly = PricesLGVRegisteredPostMarch2001Electric[3];
                                    DirectDebitSixMonths = PricesLGVRegisteredPostMarch2001Electric[6];
                                    DirectDebitTwelveMonths = PricesLGVRegisteredPostMarch2001Electric[1];
                                    TotalCostDirectDebitMonthly = PricesLGVRegisteredPostMarch2001Electric[2];
                                    TotalCostDirectDebitSixMonths = PricesLGVRegisteredPostMarch2001Electric[7];
                                    TotalCostDirectDebitTwelveMonths = PricesLGVRegisteredPostMarch2001Electric[1];
                                    TotalCostSinglePaymentSixMonths = PricesLGVRegisteredPostMarch2001Electric[5];
                                    TotalCostSinglePaymentTwelveMonths = PricesLGVRegisteredPostMarch2001Electric[0];
                                    rateToReturn = PricesLGVRegisteredPostMarch2001Electric[0];
                                }
                                else
                                {
                                    // Standard light goods table: £335 a year, £351.75 by twelve
                                    // monthly debits of £29.31, or two six-month debits of £175.88
                                    // totalling £351.76.
                                    SinglePaymentSixMonths = PricesLGVRegisteredPostMarch2001[4];
                                    SinglePaymentTwelveMonths = PricesLGVRegisteredPostMarch2001[0];
                                    DirectDebitMonthly = PricesLGVRegisteredPostMarch2001[3];
                                    DirectDebitSixMonths = PricesLGVRegisteredPostMarch2001[6];
                                    DirectDebitTwelveMonths = PricesLGVRegisteredPostMarch2001[1];
                                    TotalCostDirectDebitMonthly = PricesLGVRegisteredPostMarch2001[2];
                                    TotalCostDirectDebitSixMonths = PricesLGVRegisteredPostMarch2001[7];
                                    TotalCostDirectDebitTwelveMonths = PricesLGVRegisteredPostMarch2001[1];
                                    TotalCostSinglePaymentSixMonths = PricesLGVRegisteredPostMarch2001[5];
                                    TotalCostSinglePaymentTwelveMonths = PricesLGVRegisteredPostMarch2001[0];
                                    rateToReturn = PricesLGVRegisteredPostMarch2001[0];
                                }
                            }
                            else if (Vdm.VehicleDetails.VehicleTypeApproval.ToUpper().Contains("N2") || (Vdm.VehicleDetails.RevenueWeight > 3500 && Vdm.VehicleDetails.RevenueWeight <= 7500))
                            {
                                // N2 approval or a weight of 3501–7500 kg, when the N1/3500 test
                                // above failed. A weight of exactly 3500 never reaches here, since
                                // the first branch takes it.
                                SinglePaymentSixMonths = PricesHGVA0[4];
                                SinglePaymentTwelveMonths = PricesHGVA0[0];
                                DirectDebitMonthly = PricesHGVA0[3];
                                DirectDebitSixMonths = PricesHGVA0[6];
                                DirectDebitTwelveMonths = PricesHGVA0[1];
                                TotalCostDirectDebitMonthly = PricesHGVA0[2];
                                TotalCostDirectDebitSixMonths = PricesHGVA0[7];
                                TotalCostDirectDebitTwelveMonths = PricesHGVA0[1];
                                TotalCostSinglePaymentSixMonths = PricesHGVA0[5];
                                TotalCostSinglePaymentTwelveMonths = PricesHGVA0[0];
                                rateToReturn = PricesHGVA0[0];
                            }
                            else if (Vdm.VehicleDetails.VehicleTypeApproval.ToUpper().Contains("N3") || (Vdm.VehicleDetails.RevenueWeight > 7500 && Vdm.VehicleDetails.RevenueWeight <= 11999))
                            {
                                // N3 approval or a weight from 7501 to 11999 kg: £200 a year,
                                // £17.50 a month, or £105 per six-month debit.
                                SinglePaymentSixMonths = PricesHGVB0[4];
                                SinglePaymentTwelveMonths = PricesHGVB0[0];
                                DirectDebitMonthly = PricesHGVB0[3];
                                DirectDebitSixMonths = PricesHGVB0[6];
                                DirectDebitTwelveMonths = PricesHGVB0[1];
                                TotalCostDirectDebitMonthly = PricesHGVB0[2];
                                TotalCostDirectDebitSixMonths = PricesHGVB0[7];
                                TotalCostDirectDebitTwelveMonths = PricesHGVB0[1];
                                TotalCostSinglePaymentSixMonths = PricesHGVB0[5];
                                TotalCostSinglePaymentTwelveMonths = PricesHGVB0[0];
                                rateToReturn = PricesHGVB0[0];
                            }
                            else
                            {
                                // A goods vehicle over 11999 kg whose approval text holds none of
                                // N1, N2 or N3 ends here. It returns 'Error' with no member
                                // assigned.
                                return rateToReturn;
                            }
                        }
                        #endregion
                        else
                        #region Cars
                        if (IsCar)
                        {
                            #region Car registered between 1st march 2001 and 31st March 2017
                            // Only cars in the March 2001–March 2017 window are priced by CO2
                            // band. Any other car that reaches this block takes the flat
                            // standard-and-premium tables further down.
                            if (IsRegisteredMarch2001ToMarch2017)
                            {
                                // CO2 text containing 'NOT', in any case, skips the banding
                                // entirely. rateToReturn then stays 'Error', and the getter
                                // reaches the final return with no member assigned.
                                if (!Vdm.VehicleDetails.CO2Emissions.ToUpper().Contains("NOT"))
                                {
                                    // Compare gives a negative result when the registration date
                                    // is earlier than the fixed cut-off date written in this line.
                                    // That result matters only together with CO2 over 225, in the
                                    // first test of each fuel chain.
                                    int exemptionResult = System.DateTime.Compare(Vdm.VehicleDetails.DateOfRegistration, new DateTime(2006, 3, 23));
                                    // Every run of non-digit characters is removed, so '158 g/km'
                                    // becomes '158'. A decimal point is removed as well, so
                                    // '158.5' becomes 1585 and lands in the top band. Text with no
                                    // digits leaves an empty string.
                                    string strippedString = Regex.Replace((Vdm.VehicleDetails.CO2Emissions), "[^0-9]+", string.Empty);
                                    int intCo2 = 0;

                                    // If parsing fails, because the string is empty or holds more
                                    // digits than an int can take, no band is chosen and the
                                    // getter returns 'Error'. A successful parse is never
                                    // negative, because the minus sign was stripped.
                                    if (int.TryParse(strippedString, out intCo2))
                                    {

                                        // Fuel is matched by substring, so any description
                                        // containing PETROL or DIESEL uses the petrol/diesel
                                        // tables. Everything else, electric included, takes the
                                        // Alternative tables in the else branch.
                                        if (Vdm.VehicleDetails.Fuel.ToUpper().Contains("PETROL") || Vdm.VehicleDetails.Fuel.ToUpper().Contains("DIESEL"))
                                        {
                                            // Tested before the ordinary bands, so a car
                                            // registered before the cut-off with more than 225
                                            // g/km is held at band K instead of L or M. Example:
                                            // 240 g/km registered before the cut-off gives £415;
                                            // the same car registered on or after it gives £710.
                                            if (intCo2 > 225 && exemptionResult < 0)
                                            {
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[0];
                                            }
                                            else if (intCo2 <= 100)
                                            {
                                                // Up to 100 g/km the table holds only the two
                                                // twelve-month entries, both £0. Every monthly and
                                                // six-month member therefore shows 'N/A'.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_A[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_A[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_A[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_A[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_A[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_A[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_A[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_A[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_A[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_A[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_A[0];
                                            }
                                            else if (intCo2 >= 101 && intCo2 <= 110)
                                            {
                                                // Because intCo2 is a whole number, the ranges leave
                                                // no gaps: each lower bound is one above the
                                                // previous upper bound. Band B: £20 a year, or £21
                                                // by monthly debit at £1.75 a month, with six-month
                                                // members 'N/A'.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_B[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_B[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_B[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_B[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_B[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_B[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_B[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_B[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_B[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_B[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_B[0];
                                            }
                                            else if (intCo2 >= 111 && intCo2 <= 120)
                                            {
                                                // 111–120 g/km: £35 a year, £36.75 by monthly debit,
                                                // and 36.75 / 12 = 3.0625 shown as £3.06. The
                                                // six-month members get 'N/A'.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_C[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_C[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_C[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_C[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_C[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_C[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_C[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_C[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_C[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_C[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_C[0];
                                            }
                                            else if (intCo2 >= 121 && intCo2 <= 130)
                                            {
                                                // 121–130 g/km, the first band with six-month
                                                // figures: £160 a year, £88 for six months at once,
                                                // £84 per six-month debit. Example: '125g/km' strips
                                                // to 125 and lands here.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_D[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_D[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_D[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_D[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_D[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_D[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_D[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_D[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_D[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_D[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_D[0];
                                            }
                                            else if (intCo2 >= 131 && intCo2 <= 140)
                                            {
                                                // 131–140 g/km: £190 a year, £16.63 a month (199.50
                                                // / 12 = 16.625 rounded), £104.50 for six months at
                                                // once.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_E[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_E[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_E[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_E[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_E[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_E[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_E[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_E[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_E[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_E[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_E[0];
                                            }
                                            else if (intCo2 >= 141 && intCo2 <= 150)
                                            {
                                                // 141–150 g/km: £210 a year, £18.38 a month, £110.25
                                                // per six-month debit. These are the same figures as
                                                // the pre-2001 small-engine table.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_F[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_F[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_F[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_F[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_F[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_F[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_F[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_F[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_F[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_F[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_F[0];
                                            }
                                            else if (intCo2 >= 151 && intCo2 <= 165)
                                            {
                                                // 151–165 g/km is the first band wider than ten: 165
                                                // stays here and 166 moves to H. Values: £255 a
                                                // year, £22.31 a month, and £133.88 per six-month
                                                // debit, doubling to £267.76.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_G[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_G[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_G[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_G[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_G[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_G[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_G[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_G[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_G[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_G[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_G[0];
                                            }
                                            else if (intCo2 >= 166 && intCo2 <= 175)
                                            {
                                                // 166–175 g/km: £305 a year, £320.25 by monthly
                                                // debit at £26.69 a month, or £167.75 for six months
                                                // at once.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_H[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_H[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_H[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_H[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_H[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_H[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_H[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_H[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_H[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_H[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_H[0];
                                            }
                                            else if (intCo2 >= 176 && intCo2 <= 185)
                                            {
                                                // 176–185 g/km: £335 a year, £29.31 a month, £184.25
                                                // for six months at once. These figures match the
                                                // standard light goods table.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_I[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_I[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_I[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_I[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_I[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_I[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_I[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_I[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_I[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_I[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_I[0];
                                            }
                                            else if (intCo2 >= 186 && intCo2 <= 200)
                                            {
                                                // 186–200 g/km: £385 a year, £33.69 a month, £211.75
                                                // for six months at once, and £202.13 per six-month
                                                // debit.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_J[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_J[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_J[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_J[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_J[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_J[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_J[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_J[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_J[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_J[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_J[0];
                                            }
                                            else if (intCo2 >= 201 && intCo2 <= 225)
                                            {
                                                // Cars of 201–225 g/km get band K whatever their
                                                // registration date. The first test above sends
                                                // older cars beyond 225 g/km to this same table:
                                                // £415 a year or £36.31 a month.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K[0];
                                            }
                                            else if (intCo2 >= 226 && intCo2 <= 255)
                                            {
                                                // Only cars registered on or after the cut-off reach
                                                // 226–255 g/km, since older ones were already given
                                                // band K. Values: £710 a year, £62.13 a month,
                                                // £372.75 per six-month debit.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_L[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_L[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_L[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_L[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_L[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_L[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_L[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_L[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_L[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_L[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_L[0];
                                            }
                                            else if (intCo2 > 255)
                                            {
                                                // Top band for any whole number above 255, including
                                                // the large values a figure with its decimal point
                                                // removed can produce: £735 a year or £64.31 a
                                                // month.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_M[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_M[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_M[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_M[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_M[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_M[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_M[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_M[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_M[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_M[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017PetrolDiesel_M[0];
                                            }
                                        }
                                        else
                                        {
                                            // The alternative-fuel chain mirrors the petrol/diesel
                                            // chain band for band, including the band K hold for
                                            // older cars above 225 g/km. Example: 240 g/km
                                            // registered before the cut-off gives £405 instead of
                                            // £700.
                                            if (intCo2 > 225 && exemptionResult < 0)
                                            {
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017Alternative_K[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_K[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_K[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_K[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_K[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_K[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_K[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_K[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_K[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_K[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_K[0];
                                            }
                                            else if (intCo2 <= 100)
                                            {
                                                // Alternative band A: £0 for the twelve-month
                                                // entries and 'N/A' for every monthly and six-month
                                                // member, exactly as for petrol and diesel.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017Alternative_A[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_A[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_A[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_A[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_A[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_A[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_A[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_A[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_A[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_A[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_A[0];
                                            }
                                            else if (intCo2 >= 101 && intCo2 <= 110)
                                            {
                                                // 101–110 g/km: £10 a year, £10.50 by monthly debit,
                                                // and 10.50 / 12 = 0.875 shown as £0.88.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017Alternative_B[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_B[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_B[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_B[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_B[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_B[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_B[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_B[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_B[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_B[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_B[0];
                                            }
                                            else if (intCo2 >= 111 && intCo2 <= 120)
                                            {
                                                // 111–120 g/km: £25 a year, £26.25 by monthly debit
                                                // at £2.19 a month; the six-month members get 'N/A'.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017Alternative_C[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_C[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_C[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_C[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_C[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_C[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_C[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_C[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_C[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_C[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_C[0];
                                            }
                                            else if (intCo2 >= 121 && intCo2 <= 130)
                                            {
                                                // 121–130 g/km: £150 a year, £82.50 for six months
                                                // at once (150 × 0.55), £78.75 per six-month debit.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017Alternative_D[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_D[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_D[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_D[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_D[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_D[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_D[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_D[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_D[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_D[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_D[0];
                                            }
                                            else if (intCo2 >= 131 && intCo2 <= 140)
                                            {
                                                // 131–140 g/km: £180 a year, £15.75 a month, £99 for
                                                // six months at once. These are the same figures as
                                                // the post-2017 standard alternative table.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017Alternative_E[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_E[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_E[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_E[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_E[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_E[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_E[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_E[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_E[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_E[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_E[0];
                                            }
                                            else if (intCo2 >= 141 && intCo2 <= 150)
                                            {
                                                // 141–150 g/km: £200 a year, £17.50 a month, £105
                                                // per six-month debit.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017Alternative_F[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_F[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_F[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_F[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_F[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_F[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_F[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_F[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_F[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_F[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_F[0];
                                            }
                                            else if (intCo2 >= 151 && intCo2 <= 165)
                                            {
                                                // 151–165 g/km: £245 a year, £21.44 a month, and
                                                // £128.63 per six-month debit, doubling to £257.26.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017Alternative_G[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_G[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_G[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_G[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_G[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_G[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_G[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_G[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_G[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_G[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_G[0];
                                            }
                                            else if (intCo2 >= 166 && intCo2 <= 175)
                                            {
                                                // 166–175 g/km: £295 a year, £25.81 a month, £162.25
                                                // for six months at once.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017Alternative_H[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_H[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_H[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_H[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_H[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_H[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_H[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_H[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_H[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_H[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_H[0];
                                            }
                                            else if (intCo2 >= 176 && intCo2 <= 185)
                                            {
                                                // 176–185 g/km: £325 a year, £28.44 a month, £178.75
                                                // for six months at once.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017Alternative_I[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_I[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_I[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_I[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_I[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_I[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_I[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_I[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_I[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_I[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_I[0];
                                            }
                                            else if (intCo2 >= 186 && intCo2 <= 200)
                                            {
                                                // 186–200 g/km: £375 a year, £32.81 a month, £196.88
                                                // per six-month debit.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017Alternative_J[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_J[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_J[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_J[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_J[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_J[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_J[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_J[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_J[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_J[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_J[0];
                                            }
                                            else if (intCo2 >= 201 && intCo2 <= 225)
                                            {
                                                // 201–225 g/km, and the table the first alternative
                                                // test also uses for older cars above 225 g/km: £405
                                                // a year or £35.44 a month.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017Alternative_K[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_K[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_K[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_K[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_K[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_K[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_K[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_K[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_K[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_K[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_K[0];
                                            }
                                            else if (intCo2 >= 226 && intCo2 <= 255)
                                            {
                                                // 226–255 g/km, reached only by cars registered on
                                                // or after the cut-off: £700 a year, £61.25 a month,
                                                // £367.50 per six-month debit.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017Alternative_L[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_L[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_L[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_L[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_L[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_L[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_L[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_L[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_L[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_L[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_L[0];
                                            }
                                            else if (intCo2 > 255)
                                            {
                                                // Any alternative-fuel figure above 255: £725 a
                                                // year, £63.44 a month, or £380.63 per six-month
                                                // debit, doubling to £761.26.
                                                rateToReturn = PricesRegisteredMarch2001ToMarch2017Alternative_M[0];
                                                SinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_M[4];
                                                SinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_M[0];
                                                DirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_M[3];
                                                DirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_M[6];
                                                DirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_M[1];
                                                TotalCostDirectDebitMonthly = PricesRegisteredMarch2001ToMarch2017Alternative_M[2];
                                                TotalCostDirectDebitSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_M[7];
                                                TotalCostDirectDebitTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_M[1];
                                                TotalCostSinglePaymentSixMonths = PricesRegisteredMarch2001ToMarch2017Alternative_M[5];
                                                TotalCostSinglePaymentTwelveMonths = PricesRegisteredMarch2001ToMarch2017Alternative_M[0];
                                            }
                                        }
                                    }

                                }
                            }
                            #endregion
                            #region Cars not registered between March 2001 and March 2017
                            else
                            {
                                // This path alone assigns PremiumRate and the Prem members
                                // alongside the standard ones; the returned rate is still the
                                // standard entry 0. IsPetrolDiesel is checked before IsElectric,
                                // so a vehicle for which both are true gets the petrol/diesel
                                // tables.
                                if (IsPetrolDiesel)
                                {
                                    rateToReturn = RegisteredApril2017StandardPetrolDiesel[0];
                                    SinglePaymentSixMonths = RegisteredApril2017StandardPetrolDiesel[4];
                                    SinglePaymentTwelveMonths = RegisteredApril2017StandardPetrolDiesel[0];
                                    DirectDebitMonthly = RegisteredApril2017StandardPetrolDiesel[3];
                                    DirectDebitSixMonths = RegisteredApril2017StandardPetrolDiesel[6];
                                    DirectDebitTwelveMonths = RegisteredApril2017StandardPetrolDiesel[1];
                                    TotalCostDirectDebitMonthly = RegisteredApril2017StandardPetrolDiesel[2];
                                    TotalCostDirectDebitSixMonths = RegisteredApril2017StandardPetrolDiesel[7];
                                    TotalCostDirectDebitTwelveMonths = RegisteredApril2017StandardPetrolDiesel[1];
                                    TotalCostSinglePaymentSixMonths = RegisteredApril2017StandardPetrolDiesel[5];
                                    TotalCostSinglePaymentTwelveMonths = RegisteredApril2017StandardPetrolDiesel[0];
                                    // Premium petrol/diesel figures: £600 a year, £630 by monthly
                                    // debit at £52.50 a month, or £330 for six months at once. The
                                    // returned rate stays at the standard £190.
                                    PremiumRate = RegisteredApril2017PremiumPetrolDiesel[0];
                                    SinglePaymentSixMonthsPrem = RegisteredApril2017PremiumPetrolDiesel[4];
                                    SinglePaymentTwelveMonthsPrem = RegisteredApril2017PremiumPetrolDiesel[0];
                                    DirectDebitMonthlyPrem = RegisteredApril2017PremiumPetrolDiesel[3];
                                    DirectDebitSixMonthsPrem = RegisteredApril2017PremiumPetrolDiesel[6];
                                    DirectDebitTwelveMonthsPrem = RegisteredApril2017PremiumPetrolDiesel[1];
                                    TotalCostDirectDebitMonthlyPrem = RegisteredApril2017PremiumPetrolDiesel[2];
                                    TotalCostDirectDebitSixMonthsPrem = RegisteredApril2017PremiumPetrolDiesel[7];
                                    TotalCostDirectDebitTwelveMonthsPrem = RegisteredApril2017PremiumPetrolDiesel[1];
                                    TotalCostSinglePaymentSixMonthsPrem = RegisteredApril2017PremiumPetrolDiesel[5];
                                    TotalCostSinglePaymentTwelveMonthsPrem = RegisteredApril2017PremiumPetrolDiesel[0];
                                }
                                else if (IsElectric)
                                {
                                    // Both electric tables are all £0, so the returned rate and
                                    // every standard and premium member read £0.
                                    rateToReturn = RegisteredApril2017StandardElec[0];
                                    SinglePaymentSixMonths = RegisteredApril2017StandardElec[4];
                                    SinglePaymentTwelveMonths = RegisteredApril2017StandardElec[0];
                                    DirectDebitMonthly = RegisteredApril2017StandardElec[3];
                                    DirectDebitSixMonths = RegisteredApril2017StandardElec[6];
                                    DirectDebitTwelveMonths = RegisteredApril2017StandardElec[1];
                                    TotalCostDirectDebitMonthly = RegisteredApril2017StandardElec[2];
                                    TotalCostDirectDebitSixMonths = RegisteredApril2017StandardElec[7];
                                    TotalCostDirectDebitTwelveMonths = RegisteredApril2017StandardElec[1];
                                    TotalCostSinglePaymentSixMonths = RegisteredApril2017StandardElec[5];
                                    TotalCostSinglePaymentTwelveMonths = RegisteredApril2017StandardElec[0];
                                    PremiumRate = RegisteredApril2017PremiumElec[0];
                                    SinglePaymentSixMonthsPrem = RegisteredApril2017PremiumElec[4];
                                    SinglePaymentTwelveMonthsPrem = RegisteredApril2017PremiumElec[0];
                                    DirectDebitMonthlyPrem = RegisteredApril2017PremiumElec[3];
                                    DirectDebitSixMonthsPrem = RegisteredApril2017PremiumElec[6];
                                    DirectDebitTwelveMonthsPrem = RegisteredApril2017PremiumElec[1];
                                    TotalCostDirectDebitMonthlyPrem = RegisteredApril2017PremiumElec[2];
                                    TotalCostDirectDebitSixMonthsPrem = RegisteredApril2017PremiumElec[7];
                                    TotalCostDirectDebitTwelveMonthsPrem = RegisteredApril2017PremiumElec[1];
                                    TotalCostSinglePaymentSixMonthsPrem = RegisteredApril2017PremiumElec[5];
                                    TotalCostSinglePaymentTwelveMonthsPrem = RegisteredApril2017PremiumElec[0];
                                }
                                else
                                {
                                    // Any car for which neither IsPetrolDiesel nor IsElectric is
                                    // true: £180 standard and £590 premium, each £10 below the
                                    // petrol/diesel figures.
                                    rateToReturn = RegisteredApril2017StandardAlternative[0];
                                    SinglePaymentSixMonths = RegisteredApril2017StandardAlternative[4];
                                    SinglePaymentTwelveMonths = RegisteredApril2017StandardAlternative[0];
                                    DirectDebitMonthly = RegisteredApril2017StandardAlternative[3];
                                    DirectDebitSixMonths = RegisteredApril2017StandardAlternative[6];
                                    DirectDebitTwelveMonths = RegisteredApril2017StandardAlternative[1];
                                    TotalCostDirectDebitMonthly = RegisteredApril2017StandardAlternative[2];
                                    TotalCostDirectDebitSixMonths = RegisteredApril2017StandardAlternative[7];
                                    TotalCostDirectDebitTwelveMonths = RegisteredApril2017StandardAlternative[1];
                                    TotalCostSinglePaymentSixMonths = RegisteredApril2017StandardAlternative[5];
                                    TotalCostSinglePaymentTwelveMonths = RegisteredApril2017StandardAlternative[0];
                                    PremiumRate = RegisteredApril2017PremiumAlternative[0];
                                    SinglePaymentSixMonthsPrem = RegisteredApril2017PremiumAlternative[4];
                                    SinglePaymentTwelveMonthsPrem = RegisteredApril2017PremiumAlternative[0];
                                    DirectDebitMonthlyPrem = RegisteredApril2017PremiumAlternative[3];
                                    DirectDebitSixMonthsPrem = RegisteredApril2017PremiumAlternative[6];
                                    DirectDebitTwelveMonthsPrem = RegisteredApril2017PremiumAlternative[1];
                                    TotalCostDirectDebitMonthlyPrem = RegisteredApril2017PremiumAlternative[2];
                                    TotalCostDirectDebitSixMonthsPrem = RegisteredApril2017PremiumAlternative[7];
                                    TotalCostDirectDebitTwelveMonthsPrem = RegisteredApril2017PremiumAlternative[1];
                                    TotalCostSinglePaymentSixMonthsPrem = RegisteredApril2017PremiumAlternative[5];
                                    TotalCostSinglePaymentTwelveMonthsPrem = RegisteredApril2017PremiumAlternative[0];
                                }
                            }
                            #endregion
                        }
                        #endregion
                        #region Can't determine rate
                        else
                        {
                            // Reached by a vehicle that matched none of the categories above. No
                            // branch has assigned rateToReturn at this point, so it is 'Error'
                            // whichever way this test goes, and no member has been set.
                            if (IsRegisteredPreMarch2001)
                            {
                                rateToReturn = "Error";
                            }
                            return rateToReturn;
                        }
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    // Reports the exception with the fixed summary constant and this page. Members
                    // assigned before the throw keep those values.
                    AnalyticsManager.HandleException(Constants.EXCEPTION_SUMMARY_PROBLEM_CALCULATING_RATE,this, ex);
                    rateToReturn = "Error";
                    // Sets the flag before returning, so that the caller can see a failure
                    // occurred as well as getting the 'Error' text.
                    DisplayErrorMessage = true;
                    return rateToReturn;
                }

                // Common exit for branches that assign without returning: pre-2001 vehicles up to
                // 3500 kg, the rigid-body case, the matched goods-vehicle bands and every car
                // path. An unparsable Year also exits here with 'Error'.
                return rateToReturn;
            }
        }
    }
}
