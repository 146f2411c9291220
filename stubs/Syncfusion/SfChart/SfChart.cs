// Stands in for Syncfusion.SfChart.XForms.SfChart: a plain Xamarin.Forms view that shows each series'
// points as text rows ("x: y", with the share of the total for pie series), redrawn when the series change.
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    /// <summary>
    /// Any change to Series, or a Changed event from a series in it, rebuilds every label row.
    /// PrimaryAxis, SecondaryAxis, ChartBehaviors and ChartPadding are stored but never read,
    /// whereas the real chart draws with them.
    /// </summary>
    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    public class ChartBehaviorCollection : ObservableCollection<ChartBehavior>
    {
    }

    public class SfChart : ContentView
    {
        readonly StackLayout _rows = new StackLayout { Spacing = 0 };

        public SfChart()
        {
            Series.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                    foreach (ChartSeries series in e.OldItems)
                        series.Changed -= SeriesChanged;
                if (e.NewItems != null)
                    foreach (ChartSeries series in e.NewItems)
                        series.Changed += SeriesChanged;
                Redraw();
            };
            Content = _rows;
        }

        public ChartSeriesCollection Series { get; } = new ChartSeriesCollection();
        public ChartBehaviorCollection ChartBehaviors { get; } = new ChartBehaviorCollection();
        public ChartAxis PrimaryAxis { get; set; }
        public ChartAxis SecondaryAxis { get; set; }
        public Thickness ChartPadding { get; set; }

        void SeriesChanged(object sender, System.EventArgs e)
        {
            Redraw();
        }

        void Redraw()
        {
            _rows.Children.Clear();
            foreach (var series in Series.ToList())
            {
                var points = series.GetPoints();
                var total = points.Sum(p => ToDouble(p.Value));
                foreach (var point in points)
                {
                    var text = point.Key + ": " + point.Value;
                    if (series is CircularSeries && total > 0)
                        text += " (" + (ToDouble(point.Value) * 100 / total).ToString("0", CultureInfo.InvariantCulture) + "%)";
                    _rows.Children.Add(new Label { Text = text });
                }
            }
        }

        static double ToDouble(object value)
        {
            if (value == null)
                return 0;
            double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out var result);
            return result;
        }
    }
}
