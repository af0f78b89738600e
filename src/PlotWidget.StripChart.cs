/*
 * Applies strip-chart display options to the graph and carries edits from the plot editor dialogs
 * into the graph and its stored settings. The grid, frame, background and title methods push
 * colours and visibility straight onto the axes, the GraphArea shape and the title canvas. Small
 * show/hide helpers for the real-time value bar, time axis, value axes, curves and live values
 * each change one piece of visual state, and the Submit methods combine them and then call
 * PlotWidgetRefresh. The CheckAndModifySumit methods fill gaps in a dialog's partial setting from
 * the stored setting with the same axis id or series index. Wherever a value is written through
 * Parser, NotifyEngineDataChanged is called afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Reflection;
using AspenTech.Visualisation.Controls.Plot;



namespace Odf2Xaml
{   
    /// <summary>
    /// Interaction logic for PlotWidget.xaml
    /// </summary>
    public partial class PlotWidget : UserControl
    {
        /// <summary>
        /// Applies one grid setting to a pair of axes. Both axes get the same major and minor
        /// colours, and then the grid type decides which axis draws grid lines: Mesh uses both,
        /// HorizontalGrid only the y axis, VerticalGrid only the x axis, and NoGrid neither. Minor
        /// lines show only on an axis whose major lines are on, and only when IsDspMinorGridLines
        /// is true. Any other grid type falls to default, which changes only the colours and leaves
        /// visibility as it was.
        /// </summary>
        public static void SetGridLineProp(AxesGridLines gridsetting, IGraphAxis xaxis, IGraphAxis yaxis)
        {
            // If any argument is null the call does nothing, so neither the colours nor the
            // visibility are touched.
            if (gridsetting == null || xaxis == null || yaxis == null)
                return;

            // Read once so that every case below uses the same minor-line flag.
            bool hasMinorGridLine = gridsetting.IsDspMinorGridLines ? true : false;


            xaxis.SetVisualElementColour(PlotAxisVisualElements.MajorGridLine, gridsetting.MajorGridLinesColour);
            xaxis.SetVisualElementColour(PlotAxisVisualElements.MinorGridLine, gridsetting.MinorGridLinesColour);

            yaxis.SetVisualElementColour(PlotAxisVisualElements.MajorGridLine, gridsetting.MajorGridLinesColour);
            yaxis.SetVisualElementColour(PlotAxisVisualElements.MinorGridLine, gridsetting.MinorGridLinesColour);


            switch (gridsetting.DspMajorGridType)
            {
                case GridTypes.Mesh:
                    xaxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorGridLine, true);
                    xaxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLine, hasMinorGridLine);
                    yaxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorGridLine, true);
                    yaxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLine, hasMinorGridLine);
                    break;
                // For example, HorizontalGrid with minor lines enabled leaves the y axis with
                // major and minor lines visible and hides both on the x axis.
                case GridTypes.HorizontalGrid:
                    xaxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorGridLine, false);
                    xaxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLine, false);
                    yaxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorGridLine, true);
                    yaxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLine, hasMinorGridLine);
                    break;
                case GridTypes.VerticalGrid:
                    xaxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorGridLine, true);
                    xaxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLine, hasMinorGridLine);
                    yaxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorGridLine, false);
                    yaxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLine, false);
                    break;
                case GridTypes.NoGrid:

                    xaxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorGridLine, false);
                    xaxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLine, false);
                    yaxis.SetVisualElementVisibility(PlotAxisVisualElements.MajorGridLine, false);
                    yaxis.SetVisualElementVisibility(PlotAxisVisualElements.MinorGridLine, false);
                    break;
                default:
                    break;
            }
        }
        #region Strip Chart Plot
        /// <summary>
        /// Sets the outline of the strip chart frame. When visible is false, the colour brush is
        /// replaced by Transparent, so the colour passed in is not kept on the shape. Nothing
        /// happens while GraphArea is null.
        /// </summary>
        public void SetSCPlotFrameColor(Color framecolor, bool visible)
        {
            if (GraphArea != null)
            {
                GraphArea.Stroke = new SolidColorBrush(framecolor);
                if (visible == false)
                    GraphArea.Stroke = Brushes.Transparent;
            }
        }
   
        /// <summary>
        /// Sets the frame fill the same way as the outline above: a hidden background becomes a
        /// Transparent fill, and the call does nothing while GraphArea is null.
        /// </summary>
        public void SetSCPlotBackGroundColor(Color backgroudcolor, bool visible)
        {
            if (GraphArea != null)
            {
                GraphArea.Fill = new SolidColorBrush(backgroudcolor);
                if (visible == false)
                    GraphArea.Fill = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Gets to the title canvas through the graph's non-public _titleVisual field by reflection
        /// and recolours its first child, which is read as the title TextBlock. The method returns
        /// without change if the graph is null, if the field is not found, or if the canvas is null
        /// or has no children. A hidden background is set to Transparent.
        /// </summary>
        public void SetPlotTitleBackGroundColor(Color backgroundcolor, bool visible)
        {
            if (graph == null)
                return;
            System.Reflection.FieldInfo field = graph.GetType().GetField("_titleVisual", BindingFlags.Instance | BindingFlags.NonPublic);
            if (field == null)
                return;
            PlotCanvasBase pcb = field.GetValue(graph) as PlotCanvasBase;
            if (pcb != null && pcb.Children != null && pcb.Children.Count > 0)
            {
                TextBlock mytb = pcb.Children[0] as TextBlock;
                mytb.Background = new SolidColorBrush(backgroundcolor);
                if (visible == false)
                    mytb.Background = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Uses the same reflection lookup as the title background, but keeps a border as the
        /// canvas's second child. The first call, when only the title is present, creates a border
        /// 2 units thick, sized to the title's ContentBounds plus 4 in width and 6 in height, and
        /// placed 2 up and 2 left of the content. For example, bounds at (10,5) of size 80x20 give
        /// an 84x26 border at (8,3).
        /// </summary>
        public void SetPlotTitleBorderColor(Color bordercolor, bool visible)
        {
            if (graph == null)
                return;
            System.Reflection.FieldInfo field = graph.GetType().GetField("_titleVisual", BindingFlags.Instance | BindingFlags.NonPublic);
            if (field == null)
                return;
            PlotCanvasBase pcb = field.GetValue(graph) as PlotCanvasBase;
            if (pcb != null && pcb.Children != null && pcb.Children.Count > 0)
            {
                if (pcb.Children.Count == 1)
                {
                    var bd = new Border();
                    bd.BorderBrush = new SolidColorBrush(bordercolor);
                    bd.BorderThickness = new Thickness(2);
                    bd.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
                    bd.Width = pcb.ContentBounds.Width + 4;
                    bd.Height = pcb.ContentBounds.Height + 6;
                    pcb.AddChild(bd, new Point(pcb.ContentBounds.X - 2, pcb.ContentBounds.Y - 2));
                }
                else 
                {
                    // Once the border exists, later calls only switch its visibility; the colour
                    // passed in is not applied to it again.
                    Border bd = pcb.Children[1] as Border;
                    if (bd != null)
                        bd.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }


        #region strip chart plot actions
        public void DisplayRTValueBar()
        {
            if (RTBarVisual == null)
                return;
            if (RTBarVisual.Visibility != Visibility.Visible)
            {
                RTBarVisual.Visibility = Visibility.Visible;
                RealTimeBaseScooter.LineColour = Colors.Yellow;
                RealTimeBaseScooter.LineWidth = 2;
                // The frame width is a fraction of the plot width. For example, if
                // CalcMaxTextWidth returns 0.15, the frame spans 0.85.
                AdjustFrameAreaWidth(1 - RTBarVisual.CalcMaxTextWidth());
            }
        }

        /// <summary>
        /// Reverses DisplayRTValueBar by hiding the bar and making the scooter line transparent and
        /// 0 wide. It acts only when the bar is not already Hidden.
        /// </summary>
        public void HiddenRTValueBar()
        {
            if (RTBarVisual == null)
                return;
            if (RTBarVisual.Visibility != Visibility.Hidden)
            {
                RTBarVisual.Visibility = Visibility.Hidden;
                RealTimeBaseScooter.LineColour = Colors.Transparent;
                RealTimeBaseScooter.LineWidth = 0;
                AdjustFrameAreaWidth(1 - RTBarVisual.CalcMaxTextWidth());
            }
        }

        /// <summary>
        /// Resizes the selected frame to fracwidth of the plot width and 0.95 of its height,
        /// anchored at the origin, and then redraws. It returns early when no frame is selected, or
        /// when the current width is already within 0.01 of the target, for example 0.851 against
        /// 0.85. The current fill and stroke are saved after the first CalcGraphArea call. After
        /// the refresh, CalcGraphArea runs again to get the new rectangle, and the background
        /// visual is rebuilt there with the saved brushes.
        /// </summary>
        public void AdjustFrameAreaWidth(double fracwidth)
        {
            if (myPlotControl.Plot.SelectedFrame == null)
                return;
            if (Math.Abs(myPlotControl.Plot.SelectedFrame.FrameArea.Width - fracwidth) < 0.01)
                return;
            // A null rectangle from this first CalcGraphArea call skips the whole resize.
            Rect? newbg = CalcGraphArea(0, 0);
            if (newbg != null)
            {
                Brush backcolor = GraphArea.Fill;  // GraphArea has been changed in CalcGraphArea(), so must record it when CalcGraphArea() returned
                Brush stroke = GraphArea.Stroke;
                // The frame size is set before StretchRequired and RefreshRequired so that the
                // data refresh lays the axes out for the new width.
                myPlotControl.Plot.SelectedFrame.FrameArea = new Rect(0.0, 0.0, fracwidth, 0.95);
                graph.Axes.StretchRequired = true;
                graph.RefreshRequired = true;
                PlotWidgetRefresh(PlotWidgetFreshTypes.Data, 0);
                // The rectangle is computed again after the refresh because the frame has moved,
                // and the old rectangle no longer matches it.
                newbg = CalcGraphArea(0, 0);
                // The stroke is cast to SolidColorBrush to get its colour. The brushes set by
                // SetSCPlotFrameColor, Transparent included, are of that type.
                AddCustomBackColorVisual(newbg, backcolor, (stroke as SolidColorBrush).Color);
                // Text annotations are updated last, once the frame and background match the new
                // layout.
                TextAnnotationPack.UpdateData(false);
            }
        }
   
        /// <summary>
        /// Shows the zero, minor and major labels and the zero and major ticks on the YPrimary
        /// axis. Minor ticks are not changed. If that axis is missing, the call does nothing.
        /// </summary>
        public void DisplayTimeAxis()
        {
            IGraphAxis axis = graph.Axes.GetAxis(PlotAxisID.YPrimary);
            if (axis != null)
            {
                axis.SetVisualElementVisibility(PlotAxisVisualElements.ZeroLabel, true);
                axis.SetVisualElementVisibility(PlotAxisVisualElements.MinorLabel, true);
                axis.SetVisualElementVisibility(PlotAxisVisualElements.MajorLabel, true);
                axis.SetVisualElementVisibility(PlotAxisVisualElements.ZeroTick, true);
                axis.SetVisualElementVisibility(PlotAxisVisualElements.MajorTick, true);
            }
        }
        /// <summary>
        /// Hides the same five elements that DisplayTimeAxis shows. ReadSCGeneralFeatures reports
        /// the time-axis state from the MajorLabel alone.
        /// </summary>
        public void HiddenTimeAxis()
        {
            IGraphAxis axis = graph.Axes.GetAxis(PlotAxisID.YPrimary);
            if (axis != null)
            {
                axis.SetVisualElementVisibility(PlotAxisVisualElements.ZeroLabel, false);
                axis.SetVisualElementVisibility(PlotAxisVisualElements.MinorLabel, false);
                axis.SetVisualElementVisibility(PlotAxisVisualElements.MajorLabel, false);
                axis.SetVisualElementVisibility(PlotAxisVisualElements.ZeroTick, false);
                axis.SetVisualElementVisibility(PlotAxisVisualElements.MajorTick, false);
            }
        }

        /// <summary>
        /// Clears the collapsed flag and re-stretches the axes only when they were collapsed, so
        /// ReStreachAxes runs only on a real change.
        /// </summary>
        public void DisplayValueAxes()
        {
            if (myCustomMultiYAxis.IsValuesAxesCollapsed)
            {
                myCustomMultiYAxis.IsValuesAxesCollapsed = false;
                myCustomMultiYAxis.ReStreachAxes();
            }
       }

        /// <summary>
        /// Mirror of DisplayValueAxes: it collapses the axes and re-stretches them only when they
        /// were expanded.
        /// </summary>
        public void HiddenValueAxes()
        {
            if (myCustomMultiYAxis.IsValuesAxesCollapsed == false)
            {
                myCustomMultiYAxis.IsValuesAxesCollapsed = true;
                myCustomMultiYAxis.ReStreachAxes();
            }
        }

        /// <summary>
        /// Makes the series visual visible and, when the value bar exists, asks it to show its text
        /// for this series. curSeries and its Renderer.Visual are used directly, so both must be
        /// set.
        /// </summary>
        public void DisplayCurve(IDataSeries curSeries)
        {
            if (RTBarVisual != null)
            {
                RTBarVisual.DisplayTextOptions(curSeries);
            }
            curSeries.Renderer.Visual.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Mirror of DisplayCurve: it hides the bar text for the series, if the bar exists, and
        /// hides the series visual.
        /// </summary>
        public void HiddenCurve(IDataSeries curSeries)
        {
            if (RTBarVisual != null)
            {
                RTBarVisual.HiddenTextOptions(curSeries);
            }
            curSeries.Renderer.Visual.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the series' text on the value bar and sets the symbol of its "stl" style to
        /// VerticalBar. A series without that style only gets the bar text. Unlike DisplayCurve,
        /// RTBarVisual is used with no null check, so SubmitSCDlgCurvesProperties checks it before
        /// calling.
        /// </summary>
        public void DisplayLiveValues(IDataSeries curSeries)
        {
            RTBarVisual.DisplayTextOptions(curSeries);
            if (curSeries.GetStyle("stl") != null)
            {
                curSeries.GetStyle("stl").SymbolStyle = SymbolStyle.VerticalBar;
            }
        }
        /// <summary>
        /// Mirror of DisplayLiveValues: it hides the bar text and sets the "stl" symbol back to
        /// None.
        /// </summary>
        public void HiddenLiveValues(IDataSeries curSeries)
        {
            RTBarVisual.HiddenTextOptions(curSeries);
            if (curSeries.GetStyle("stl") != null)
            {
                curSeries.GetStyle("stl").SymbolStyle = SymbolStyle.None;
            }
        }

        /// <summary>
        /// Runs DisplayCurve on every series in collection order, which also shows each series'
        /// text on the value bar again.
        /// </summary>
        public void ShowAllSCDataSeries()
        {
            if (graph.DataSeriesCollection == null)
                return;
            for (int si = 0; si < graph.DataSeriesCollection.Count; si++)
            {
                DisplayCurve(graph.DataSeriesCollection[si]);
            }
        }
        #endregion
        #endregion

        #region Functions for Editor Dialogs (sumit, read, compares , entrance)

        /// <summary>
        /// Completes a dialog Y-axis setting that carries one axis id. The stored setting is taken
        /// from the strip-chart pack when PlotType is "StripChartPlot" and from the general pack
        /// otherwise. The id is found there, and each null array is replaced by a new one-element
        /// array holding the stored entry at that index; arrays that are already set are kept. For
        /// example, stored ids [A,B,C] with a submitted id [B] and a null YUnit give YUnit =
        /// [stored YUnit[1]]. The method returns false, leaving ysetting unchanged, when there is
        /// no stored setting, no ids, or no match.
        /// </summary>
        bool CheckAndModifySumitYSetting(ref YAxisSetting ysetting)  // SC
        {
            YAxisSetting oldsetting = (PlotType == "StripChartPlot" ? SCYAxisSettingPack.GraphYAxisSetting : YAxisSettingPack.GraphYAxisSetting);
            if (oldsetting == null || oldsetting.YAxisId == null || oldsetting.YAxisId.Length == 0)
                return false;
            int index = -1;
            for (int i = 0; i < oldsetting.YAxisId.Length; ++i)
            {
                // Only the first submitted id is looked up, so any further entries in
                // ysetting.YAxisId do not affect the match.
                if (oldsetting.YAxisId[i] == ysetting.YAxisId[0])
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
                return false;
            if (ysetting.YLabel == null)
                ysetting.YLabel = new string[] { oldsetting.YLabel[index] };
            if (ysetting.YUnit == null)
                ysetting.YUnit = new string[] { oldsetting.YUnit[index] };
            if (ysetting.YDataType == null)
                ysetting.YDataType = new PlotAxisDataType[] { oldsetting.YDataType[index] };
            if (ysetting.YAnnotatorType == null)
                ysetting.YAnnotatorType = new string[] { oldsetting.YAnnotatorType[index] };
            if (ysetting.FormatType == null)
                ysetting.FormatType = new FormtAxes[] { oldsetting.FormatType[index] };
            if (ysetting.Whole == null)
                ysetting.Whole = new int[] { oldsetting.Whole[index] };
            if (ysetting.Decimal == null)
                ysetting.Decimal = new int[] { oldsetting.Decimal[index] };
            if (ysetting.Significant == null)
                ysetting.Significant = new int[] { oldsetting.Significant[index] };
            if (ysetting.IsZeroSign == null)
                ysetting.IsZeroSign = new bool[] { oldsetting.IsZeroSign[index] };
            if (ysetting.IsAutoScaleMax == null)
                ysetting.IsAutoScaleMax = new bool[] { oldsetting.IsAutoScaleMax[index] };
            if (ysetting.IsAutoScaleMin == null)
                ysetting.IsAutoScaleMin = new bool[] { oldsetting.IsAutoScaleMin[index] };
            if (ysetting.HighVal == null)
                ysetting.HighVal = new double[] { oldsetting.HighVal[index] };
            if (ysetting.LowVal == null)
                ysetting.LowVal = new double[] { oldsetting.LowVal[index] };
            if (ysetting.YLabelVisible == null)
                ysetting.YLabelVisible = new bool[] { oldsetting.YLabelVisible[index] };

            return true;
        }
        /// <summary>
        /// Fills gaps in a Z-axis setting in the same way as the Y version, matching on ZAxisId[0].
        /// It always reads ZAxisSettingPack, whatever the plot type.
        /// </summary>
        bool CheckAndModifySumitZSetting(ref ZAxisSetting zsetting)
        {
            ZAxisSetting oldsetting = ZAxisSettingPack.GraphZAxisSetting;
            if (oldsetting == null || oldsetting.ZAxisId == null || oldsetting.ZAxisId.Length == 0)
                return false;
            int index = -1;
            for (int i = 0; i < oldsetting.ZAxisId.Length; ++i)
            {
                if (oldsetting.ZAxisId[i] == zsetting.ZAxisId[0])
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
                return false;
            if (zsetting.ZLabel == null)
                zsetting.ZLabel = new string[] { oldsetting.ZLabel[index] };
            if (zsetting.ZUnit == null)
                zsetting.ZUnit = new string[] { oldsetting.ZUnit[index] };
            if (zsetting.ZDataType == null)
                zsetting.ZDataType = new PlotAxisDataType[] { oldsetting.ZDataType[index] };
            if (zsetting.ZAnnotatorType == null)
                zsetting.ZAnnotatorType = new string[] { oldsetting.ZAnnotatorType[index] };
            if (zsetting.FormatType == null)
                zsetting.FormatType = new FormtAxes[] { oldsetting.FormatType[index] };
            if (zsetting.Whole == null)
                zsetting.Whole = new int[] { oldsetting.Whole[index] };
            if (zsetting.Decimal == null)
                zsetting.Decimal = new int[] { oldsetting.Decimal[index] };
            if (zsetting.Significant == null)
                zsetting.Significant = new int[] { oldsetting.Significant[index] };
            if (zsetting.IsZeroSign == null)
                zsetting.IsZeroSign = new bool[] { oldsetting.IsZeroSign[index] };
            if (zsetting.IsAutoScaleMax == null)
                zsetting.IsAutoScaleMax = new bool[] { oldsetting.IsAutoScaleMax[index] };
            if (zsetting.IsAutoScaleMin == null)
                zsetting.IsAutoScaleMin = new bool[] { oldsetting.IsAutoScaleMin[index] };
            if (zsetting.HighVal == null)
                zsetting.HighVal = new double[] { oldsetting.HighVal[index] };
            if (zsetting.LowVal == null)
                zsetting.LowVal = new double[] { oldsetting.LowVal[index] };
            if (zsetting.ZLabelVisible == null)
                zsetting.ZLabelVisible = new bool[] { oldsetting.ZLabelVisible[index] };

            return true;
        }
        /// <summary>
        /// Unlike the Y and Z versions, there is no id matching here. Only the annotator type, unit
        /// and label are taken from the stored setting, and only when they are null. The method
        /// returns false only when no stored setting exists.
        /// </summary>
        bool CheckAndModifySumitXSetting(ref XAxisSetting xsetting)  // SC
        {
            XAxisSetting oldsetting = (PlotType == "StripChartPlot" ? SCXAxisSettingPack.GraphXAxisSetting : XAxisSettingPack.GraphXAxisSetting);
            if (oldsetting == null)
                return false;
            if (xsetting.XAnnotatorType == null)
                xsetting.XAnnotatorType = oldsetting.XAnnotatorType;
            if (xsetting.XUnit == null)
                xsetting.XUnit = oldsetting.XUnit;
            if (xsetting.XLabel == null)
                xsetting.XLabel = oldsetting.XLabel;
            return true;

        }

        /// <summary>
        /// Finds the stored series setting with the same Index and always overwrites
        /// SeriesDataSourceType with the stored value, so the data source type is not taken from
        /// the dialog. It returns false when the list is null or empty or when no index matches.
        /// </summary>
        bool CheckAndModifySumitDataSeris(ref DataSeriesSetting setting)
        {
            List<DataSeriesSetting> oldsettings = DataSeriesSettingListPack.DataSeriesSettingList;
            if (oldsettings == null || oldsettings.Count <= 0)
                return false;
            int index = -1;
            for (int i = 0; i < oldsettings.Count; ++i)
            {
                if (setting.Index == oldsettings[i].Index)
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
                return false;
            DataSeriesSetting oldsetting = oldsettings[index];
            setting.SeriesDataSourceType = oldsetting.SeriesDataSourceType;
            return true;
        }
        /// <summary>
        /// Strip-chart version of CheckAndModifySumitDataSeris. It searches the SCDataPlotConnected
        /// list, compares against each entry's SeriesData.Index, and copies SeriesDataSourceType
        /// from that entry.
        /// </summary>
        bool CheckAndModifySumitSCDataSeris(ref DataSeriesSetting setting)   // SC
        {

            List<SCDataPlotConnected> oldsettings = SCDataSeriesSettingListPack.SCDataSeriesSettingList;
            if (oldsettings == null || oldsettings.Count <= 0)
                return false;
            int index = -1;
            for (int i = 0; i < oldsettings.Count; ++i)
            {
                if (setting.Index == oldsettings[i].SeriesData.Index)
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
                return false;
            DataSeriesSetting oldsetting = oldsettings[index].SeriesData;
            setting.SeriesDataSourceType = oldsetting.SeriesDataSourceType;
            return true;
        }
#endregion

        /// <summary>
        /// Overwrites both grid-line colours with the stored ones, taken from the strip-chart pack
        /// for "StripChartPlot" and from the general pack otherwise. The colours are therefore kept
        /// from the stored setting, and only the other fields come from the caller. It returns
        /// false when no stored setting exists.
        /// </summary>
        bool CheckAndModifySumitGridSetting(ref AxesGridLines gridsetting)  // SC
        {
            AxesGridLines oldsetting = (PlotType == "StripChartPlot" ? SCAxesGridLinesPack.GraphAxesGridLines : AxesGridLinesPack.GraphAxesGridLines);
            if (oldsetting == null)
                return false;

            gridsetting.MajorGridLinesColour = oldsetting.MajorGridLinesColour;
            gridsetting.MinorGridLinesColour = oldsetting.MinorGridLinesColour;
            return true;
        }

        //-----------------------------------------------for SC diag---------------------------------------------------
        public void NotifyEngineDataChanged()
        {
            // Called after each Parser write in this class so the plot control runs
            // PerformPropertiesChanged on the new data.
            myPlotControl.PerformPropertiesChanged();
        }

        /// <summary>
        /// Returns the position of the first series whose tag is an SCDataPlotConnected with a
        /// matching DisplayLabel. It returns -1 when the collection is null or no series matches.
        /// </summary>
        int GetSCDataseriesIndexByDspLabel(string dsplabel)
        {
            if (graph.DataSeriesCollection == null)
                return -1;
            for (int i = 0; i < graph.DataSeriesCollection.Count; ++i)
            {
                if (compareSCseriesdsplabel(graph.DataSeriesCollection[i], dsplabel))
                    return i;
            }
            return -1;
        }
        
        /// <summary>
        /// A series with no tag, or with a tag of another type, never matches.
        /// </summary>
        public bool compareSCseriesdsplabel(IDataSeries item, string dsplabel)
        {
            if (item == null || item.Tag == null || item.Tag is SCDataPlotConnected == false)
                return false;
            return (item.Tag as SCDataPlotConnected).DisplayLabel == dsplabel;
        }

        /// <summary>
        /// Returns the first series whose SCDataPlotConnected tag has the given ObjectVariableName,
        /// or null when the collection is missing or no series matches.
        /// </summary>
        public IDataSeries GetSCDataseriesByObjVariNme(string objvariname)
        {
            if (graph.DataSeriesCollection == null)
                return null;
            foreach (IDataSeries item in graph.DataSeriesCollection)
            {
                if (compareSCseriesobjvarinme(item, objvariname))
                    return item;
            }
            return null;
        }

        public bool compareSCseriesobjvarinme(IDataSeries item, string objvariname)
        {
            if (item == null || item.Tag == null || item.Tag is SCDataPlotConnected == false)
                return false;
            return (item.Tag as SCDataPlotConnected).ObjectVariableName == objvariname;
        }

        /// <summary>
        /// Matches on the series' own Label with no tag check, so it finds series of any plot type.
        /// It returns null when nothing matches.
        /// </summary>
        public IDataSeries GetDataseriesByLabel(string label)
        {
            if (graph.DataSeriesCollection == null)
                return null;
            foreach (IDataSeries item in graph.DataSeriesCollection)
            {
                if (compareserieslabel(item, label))
                    return item;
            }
            return null;
        }

        public bool compareserieslabel(IDataSeries item, string label)
        {
            return item.Label == label;
        }

        /// <summary>
        /// The ribbon callbacks are plain auto-properties, so each one is null until it is
        /// assigned.
        /// </summary>
        public List<Action> RTUpdateRibbonDataHook{ get; set; }
        public Action RefreshRibbonYAxisSetting { get; set; }
        public FreshAxisDataRangeForPlotRibbon FreshAxisDataRangeHook { get; set; }
        public GetSCSelectedDataSeriesLabelOnPlotRibbon GetRibbonSelectedDataSeriesLabelHook { get; set; }
        public SelectCurveForPlotRibbon SelectCurveForPlotRibbonHook { get; set; }

        /// <summary>
        /// Puts the interval count into the grid map of every custom Y axis, then refreshes the
        /// Y-axis data once for all of them. Each gridcallback is cast to StripChartYAxisGridMap.
        /// </summary>
        public void SubmitApproNumOfInterval(int ApproxNumOfInterval)
        {
            foreach (var item in myCustomMultiYAxis.CustomRenderableAxes)
            {
                (item.Value.gridcallback as StripChartYAxisGridMap).ApproxNumOfInterval = ApproxNumOfInterval;
            }
            PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
        }

        /// <summary>
        /// Passes true to the excess Y-axis helpers. SubmitSCShowAllYAxes passes false for the same
        /// choice.
        /// </summary>
        public void SubmitSCDlgAxesProperties(bool ShowAllCurve)
        {
            if (ShowAllCurve == true)
            {
                VisibleExcessAllYAxes(true);
            }
            else
            {
                CollapsedExcessYAxes(true);
            }
        }

        /// <summary>
        /// Applies one curve row from the dialog. The index selects the strip-chart series setting,
        /// and its ObjectVariableName finds the graph series, so the index must be within the range
        /// of that list. Hiding a curve refreshes and returns before LiveValues is read, so the
        /// live-value state of a hidden curve is left as it was. For a shown curve, live values
        /// change only when RTBarVisual exists, and each step refreshes the Y-axis data, so the
        /// curve can be refreshed twice.
        /// </summary>
        public void SubmitSCDlgCurvesProperties(int index, bool ShowCurve, bool LiveValues)
        {
            List<SCDataPlotConnected> seriesdatalist = SCDataSeriesSettingListPack.SCDataSeriesSettingList;
            if (seriesdatalist == null || seriesdatalist[index].SeriesData == null)
                return;
            if (graph.DataSeriesCollection == null)
                return;
            IDataSeries currentseries = null;
            currentseries = GetSCDataseriesByObjVariNme(seriesdatalist[index].ObjectVariableName);
            if (currentseries == null)
                return;
            if (ShowCurve == true)
            {
                DisplayCurve(currentseries);
                PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
            }
            else
            {
                HiddenCurve(currentseries);
                PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
                return;
            }
            if (LiveValues == true)
            {
                if (RTBarVisual != null)
                {
                    DisplayLiveValues(currentseries);
                    PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
                }
            }
            else
            {
                if (RTBarVisual != null)
                {
                    HiddenLiveValues(currentseries);
                    PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
                }
            }
        }

        /// <summary>
        /// Fills the ref flags from the current display. A flag whose source is missing keeps the
        /// value the caller passed in. ValueAxes is the inverse of the collapsed flag, and TimeAxis
        /// follows only the MajorLabel visibility of YPrimary.
        /// </summary>
        public void ReadSCGeneralFeatures(ref bool TimeAxis, ref bool ValueAxes, ref bool RTValueBar)
        {
            if (_mycustomMultiYAxis != null)
            {
                ValueAxes = myCustomMultiYAxis.IsValuesAxesCollapsed == true ? false : true;
            }
            if (RTBarVisual != null)
            {
                RTValueBar = RTBarVisual.Visibility == Visibility.Visible ? true : false;
            }
            IGraphAxis axis = graph.Axes.GetAxis(PlotAxisID.YPrimary);
            if (axis != null)
            {
                TimeAxis = axis.GetVisualElementVisibility(PlotAxisVisualElements.MajorLabel);
            }
        }
        /// <summary>
        /// Applies the three general features in a fixed order: value axes, then the value bar,
        /// then the time axis. It refreshes after each one, so there are three refreshes even when
        /// nothing changes.
        /// </summary>
        public void SubmitSCGeneralFeatures(bool TimeAxis, bool ValueAxes, bool RTValueBar)
        {
            if (ValueAxes)
            {
                DisplayValueAxes();
                PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
            }
            else
            {
                HiddenValueAxes();
                PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);        
            }
            if (RTValueBar)
            {
                DisplayRTValueBar();
                PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
            }
            else
            {
                HiddenRTValueBar();
                PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
            }
            if (TimeAxis)
            {
                DisplayTimeAxis();
                PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
            }
            else
            {
                HiddenTimeAxis();
                PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
            }
        }
        /// <summary>
        /// Sets the time-axis visibility, refreshes the view if asked, and, when updatexml is true,
        /// writes the choice through Parser and notifies the engine. The refresh happens before the
        /// write.
        /// </summary>
        public void SumitSCTimeAxisVisible(bool TimeAxis, bool refresh = false, bool updatexml = false)
        {
            if (TimeAxis)
            {
                DisplayTimeAxis();
            }
            else
            {
                HiddenTimeAxis();
            }
            if (refresh == true)
            {
                PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
            }
            if (updatexml)
            {
                Parser.WriteSCTimeAxisVisible(TimeAxis);
                NotifyEngineDataChanged();
            }
        }

        /// <summary>
        /// Unlike SubmitSCGeneralFeatures, this method does not refresh, so the caller must call
        /// PlotWidgetRefresh if needed.
        /// </summary>
        public void SubmitSCValueAxesVisible(bool ValueAxes)
        {
            if (ValueAxes)
            {
                DisplayValueAxes();
            }
            else
            {
                HiddenValueAxes();
            }
        }

        /// <summary>
        /// Does not refresh here. Any resize happens through AdjustFrameAreaWidth inside the
        /// display and hide helpers.
        /// </summary>
        public void SubmitSCRTBarVisible(bool RTValueBar)
        {
            if (RTValueBar)
            {
                DisplayRTValueBar();
            }
            else
            {
                HiddenRTValueBar();
            }
        }
        /// <summary>
        /// Shows or collapses the excess Y axes, with the same optional refresh and optional Parser
        /// write as SumitSCTimeAxisVisible, but writing through WriteYAxesShowAll.
        /// </summary>
        public void SubmitSCShowAllYAxes(bool showall, bool refresh = false, bool updatexml = false)
        {
            if (showall == true)
            {
                VisibleExcessAllYAxes(false);
            }
            else
            {
                CollapsedExcessYAxes(false);
            }
            if (refresh == true)
            {
                PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
            }
            if (updatexml)
            {
                Parser.WriteYAxesShowAll(showall);
                NotifyEngineDataChanged();
            }
        }

        /// <summary>
        /// Writes the interval, then calls UpdateData(true) on the strip-chart X-axis pack before
        /// notifying the engine. The axes are not refreshed here.
        /// </summary>
        public void SubmitSCTimeAxisInterval(double Interval)
        {
            Parser.WriteSCTimeAxisInterval(Interval);
            SCXAxisSettingPack.UpdateData(true);
            NotifyEngineDataChanged();
        }

        /// <summary>
        /// Reads the stored frame colour from the 2D pack or the strip-chart pack, chosen by
        /// HadLoadedData. A live-data plot, a NotReady status or any other status gives no colour.
        /// When no colour is found or it is not visible, the result is visible false with Black.
        /// For example, a strip plot storing {Red, not visible} returns false and Black.
        /// </summary>
        public void ReadFrameColor(ref Color color, ref bool visible)
        {
            ColorAndVisible bgcolor = null;
            switch (HadLoadedData())
            {
                case PreparePlotDataStatus.TwoDimPlot:
                    bgcolor = FrameColorPack.VisibleColour;
                    break;
                case PreparePlotDataStatus.StripDimPlot:
                    bgcolor = SCFrameColorPack.VisibleColour;
                    break;
                case PreparePlotDataStatus.LiveDataPlot:
                    break;
                case PreparePlotDataStatus.NotReady:
                    break;
                default:
                    break;
            }
            if (bgcolor == null)
            {
                visible = false;
                color = Colors.Black;
                return;
            }
            if (bgcolor.Visible == true)
            {
                visible = true;
                color = bgcolor.Colour;
            }
            else
            {
                visible = false;     // transpanrent;
                color = Colors.Black;
            }
        }

        /// <summary>
        /// Writes the frame colour under "AxesEdgeColour" for a 2D plot or "SCAxesEdgeColour" for a
        /// strip plot, updates the matching pack, and notifies the engine. For live-data or
        /// NotReady status it does nothing. This method does not itself call SetSCPlotFrameColor.
        /// </summary>
        public void SubmitFrameColor(Color color, bool visible)
        {
            ColorAndVisible bgcolor = new ColorAndVisible() { Colour = color, Visible = visible };
            switch (HadLoadedData())
            {
                case PreparePlotDataStatus.TwoDimPlot:
                    Parser.Write("AxesEdgeColour", bgcolor);
                    FrameColorPack.UpdateData(true);
                    NotifyEngineDataChanged();
                    break;
                case PreparePlotDataStatus.StripDimPlot:
                    Parser.Write("SCAxesEdgeColour", bgcolor);
                    SCFrameColorPack.UpdateData(true);
                    NotifyEngineDataChanged();
                    break;
                case PreparePlotDataStatus.LiveDataPlot:
                case PreparePlotDataStatus.NotReady:
                    break;
            }
        }
    }
}
