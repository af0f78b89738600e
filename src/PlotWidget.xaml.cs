/*
 * A WPF user control that hosts a PlotCtrl and adds a few behaviours on top of it. The constructor
 * wires the plot control's load, layout, zoom, scooter and property events to handlers on this
 * widget. It also switches the context menu to view-only and sets point-based mouse tracking. On
 * each layout pass while visible, it reads a legend title from Parser and inserts it once at the
 * top of the legend, enlarging the legend's render area to fit. It exposes bubbling display and
 * print routed events and swallows mouse-wheel input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using AspenTech.Visualisation.Controls.Plot;
using Graph = AspenTech.Visualisation.Controls.Plot.Graph;
using Point = System.Windows.Point;

namespace Odf2Xaml
{
    /// <summary>
    /// Interaction logic for PlotWidget.xaml
    /// </summary>
    public partial class PlotWidget : UserControl
    {
        #region Fields and property
        /// <summary>
        /// Set only by the constructor that takes a Plot; stays null when the parameterless
        /// constructor is used.
        /// </summary>
        private Plot _parent;

        private bool _HasDisplayPlotCtlOnCurrentScreenCtl;
        private _3dPlot.ThreeDimChartPropDlg.GraphControlDlg _3DGraphControlDlg;

        // Indicate whether this widget is loaded completely
        private bool _isLoaded;

        private GraphTitlePack _titlepack;
        private GraphLegendPack _legendpack;

        private GraphTitleBackGroundColorPack _titlebackgroundcolorpack;
        private GraphTitleBorderColorPack _titlebordercolorpack;

        private GraphBackGroundColorPack _backgroundcolorpack;
        private GraphSCBackGroundColorPack _scbackgroundcolorpack;
        private GraphFrameColorPack _framecolorpack;
        private GraphSCFrameColorPack _scframecolorpack;

        private GraphXAxisSettingPack _xaxissettingpack;
        private GraphSCXAxisSettingPack _scxaxissettingpack;
        private GraphYAxisSettingPack _yaxissettingpack;
        private GraphSCYAxisSettingPack _scyaxissettingpack;
        private GraphZAxisSettingPack _zaxissettingpack;
        private GraphAxesGridLinesPack _axesgridlinespack;
        private GraphSCAxesGridLinesPack _scaxesgridlinespack;

        private GraphFontSettingPack _fontsettingpack;

        private GraphDataSeriesSettingListPack _dataseriessettinglistpack;
        private GraphSCDataSeriesSettingListPack _scdataseriessettinglistpack;

        private GraphTextAnnotationPack _textannotationpack;
        private GraphThreeDimRotationPack _threedimrotationpack;

        //used for mutiple Y axes
        private CustomMultiAxis _mycustomMultiYAxis;

        /// <summary>
        /// Gets the graph.
        /// </summary>
        /// <value>The graph.</value>
        public Graph graph;

        public Point LegendFloatingPosi;
        public Rectangle GraphArea;

        /// <summary>
        /// Used as the Name of custGraphBackColorRect, so the rectangle can be found by this name.
        /// </summary>
        const string custGraphBackColorRectName = "custbackcolor";

        private global::StripChartPropDlg.DelegateCommand CmdSelectCurve;
        private global::StripChartPropDlg.DelegateCommand CmdCopyPlot;

        private AspenTech.Visualisation.Controls.Plot.IGraphScooter _RealTimeBaseScooter;
        public RealTimeBarVisual RTBarVisual;

        private bool IsExcessMultiYAxesCollapsed;
        double X;
        double Y;
        public CustomizedGraphTextAnnotation ActivedTBAnnotation;

        private Rectangle _virtualtextbox;

        AnnScrollViewer GraphAnnotationScrollView;
        public AnnBaseCanvas GraphAnnotationBasedCanvas;
        public List<CustomizedGraphTextAnnotation> GraphTextAnnotationCollection;

        /// <summary>
        /// Plot Control
        /// </summary>
        internal PlotCtrl myPlotControl;

        /// <summary>
        /// Routed event to indicate control is displayed.
        /// </summary>
        public static readonly RoutedEvent PlotWidgetDisplayEvent = EventManager.RegisterRoutedEvent("PlotWidgetDisplay",
                                                                                                     RoutingStrategy.
                                                                                                         Bubble,
                                                                                                     typeof(
                                                                                                         RoutedEventHandler
                                                                                                         ), typeof(
                                                                                                                PlotWidget
                                                                                                                ));
        /// <summary>
        /// Routed event to indicate control is printed.
        /// </summary>
        public static readonly RoutedEvent PlotWidgetPrintEvent = EventManager.RegisterRoutedEvent("PlotWidgetPrint",
                                                                                                   RoutingStrategy.Bubble,
                                                                                                   typeof(
                                                                                                       RoutedEventHandler
                                                                                                       ),
                                                                                                   typeof(PlotWidget));

        /// <summary>
        /// Both flags start enabled.
        /// </summary>
        private bool TrackingValue = true;
        private bool ZoomingValue = true;

        public string PlotType = "";
        private bool IsNeedNewFrame = true;

        /// <summary>
        /// Gets the parser to record other widgets infomation.
        /// </summary>
        public PlotWidgetParser Parser = new PlotWidgetParser(String.Empty);

        public bool NeedFormatAxes = true;
        private _3dPlot.ThreeDimChartPropDlg.MWViewModel _3dviewmodel = new _3dPlot.ThreeDimChartPropDlg.MWViewModel();
        public CtlRgnProcessor myCtlRngProcessor = new CtlRgnProcessor();

        /// <summary>
        /// Starts hidden and carries the constant name, so it draws nothing until something makes
        /// it visible.
        /// </summary>
        Rectangle custGraphBackColorRect = new Rectangle() { Visibility = Visibility.Hidden, Name = custGraphBackColorRectName };
        private global::StripChartPropDlg.StripChartPropDlgMWViewModel _viewmodel = new global::StripChartPropDlg.StripChartPropDlgMWViewModel();

        AxisAngleRotation3D freeRotation = new AxisAngleRotation3D();
        NumberFormatInfo nfi = new NumberFormatInfo();
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotWidget"/> class.
        /// </summary>
        public PlotWidget()
        {
            // myPlotControl is dereferenced right after these two calls, so it must be assigned by
            // them; if it is not, the handler wiring below throws a NullReferenceException.
            InitializeComponent();
            InitPlotProperties();

            // Limits the plot's context menu to view-only items.
            myPlotControl.ContextMenuItems = ContextMenuItems.ViewOnly;
            SizeChanged += PlotWidget_SizeChanged;

            myPlotControl.Loaded += myPlotControl_Loaded;
            myPlotControl.Unloaded += myPlotControl_Unloaded;
            myPlotControl.GetContextActions += myPlotControl_GetContextActions;
            myPlotControl.PropertiesUpdated += myPlotControl_PropertyChanged;
            myPlotControl.LayoutUpdated += myPlotControl_LayoutUpdated;

            myPlotControl.GraphZoom += myPlotControl_GraphZoom;
            // Moving, adding and deleting a scooter all go to the same handler.
            myPlotControl.ScooterMoved += myPlotControl_ScooterMove;
            myPlotControl.ScooterAdded += myPlotControl_ScooterMove;
            myPlotControl.ScooterDeleted += myPlotControl_ScooterMove;

            // Mouse tracking follows data points.
            myPlotControl.TrackMode = MouseTrackMode.PointBased;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotWidget"/> class.
        /// </summary>
        public PlotWidget(Plot plotParent) : this()
        {
            // The chained parameterless constructor has already run, so all handlers are wired
            // before the parent is stored.
            _parent = plotParent;
        }
        /// <summary>
        /// LayoutUpdated can fire many times; the check skips hidden widgets, and AddTitle's name
        /// check keeps repeated passes from adding the title twice.
        /// </summary>
        private void myPlotControl_LayoutUpdated(object sender, EventArgs e)
        {
            if (!this.IsVisible)
            {
                return;
            }
            string legendTitle = (string)Parser.Parse("LegendTitle");
            AddTitle(legendTitle);
        }
        // Adds the legend title above the legend items
        private void AddTitle(string legendTitle)
        {
            // A null or empty title leaves the legend unchanged.
            if (String.IsNullOrEmpty(legendTitle))
                return;

            string legendTitleName = "LegendTitle";
            // Returns null when no legend visual exists in the plot control's tree, for example
            // before the legend is rendered.
            LegendVisual visual = Global.GetVisualElementByType(myPlotControl, typeof(LegendVisual)) as LegendVisual;
            if(visual == null)
                return;

            UIElementCollection eles = visual.Children;
            // check title textbloack exist
            TextBlock title = null;
            // If a TextBlock already has the title name, the title was inserted on an earlier
            // pass, so it returns without shifting the items again. Otherwise it keeps the last
            // TextBlock found as the template for font and height.
            foreach (UIElement ele in eles)
            {
                if (ele is TextBlock)
                {
                    if ((ele as TextBlock).Name == legendTitleName)
                        return;
                    title = ele as TextBlock;
                }
            }
            // Without any TextBlock there is no font or height to copy, so no title is added.
            if (title == null)
                return;
            var pt = visual.Position;
            // eles holds at least the template TextBlock, so eles[0] exists; its position is where
            // the new title will go.
            var pos = visual.GetChildPosition(eles[0]);
            // Room for one title line plus 8 units of spacing; for example, a 16-high template
            // gives an offset of 24.
            double offsetY = title.ActualHeight + 8;
            foreach (UIElement ele in eles)
            {
                // Places each existing child at x 0 and y pos.Y + offsetY, freeing the space at
                // pos for the title.
                visual.MoveChild(ele, new Point(0, pos.Y + offsetY));
            }
            // The title copies the template's font family and size and is always drawn in black.
            TextBlock newtitle = PlotCanvasBase.MakeTextBlock(legendTitle, title.FontFamily, title.FontSize, Colors.Black);
            visual.AddChild(newtitle, pos);
            // This name is what the loop above checks on later layout passes.
            newtitle.Name = legendTitleName;

            // Update the render area since the legend title maybe longer than legend items or curves
            double maxWidth = newtitle.DesiredSize.Width;
            // The width becomes the larger of the title's desired width and the current render
            // width.
            if (visual.RenderArea.Width > maxWidth)
                maxWidth = visual.RenderArea.Width;
            // For side legends, the area also moves up by offsetY + 20 while its height grows by
            // the same amount. With Y 100 and an offset of 24, Y becomes 56 and the height grows
            // by 44. Other positions keep Y and only grow the height.
            if (graph.LegendPosition == GraphElementPosition.RightFloating ||
                graph.LegendPosition == GraphElementPosition.Right ||
                graph.LegendPosition == GraphElementPosition.Left)
            {
                visual.RenderArea = new Rect(visual.RenderArea.X, visual.RenderArea.Y - offsetY - 20, maxWidth, visual.RenderArea.Height + offsetY + 20);
            }
            else
            {
                visual.RenderArea = new Rect(visual.RenderArea.X, visual.RenderArea.Y, maxWidth, visual.RenderArea.Height + offsetY + 20);
            }
        }
        #region Public Event
        /// <summary>
        /// PlotWidgetDisplay event
        /// </summary>
        public event RoutedEventHandler PlotWidgetDisplay
        {
            // Wraps the routed event; because it bubbles, handlers on ancestor elements also
            // receive it.
            add { AddHandler(PlotWidgetDisplayEvent, value); }
            remove { RemoveHandler(PlotWidgetDisplayEvent, value); }
        }

        /// <summary>
        /// PlotWidgetPrint event
        /// </summary>
        public event RoutedEventHandler PlotWidgetPrint
        {
            // Same wrapper pattern for the print routed event.
            add { AddHandler(PlotWidgetPrintEvent, value); }
            remove { RemoveHandler(PlotWidgetPrintEvent, value); }
        }

        #endregion

        protected void OnPlotControlMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the wheel event handled stops it from routing further, so ancestors such as
            // a ScrollViewer do not scroll on it.
            e.Handled = true;
        }
    }
}
