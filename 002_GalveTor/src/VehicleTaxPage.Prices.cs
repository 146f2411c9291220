/*
 * Holds the fixed price tables that the Rate getter in the other part of VehicleTaxPage copies
 * into the page's payment members. Each table is an eight-entry array of display strings that
 * already carry the pound sign or 'N/A', and Rate reads them only by position: 0 is the
 * twelve-month single payment, 1 the twelve-month direct debit, 2 the total paid by monthly direct
 * debit, 3 one monthly instalment, 4 a six-month single payment, 5 two of those, 6 one six-month
 * direct debit and 7 two of those. No arithmetic happens at run time, so a tariff change means
 * editing every affected string.
 */
using System;
using Syncfusion.SfChart.XForms;
using PubSub;
using Xamarin.Forms;

namespace GalveTor
{
    public partial class VehicleTaxPage : BaseContentPage
    {
        #region addPricesPetElectric

        /// <summary>
        /// Computed once, when the class's static fields are initialised, from the device clock:
        /// the first of April in the year current at that moment. It is not recomputed afterwards,
        /// so a process that stays alive into a new year keeps the old year's value.
        /// </summary>
        static readonly DateTime AprilExemptDate = new DateTime(DateTime.Now.Year, 4, 1);
        /// <summary>
        /// The first of January in the year forty years before the year current at type
        /// initialisation. For a process started in year Y it is January 1 of Y − 40, and like the
        /// April value it does not move while the process lives.
        /// </summary>
        static readonly DateTime ManufacturedExemptDate = new DateTime(DateTime.Now.Year - 40, 1, 1);


        /// <summary>
        /// Every entry is £0, so all payment options for an electric motorcycle or trike show as
        /// zero. Rate copies only entries 0, 2 and 3 from this table.
        /// </summary>
        static string[] PricesMotorcyclesElectric = new string[] {"£0","£0","£0",
                                                                   "£0", "£0", "£0",
                                                                   "£0", "£0"};
        
        // -	Row B
        
        static string[] PricesMotorcyclesNotOver150cc = new string[] {"£25","£25","£26.25",
                                                                       "£2.19", "N/A", "N/A",
                                                                       "N/A", "N/A"};
        
        // -	Row C

        static string[] PricesMotorcycles151to400cc = new string[] {"£55", "£55", "£57.75",
                                                                     "£4.81", "£30.25", "£60.50",
                                                                     "£28.88", "£57.76"};
       
        // -	Row D

        static string[] PricesMotorcycles401to600cc = new string[] {"£84", "£84", "£88.20",
                                                                     "£7.35", "£46.20", "£92.40",
                                                                     "£44.10", "£88.20"};

        // -	Row E

        static string[] PricesMotorcyclesOver600cc = new string[] {"£117", "£117", "£122.85",
                                                                    "£10.24", "£64.35", "£128.70",
                                                                    "£61.43", "£122.86"};


        // -	Row F

        static string[] PricesLGVRegisteredPostMarch2001 = new string[] {"£335", "£335", "£351.75",
                                                                          "£29.31", "£184.25", "£368.50",
                                                                          "£175.88", "£351.76"};


        // -	Row G

        static string[] PricesLGVRegisteredPostMarch2001Electric = new string[] {"£0", "£0", "£0",
                                                                                   "£0", "£0", "£0",
                                                                                   "£0", "£0"};

        


        /// <summary>
        /// All priced tables follow the pattern visible here. Entry 2 is entry 0 × 1.05 (140 →
        /// 147), entry 3 is entry 2 / 12 (12.25), entry 4 is entry 0 × 0.55 (77), entry 5 doubles
        /// entry 4 (154), entry 6 halves entry 2 (73.50) and entry 7 doubles entry 6 (147). Entries
        /// 0 and 1 are equal in every table. When halving leaves half a penny, the rounded figure
        /// is what gets doubled, so some entry 7 values sit one penny above entry 2.
        /// </summary>
        static string[] PricesLGVEuro4Euro5 = new string[] {"£140", "£140", "£147",
                                                             "£12.25", "£77", "£154",
                                                             "£73.50", "£147"};
        
        /// <summary>
        /// Rate uses this table for goods vehicles in the N2 or 3501–7500 kg band and for the
        /// pre-2001 two-axle rigid-body case. Its rounding shows the half-penny effect: 173.25 / 2
        /// = 86.625 is stored as 86.63, and doubling that gives 173.26 rather than 173.25.
        /// </summary>
        static string[] PricesHGVA0 = new string[] {"£165", "£165", "£173.25",
                                                     "£14.44", "£90.75", "£181.50",
                                                     "£86.63", "£173.26"};



        /// <summary>
        /// Used by Rate for goods vehicles with N3 approval or a revenue weight of 7501–11999 kg.
        /// Here the halves divide evenly, so entry 7 (210) equals entry 2.
        /// </summary>
        static string[] PricesHGVB0 = new string[] {"£200", "£200", "£210",
                                                     "£17.50", "£110", "£220",
                                                     "£105", "£210"};


        /// <summary>
        /// Chosen for vehicles registered before March 2001, weighing up to 3500 kg, with at most
        /// 1549 cc. Its figures match PricesRegisteredMarch2001ToMarch2017PetrolDiesel_F, but the
        /// two are separate arrays, so editing one leaves the other unchanged.
        /// </summary>
        static string[] PricesRegisteredBeforeMarch2001Under1549cc = new string[] {"£210", "£210", "£220.50",
                                                                                    "£18.38", "£115.50", "£231",
                                                                                    "£110.25", "£220.50"};


        // -	Row J

        static string[] PricesRegisteredBeforeMarch2001over1549cc = new string[] {"£345", "£345", "£362.25",
                                                                                   "£30.19", "£189.75", "£379.50",
                                                                                   "£181.13", "£362.26"};



        /// <summary>
        /// Lowest CO2 band. Only entries 0 and 1 are prices, so when Rate copies the other six
        /// entries, the monthly and six-month members display 'N/A'.
        /// </summary>
        static string[] PricesRegisteredMarch2001ToMarch2017PetrolDiesel_A   = new string[] {"£0", "£0", "N/A",
                                                                                                    "N/A", "N/A", "N/A",
                                                                                                    "N/A", "N/A"};


        /// <summary>
        /// Bands B and C have monthly entries but 'N/A' six-month ones: 20 × 1.05 = 21 in total by
        /// monthly debit, paid as 21 / 12 = 1.75 a month.
        /// </summary>
        static string[] PricesRegisteredMarch2001ToMarch2017PetrolDiesel_B   = new string[] {"£20", "£20", "£21",
                                                                                                    "£1.75", "N/A", "N/A",
                                                                                                    "N/A", "N/A"};


        static string[] PricesRegisteredMarch2001ToMarch2017PetrolDiesel_C   = new string[] {"£35", "£35", "£36.75",
                                                                                                    "£3.06", "N/A", "N/A",
                                                                                                    "N/A", "N/A"};


        /// <summary>
        /// Band D is the first petrol/diesel band with six-month options: 160 × 0.55 = 88 for six
        /// months paid at once, and 168 / 2 = 84 per six-month debit.
        /// </summary>
        static string[] PricesRegisteredMarch2001ToMarch2017PetrolDiesel_D   = new string[] {"£160", "£160", "£168",
                                                                                                    "£14", "£88", "£176",
                                                                                                    "£84", "£168"};



        static string[] PricesRegisteredMarch2001ToMarch2017PetrolDiesel_E   = new string[] {"£190", "£190", "£199.50",
                                                                                                    "£16.63", "£104.50", "£209",
                                                                                                    "£99.75", "£199.50"};



        static string[] PricesRegisteredMarch2001ToMarch2017PetrolDiesel_F   = new string[] {"£210", "£210", "£220.50",
                                                                                                    "£18.38", "£115.50", "£231",
                                                                                                    "£110.25", "£220.50"};


        static string[] PricesRegisteredMarch2001ToMarch2017PetrolDiesel_G   = new string[] {"£255", "£255", "£267.75",
                                                                                                    "£22.31", "£140.25", "£280.50",
                                                                                                    "£133.88", "£267.76"};


        static string[] PricesRegisteredMarch2001ToMarch2017PetrolDiesel_H   = new string[] {"£305", "£305", "£320.25",
                                                                                                    "£26.69", "£167.75", "£335.50",
                                                                                                    "£160.13", "£320.26"};


        static string[] PricesRegisteredMarch2001ToMarch2017PetrolDiesel_I   = new string[] {"£335", "£335", "£351.75",
                                                                                                    "£29.31", "£184.25", "£368.50",
                                                                                                    "£175.88", "£351.76"};


        static string[] PricesRegisteredMarch2001ToMarch2017PetrolDiesel_J   = new string[] {"£385", "£385", "£404.25",
                                                                                                    "£33.69", "£211.75", "£423.50",
                                                                                                    "£202.13", "£404.26"};


        static string[] PricesRegisteredMarch2001ToMarch2017PetrolDiesel_K   = new string[] {"£415", "£415", "£435.75",
                                                                                                    "£36.31", "£228.25", "£456.50",
                                                                                                    "£217.88", "£435.76"};


        /// <summary>
        /// Here 745.50 / 2 = 372.75 divides exactly, so entry 7 equals entry 2. In band M below,
        /// 771.75 / 2 = 385.875 rounds to 385.88, and entry 7 becomes 771.76.
        /// </summary>
        static string[] PricesRegisteredMarch2001ToMarch2017PetrolDiesel_L   = new string[] {"£710", "£710", "£745.50",
                                                                                                    "£62.13", "£390.50", "£781",
                                                                                                    "£372.75", "£745.50"};



        static string[] PricesRegisteredMarch2001ToMarch2017PetrolDiesel_M   = new string[] {"£735", "£735", "£771.75",
                                                                                                    "£64.31", "£404.25", "£808.50",
                                                                                                    "£385.88", "£771.76"};


        static string[] PricesRegisteredMarch2001ToMarch2017Alternative_A    = new string[] {"£0", "£0", "N/A",
                                                                                                    "N/A", "N/A", "N/A",
                                                                                                    "N/A", "N/A"};


        /// <summary>
        /// Each alternative-fuel table from band B upward is £10 below the petrol/diesel table of
        /// the same letter: 10 against 20 here, 725 against 735 in band M. Band A is £0 in both.
        /// </summary>
        static string[] PricesRegisteredMarch2001ToMarch2017Alternative_B    = new string[] {"£10", "£10", "£10.50",
                                                                                                    "£0.88", "N/A", "N/A",
                                                                                                    "N/A", "N/A"};


        static string[] PricesRegisteredMarch2001ToMarch2017Alternative_C    = new string[] {"£25", "£25", "£26.25",
                                                                                                    "£2.19", "N/A", "N/A",
                                                                                                    "N/A", "N/A"};


        static string[] PricesRegisteredMarch2001ToMarch2017Alternative_D    = new string[] {"£150", "£150", "£157.50",
                                                                                                    "£13.13", "£82.50", "£165",
                                                                                                    "£78.75", "£157.50"};


        static string[] PricesRegisteredMarch2001ToMarch2017Alternative_E    = new string[] {"£180", "£180", "£189",
                                                                                                    "£15.75", "£99", "£198",
                                                                                                    "£94.50", "£189"};


        static string[] PricesRegisteredMarch2001ToMarch2017Alternative_F    = new string[] {"£200", "£200", "£210",
                                                                                                    "£17.50", "£110", "£220",
                                                                                                    "£105", "£210"};

        static string[] PricesRegisteredMarch2001ToMarch2017Alternative_G   = new string[] {"£245", "£245", "£257.25",
                                                                                                    "£21.44", "£134.75", "£269.50",
                                                                                                    "£128.63", "£257.26"};


        static string[] PricesRegisteredMarch2001ToMarch2017Alternative_H    = new string[] {"£295", "£295", "£309.75",
                                                                                                    "£25.81", "£162.25", "£324.50",
                                                                                                    "£154.88", "£309.76"};



        static string[] PricesRegisteredMarch2001ToMarch2017Alternative_I    = new string[] {"£325", "£325", "£341.25",
                                                                                                    "£28.44", "£178.75", "£357.50",
                                                                                                    "£170.63", "£341.26"};


        static string[] PricesRegisteredMarch2001ToMarch2017Alternative_J    = new string[] {"£375", "£375", "£393.75",
                                                                                                    "£32.81", "£206.25", "£412.50",
                                                                                                    "£196.88", "£393.76"};


        static string[] PricesRegisteredMarch2001ToMarch2017Alternative_K    = new string[] {"£405", "£405", "£425.25",
                                                                                                    "£35.44", "£222.75", "£445.50",
                                                                                                    "£212.63", "£425.26"};



        static string[] PricesRegisteredMarch2001ToMarch2017Alternative_L   = new string[] {"£700", "£700", "£735",
                                                                                                   "£61.25", "£385", "£770",
                                                                                                   "£367.50", "£735"};



        static string[] PricesRegisteredMarch2001ToMarch2017Alternative_M   = new string[] {"£725", "£725", "£761.25",
                                                                                                   "£63.44", "£398.75", "£797.50",
                                                                                                   "£380.63", "£761.26"};


        /// <summary>
        /// The standard and premium electric tables are both all £0, so once Rate picks them every
        /// standard and premium member shows zero.
        /// </summary>
        static string[] RegisteredApril2017StandardElec = new string[] {"£0", "£0", "£0",
                                                                          "£0", "£0", "£0",
                                                                          "£0", "£0"};



        static string[] RegisteredApril2017PremiumElec = new string[] {"£0", "£0", "£0",
                                                                         "£0", "£0", "£0",
                                                                         "£0", "£0"};

        /// <summary>
        /// Same figures as band E of the 2001–2017 petrol/diesel tables. Rate pairs this table with
        /// the premium table below and returns entry 0 of this one as the rate.
        /// </summary>
        static string[] RegisteredApril2017StandardPetrolDiesel = new string[] {"£190", "£190", "£199.50",
                                                                                  "£16.63", "£104.50", "£209",
                                                                                  "£99.75", "£199.50"};


        /// <summary>
        /// Premium figures for petrol and diesel: 600 × 1.05 = 630 by monthly debit, 630 / 12 =
        /// 52.50 a month, and 600 × 0.55 = 330 for six months at once.
        /// </summary>
        static string[] RegisteredApril2017PremiumPetrolDiesel = new string[] {"£600", "£600", "£630",
                                                                                 "£52.50", "£330", "£660",
                                                                                 "£315", "£630"};


        /// <summary>
        /// £10 below the petrol/diesel standard table (180 against 190). The premium table that
        /// follows is likewise £10 below its petrol/diesel counterpart (590 against 600).
        /// </summary>
        static string[] RegisteredApril2017StandardAlternative = new string[] {"£180", "£180", "£189",
                                                                                 "£15.75", "£99", "£198",
                                                                                 "£94.50", "£189"};


        static string[] RegisteredApril2017PremiumAlternative = new string[] {"£590", "£590", "£619.50",
                                                                                "£51.63", "£324.50", "£649",
                                                                                "£309.75", "£619.50"};

        #endregion
    }
}
