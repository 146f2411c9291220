/*
 * Holds four fixed integer timing values for the partial page class, set once at type
 * initialization.
 */
namespace GalveTor
{
    public partial class InsuranceQuotePage : BaseContentPage
    {
        /// <summary>
        /// These are plain counts, so any code using them supplies the time unit.
        /// </summary>
        private static readonly int TWO_MINUTES = 2;
        private static readonly int FIVE_SECONDS = 5;
        private static readonly int TEN_SECONDS = 10;
        private static readonly int TWENTY_SECONDS = 20;
    }
}
