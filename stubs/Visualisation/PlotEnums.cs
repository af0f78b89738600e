// Stand-in for the plotting control library AspenTech.Visualisation (namespace AspenTech.Visualisation.Controls.Plot):
// a plain stand-in, not the real library. Its enumerations, with every member name the project uses; where the code
// spells one value several ways, the spellings are aliases of one value.
using System;

namespace AspenTech.Visualisation.Controls.Plot
{
    public enum ChildAxisLayout
    {
        Custom
    }

    public enum ContextMenuItems
    {
        ViewOnly
    }

    public enum GraphElementPosition
    {
        Hide,
        Left,
        Right,
        Floating,
        RightFloating
    }

    public enum GraphTitlePosition
    {
        None,
        Center
    }

    public enum LineStyle
    {
        None,
        Solid,
        Dotted,
        Dashed,
        DottedDashed
    }

    public enum MouseTrackMode
    {
        PointBased
    }

    public enum PlotAxesStyle
    {
        Single,
        Double,
        Multi,
        MultipleY = Multi,
        ThreeDims,
        ThreeDimAxes = ThreeDims,
        Graph3D = ThreeDims,
        Twod
    }

    public enum PlotAxisDataType
    {
        Double,
        Numeric = Double,
        Numerical = Double,
        AxisDouble = Double,
        Object,
        Range
    }

    public enum PlotAxisID
    {
        None,
        X,
        XAxis = X,
        XAxisID = X,
        Bottom = X,
        Major = X,
        YAxis,
        YAxisID = YAxis,
        YPrimary = YAxis,
        Left = YAxis,
        AxisY = YAxis,
        Minor = YAxis,
        Y2Axis,
        Right = Y2Axis,
        ZAxis,
        WAxisID
    }

    public enum PlotAxisScaling
    {
        Normal,
        Log10,
        Manual
    }

    [Flags]
    public enum PlotAxisVisualElements
    {
        GridZeroLine = 1,
        AxisTitle = 2,
        Title = AxisTitle,
        GridMajor = 4,
        MajorGridLine = GridMajor,
        GridMinor = 8,
        MinorGridLine = GridMinor,
        TickMajor = 16,
        MajorTick = TickMajor,
        TickMinor = 32,
        MinorTickmarks = TickMinor,
        Labels = 64,
        Markings = Labels,
        MajorLabel = Labels,
        MinorLabel = 128,
        ZeroLabel = 256,
        ZeroTick = 512,
        NeighbourLink = 1024
    }

    [Flags]
    public enum PlotControlInteractions
    {
        None = 0,
        ContextMenu = 1,
        Probe = 2,
        Zoom = 4
    }

    public enum PlotDataSourceType
    {
        XY,
        XYerr,
        eZ,
        Bar,
        Surface
    }

    public enum PlotSeriesVisualElements
    {
        Lines,
        LegendEntry,
        DataPointLabels
    }

    public enum ScooterType
    {
        Time
    }

    public enum SymbolStyle
    {
        None,
        Square,
        Diamond,
        Cross,
        Hexagon,
        AltCross,
        Triangle,
        DownTriangle,
        SolidSquare,
        SolidDiamond,
        SolidHexagon,
        SolidTriangle,
        SolidDownTriangle,
        VerticalBar
    }
}
