// Stand-in for the plotting control library AspenTech.Visualisation (namespace AspenTech.Visualisation.Controls.Plot):
// a plain stand-in, not the real library. Data series, their styles and their point stores: they hold what the
// code sets.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace AspenTech.Visualisation.Controls.Plot
{
    /// <summary>A data point with coordinates of any type.</summary>
    public interface IDataPoint
    {
        object X { get; set; }

        object Y { get; set; }

        object Z { get; set; }
    }

    public class RDataPoint : IDataPoint
    {
        public object X { get; set; }

        public object Y { get; set; }

        public object Z { get; set; }
    }

    /// <summary>A point of a data store.</summary>
    public class PlotDataPoint
    {
        internal PlotDataPoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Z { get; private set; }

        public string Label { get; set; }

        /// <summary>Key of the series style (<see cref="IDataSeries.NewStyle"/>) this point is drawn with.</summary>
        public string StyleKey { get; set; }
    }

    public interface IPlotDataSource
    {
        int Count { get; }

        PlotDataPoint this[int index] { get; }

        /// <summary>Tells the renderer that the points have changed.</summary>
        bool Updated { get; set; }
    }

    /// <summary>A data source the points are written to.</summary>
    public interface IPlotDataStore : IPlotDataSource
    {
        void AddPoint(double x, double y);

        void AddPoint(double x, double y, double z);

        void Clear();
    }

    internal class PlotDataStore : IPlotDataStore
    {
        private readonly List<PlotDataPoint> _points = new List<PlotDataPoint>();

        public int Count
        {
            get { return _points.Count; }
        }

        public PlotDataPoint this[int index]
        {
            get { return _points[index]; }
        }

        public bool Updated { get; set; }

        public void AddPoint(double x, double y)
        {
            AddPoint(x, y, 0.0);
        }

        public void AddPoint(double x, double y, double z)
        {
            _points.Add(new PlotDataPoint(x, y, z));
            Updated = true;
        }

        public void Clear()
        {
            _points.Clear();
            Updated = true;
        }
    }

    /// <summary>A named style for some points of a series.</summary>
    public interface IDataSeriesStyle
    {
        Color SymbolColour { get; set; }

        double SymbolScale { get; set; }

        SymbolStyle SymbolStyle { get; set; }
    }

    internal class DataSeriesStyle : IDataSeriesStyle
    {
        public Color SymbolColour { get; set; }

        public double SymbolScale { get; set; }

        public SymbolStyle SymbolStyle { get; set; }
    }

    /// <summary>The texts a series shows for the value under the mouse.</summary>
    public class ValueTextFormatEventArgs : EventArgs
    {
        public ValueTextFormatEventArgs(string xValueText, string yValueText)
        {
            XValueText = xValueText;
            YValueText = yValueText;
        }

        public string XValueText { get; private set; }

        public string YValueText { get; private set; }
    }

    public interface IDataSeries
    {
        IPlotDataSource DataSource { get; }

        PlotDataSourceType DataSourceType { get; set; }

        Brush FillBrush { get; set; }

        string Label { get; set; }

        Color LineColour { get; set; }

        LineStyle LineStyle { get; set; }

        double LineWidth { get; set; }

        PlotRenderer Renderer { get; }

        Color SymbolColour { get; set; }

        double SymbolScale { get; set; }

        SymbolStyle SymbolStyle { get; set; }

        object Tag { get; set; }

        bool Visible { get; set; }

        event EventHandler<ValueTextFormatEventArgs> ValueToTextFormat;

        IDataSeriesStyle GetStyle(string key);

        IDataSeriesStyle NewStyle(string key);

        bool GetVisualElementVisibility(PlotSeriesVisualElements element);

        void SetVisualElementVisibility(PlotSeriesVisualElements element, bool visible);

        void SetAxisMapping(PlotAxisID xAxis, PlotAxisID yAxis, PlotAxisID zAxis);
    }

    /// <summary>A series drawn as a filled surface.</summary>
    public interface ISurfaceDataSeries : IDataSeries
    {
        PlotAxisID ContouredFillAxis { get; set; }

        bool ContoursVisible { get; set; }

        void FillMapping(PlotAxisID xAxis, PlotAxisID yAxis, object xMapping, object yMapping, object zMapping, object fillMapping);
    }

    /// <summary>A data series of a graph (it can be drawn as lines, bars or a surface).</summary>
    public class DataSeries : ISurfaceDataSeries
    {
        private readonly PlotDataStore _store = new PlotDataStore();
        private readonly Dictionary<string, IDataSeriesStyle> _styles = new Dictionary<string, IDataSeriesStyle>();
        private readonly HashSet<PlotSeriesVisualElements> _hidden = new HashSet<PlotSeriesVisualElements>();
        private readonly DataSeriesVisual _visual;

        internal DataSeries()
        {
            _visual = new DataSeriesVisual(this);
            Renderer = new PlotRenderer(_visual);
            Visible = true;
            LineWidth = 1.0;
            SymbolScale = 1.0;
            LineColour = Colors.Black;
        }

        public object Visual
        {
            get { return _visual; }
        }

        public IPlotDataSource DataSource
        {
            get { return _store; }
        }

        public PlotDataSourceType DataSourceType { get; set; }

        public Brush FillBrush { get; set; }

        public string Label { get; set; }

        public Color LineColour { get; set; }

        public LineStyle LineStyle { get; set; }

        public double LineWidth { get; set; }

        public PlotRenderer Renderer { get; private set; }

        public Color SymbolColour { get; set; }

        public double SymbolScale { get; set; }

        public SymbolStyle SymbolStyle { get; set; }

        public object Tag { get; set; }

        public bool Visible { get; set; }

        public PlotAxisID ContouredFillAxis { get; set; }

        public bool ContoursVisible { get; set; }

        public event EventHandler<ValueTextFormatEventArgs> ValueToTextFormat;

        public IDataSeriesStyle GetStyle(string key)
        {
            IDataSeriesStyle style;
            _styles.TryGetValue(key, out style);
            return style;
        }

        public IDataSeriesStyle NewStyle(string key)
        {
            IDataSeriesStyle style = new DataSeriesStyle();
            _styles[key] = style;
            return style;
        }

        public bool GetVisualElementVisibility(PlotSeriesVisualElements element)
        {
            return !_hidden.Contains(element);
        }

        public void SetVisualElementVisibility(PlotSeriesVisualElements element, bool visible)
        {
            if (visible)
                _hidden.Remove(element);
            else
                _hidden.Add(element);
        }

        /// <summary>The stand-in draws no series, so the axes a series maps to are not kept.</summary>
        public void SetAxisMapping(PlotAxisID xAxis, PlotAxisID yAxis, PlotAxisID zAxis)
        {
        }

        /// <summary>The stand-in draws no surface, so the fill mapping is not kept.</summary>
        public void FillMapping(PlotAxisID xAxis, PlotAxisID yAxis, object xMapping, object yMapping, object zMapping, object fillMapping)
        {
        }
    }

    public interface IDataSeriesCollection : IEnumerable<IDataSeries>
    {
        int Count { get; }

        IDataSeries this[int index] { get; set; }

        void Insert(int index, IDataSeries item);

        bool Remove(IDataSeries item);

        void Clear();
    }

    internal class DataSeriesCollection : Collection<IDataSeries>, IDataSeriesCollection
    {
    }
}
