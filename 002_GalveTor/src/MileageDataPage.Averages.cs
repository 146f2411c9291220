/*
 * Declares fixed reference annual mileages for cars and motorcycles, and a 1.6 miles-to-kilometres
 * factor, as static values.
 */
namespace GalveTor
{
    using Syncfusion.SfChart.XForms;
    using Xamarin.Forms;

    public partial class MileageDataPage : BaseContentPage
    {
        private static readonly long UK_AVERAGE_MILEAGE_CAR = 7090;
        private static readonly long UK_AVERAGE_MILEAGE_MOTORCYCLE = 4838;
        private static readonly double MILES_TO_KMS = 1.6;
    }
}
