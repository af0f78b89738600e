// Stand-in for the plotting control library AspenTech.Visualisation (namespace AspenTech.Visualisation.Controls.Plot):
// a plain stand-in, not the real library. A graph with its axes, series, title and legend settings, and its scooters.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace AspenTech.Visualisation.Controls.Plot
{
    public interface IGraph
    {
        GraphAxes Axes { get; }

        IDataSeriesCollection DataSeriesCollection { get; }
    }

    /// <summary>A scooter: a cursor line across the graph, linked to an axis.</summary>
    public interface IGraphScooter
    {
        FontFamily LabelFontFamily { get; }

        Color LineColour { get; set; }

        double LineWidth { get; set; }

        IGraphAxis LinkedAxis { get; }

        PlotRenderer Renderer { get; }

        /// <summary>Position along the linked axis, as a fraction of its visible range.</summary>
        object ScooterPosition { get; set; }

        ScooterType ScooterType { get; }

        bool ShowIntersectTicks { get; set; }

        bool ShowIntersectValues { get; set; }

        object Tag { get; set; }
    }

    /// <summary>A scooter that holds what is set on it.</summary>
    internal class GraphScooter : IGraphScooter
    {
        internal GraphScooter(IGraphAxis axis, PlotRenderer renderer)
        {
            LinkedAxis = axis;
            Renderer = renderer;
            LabelFontFamily = new FontFamily("Segoe UI");
        }

        public FontFamily LabelFontFamily { get; private set; }

        public Color LineColour { get; set; }

        public double LineWidth { get; set; }

        public IGraphAxis LinkedAxis { get; private set; }

        public PlotRenderer Renderer { get; private set; }

        public object ScooterPosition { get; set; }

        public ScooterType ScooterType { get; set; }

        public bool ShowIntersectTicks { get; set; }

        public bool ShowIntersectValues { get; set; }

        public object Tag { get; set; }
    }

    /// <summary>How the elements of a graph are laid out in its frame.</summary>
    public class GraphLayout
    {
        internal GraphLayout(Graph graph)
        {
            Graph = graph;
        }

        /// <summary>The graph laid out: a frame made with this layout shows it.</summary>
        internal Graph Graph { get; private set; }

        public bool AutoElementVisibility { get; set; }
    }

    /// <summary>The annotations drawn on a graph; the stand-in draws none.</summary>
    public class AnnotationCollection
    {
        public void Clear()
        {
        }
    }

    public class Graph : IGraph
    {
        // The title's canvas; its first child is the title's TextBlock.
        private PlotCanvasBase _titleVisual;
        private readonly TextBlock _titleText = new TextBlock();
        private readonly DataSeriesCollection _dataSeries = new DataSeriesCollection();
        private readonly List<IGraphScooter> _scooters = new List<IGraphScooter>();

        public Graph()
        {
            _titleVisual = new PlotCanvasBase();
            _titleVisual.AddChild(_titleText, new Point(0, 0));
            PlotCanvasBase visual = new PlotCanvasBase();
            visual.Children.Add(_titleVisual);
            Renderer = new PlotRenderer(visual);
            Axes = new GraphAxes(this);
            visual.AddChild(Axes.Renderer.Visual, new Point(0, 0));
            GraphLayout = new GraphLayout(this);
            AnnotationCollection = new AnnotationCollection();
            SceneRotation = new AxisAngleRotation3D();
        }

        public AnnotationCollection AnnotationCollection { get; private set; }

        public GraphAxes Axes { get; private set; }

        public PlotAxesStyle AxesStyle { get; set; }

        public IDataSeriesCollection DataSeriesCollection
        {
            get { return _dataSeries; }
        }

        public Point FloatingLegendPosition { get; set; }

        public GraphLayout GraphLayout { get; private set; }

        public Color LegendColour { get; set; }

        public FontFamily LegendFontFamily { get; set; }

        public double LegendPointSize { get; set; }

        public GraphElementPosition LegendPosition { get; set; }

        /// <summary>Asks the graph to be drawn again at the next refresh.</summary>
        public bool RefreshRequired { get; set; }

        public PlotRenderer Renderer { get; private set; }

        /// <summary>The rotation of a 3-D graph.</summary>
        public AxisAngleRotation3D SceneRotation { get; private set; }

        /// <summary>The scooters of the graph.</summary>
        public IEnumerable<IGraphScooter> ScooterCollection
        {
            get { return _scooters; }
        }

        /// <summary>Adds a scooter linked to the axis <paramref name="axis"/>.</summary>
        public IGraphScooter NewScooter(PlotAxisID axis)
        {
            GraphScooter scooter = new GraphScooter(Axes.GetAxis(axis), Renderer);
            _scooters.Add(scooter);
            return scooter;
        }

        public string Title
        {
            get { return _titleText.Text; }
            set { _titleText.Text = value; }
        }

        public Color TitleColour
        {
            set { _titleText.Foreground = new SolidColorBrush(value); }
        }

        public FontFamily TitleFontFamily
        {
            set { _titleText.FontFamily = value; }
        }

        public double TitlePointSize
        {
            set { _titleText.FontSize = value; }
        }

        public GraphTitlePosition TitlePosition
        {
            set { _titleVisual.Visibility = value == GraphTitlePosition.None ? Visibility.Collapsed : Visibility.Visible; }
        }

        /// <summary>Adds a new series to the graph.</summary>
        public IDataSeries NewDataSeries()
        {
            DataSeries series = new DataSeries();
            _dataSeries.Add(series);
            return series;
        }
    }
}
