#pragma warning disable 1591
using System;
using System.Runtime.CompilerServices;
using Odf2Xaml;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Media.Animation;

/// <summary>
/// The fourth argument is passed by ref, so the invoked method can replace the caller's value,
/// which the generic Action types cannot do.
/// </summary>
internal delegate void RefParamAction<T1, T2, T3, T4>(T1 p0, T2 p1, T3 p2, ref T4 p3);

namespace _3dPlot.ThreeDimChartPropDlg
{
    /// <summary>
    /// Each member is a power of two so panels can be combined, e.g. XY | YZ = 5; None is bit 8
    /// rather than zero, so a value of 0 matches no named member.
    /// </summary>
    [Flags]
    public enum EnumIsChoosedPanel
    {
        XY = 1,
        XZ = 2,
        YZ = 4,
        None = 8,
        Mask = 32
    }

    public enum Direction
    {
        Up,
        Down,
        Left,
        Right,
        Left_Up,
        Left_Down,
        Right_Up,
        Right_Down
    }
}

namespace Odf2Xaml.Matrix2
{
    public enum FieldExpandType
    {
        NotSpecified,
        Always,
        Never
    }

    public enum MatrixWidgetFieldDimension
    {
        Scalar,
        One,
        Two,
        /// <summary>
        /// Zero and NonDimension are aliases of Scalar (0), so all three compare equal and ToString
        /// cannot tell them apart.
        /// </summary>
        Zero = Scalar,
        NonDimension = Scalar
    }

    /// <summary>
    /// ERR_NONE is 0, so default(SCIERR) means no error; the rest follow sequentially from 1.
    /// </summary>
    public enum SCIERR
    {
        ERR_NONE,
        ERR_OVRFLW,
        ERR_INVINPNUM,
        ERR_DIVBYZERO,
        ERR_POWDOM,
        ERR_POWOVRFLW,
        ERR_RTZERO,
        ERR_RTDOM,
        ERR_RTOVRFLW,
        ERR_FCTOVRFLW,
        ERR_SINRNG,
        ERR_COSRNG,
        ERR_TANRNG,
        ERR_ASINRNG,
        ERR_ACOSRNG,
        ERR_SINHRNG,
        ERR_COSHRNG,
        ERR_TANHRNG,
        ERR_EXPOVRFLW,
        ERR_ZEROLN,
        ERR_NEGLN,
        ERR_ZEROLOG,
        ERR_NEGLOG,
        ERR_NEGSQRT,
        ERR_SQRDOM,
        ERR_SQROVRFLW,
        ERR_INVINP,
        ERR_INVPARM,
        ERR_CIRC,
        ERR_UNKNOWN
    }
}

namespace Odf2Xaml
{
    public delegate void FreshAxisDataRangeForPlotRibbon(string AxisName, double max, double min);

    public delegate string GetSCSelectedDataSeriesLabelOnPlotRibbon();

    public delegate void RemovePlotRibbonWhenUnload(PlotWidget pl);

    public delegate void RoutedHandler<T>(object sender, T e) where T : RoutedEventArgs;

    public delegate void SelectCurveForPlotRibbon(string curname);

    public enum AxesObjId
    {
        XAxis,
        YAxis,
        ZAxis
    }

    public enum DataSeriesDisplayTypes
    {
        None,
        LinesOnly,
        MarkersOnly,
        LinesMarkers
    }

    /// <summary>
    /// Success is 0, the default value of the type.
    /// </summary>
    public enum ErroCode
    {
        Success,
        NodeNull,
        ParseException
    }

    /// <summary>
    /// Italic and Bold take 1 and 2 by order, so a cast to FontDecorations turns Italic into Bold
    /// and Bold into Italic; only UnderScore (4) keeps its meaning.
    /// </summary>
    public enum FontAttrTypes
    {
        None,
        Italic,
        Bold,
        UnderScore = 4
    }

    /// <summary>
    /// Members can be combined, e.g. Bold | UnderScore = 5.
    /// </summary>
    [Flags]
    public enum FontDecorations
    {
        None = 0,
        Bold = 1,
        Italic = 2,
        UnderScore = 4,
        Strikethrough = 8
    }

    public enum FontObjId
    {
        Title,
        XLabel,
        YLabel,
        Y2Label,
        ZLabel,
        XScales,
        YScales,
        Y2Scales,
        ZScales,
        Legend,
        Annotation
    }

    public enum FormtAxes
    {
        Exponential,
        FixedDecimalPoint,
        SignificantFigures,
        /// <summary>
        /// SignificantDecimalPoint aliases Exponential (0), so the two are interchangeable.
        /// </summary>
        SignificantDecimalPoint = Exponential
    }

    /// <summary>
    /// NFIValue is the only settable member; the rest report state or trigger drawing, popup and
    /// validation.
    /// </summary>
    public interface INumericFieldInterface
    {
        bool NFIHasUnits { get; }

        string NFIUnit { get; }

        string NFIValue { get; set; }

        bool NFIUpdating { get; }

        void NFIShowPopup();

        void NFIValidate();

        void NFIDrawWithFocus();

        void NFIDrawWithoutFocus();
    }

    public enum PlotLineStyles
    {
        Solid,
        Dotted,
        Dashed,
        Dot_Dashed
    }

    /// <summary>
    /// Outline symbols run 0 to 6; solid ones start at 100, with SolidDiamond taking 101 and
    /// SolidTriangleDown 104 from their predecessors; NoSymbol is 1000.
    /// </summary>
    public enum PlotPointSymbolsEnum
    {
        Square,
        Diamond,
        Cross,
        Hexagon,
        Cross2,
        Triangle,
        TriangleDown,
        SolidSquare = 100,
        SolidDiamond,
        SolidHexagon = 102,
        SolidTriangle = 103,
        SolidTriangleDown,
        NoSymbol = 1000
    }

    public enum PlotWidgetFreshTypes
    {
        Data,
        TwoDimPlotArea,
        ScooterData,
        XAxisScale,
        YAxisData
    }

    public enum PreparePlotDataStatus
    {
        NotReady,
        TwoDimPlot,
        StripDimPlot,
        ThreeDimPlot,
        LiveDataPlot
    }

    public enum PrintType
    {
        PrintPlot,
        PrintSetup
    }

    public enum RegionId
    {
        None,
        FirstYAxisArea,
        XAxisArea,
        GraphArea,
        DataSeriesArea,
        LaunchScooterArea
    }

    public enum GridTypes
    {
        Mesh,
        VerticalGrid,
        HorizontalGrid,
        NoGrid
    }
}
#pragma warning restore 1591
