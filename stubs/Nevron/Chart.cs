// Stand-in for Nevron.Chart and Nevron.Chart.Wpf (Nevron charting). Written from the callers in
// this repository: documents, charts, legends, axes with their scale configurators and view
// ranges, and series that keep their data points, as the code sets them. Nothing is laid out or
// drawn: NChartControl is an empty WPF control (a plain object when built with NO_WPF, for the
// tests under Mono), paint callbacks are never called and axes have no view bounds on screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Nevron.Dom;
using Nevron.GraphicsCore;

namespace Nevron.Chart
{
    public enum StandardAxis { PrimaryY, PrimaryX, SecondaryY, LeftY = PrimaryY, BottomX = PrimaryX }
    public enum SeriesType { Line, Bar, Pie }
    public enum BoundsMode { None, Fit }
    public enum PredefinedChartStyle { Default, Style1 }
    public enum PredefinedLegendStyle { Bottom, Style1 }
    public enum MajorTickMode { AutoMinor, AutoMinorCount, CustomStep }
    public enum LabelFitMode { StepOne, Rotate }
    public enum ChartWallType { Back, Left, XY }
    public enum MultiBarMode { Series }
    public enum PieLabelMode { Value }
    public enum SeriesLegendMode { DataPoints }

    /// <summary>Anything placed in a document: a chart or a legend.</summary>
    public class NPanel
    {
        public NSizeL Size { get; set; }
        public NPointL Location { get; set; }
        public BoundsMode BoundsMode { get; set; }
    }

    public class NPanelPaintEventArgs : EventArgs
    {
        public NGraphicsContext Graphics { get; }
        public NPanelPaintEventArgs(NGraphicsContext graphics) { Graphics = graphics; }
    }

    public class NGraphicsContext
    {
        public System.Drawing.Graphics DeviceGraphics { get; }
        public NGraphicsContext(System.Drawing.Graphics deviceGraphics) { DeviceGraphics = deviceGraphics; }
    }

    public interface INPaintCallback
    {
        void OnBeforePaint(NPanel panel, NPanelPaintEventArgs eventArgs);
        void OnAfterPaint(NPanel panel, NPanelPaintEventArgs eventArgs);
    }

    /// <summary>The drawing context of a chart view; the stand-in never draws, so it is empty.</summary>
    public class NViewContext { }

    public class NChartView
    {
        public NViewContext Context { get; } = new NViewContext();
    }

    /// <summary>Maps chart values to view pixels. With nothing laid out, points stay as given.</summary>
    public class NScale2DToViewTransformation
    {
        public NScale2DToViewTransformation(NViewContext context, NChart chart, int xAxisId, int yAxisId) { }

        public void Transform(NVector2DD value, ref NPointF point) { }
    }

    /// <summary>The panels of a document, viewed as the charts or legends among them.</summary>
    public class NPanelCollection<T> : IEnumerable<T> where T : NPanel
    {
        protected readonly List<NPanel> _panels;
        internal NPanelCollection(List<NPanel> panels) { _panels = panels; }
        public int Count => _panels.OfType<T>().Count();
        public T this[int index] => _panels.OfType<T>().ElementAt(index);
        public void Add(T panel) => _panels.Add(panel);
        public void Clear() => _panels.RemoveAll(p => p is T);
        public IEnumerator<T> GetEnumerator() => _panels.OfType<T>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NLegendCollection : NPanelCollection<NLegend>
    {
        internal NLegendCollection(List<NPanel> panels) : base(panels) { }
        public NLegend Add()
        {
            var legend = new NLegend();
            _panels.Add(legend);
            return legend;
        }
    }

    public class NDocument
    {
        readonly List<NPanel> _panels = new List<NPanel>();
        public NDocument()
        {
            Panels = new NPanelCollection<NPanel>(_panels);
            Charts = new NPanelCollection<NChart>(_panels);
            Legends = new NLegendCollection(_panels);
        }
        public NPanelCollection<NPanel> Panels { get; }
        public NPanelCollection<NChart> Charts { get; }
        public NLegendCollection Legends { get; }
        public NBackgroundStyle BackgroundStyle { get; } = new NBackgroundStyle();
    }

    public class NLegendData
    {
        public NMarginsL CellMargins { get; set; }
    }

    public class NLegend : NPanel
    {
        public bool Visible { get; set; } = true;
        public PredefinedLegendStyle Style { get; private set; }
        public void SetPredefinedLegendStyle(PredefinedLegendStyle style) => Style = style;
        public NStrokeStyle OuterLeftBorderStyle { get; } = new NStrokeStyle();
        public NStrokeStyle OuterRightBorderStyle { get; } = new NStrokeStyle();
        public NStrokeStyle OuterTopBorderStyle { get; } = new NStrokeStyle();
        public NStrokeStyle OuterBottomBorderStyle { get; } = new NStrokeStyle();
        public NStrokeStyle HorizontalBorderStyle { get; } = new NStrokeStyle();
        public NStrokeStyle VerticalBorderStyle { get; } = new NStrokeStyle();
        public NLegendData Data { get; } = new NLegendData();
    }

    public abstract class NChart : NPanel
    {
        readonly Dictionary<StandardAxis, NAxis> _axes = new Dictionary<StandardAxis, NAxis>();
        public NSeriesCollection Series { get; } = new NSeriesCollection();
        public NLegend DisplayOnLegend { get; set; }
        public INPaintCallback PaintCallback { get; set; }
        public PredefinedChartStyle Style { get; private set; }
        public void SetPredefinedChartStyle(PredefinedChartStyle style) => Style = style;

        /// <summary>The axis with this id; X is a category (ordinal) scale and Y a linear one by
        /// default, the secondary Y axis starts hidden.</summary>
        public NAxis Axis(StandardAxis id)
        {
            if (!_axes.TryGetValue(id, out var axis))
                _axes[id] = axis = new NAxis(this, id);
            return axis;
        }
    }

    public class NCartesianChart : NChart { }

    public class NPieChart : NChart
    {
        public float BeginAngle { get; set; }
    }

    public class NSeriesCollection : IEnumerable<NSeriesBase>
    {
        readonly List<NSeriesBase> _items = new List<NSeriesBase>();
        public int Count => _items.Count;
        public NSeriesBase this[int index] => _items[index];
        public NSeriesBase Add(SeriesType type)
        {
            NSeriesBase series = type == SeriesType.Line ? new NLineSeries() : type == SeriesType.Bar ? (NSeriesBase)new NBarSeries() : new NPieSeries();
            _items.Add(series);
            return series;
        }
        public void Clear() => _items.Clear();
        public IEnumerator<NSeriesBase> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NAxisView { }

    public class NRangeAxisView : NAxisView
    {
        public NRange1DD Range { get; }
        public bool BeginFixed { get; }
        public bool EndFixed { get; }
        public NRangeAxisView(NRange1DD range, bool beginFixed, bool endFixed = false) { Range = range; BeginFixed = beginFixed; EndFixed = endFixed; }
    }

    public class NAxis
    {
        readonly NChart _chart;
        readonly StandardAxis _id;
        internal NAxis(NChart chart, StandardAxis id)
        {
            _chart = chart;
            _id = id;
            Visible = id != StandardAxis.SecondaryY;
            ScaleConfigurator = id == StandardAxis.PrimaryX ? new NOrdinalScaleConfigurator() : (NScaleConfigurator)new NLinearScaleConfigurator();
        }
        public bool Visible { get; set; }
        public NScaleConfigurator ScaleConfigurator { get; set; }
        public NAxisView View { get; set; }

        /// <summary>The range set through View; without one, the range of the data of the series
        /// shown on this axis (0..0 when there is none).</summary>
        public NRange1DD ViewRange
        {
            get
            {
                if (View is NRangeAxisView rangeView)
                    return new NRange1DD(rangeView.Range.Begin, rangeView.Range.End);
                var values = _chart.Series.Where(s => s.IsDisplayedOnAxis(_id))
                    .SelectMany(s => _id == StandardAxis.PrimaryX ? s.XValues : s.Values).ToList();
                return values.Count == 0 ? new NRange1DD(0, 0) : new NRange1DD(values.Min(), values.Max());
            }
        }

        /// <summary>Nothing is laid out, so the axis has no bounds on screen.</summary>
        public bool GetAxisViewBounds(NViewContext context, ref NRectangleF bounds, bool inflate) => false;
    }

    public class NTitle
    {
        public string Text { get; set; }
    }

    public class NTickStyle
    {
        public bool Visible { get; set; } = true;
        public NStrokeStyle LineStyle { get; } = new NStrokeStyle();
    }

    public class NLabelStyle
    {
        public NTextStyle TextStyle { get; set; } = new NTextStyle();
    }

    public class NScaleGridStyle
    {
        readonly HashSet<ChartWallType> _walls = new HashSet<ChartWallType>();
        public NStrokeStyle LineStyle { get; } = new NStrokeStyle();
        public void SetShowAtWall(ChartWallType wall, bool show) { if (show) _walls.Add(wall); else _walls.Remove(wall); }
    }

    public class NScaleConfigurator
    {
        public NTitle Title { get; } = new NTitle();
        public NTickStyle InnerMajorTickStyle { get; } = new NTickStyle();
        public NTickStyle OuterMajorTickStyle { get; } = new NTickStyle();
        public NScaleGridStyle MajorGridStyle { get; } = new NScaleGridStyle();
        public NScaleGridStyle MinorGridStyle { get; } = new NScaleGridStyle();
    }

    public class NStandardScaleConfigurator : NScaleConfigurator
    {
        public NLabelStyle LabelStyle { get; } = new NLabelStyle();
        public NNumericValueFormatter LabelValueFormatter { get; set; } = new NNumericValueFormatter();
        public MajorTickMode MajorTickMode { get; set; }
        public LabelFitMode[] LabelFitModes { get; set; }
        public bool AutoLabels { get; set; } = true;
        public NScaleLabels Labels { get; } = new NScaleLabels();
    }

    /// <summary>Category labels of a scale, as text.</summary>
    public class NScaleLabels : List<string>
    {
        public void AddRange(IEnumerable labels) { foreach (var label in labels) Add(Convert.ToString(label, System.Globalization.CultureInfo.CurrentCulture)); }
    }

    public class NLinearScaleConfigurator : NStandardScaleConfigurator { }

    public class NOrdinalScaleConfigurator : NStandardScaleConfigurator { }

    public class NLogarithmicScaleConfigurator : NStandardScaleConfigurator
    {
        public double CustomStep { get; set; }
        public int MinorTickCount { get; set; }
    }

    public class NDataPoint
    {
        public double X { get; }
        public double Value { get; }
        public string Label { get; }
        public NColorFillStyle FillStyle { get; }
        public NDataPoint(double value) { Value = value; }
        public NDataPoint(double x, double value) { X = x; Value = value; }
        public NDataPoint(double x, double value, string label) : this(x, value) { Label = label; }
        public NDataPoint(double value, string label) { Value = value; Label = label; }
        public NDataPoint(double value, string label, NColorFillStyle fillStyle) : this(value, label) { FillStyle = fillStyle; }
    }

    public class NDataLabelStyle
    {
        public bool Visible { get; set; } = true;
        public string Format { get; set; }
        public NTextStyle TextStyle { get; set; } = new NTextStyle();
    }

    public class NSeriesLegend
    {
        public SeriesLegendMode Mode { get; set; }
    }

    public class NAutoLegend : NSeriesLegend
    {
        public string Format { get; set; }
    }

    /// <summary>A series keeps its data points in order; Values and XValues are read from them.</summary>
    public abstract class NSeriesBase
    {
        readonly List<NDataPoint> _points = new List<NDataPoint>();
        readonly HashSet<StandardAxis> _axes = new HashSet<StandardAxis> { StandardAxis.PrimaryX, StandardAxis.PrimaryY };
        public string Name { get; set; }
        public object Tag { get; set; }
        public NDataLabelStyle DataLabelStyle { get; } = new NDataLabelStyle();
        public NSeriesLegend Legend { get; } = new NAutoLegend();
        public NStrokeStyle BorderStyle { get; } = new NStrokeStyle();
        public IList<double> Values => _points.ConvertAll(p => p.Value);
        public IList<double> XValues => _points.ConvertAll(p => p.X);
        public void AddDataPoint(NDataPoint point) => _points.Add(point);
        public void InsertDataPointAt(int index, NDataPoint point) => _points.Insert(index, point);
        public void RemoveDataPointAt(int index) => _points.RemoveAt(index);
        public void DisplayOnAxis(StandardAxis axis, bool display) { if (display) _axes.Add(axis); else _axes.Remove(axis); }
        public bool IsDisplayedOnAxis(StandardAxis axis) => _axes.Contains(axis);
    }

    public class NXYScatterSeries : NSeriesBase
    {
        public bool UseXValues { get; set; }
    }

    public class NLineSeries : NXYScatterSeries { }

    public class NBarSeries : NSeriesBase
    {
        public MultiBarMode MultiBarMode { get; set; }
        public float WidthPercent { get; set; }
    }

    public class NPieSeries : NSeriesBase
    {
        public PieLabelMode LabelMode { get; set; }
    }
}

namespace Nevron.Chart.Wpf
{
    /// <summary>
    /// The chart control of the main window: an empty WPF control that holds a chart document
    /// (charts, legends) and draws nothing; its image exporter gives blank images.
    /// </summary>
#if NO_WPF
    public class NChartControl
#else
    public class NChartControl : System.Windows.Controls.Control
#endif
    {
        public NDocument Document { get; } = new NDocument();
        public NPanelCollection<NPanel> Panels => Document.Panels;
        public NPanelCollection<NChart> Charts => Document.Charts;
        public NLegendCollection Legends => Document.Legends;
        public NChartView View { get; } = new NChartView();
        public NImageExporter ImageExporter { get; } = new NImageExporter();

        public void Refresh() { }
    }
}
