// Stands in for the axes, styles, markers, colour model, behaviours and enums of Syncfusion.SfChart.XForms
// that the mileage and MOT history charts set.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum AxisLabelsIntersectAction { None, Hide, MultipleRows, Wrap }
    public enum NumericalPadding { Auto, None, Normal, Round, Additional }
    public enum ChartColorPalette { None, Metro, Natural, Custom }
    public enum ZoomMode { X, Y, Xy }
    public enum DataMarkerPosition { Inner, Center, Outer }
    public enum CircularSeriesDataMarkerPosition { Inside, Outside }
    public enum ConnectorLineType { Line, Bezier }
    public enum DataMarkerType { None, Ellipse, Square, Text }
    public enum LabelContent { YValue, Percentage }

    public class ChartLabelStyle
    {
        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public string LabelFormat { get; set; }
    }

    public class ChartAxisLabelStyle : ChartLabelStyle
    {
    }

    public class DataMarkerLabelStyle : ChartLabelStyle
    {
    }

    public abstract class ChartAxis
    {
        public ChartAxisLabelStyle LabelStyle { get; set; } = new ChartAxisLabelStyle();
        public double LabelRotationAngle { get; set; }
        public AxisLabelsIntersectAction LabelsIntersectAction { get; set; } = AxisLabelsIntersectAction.Hide;
    }

    public class CategoryAxis : ChartAxis
    {
        public double Interval { get; set; }
    }

    public class NumericalAxis : ChartAxis
    {
        public double? Minimum { get; set; }
        public int MinorTicksPerInterval { get; set; }
        public NumericalPadding RangePadding { get; set; } = NumericalPadding.Auto;
    }

    public class ChartDataMarker
    {
        public bool ShowLabel { get; set; } = true;
        public DataMarkerType MarkerType { get; set; } = DataMarkerType.Ellipse;
        public LabelContent LabelContent { get; set; } = LabelContent.YValue;
        public DataMarkerLabelStyle LabelStyle { get; set; } = new DataMarkerLabelStyle();
    }

    public class ChartColorModel
    {
        public ChartColorPalette Palette { get; set; } = ChartColorPalette.Metro;
        public List<Color> CustomBrushes { get; set; } = new List<Color>();
    }

    public abstract class ChartBehavior
    {
    }

    /// <summary>
    /// This class only holds settings. The real behaviour handles pinch, pan and double-tap
    /// gestures on the chart itself.
    /// </summary>
    public class ChartZoomPanBehavior : ChartBehavior
    {
        public bool EnablePanning { get; set; } = true;
        public bool EnableZooming { get; set; } = true;
        public bool EnableDoubleTap { get; set; } = true;
        public bool EnableSelectionZooming { get; set; }
        public bool EnableDirectionalZooming { get; set; }
        public ZoomMode ZoomMode { get; set; } = ZoomMode.Xy;
    }
}
