// Stand-in for the plotting control library AspenTech.Visualisation (namespace AspenTech.Visualisation.Controls.Plot):
// a plain stand-in, not the real library. Axes, their ranges, annotators and callbacks: they hold what the code sets.
using System.Collections.Generic;
using System.Windows.Media;

namespace AspenTech.Visualisation.Controls.Plot
{
    /// <summary>One end of a value range.</summary>
    public struct RRangeValue
    {
        public double Value { get; set; }

        public bool Valid { get; set; }
    }

    public interface IValueRange
    {
        RRangeValue Maximum { get; set; }

        RRangeValue Minimum { get; set; }

        bool AboveZero { get; set; }

        void SetAbsolute(double minimum, double maximum, bool valid);
    }

    public class ValueRange : IValueRange
    {
        public RRangeValue Maximum { get; set; }

        public RRangeValue Minimum { get; set; }

        public bool AboveZero { get; set; }

        public void SetAbsolute(double minimum, double maximum, bool valid)
        {
            Minimum = new RRangeValue { Value = minimum, Valid = valid };
            Maximum = new RRangeValue { Value = maximum, Valid = valid };
        }
    }

    /// <summary>The part of an axis range that is in view.</summary>
    public class RAxisAnnotatorState
    {
        public double MinVisible { get; internal set; }

        public double MaxVisible { get; internal set; }

        internal static RAxisAnnotatorState Of(IGraphAxis axis)
        {
            RAxisAnnotatorState state = new RAxisAnnotatorState();
            if (axis != null)
            {
                state.MinVisible = axis.VisibleRange.Minimum.Value;
                state.MaxVisible = axis.VisibleRange.Maximum.Value;
            }
            return state;
        }
    }

    public interface IGraphAxisAnnotator
    {
    }

    /// <summary>Writes the labels of an axis.</summary>
    public interface ICAxisAnnotator : IGraphAxisAnnotator
    {
        RAxisAnnotatorState AnnotatorState { get; }
    }

    /// <summary>Lets an axis tell its annotator which axis it annotates.</summary>
    internal interface IAxisLink
    {
        IGraphAxis Axis { get; set; }
    }

    public class LinearAxisAnnotator : ICAxisAnnotator, IAxisLink
    {
        IGraphAxis IAxisLink.Axis { get; set; }

        public RAxisAnnotatorState AnnotatorState
        {
            get { return RAxisAnnotatorState.Of(((IAxisLink)this).Axis); }
        }
    }

    public class LogarithmicAxisAnnotator : ICAxisAnnotator, IAxisLink
    {
        IGraphAxis IAxisLink.Axis { get; set; }

        public RAxisAnnotatorState AnnotatorState
        {
            get { return RAxisAnnotatorState.Of(((IAxisLink)this).Axis); }
        }
    }

    public class RTimeScaleAnnotator : ICAxisAnnotator, IAxisLink
    {
        IGraphAxis IAxisLink.Axis { get; set; }

        public RAxisAnnotatorState AnnotatorState
        {
            get { return RAxisAnnotatorState.Of(((IAxisLink)this).Axis); }
        }
    }

    /// <summary>Lets the user decide the grid lines of an axis.</summary>
    public interface IAxisGridCallback
    {
        void AxisGridCallback(IGraphAxis axis, object labelValue, object gridValue, ref object position, ref object gridFrom, ref object gridTo, ref bool valid);

        void AxisGridRangeCallback(IGraphAxis axis, ref int majorSteps, ref int minorSteps, ref int gridLineSteps);
    }

    /// <summary>Lets the user write the labels of an axis.</summary>
    public interface IAxisLabelCallback
    {
        void AxisLabelCallback(IGraphAxis axis, object labelValue, ref string labelText, ref object position, ref bool valid);

        void AxisLabelRangeCallback(IGraphAxis axis, ref object minView, ref object maxView, ref object minExtent, ref object maxExtent, ref int gridLineSteps);
    }

    public interface IGraphAxis
    {
        ICAxisAnnotator AxisAnnotator { get; set; }

        string DataLabelFormatString { get; set; }

        IValueRange DataRange { get; }

        IValueRange VisibleRange { get; }

        PlotAxisDataType DataType { get; set; }

        IAxisGridCallback GridCallback { get; set; }

        IAxisLabelCallback LabelCallback { get; set; }

        FontFamily LabelFontFamily { get; set; }

        PlotRenderer Renderer { get; }

        PlotAxisScaling Scaling { get; set; }

        string Title { get; set; }

        FontFamily TitleFontFamily { get; set; }

        double TitleFontSize { get; set; }

        bool GetVisualElementVisibility(PlotAxisVisualElements element);

        void SetVisualElementVisibility(PlotAxisVisualElements elements, bool visible);

        Color GetVisualElementColour(PlotAxisVisualElements element);

        void SetVisualElementColour(PlotAxisVisualElements elements, Color colour);
    }

    /// <summary>An axis that holds one child axis per data series.</summary>
    public interface IMultiGraphAxis : IGraphAxis
    {
        IGraphAxis GetAxis(IDataSeries dataSeries);
    }

    /// <summary>An axis of a graph.</summary>
    public class GraphAxis : IGraphAxis
    {
        private ICAxisAnnotator _annotator;
        private readonly ValueRange _dataRange = new ValueRange();
        private PlotAxisVisualElements _hidden;
        private readonly Dictionary<PlotAxisVisualElements, Color> _colours = new Dictionary<PlotAxisVisualElements, Color>();

        public GraphAxis()
        {
            AxisAnnotator = new LinearAxisAnnotator();
            Renderer = new PlotRenderer(new PlotCanvasBase());
        }

        public ICAxisAnnotator AxisAnnotator
        {
            get { return _annotator; }
            set
            {
                _annotator = value;
                IAxisLink link = value as IAxisLink;
                if (link != null)
                    link.Axis = this;
            }
        }

        public string DataLabelFormatString { get; set; }

        public IValueRange DataRange
        {
            get { return _dataRange; }
        }

        /// <summary>The stand-in neither zooms nor pans: the whole data range is in view.</summary>
        public IValueRange VisibleRange
        {
            get { return _dataRange; }
        }

        public PlotAxisDataType DataType { get; set; }

        public IAxisGridCallback GridCallback { get; set; }

        public IAxisLabelCallback LabelCallback { get; set; }

        public FontFamily LabelFontFamily { get; set; }

        public PlotRenderer Renderer { get; private set; }

        public PlotAxisScaling Scaling { get; set; }

        public string Title { get; set; }

        public FontFamily TitleFontFamily { get; set; }

        public double TitleFontSize { get; set; }

        public bool GetVisualElementVisibility(PlotAxisVisualElements element)
        {
            return (_hidden & element) == 0;
        }

        public void SetVisualElementVisibility(PlotAxisVisualElements elements, bool visible)
        {
            if (visible)
                _hidden &= ~elements;
            else
                _hidden |= elements;
        }

        public Color GetVisualElementColour(PlotAxisVisualElements element)
        {
            foreach (KeyValuePair<PlotAxisVisualElements, Color> pair in _colours)
            {
                if ((pair.Key & element) != 0)
                    return pair.Value;
            }
            return Colors.Black;
        }

        public void SetVisualElementColour(PlotAxisVisualElements elements, Color colour)
        {
            for (int bit = 1; bit <= (int)PlotAxisVisualElements.NeighbourLink; bit <<= 1)
            {
                if (((int)elements & bit) != 0)
                    _colours[(PlotAxisVisualElements)bit] = colour;
            }
        }
    }

    /// <summary>An axis made of one child axis per data series of its graph.</summary>
    public class MultiGraphAxis : GraphAxis, IMultiGraphAxis
    {
        private readonly Dictionary<IDataSeries, IGraphAxis> _axes = new Dictionary<IDataSeries, IGraphAxis>();

        public MultiGraphAxis(IGraph graph, IGraphAxisAnnotator axisAnnotator)
        {
            Graph = graph;
            if (axisAnnotator is ICAxisAnnotator)
                AxisAnnotator = (ICAxisAnnotator)axisAnnotator;
        }

        public IGraph Graph { get; private set; }

        /// <summary>The child axes, by data series.</summary>
        public IDictionary<IDataSeries, IGraphAxis> Axes
        {
            get { return _axes; }
        }

        public ChildAxisLayout ChildAxisLayout { get; set; }

        public PlotAxisID LinkedAxisId { get; set; }

        public IGraphAxis GetAxis(IDataSeries dataSeries)
        {
            IGraphAxis axis;
            if (!_axes.TryGetValue(dataSeries, out axis))
            {
                axis = new GraphAxis();
                axis.DataType = DataType;
                _axes[dataSeries] = axis;
                SetChildAxis(dataSeries, axis);
            }
            return axis;
        }

        /// <summary>Called when a child axis is made for a data series.</summary>
        protected virtual void SetChildAxis(IDataSeries dataSeries, IGraphAxis axis)
        {
            axis.Scaling = Scaling;
        }

        /// <summary>Called before the child axes are stretched to their data.</summary>
        public virtual void BeginDataRangeUpdate()
        {
        }

        /// <summary>Called after the child axes are stretched to their data.</summary>
        public virtual void EndDataRangeUpdate()
        {
        }
    }

    /// <summary>The axes of a graph, by axis id.</summary>
    public class GraphAxes
    {
        private readonly Dictionary<PlotAxisID, IGraphAxis> _axes = new Dictionary<PlotAxisID, IGraphAxis>();
        private readonly Graph _graph;

        internal GraphAxes(Graph graph)
        {
            _graph = graph;
            Renderer = new PlotRenderer(new AxesVisual());
        }

        public PlotRenderer Renderer { get; private set; }

        /// <summary>Asks the axes to stretch to their data at the next refresh.</summary>
        public bool StretchRequired { get; set; }

        /// <summary>The axis <paramref name="id"/>, or null when the graph's axes style has no such axis.</summary>
        public IGraphAxis GetAxis(PlotAxisID id)
        {
            if (!HasAxis(id))
                return null;
            IGraphAxis axis;
            if (!_axes.TryGetValue(id, out axis))
            {
                axis = new GraphAxis();
                _axes[id] = axis;
            }
            return axis;
        }

        // X and Y always; the second Y axis with two or more Y axes; Z and W where the graph has a third dimension
        private bool HasAxis(PlotAxisID id)
        {
            PlotAxesStyle style = _graph.AxesStyle;
            switch (id)
            {
                case PlotAxisID.None:
                    return false;
                case PlotAxisID.Y2Axis:
                    return style == PlotAxesStyle.Double || style == PlotAxesStyle.Multi;
                case PlotAxisID.ZAxis:
                case PlotAxisID.WAxisID:
                    return style == PlotAxesStyle.ThreeDims || style == PlotAxesStyle.Twod;
                default:
                    return true;
            }
        }

        public void SetAxis(PlotAxisID id, IGraphAxis axis)
        {
            _axes[id] = axis;
        }
    }
}
