/*
 * Simple holders for chart data: a salvage flag with MOT data, and one year and odometer string
 * pair per plotted point.
 */
namespace GalveTor
{
    public class GraphData : BaseBindableObject
    {
        public bool IsSalvage = false;

        public MotData GraphMotData = null;
    }

    public class SfGraphEntry
	{
		public string Year { get; set; }

		public string Odometer { get; set; }

		public SfGraphEntry(string year, string odometer)
		{
			Year = year;
			Odometer = odometer;
		}
	}
}
