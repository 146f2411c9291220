/*
 * Plain data points for charts: one pairs a result label with its count, the other a year label
 * with its count; both are filled by their constructors and stay writable afterwards.
 */
namespace GalveTor
{
    public class SfPieChartEntry
    {
        public SfPieChartEntry(string motresult, int total)
        {
            this.MotResult = motresult;
            this.Total = total;
        }

        public string MotResult { get; set; }
        public int Total { get; set; }
    }

    public class SfFailAdvisoryChartEntry
    {
        public SfFailAdvisoryChartEntry(string year, int total)
        {
            this.Year = year;
            this.Total = total;
        }

        public string Year { get; set; }
        public int Total { get; set; }

    }

}
