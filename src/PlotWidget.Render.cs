/*
 * Turns the plot description held by Parser into a rendered Graph inside myPlotControl, for three
 * plot kinds: two-dimensional, three-dimensional and strip chart. NewRender reads the PlotType,
 * builds a new Graph when the type changes, pushes every setting pack into it and builds the
 * frame. NewRenderAdditionalSetting then finishes visuals, legend and mouse handling, but only
 * once the control is loaded. myPlotControl_Loaded runs that deferred step the first time. The
 * IsNeedNewFrame, PlotType, graph and _isLoaded fields carry state between these calls. The
 * contextual ribbon is raised or removed as the widget's place in the visual tree and its tabs
 * allow.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AspenTech.Visualisation.Controls.Plot;
using AspenTech.AspenHysys.Infrastructure;
using Odf2Xaml.StripChartPropDlg;

namespace Odf2Xaml
{
    /// <summary>
    /// Interaction logic for PlotWidget.xaml
    /// </summary>

    public partial class PlotWidget : System.Windows.Controls.UserControl
    {
        #region SetContextual Ribbon

        /// <summary>
        /// Raises PlotWidgetDisplayEvent only when the widget sits under a HysysScreenControl and
        /// every TabItem above it is selected. It also sets _HasDisplayPlotCtlOnCurrentScreenCtl
        /// and NeedFormatAxes, so a hidden tab leaves both flags untouched and raises nothing.
        /// </summary>
        private void AddContextualRibbon()
        {
            if (IsNeedDisplayPlotCtlOnCurrentScreenCtl())
            {
                _HasDisplayPlotCtlOnCurrentScreenCtl = true;
                NeedFormatAxes = true;
                PlotWidgetDisplayEventArgs ribbonEvivent = new PlotWidgetDisplayEventArgs(PlotWidgetDisplayEvent, this);
                ribbonEvivent.plot = this;

                RaiseEvent(ribbonEvivent);
            }
        }


        /// <summary>
        /// Every unload drops the ribbon; the matching load below adds it back.
        /// </summary>
        private void myPlotControl_Unloaded(object sender, RoutedEventArgs e)
        {
            RemoveContextualRibbon();
        }

        /// <summary>
        /// The ribbon is offered on every load, but the deferred render step runs only on the first
        /// one. NewRender skips that step while _isLoaded is false, so this is where it catches up.
        /// </summary>
        private void myPlotControl_Loaded(object sender, RoutedEventArgs e)
        {
            AddContextualRibbon();
            if (_isLoaded)
                return;
            NewRenderAdditionalSetting(true);
            _isLoaded = true;
        }

        /// <summary>
        /// Walks the logical Parent chain upward until it meets a HysysScreenControl or runs out of
        /// parents, and reports whether one was found.
        /// </summary>
        bool CanFindHysysFormContentHostParent()
        {
            DependencyObject parent = this.Parent;
            bool hasHysysSC = false;
            while (parent != null && !(parent is HysysScreenControl))
            {
                parent = (parent as FrameworkElement).Parent;
            }
            if (parent is HysysScreenControl)
            {
                hasHysysSC = true;
            }
            return hasHysysSC;

        }
        /// <summary>
        /// Walks up to the nearest HysysScreenControl and folds the IsSelected values of the
        /// TabItems it passes. The first TabItem seeds the value, and each outer one can only keep
        /// it or turn it false, so the result is the AND of all of them. Example: inner tab
        /// selected and outer tab not selected gives false. The method returns true only with a
        /// HysysScreenControl ancestor and either no TabItem on the way or all of them selected.
        /// </summary>
        bool IsNeedDisplayPlotCtlOnCurrentScreenCtl()
        {
            DependencyObject parent = this.Parent;
            bool? bcurrDisplayed = null;
            bool hasHysysSC = false;
            while (parent != null && !(parent is HysysScreenControl))
            {
                if (parent is TabItem)
                {
                    TabItem item = parent as TabItem;
                    if (bcurrDisplayed == null)
                    {
                        bcurrDisplayed = item.IsSelected;
                    }
                    else
                    {
                        // Once the value is false, an outer selected tab fails both tests and
                        // cannot set it back to true.
                        if ((bcurrDisplayed == item.IsSelected) || (false == item.IsSelected))
                        {
                            bcurrDisplayed = item.IsSelected;
                        }
                    }

                }
                parent = (parent as FrameworkElement).Parent;
            }
            if (parent is HysysScreenControl)
            {
                hasHysysSC = true;
            }
            // No TabItem on the path counts as displayed.
            if ((true == hasHysysSC) && (null == bcurrDisplayed))
            {
                return true;
            }
            if ((true == hasHysysSC) && (true == bcurrDisplayed))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reports only the IsSelected of the nearest TabItem below any HysysScreenControl. With no
        /// TabItem on the path, it returns false.
        /// </summary>
        bool IsPlotCtlAboveCurrentSelectedTabItem()
        {
            DependencyObject parent = this.Parent;
            bool bTedtTitleLocated = false;
            while (parent != null && !(parent is HysysScreenControl))
            {
                if (parent is TabItem)
                {
                    bTedtTitleLocated = (parent as TabItem).IsSelected;
                    break;
                }
                parent = (parent as FrameworkElement).Parent;
            }
            return bTedtTitleLocated;
        }
        #endregion

        /// <summary>
        /// Any change raised by the plot control is serialised by Parser and handed back to _parent
        /// through SetPlotData. Nothing is sent while no parent is set.
        /// </summary>
        private void myPlotControl_PropertyChanged(object sender, PlotEventArgs e)
        {
            if (null != _parent)
            {
                string strProperties = Parser.getPlotPropertiesString();
                _parent.SetPlotData(strProperties);
            }

        }
        /// <summary>
        /// An empty XmlString is the "no data" state: NewRender then clears the frames and hides
        /// the plot.
        /// </summary>
        private void InitPlotProperties()
        {
            Parser.XmlString = "";
        }
        public void Clear()
        {
            InitPlotProperties();
        }

        /// <summary>
        /// Renders on the first size change that happens while plot data exists, then unsubscribes.
        /// While there is no data, the handler stays attached so that a later resize can try again.
        /// </summary>
        private void PlotWidget_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Parser == null || Parser.XmlString == null || Parser.XmlString == "")
            {
                return;
            }
            NewRender();
            this.SizeChanged -= PlotWidget_SizeChanged;
            e.Handled = true;
        }

        /// <summary>
        /// Returns NotReady unless graph exists, the XML and its PlotType are present, and the axis
        /// settings that type needs are all set. A three-dimensional plot also needs the Z axis and
        /// the data series list. A strip chart checks the SC packs, not the ordinary ones. An
        /// unknown PlotType is also NotReady.
        /// </summary>
        private PreparePlotDataStatus HadLoadedData()
        {
            if (null == graph || Parser == null || Parser.XmlString == null || Parser.XmlString == "")
            {
                return PreparePlotDataStatus.NotReady;
            }
            string strPlotType = Parser.Parse("PlotType", null) as string;
            if (strPlotType == null)
            {
                return PreparePlotDataStatus.NotReady;
            }
            if ("TwoDimPlot" == strPlotType)
            {
                if (XAxisSettingPack.GraphXAxisSetting != null && YAxisSettingPack.GraphYAxisSetting != null)
                {
                    return PreparePlotDataStatus.TwoDimPlot;
                }
            }
            else if ("ThreeDimPlot" == strPlotType)
            {
                if (XAxisSettingPack.GraphXAxisSetting != null && YAxisSettingPack.GraphYAxisSetting != null && ZAxisSettingPack.GraphZAxisSetting != null && DataSeriesSettingListPack.DataSeriesSettingList != null)
                {
                    return PreparePlotDataStatus.ThreeDimPlot;
                }
            }
            else if ("StripChartPlot" == strPlotType)
            {
                if (SCXAxisSettingPack.GraphXAxisSetting != null && SCYAxisSettingPack.GraphYAxisSetting != null)
                {
                    return PreparePlotDataStatus.StripDimPlot;
                }
            }
            return PreparePlotDataStatus.NotReady;
        }
        /// <summary>
        /// Dispatches on the refresh kind; flag is used only for ScooterData. XAxisScale and
        /// YAxisData both redraw and then pass the kind on to ReRenderSCGraphLayout. Any other
        /// value does nothing.
        /// </summary>
        public void PlotWidgetRefresh(PlotWidgetFreshTypes type, int flag = 0)
        {
            if (PlotWidgetFreshTypes.Data == type)
            {
                myPlotControl.Refresh();
            }
            else if (PlotWidgetFreshTypes.TwoDimPlotArea == type)
            {
                myPlotControl.Refresh();
                ReRenderGraphLayout();
            }
            else if (PlotWidgetFreshTypes.ScooterData == type)
            {
                RefreshScooterData(flag);
            }
            else if (PlotWidgetFreshTypes.XAxisScale == type)
            {
                myPlotControl.Refresh();
                ReRenderSCGraphLayout(type);
            }
            else if (PlotWidgetFreshTypes.YAxisData == type)
            {
                myPlotControl.Refresh();
                ReRenderSCGraphLayout(type);
            }
        }
        #region Element Property Pack
        /// <summary>
        /// Each pack below is created on first access with a reference to this widget and then
        /// cached in its field for the widget's lifetime. The SC-prefixed packs serve the strip
        /// chart; the others serve the two- and three-dimensional plots.
        /// </summary>
        private GraphTitlePack TitlePack
        {
            get
            {
                if (null == _titlepack)
                {
                    _titlepack = new GraphTitlePack(this);
                }
                return _titlepack;
            }
        }
        private GraphLegendPack LegendPack
        {
            get
            {
                if (null == _legendpack)
                {
                    _legendpack = new GraphLegendPack(this);
                }
                return _legendpack;
            }
        }
        private GraphTitleBackGroundColorPack TitleBackGroundColorPack
        {
            get
            {
                if (null == _titlebackgroundcolorpack)
                {
                    _titlebackgroundcolorpack = new GraphTitleBackGroundColorPack(this);
                }
                return _titlebackgroundcolorpack;
            }
        }
        private GraphTitleBorderColorPack TitleBorderColorPack
        {
            get
            {
                if (null == _titlebordercolorpack)
                {
                    _titlebordercolorpack = new GraphTitleBorderColorPack(this);
                }
                return _titlebordercolorpack;
            }
        }
        private GraphBackGroundColorPack BackGroundColorPack
        {
            get
            {
                if (null == _backgroundcolorpack)
                {
                    _backgroundcolorpack = new GraphBackGroundColorPack(this);
                }
                return _backgroundcolorpack;
            }
        }
        private GraphSCBackGroundColorPack SCBackGroundColorPack
        {
            get
            {
                if (null == _scbackgroundcolorpack)
                {
                    _scbackgroundcolorpack = new GraphSCBackGroundColorPack(this);
                }
                return _scbackgroundcolorpack;
            }
        }
        private GraphFrameColorPack FrameColorPack
        {
            get
            {
                if (null == _framecolorpack)
                {
                    _framecolorpack = new GraphFrameColorPack(this);
                }
                return _framecolorpack;
            }
        }
        private GraphSCFrameColorPack SCFrameColorPack
        {
            get
            {
                if (null == _scframecolorpack)
                {
                    _scframecolorpack = new GraphSCFrameColorPack(this);
                }
                return _scframecolorpack;
            }
        }
        public GraphXAxisSettingPack XAxisSettingPack
        {
            get
            {
                if (null == _xaxissettingpack)
                {
                    _xaxissettingpack = new GraphXAxisSettingPack(this);
                }
                return _xaxissettingpack;
            }
        }
        public GraphSCXAxisSettingPack SCXAxisSettingPack
        {
            get
            {
                if (null == _scxaxissettingpack)
                {
                    _scxaxissettingpack = new GraphSCXAxisSettingPack(this);
                }
                return _scxaxissettingpack;
            }
        }
        public GraphYAxisSettingPack YAxisSettingPack
        {
            get
            {
                if (null == _yaxissettingpack)
                {
                    _yaxissettingpack = new GraphYAxisSettingPack(this);
                }
                return _yaxissettingpack;
            }
        }
        public GraphSCYAxisSettingPack SCYAxisSettingPack
        {
            get
            {
                if (null == _scyaxissettingpack)
                {
                    _scyaxissettingpack = new GraphSCYAxisSettingPack(this);
                }
                return _scyaxissettingpack;
            }
        }
        public GraphZAxisSettingPack ZAxisSettingPack
        {
            get
            {
                if (null == _zaxissettingpack)
                {
                    _zaxissettingpack = new GraphZAxisSettingPack(this);
                }
                return _zaxissettingpack;
            }
        }
        private GraphAxesGridLinesPack AxesGridLinesPack
        {
            get
            {
                if (null == _axesgridlinespack)
                {
                    _axesgridlinespack = new GraphAxesGridLinesPack(this);
                }
                return _axesgridlinespack;
            }
        }
        private GraphSCAxesGridLinesPack SCAxesGridLinesPack
        {
            get
            {
                if (null == _scaxesgridlinespack)
                {
                    _scaxesgridlinespack = new GraphSCAxesGridLinesPack(this);
                }
                return _scaxesgridlinespack;
            }
        }
        private GraphFontSettingPack FontSettingPack
        {
            get
            {
                if (null == _fontsettingpack)
                {
                    _fontsettingpack = new GraphFontSettingPack(this);
                }
                return _fontsettingpack;
            }
        }
        public GraphDataSeriesSettingListPack DataSeriesSettingListPack
        {
            get
            {
                if (null == _dataseriessettinglistpack)
                {
                    _dataseriessettinglistpack = new GraphDataSeriesSettingListPack(this);
                }
                return _dataseriessettinglistpack;
            }
        }
        public GraphSCDataSeriesSettingListPack SCDataSeriesSettingListPack
        {
            get
            {
                if (null == _scdataseriessettinglistpack)
                {
                    _scdataseriessettinglistpack = new GraphSCDataSeriesSettingListPack(this);
                }
                return _scdataseriessettinglistpack;
            }
        }

        public GraphTextAnnotationPack TextAnnotationPack
        {
            get
            {
                if (null == _textannotationpack)
                {
                    _textannotationpack = new GraphTextAnnotationPack(this);
                }
                return _textannotationpack;
            }

        }
        public GraphThreeDimRotationPack ThreeDimRotationPack
        {
            get
            {
                if (null == _threedimrotationpack)
                {
                    _threedimrotationpack = new GraphThreeDimRotationPack(this);
                }
                return _threedimrotationpack;
            }
        }
        #endregion

        #region new render
        /// <summary>
        /// Finds a positive lower bound for a logarithmic X scale. Only the first data series is
        /// read, and the first point whose X is above 0 and not above high is returned, in data
        /// order rather than as the smallest. Example: X values -2, 0, 5, 3 with high 10 give 5.
        /// With no graph, no series or no match, low comes back unchanged.
        /// </summary>
        public double GetPositiveXScaleMinForLogAxis(double low, double high)
        {
            if (null == graph || null == graph.DataSeriesCollection || graph.DataSeriesCollection.Count <= 0)
            {
                return low;
            }
            IPlotDataSource source = graph.DataSeriesCollection[0].DataSource;
            if (null != source)
            {
                for (int i = 0; i < source.Count; i++)
                {
                    double xvalue = source[i].X;
                    // Zero and negative values are skipped because a log scale cannot show them.
                    if (xvalue > 0 && xvalue <= high)
                    {
                        return xvalue;
                    }
                }
                return low;
            }
            else
                return low;
        }

        /// <summary>
        /// Picks the first series whose Tag resolves to a DataSeriesSetting with YAxisId equal to
        /// YId, then returns that series' first Y value in (0, high]. It falls back to low when no
        /// series matches or no point qualifies.
        /// </summary>
        public double GetPositiveYScaleMinForLogAxis(int YId, double low, double high)
        {
            if (null == graph || null == graph.DataSeriesCollection || graph.DataSeriesCollection.Count <= 0)
            {
                return low;
            }
            IPlotDataSource source = null;
            for (int i = 0; i < graph.DataSeriesCollection.Count; i++)
            {
                IDataSeries iseries = graph.DataSeriesCollection[i];
                // Two-dimensional series carry the DataSeriesSetting directly as Tag, while strip
                // chart series wrap it in SCDataPlotConnected.SeriesData; both are handled.
                if (null != iseries.Tag)
                {
                    DataSeriesSetting s = null;
                    if (iseries.Tag is DataSeriesSetting)
                    {
                        s = iseries.Tag as DataSeriesSetting;
                    }
                    else if (iseries.Tag is SCDataPlotConnected)
                    {
                        SCDataPlotConnected scs = iseries.Tag as SCDataPlotConnected;
                        if (null != scs)
                        {
                            s = scs.SeriesData;
                        }
                    }
                    if (null != s && s.YAxisId == YId)
                    {
                        source = iseries.DataSource;
                        break;
                    }
                }
            }

            if (null != source)
            {
                for (int i = 0; i < source.Count; i++)
                {
                    double yvalue = source[i].Y;
                    if (yvalue > 0 && yvalue <= high)
                    {
                        return yvalue;
                    }
                }
                return low;
            }
            else
                return low;
        }

        /// <summary>
        /// Selects the series by YAxisId exactly as the Y version does, but scans the Z values.
        /// </summary>
        public double GetPositiveZScaleMinForLogAxis(int YId, double low, double high)
        {
            if (null == graph || null == graph.DataSeriesCollection || graph.DataSeriesCollection.Count <= 0)
            {
                return low;
            }
            IPlotDataSource source = null;
            for (int i = 0; i < graph.DataSeriesCollection.Count; i++)
            {
                IDataSeries iseries = graph.DataSeriesCollection[i];
                if (null != iseries.Tag)
                {
                    DataSeriesSetting s = null;
                    if (iseries.Tag is DataSeriesSetting)
                    {
                        s = iseries.Tag as DataSeriesSetting;
                    }
                    else if (iseries.Tag is SCDataPlotConnected)
                    {
                        SCDataPlotConnected scs = iseries.Tag as SCDataPlotConnected;
                        if (null != scs)
                        {
                            s = scs.SeriesData;
                        }
                    }
                    if (null != s && s.YAxisId == YId)
                    {
                        source = iseries.DataSource;
                        break;
                    }
                }
            }

            if (null != source)
            {
                for (int i = 0; i < source.Count; i++)
                {
                    double zvalue = source[i].Z;
                    if (zvalue > 0 && zvalue <= high)
                    {
                        return zvalue;
                    }
                }
                return low;
            }
            else
                return low;
        }
        /// <summary>
        /// Main render entry. With no XML it clears the frames, resets PlotType to empty so the
        /// next data forces a fresh Graph, removes the ribbon and hides the control. With a
        /// PlotType it reuses the existing graph when the type is unchanged and sets IsNeedNewFrame
        /// to record which case applied. The build steps and NewRenderAdditionalSetting read that
        /// flag later.
        /// </summary>
        public void NewRender()
        {
            if (Parser == null || Parser.XmlString == null || Parser.XmlString == "")
            {
                if (null != myPlotControl.Plot)
                {
                    myPlotControl.Plot.ClearFrames();
                }
                PlotType = "";
                IsNeedNewFrame = true;

                RemoveContextualRibbon();
                myPlotControl.Visibility = System.Windows.Visibility.Hidden;
                return;
            }
            // XML without a PlotType entry leaves the current graph, visibility and flags as they
            // are.
            string strPlotType = Parser.Parse("PlotType", null) as string;
            if (strPlotType == null)
            {
                return;
            }
            if (!string.Equals(strPlotType, PlotType))
            {
                // A change of plot type discards the old Graph, so settings applied to the
                // previous type do not carry over.
                PlotType = strPlotType;
                graph = new AspenTech.Visualisation.Controls.Plot.Graph();
                graph.LegendPosition = AspenTech.Visualisation.Controls.Plot.GraphElementPosition.Floating;
                IsNeedNewFrame = true;

            }
            else
            {
                IsNeedNewFrame = false;
            }


            // Shows a hidden plot again when data arrives, and offers the ribbon if it has not yet
            // been raised for this screen.
            if (!_HasDisplayPlotCtlOnCurrentScreenCtl && this.myPlotControl.Visibility == System.Windows.Visibility.Hidden)
            {
                AddContextualRibbon();
                myPlotControl.Visibility = System.Windows.Visibility.Visible;
            }

            // For a two-dimensional plot, the axes style follows the length of YAxisId: 1 gives
            // Single, 2 gives Double and anything longer gives Multi. A missing or empty YAxisId
            // keeps Single.
            if ("TwoDimPlot" == PlotType)
            {
                graph.AxesStyle = PlotAxesStyle.Single;
                YAxisSetting yaxis = YAxisSettingPack.GraphYAxisSetting;
                if (null != yaxis)
                {
                    if (null != yaxis.YAxisId && yaxis.YAxisId.Length > 0)
                    {
                        if (1 == yaxis.YAxisId.Length)
                        {
                            graph.AxesStyle = PlotAxesStyle.Single;
                        }
                        else if (2 == yaxis.YAxisId.Length)
                        {
                            graph.AxesStyle = PlotAxesStyle.Double;
                        }
                        else
                        {
                            graph.AxesStyle = PlotAxesStyle.Multi;
                        }
                    }
                }

            }
            else if ("StripChartPlot" == PlotType)
            {
                graph.AxesStyle = PlotAxesStyle.Multi;
            }
            else if ("ThreeDimPlot" == PlotType)
            {
                graph.AxesStyle = PlotAxesStyle.ThreeDims;
            }
            TitlePack.UpdateData(false);

            if ("TwoDimPlot" == PlotType)
            {
                XAxisSettingPack.UpdateData(false);
                YAxisSettingPack.UpdateData(false);
                // The single font pack applies to whichever font fontid names, so fontid must be
                // set before each UpdateData. Reordering these pairs would write a font to the
                // wrong element.
                FontSettingPack.fontid = FontObjId.Title;
                FontSettingPack.UpdateData(false);
                FontSettingPack.fontid = FontObjId.Legend;
                FontSettingPack.UpdateData(false);
                FontSettingPack.fontid = FontObjId.XLabel;
                FontSettingPack.UpdateData(false);
                FontSettingPack.fontid = FontObjId.XScales;
                FontSettingPack.UpdateData(false);
                FontSettingPack.fontid = FontObjId.YLabel;
                FontSettingPack.UpdateData(false);
                FontSettingPack.fontid = FontObjId.YScales;
                FontSettingPack.UpdateData(false);
                // Second-axis label and scale fonts apply only to the Double style; Multi and
                // Single skip them.
                if (graph.AxesStyle == PlotAxesStyle.Double)
                {
                    FontSettingPack.fontid = FontObjId.Y2Label;
                    FontSettingPack.UpdateData(false);
                    FontSettingPack.fontid = FontObjId.Y2Scales;
                    FontSettingPack.UpdateData(false);
                }
                AxesGridLinesPack.UpdateData(false);
                DataSeriesSettingListPack.UpdateData(false);
                LegendPack.UpdateData(false);
                XAxisSettingPack.SetXAxisScaleRange();
                YAxisSettingPack.SetYAxesScaleRange();
                BuildTwoDimPlotFame();
            }
            else if ("StripChartPlot" == PlotType)
            {
                // Series settings come before the frame is built. The frame's custom Y axis
                // creates one child axis for each entry of graph.DataSeriesCollection at that
                // moment.
                SCXAxisSettingPack.UpdateData(false);
                SCDataSeriesSettingListPack.UpdateData(false);
                SCXAxisSettingPack.SetSCXAxisScaleRange();
                BuildStripChartPlotFrame();
                // Resets the real-time scooter position to 1.0 on every strip chart render.
                RealTimeBaseScooter.ScooterPosition = 1.0;
                // The Y axis pack runs after BuildStripChartPlotFrame has installed
                // myCustomMultiYAxis, and the axes are then re-stretched.
                SCYAxisSettingPack.UpdateData(false);
                myCustomMultiYAxis.ReStreachAxes();
                SCAxesGridLinesPack.UpdateData(false);
                PlotWidgetRefresh(PlotWidgetFreshTypes.Data);
            }
            else if ("ThreeDimPlot" == PlotType)
            {
                XAxisSettingPack.UpdateData(false);
                YAxisSettingPack.UpdateData(false);
                ZAxisSettingPack.UpdateData(false);
                FontSettingPack.fontid = FontObjId.Title;
                FontSettingPack.UpdateData(false);
                FontSettingPack.fontid = FontObjId.Legend;
                FontSettingPack.UpdateData(false);
                FontSettingPack.fontid = FontObjId.XLabel;
                FontSettingPack.UpdateData(false);
                FontSettingPack.fontid = FontObjId.YLabel;
                FontSettingPack.UpdateData(false);
                FontSettingPack.fontid = FontObjId.ZLabel;
                FontSettingPack.UpdateData(false);
                FontSettingPack.fontid = FontObjId.XScales;
                FontSettingPack.UpdateData(false);
                FontSettingPack.fontid = FontObjId.YScales;
                FontSettingPack.UpdateData(false);
                FontSettingPack.fontid = FontObjId.ZScales;
                FontSettingPack.UpdateData(false);
                // Three-dimensional plots always run with automatic element visibility.
                if (!graph.GraphLayout.AutoElementVisibility)
                {
                    graph.GraphLayout.AutoElementVisibility = true;
                }
                DataSeriesSettingListPack.UpdateData(false);
                ZAxisSettingPack.SetZAxesScaleRange();

                // These run after the axis packs' UpdateData, so the X, Y and W axes end up on
                // Log10 scaling whatever those packs set. An axis the graph does not have is
                // skipped.
                AspenTech.Visualisation.Controls.Plot.IGraphAxis  rangeAxis = graph.Axes.GetAxis(AspenTech.Visualisation.Controls.Plot.PlotAxisID.XAxisID);
                if(null!= rangeAxis)
                {
                    rangeAxis.Scaling = PlotAxisScaling.Log10;
                }
                rangeAxis = graph.Axes.GetAxis(AspenTech.Visualisation.Controls.Plot.PlotAxisID.YAxisID);
                if (null != rangeAxis)
                {
                    rangeAxis.Scaling = PlotAxisScaling.Log10;
                }
                rangeAxis = graph.Axes.GetAxis(AspenTech.Visualisation.Controls.Plot.PlotAxisID.WAxisID);
                if (null != rangeAxis)
                {
                    rangeAxis.Scaling = PlotAxisScaling.Log10;
                }

                ThreeDimRotationPack.UpdateData(false);
                BuildThreeDimPlotFame();

            }
            // Before the Loaded event this passes false and the extra setup is deferred;
            // myPlotControl_Loaded runs it later with true.
            NewRenderAdditionalSetting(_isLoaded);
        }
        /// <summary>
        /// Second render stage, run only when btodo is true. When IsNeedNewFrame is set, each plot
        /// type gets full setup: graph elements, colours, floating legend and mouse handling. When
        /// the frame is reused, the colour packs are called with true and the layout is re-rendered
        /// instead. The three branches test PlotType separately, but only one can match.
        /// </summary>
        public void NewRenderAdditionalSetting(bool btodo)
        {
            if (false == btodo)
                return;
            if ("TwoDimPlot" == PlotType)
            {
                if (IsNeedNewFrame)
                {
                    ModifyGraphElements(false);
                    BackGroundColorPack.UpdateData(false);
                    FrameColorPack.UpdateData(false);
                    TitleBackGroundColorPack.UpdateData(false);
                    TitleBorderColorPack.UpdateData(false);
                    InitFloatingLegendPosi();
                    LegendPack.UpdateData(false);
                    SetPlotCtrlMouseEvent(false);
                }
                else
                {
                    BackGroundColorPack.UpdateData(true);
                    FrameColorPack.UpdateData(true);
                    TitleBackGroundColorPack.UpdateData(true);
                    TitleBorderColorPack.UpdateData(true);
                    ReRenderGraphLayout();
                }
                // Every action registered in RTUpdateRibbonDataHook runs, in list order, after
                // each two-dimensional render.
                if (null != RTUpdateRibbonDataHook)
                {
                    foreach (Action fun in RTUpdateRibbonDataHook)
                        fun();
                }
            }
            if ("StripChartPlot" == PlotType)
            {
                if (IsNeedNewFrame)
                {
                    ModifyGraphElements(true);
                    SCBackGroundColorPack.UpdateData(false);
                    SCFrameColorPack.UpdateData(false);
                    InitFloatingLegendPosi();
                    SetPlotCtrlMouseEvent(true);
                    // The region processor is bound to this widget before its events are
                    // initialised. The strip chart property dialog view model is then pointed at
                    // this widget through its static plotctl.
                    myCtlRngProcessor.UserCtl = this;
                    myCtlRngProcessor.RgnEventInit();
                    InitRulerUCProp();
                    SetRMBDlgData();
                    global::StripChartPropDlg.StripChartPropDlgMWViewModel.plotctl = this;
                }
                else
                {
                    UpdateLiveDataRange();
                    SCBackGroundColorPack.UpdateData(true);
                    SCFrameColorPack.UpdateData(true);
                    ReRenderSCGraphLayout(PlotWidgetFreshTypes.YAxisData);
                    UpdateSelectItmesInContextMenu();
                }
                // Applies the time-axis visibility flags on every strip chart render. The
                // real-time value bar is shown only when the setting asks for it and the pack does
                // not report it outside the time data range.
                if (null != SCXAxisSettingPack.GraphXAxisSetting)
                {
                    SumitSCTimeAxisVisible((SCXAxisSettingPack.GraphXAxisSetting as TimeAxisSetting).Visible, false, false);
                    SubmitSCShowAllYAxes((SCXAxisSettingPack.GraphXAxisSetting as TimeAxisSetting).ShowAllAxis, false, false);
                    SubmitSCValueAxesVisible((SCXAxisSettingPack.GraphXAxisSetting as TimeAxisSetting).LeftYAxisVisible);
                    SubmitSCRTBarVisible((SCXAxisSettingPack.GraphXAxisSetting as TimeAxisSetting).StripChartValueBarVisible 
                        && false == SCXAxisSettingPack.IsRTValueBartOutOfTimeDataRange);
                    PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData);
                }
            }
            if ("ThreeDimPlot" == PlotType)
            {
                if (true == IsNeedNewFrame)
                {
                    SetPlotCtrlMouseEvent(false);
                }
            }
        }
        /// <summary>
        /// The frame is rebuilt only when IsNeedNewFrame is set; otherwise the existing frame is
        /// kept and only refreshed. A two-dimensional frame uses a 1.0 by 1.0 rect.
        /// </summary>
        private void BuildTwoDimPlotFame()
        {
            if (IsNeedNewFrame)
            {
                myPlotControl.Plot.ClearFrames();
                myPlotControl.Plot.CreateFrame(new Rect(0, 0, 1.0, 1.0), graph.GraphLayout);
            }
            PlotWidgetRefresh(PlotWidgetFreshTypes.Data);
        }
        private void BuildThreeDimPlotFame()
        {
            if (IsNeedNewFrame)
            {
                myPlotControl.Plot.ClearFrames();
                // The three-dimensional frame uses a 0.9 by 0.9 rect.
                myPlotControl.Plot.CreateFrame(new Rect(0, 0, 0.9, 0.9), graph.GraphLayout);
                // Removing the handler before adding it keeps a single subscription however many
                // times the frame is rebuilt.
                myPlotControl.MouseLeftButtonUp -= myPlotControl_MouseLeftButtonUp;
                myPlotControl.MouseLeftButtonUp += myPlotControl_MouseLeftButtonUp;
            }
            PlotWidgetRefresh(PlotWidgetFreshTypes.Data);
        }
        private void BuildStripChartPlotFrame()
        {
            if (IsNeedNewFrame)
            {
                // The strip chart disables the control's built-in interactions and uses a 0.95 by
                // 0.95 frame.
                myPlotControl.Interactions = PlotControlInteractions.None;
                myPlotControl.Plot.ClearFrames();
                myPlotControl.Plot.CreateFrame(new Rect(0, 0, 0.95, 0.95), graph.GraphLayout);

                // Assigning null first makes the "stluc" style a real change even when the same
                // instance is already set. FindResource throws if the key cannot be found.
                myPlotControl.Style = null;
                myPlotControl.Style = this.FindResource("stluc") as Style;


                // Clearing the cached axis makes myCustomMultiYAxis build a new one from the
                // current graph and series. That axis then replaces the graph's Y axis.
                _mycustomMultiYAxis = null;
                IsExcessMultiYAxesCollapsed = false;
                graph.Axes.SetAxis(PlotAxisID.YAxisID, myCustomMultiYAxis);
                CollapsedExcessYAxes(false);
                myCustomMultiYAxis.Oder();
            }
            else
            {
                // With the frame reused, child axes are rebuilt only when the series count has
                // changed.
                CustomMultiYAxisUpdate(_mycustomMultiYAxis);
            }

            PlotWidgetRefresh(PlotWidgetFreshTypes.Data);
        }
        /// <summary>
        /// Created on first access for the current graph and cached. BuildStripChartPlotFrame sets
        /// the field to null to force a rebuild.
        /// </summary>
        public CustomMultiAxis myCustomMultiYAxis
        {
            get
            {
                if (null == _mycustomMultiYAxis)
                {
                    _mycustomMultiYAxis = new CustomMultiAxis(graph, new LinearAxisAnnotator());
                    BuildChildYAxes(_mycustomMultiYAxis);
                }
                return _mycustomMultiYAxis;
            }
        }
        /// <summary>
        /// Sets the axis to a Range axis linked to the Y axis with a custom child layout. It then
        /// adds one AxesSetting per data series, with the first series as the base axis and every
        /// axis auto-scaled. With no series collection, it returns before touching the existing
        /// child axes.
        /// </summary>
        private void BuildChildYAxes(CustomMultiAxis mYaxis)
        {
            mYaxis.DataType = AspenTech.Visualisation.Controls.Plot.PlotAxisDataType.Range;
            mYaxis.LinkedAxisId = AspenTech.Visualisation.Controls.Plot.PlotAxisID.YAxisID;
            mYaxis.ChildAxisLayout = AspenTech.Visualisation.Controls.Plot.ChildAxisLayout.Custom;
            if (null == graph.DataSeriesCollection)
            {
                return;
            }
            IDataSeriesCollection dseris = graph.DataSeriesCollection;

            mYaxis.CustomRenderableAxes.Clear();
            for (int i = 0; i < dseris.Count; i++)
            {
                AxesSetting s = new AxesSetting
                {
                    DataRange = new ValueRange
                    {
                        Maximum = new RRangeValue { Value = 0, Valid = true },
                        Minimum = new RRangeValue() { Value = 1, Valid = true },
                    },
                    IsBaseAxis = i == 0 ? true : false,
                    IsAutoScale = true,
                    IsCollapsed = false,
                    Order = i == 0 ? dseris.Count - 1 : i - 1,
                    gridcallback = null
                };
                mYaxis.CustomRenderableAxes.Add(dseris[i], s);
            }
            mYaxis.IsValuesAxesCollapsed = false;
        }
        /// <summary>
        /// Rebuilds the child axes only when their count differs from the series count. With equal
        /// counts, the existing entries stay keyed to the series they were built with.
        /// </summary>
        private void CustomMultiYAxisUpdate(CustomMultiAxis mYaxis)
        {
            if (null == mYaxis)
                return;
            if (null == graph.DataSeriesCollection)
            {
                return;
            }
            IDataSeriesCollection dseris = graph.DataSeriesCollection;
            if (dseris.Count != mYaxis.CustomRenderableAxes.Count)
            {
                mYaxis.CustomRenderableAxes.Clear();
                for (int i = 0; i < dseris.Count; i++)
                {
                    AxesSetting s = new AxesSetting
                    {
                        DataRange = new ValueRange
                        {
                            Maximum = new RRangeValue { Value = 0, Valid = true },
                            Minimum = new RRangeValue() { Value = 1, Valid = true },
                        },
                        IsBaseAxis = i == 0 ? true : false,
                        IsAutoScale = true,
                        IsCollapsed = false,
                        Order = dseris.Count - 1 - i,
                        gridcallback = null
                    };
                    mYaxis.CustomRenderableAxes.Add(dseris[i], s);
                }
            }
        }
        /// <summary>
        /// Pins the floating legend to the top-left of the graph area when CalcGraphArea gives a
        /// rect that IsInValideRect accepts, and to (0, 0) otherwise. The point is mirrored into
        /// LegendFloatingPosi.
        /// </summary>
        private void InitFloatingLegendPosi()
        {
            if (null == graph)
                return;
            graph.LegendPosition = GraphElementPosition.Floating;

            Rect? outer = CalcGraphArea();
            if (outer != null && false == IsInValideRect(outer.Value))
            {
                graph.FloatingLegendPosition = LegendFloatingPosi = outer.Value.Location;
            }
            else
                graph.FloatingLegendPosition = LegendFloatingPosi = new Point(0, 0);
        }
        /// <summary>
        /// Measures the graph area once and uses it for the background. For the strip chart it also
        /// replaces the real-time bar visual: the old one is removed from the control and a new one
        /// is added for the same area. Text annotations are refreshed for every plot type.
        /// </summary>
        private void ModifyGraphElements(bool stripchart = true)
        {
            Rect? rect = CalcGraphArea();

            if (stripchart)
            {
                myPlotControl.RemoveChildVisual(RTBarVisual);
                RTBarVisual = null;
                SetBackGroundColor(rect);
                AddCustomRealTimeBarVisul(rect);
                AdjustSeriesLineDragWith();
            }
            else
            {
                SetBackGroundColor(rect);
            }
            TextAnnotationPack.UpdateData(false);
        }
        #endregion

    }


}
