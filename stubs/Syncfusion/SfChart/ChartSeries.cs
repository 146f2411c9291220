// Stands in for the series of Syncfusion.SfChart.XForms (column, bar, line, pie): each reads its points
// from ItemsSource through XBindingPath / YBindingPath and tells its chart when they change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartSeries
    {
        object _itemsSource;
        string _xBindingPath;
        string _yBindingPath;

        internal event EventHandler Changed;

        /// <summary>
        /// These are plain CLR properties, so XAML bindings cannot target ItemsSource or the
        /// binding paths. The real series expose them as bindable properties.
        /// </summary>
        public object ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (_itemsSource is INotifyCollectionChanged oldSource)
                    oldSource.CollectionChanged -= SourceCollectionChanged;
                _itemsSource = value;
                if (_itemsSource is INotifyCollectionChanged newSource)
                    newSource.CollectionChanged += SourceCollectionChanged;
                OnChanged();
            }
        }

        public string XBindingPath
        {
            get => _xBindingPath;
            set { _xBindingPath = value; OnChanged(); }
        }

        public string YBindingPath
        {
            get => _yBindingPath;
            set { _yBindingPath = value; OnChanged(); }
        }

        public bool EnableTooltip { get; set; }
        public DataTemplate TooltipTemplate { get; set; }
        public ChartColorModel ColorModel { get; set; } = new ChartColorModel();
        public Color Color { get; set; } = Color.Default;
        public ChartDataMarker DataMarker { get; set; }
        public bool IsVisibleOnLegend { get; set; }

        // The series' points as (x, y) pairs read from ItemsSource.
        internal IList<KeyValuePair<object, object>> GetPoints()
        {
            var points = new List<KeyValuePair<object, object>>();
            if (ItemsSource is IEnumerable items)
            {
                foreach (var item in items)
                    points.Add(new KeyValuePair<object, object>(item.GetPropertyValue(XBindingPath), item.GetPropertyValue(YBindingPath)));
            }
            return points;
        }

        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnChanged();
        }

        void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public abstract class CartesianSeries : ChartSeries
    {
        public double StrokeWidth { get; set; } = 1;
    }

    public class LineSeries : CartesianSeries
    {
    }

    public class ColumnSeries : CartesianSeries
    {
        public double Width { get; set; } = 0.8;
        public DataMarkerPosition DataMarkerPosition { get; set; } = DataMarkerPosition.Inner;
    }

    public class BarSeries : ColumnSeries
    {
    }

    public abstract class CircularSeries : ChartSeries
    {
        public double CircularCoefficient { get; set; } = 0.8;
        public bool ExplodeOnTouch { get; set; }
        public bool ExplodeAll { get; set; }
        public double ExplodeRadius { get; set; }
        public bool ShowMarkerAtLineEnd { get; set; }
        public bool EnableSmartLabels { get; set; }
        public ConnectorLineType ConnectorLineType { get; set; } = ConnectorLineType.Line;
        public CircularSeriesDataMarkerPosition DataMarkerPosition { get; set; } = CircularSeriesDataMarkerPosition.Inside;
    }

    public class PieSeries : CircularSeries
    {
    }
}
