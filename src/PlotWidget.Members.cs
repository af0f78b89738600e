using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AspenTech.Visualisation.Controls.Plot;
using Odf2Xaml.Resources;

namespace Odf2Xaml
{
    /// <summary>
    /// PlotWidget: the strip chart's real-time bar and scooters, curve selection, axis dragging, layout helpers,
    /// print and copy.
    /// </summary>
    public partial class PlotWidget
    {
        /// <summary>
        /// Scooter tags: "free" marks the scooter dragged out of the real-time bar, "base" the one
        /// at the live end.
        /// </summary>
        private const string FreeScooterTag = "free";
        private const string BaseScooterTag = "base";

        /// <summary>
        /// Static, so every plot shares one dialog, and choices made in PrintSetup carry over to
        /// PrintPlot.
        /// </summary>
        private static PrintDialog _printDialog;

        // myPlotControl is declared in code (Plot/ControlPlot/PlotWidget.xaml.cs): PlotWidget.xaml sets it here
        private void myPlotControl_Initialized(object sender, EventArgs e)
        {
            myPlotControl = (PlotCtrl)sender;
        }

        #region strip chart: time and value ranges

        /// <summary>
        /// The scooter at the live end of the strip chart; the real-time bar shows the values where it crosses the curves
        /// </summary>
        public IGraphScooter RealTimeBaseScooter
        {
            get
            {
                // Recreated when absent or no longer in ScooterCollection. Each recreation also
                // adds a new free scooter beside it.
                if (_RealTimeBaseScooter == null || !graph.ScooterCollection.Contains(_RealTimeBaseScooter))
                {
                    _RealTimeBaseScooter = NewTimeScooter(BaseScooterTag);
                    _RealTimeBaseScooter.LineColour = Colors.Yellow;
                    _RealTimeBaseScooter.LineWidth = 2;
                    // the scooter the user drags out of the real-time bar
                    NewTimeScooter(FreeScooterTag);
                }
                return _RealTimeBaseScooter;
            }
        }

        /// <summary>
        /// New scooters sit at position 1.0 and draw nothing: no line width, no intersect ticks or
        /// values.
        /// </summary>
        private IGraphScooter NewTimeScooter(string tag)
        {
            IGraphScooter scooter = graph.NewScooter(PlotAxisID.X);
            scooter.Tag = tag;
            scooter.ScooterPosition = 1.0;
            scooter.LineWidth = 0;
            scooter.ShowIntersectTicks = false;
            scooter.ShowIntersectValues = false;
            return scooter;
        }

        /// <summary>
        /// A scooter that is free to be dragged out of the real-time bar, or null
        /// </summary>
        public IGraphScooter GetTemporaryScooter()
        {
            if (graph == null)
                return null;
            // Tags are compared with Equals, so non-string tags never match.
            return graph.ScooterCollection.FirstOrDefault(s => FreeScooterTag.Equals(s.Tag));
        }

        /// <summary>
        /// Latest time of the logged data
        /// </summary>
        public double CurrentMaxTime
        {
            get
            {
                // The time range comes from the first curve only; with no curves it is 0.
                List<SCDataPlotConnected> list = SCDataSeriesSettingListPack.SCDataSeriesSettingList;
                return list == null || list.Count == 0 ? 0 : list[0].EndTime;
            }
        }

        /// <summary>
        /// Earliest time of the logged data
        /// </summary>
        public double CurrentMinTime
        {
            get
            {
                List<SCDataPlotConnected> list = SCDataSeriesSettingListPack.SCDataSeriesSettingList;
                return list == null || list.Count == 0 ? 0 : list[0].StartTime;
            }
        }

        /// <summary>
        /// The value axis of the selected curve
        /// </summary>
        public IGraphAxis CurrentYAxis
        {
            get { return _mycustomMultiYAxis == null ? null : _mycustomMultiYAxis.CurrentYAxis(); }
        }

        public void ModifyTimeAxisDataRange(double min, double max)
        {
            IGraphAxis axisX = graph.Axes.GetAxis(PlotAxisID.X);
            // Empty or reversed ranges (min >= max) are ignored.
            if (axisX == null || min >= max)
                return;
            PlotPropPack.SetAxisDataRange(axisX, min, max);
            // The range is recorded in the plot data before the ribbon, the real-time bar and the
            // engine are told.
            Parser.Write("TimeAxisLowVal", min);
            Parser.Write("TimeAxisHighVal", max);
            UpdateLiveDataRange();
            NotifyEngineDataChanged();
        }

        /// <summary>
        /// Moves the grid (the base axis) by a mouse offset in pixels
        /// </summary>
        public void MoveYAxisGrid(double offset)
        {
            IGraphAxis grid = graph.Axes.GetAxis(PlotAxisID.Minor);
            if (grid == null)
                return;
            // The pixel offset times the axis weight gives data units. Both ends move by the same
            // delta, so the span is kept. Example: offset 10 with weight 0.5 turns 0..100 into
            // 5..105.
            double delta = offset * myCtlRngProcessor.GetYAxisWeight(grid);
            PlotPropPack.SetAxisDataRange(grid, grid.DataRange.Minimum.Value + delta, grid.DataRange.Maximum.Value + delta);
        }

        /// <summary>
        /// Moves the value range of the selected curve by a mouse offset in pixels
        /// </summary>
        public void ModifyCurrentYAxisScale(double offset)
        {
            IDataSeries series = myCustomMultiYAxis.CurrentDataSeries();
            if (series == null)
                return;
            ShiftYAxisRange(series, offset);
            myCustomMultiYAxis.ReStreachAxes();
            NotifyEngineDataChanged();
        }

        /// <summary>
        /// Moves the value ranges of all curves by a mouse offset in pixels
        /// </summary>
        public void ModifyYAxesScale(double offset)
        {
            foreach (IDataSeries series in myCustomMultiYAxis.CustomRenderableAxes.Keys.ToList())
            {
                ShiftYAxisRange(series, offset);
            }
            // Axes are restretched and the engine told only once, after every range has moved.
            myCustomMultiYAxis.ReStreachAxes();
            NotifyEngineDataChanged();
        }

        /// <summary>
        /// Moves one curve's range, turns its autoscale off and records both limits in the plot
        /// data for that curve's axis id. Series without an axis, a strip chart tag or a renderable
        /// setting are left as they are.
        /// </summary>
        private void ShiftYAxisRange(IDataSeries series, double offset)
        {
            AxesSetting setting;
            IGraphAxis axis = myCustomMultiYAxis.GetAxis(series);
            SCDataPlotConnected item = series.Tag as SCDataPlotConnected;
            if (axis == null || item == null || !myCustomMultiYAxis.CustomRenderableAxes.TryGetValue(series, out setting))
                return;
            double delta = offset * myCtlRngProcessor.GetYAxisWeight(axis);
            double max = axis.DataRange.Maximum.Value + delta;
            double min = axis.DataRange.Minimum.Value + delta;
            setting.IsAutoScale = false;
            setting.DataRange.Maximum = new RRangeValue { Value = max, Valid = true };
            setting.DataRange.Minimum = new RRangeValue { Value = min, Valid = true };
            int[] id = new int[] { item.SeriesData.YAxisId };
            Parser.Write("SCAxisHighVal", new SCYAxisDataLimit { YAxisId = id, LimitVal = new double[] { max } });
            Parser.Write("SCAxisLowVal", new SCYAxisDataLimit { YAxisId = id, LimitVal = new double[] { min } });
        }

        /// <summary>
        /// The time range in view changed: the ribbon and the real-time bar follow
        /// </summary>
        private void UpdateLiveDataRange()
        {
            IGraphAxis axisX = graph.Axes.GetAxis(PlotAxisID.X);
            if (axisX != null && FreshAxisDataRangeHook != null)
                FreshAxisDataRangeHook("XAxis", axisX.DataRange.Maximum.Value, axisX.DataRange.Minimum.Value);
            UpdateLiveVisibleDataRange();
        }

        /// <summary>
        /// Places the live values of the real-time bar again
        /// </summary>
        public void UpdateLiveVisibleDataRange()
        {
            if (RTBarVisual != null)
                RTBarVisual.RenderRTPoints();
        }

        #endregion

        #region strip chart: curve selection and value axes

        /// <summary>
        /// Splits a "label (unit)" label at the last " (". Example: "Flow (kg/h)" gives {"Flow",
        /// "kg/h"}, "Flow" gives {"Flow", ""}, and a null label gives {"", ""}.
        /// </summary>
        public static string[] SplitSCDataSerisUnit(IDataSeries series)
        {
            string label = series.Label ?? "";
            int i = label.LastIndexOf(" (", StringComparison.Ordinal);
            if (i < 0 || !label.EndsWith(")", StringComparison.Ordinal))
                return new string[] { label, "" };
            return new string[] { label.Substring(0, i), label.Substring(i + 2, label.Length - i - 3) };
        }

        public void SelectCurve(string dsplabel)
        {
            SelectCurve2(dsplabel, true, true, true);
        }

        /// <summary>
        /// Selects a curve by its legend label
        /// </summary>
        private void SelectCurve3(string legendlabel)
        {
            List<SCDataPlotConnected> list = SCDataSeriesSettingListPack.SCDataSeriesSettingList;
            if (list == null)
                return;
            // The first curve whose legend label matches is selected; no match does nothing.
            SCDataPlotConnected item = list.FirstOrDefault(d => d.SeriesData != null && d.SeriesData.LegendLabel == legendlabel);
            if (item != null)
                SelectCurve(item.DisplayLabel);
        }

        /// <summary>
        /// Makes the curve's value axis the base axis of the strip chart
        /// </summary>
        /// <param name="dsplabel">display label of the curve</param>
        /// <param name="refresh">refresh the plot</param>
        /// <param name="updatexml">record the selection in the plot data</param>
        /// <param name="notifyribbon">tell the ribbon</param>
        public void SelectCurve2(string dsplabel, bool refresh, bool updatexml, bool notifyribbon)
        {
            int index = GetSCDataseriesIndexByDspLabel(dsplabel);
            if (index < 0)
                return;
            IDataSeries selected = graph.DataSeriesCollection[index];
            IDataSeries old = myCustomMultiYAxis.CurrentDataSeries();
            AxesSetting newsetting;
            // Selecting the current curve, or one without a renderable setting, does nothing.
            if (selected == old || !myCustomMultiYAxis.CustomRenderableAxes.TryGetValue(selected, out newsetting))
                return;
            if (old != null)
            {
                // The new and old curves swap Order values so the other axes keep their places.
                // Example: old Order 0 and new Order 3 become 3 and 0.
                AxesSetting oldsetting = myCustomMultiYAxis.CustomRenderableAxes[old];
                int order = oldsetting.Order;
                oldsetting.Order = newsetting.Order;
                newsetting.Order = order;
            }
            foreach (KeyValuePair<IDataSeries, AxesSetting> pair in myCustomMultiYAxis.CustomRenderableAxes)
            {
                // Only the selected curve is the base axis. While excess axes are collapsed, every
                // other axis collapses with it.
                pair.Value.IsBaseAxis = pair.Key == selected;
                if (IsExcessMultiYAxesCollapsed)
                    pair.Value.IsCollapsed = !pair.Value.IsBaseAxis;
            }
            myCustomMultiYAxis.Oder();
            myCustomMultiYAxis.ReStreachAxes();
            UpdateSelectItmesInContextMenu();
            // The plot data records the change only when there was a previous curve and both
            // curves are strip chart series.
            if (updatexml && old != null && old.Tag is SCDataPlotConnected && selected.Tag is SCDataPlotConnected)
            {
                Parser.UpdateStripChartSelectedItem((old.Tag as SCDataPlotConnected).SeriesData.YAxisId,
                    (selected.Tag as SCDataPlotConnected).SeriesData.YAxisId);
                NotifyEngineDataChanged();
            }
            if (refresh)
                PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData);
            if (notifyribbon && SelectCurveForPlotRibbonHook != null)
                SelectCurveForPlotRibbonHook(dsplabel);
        }

        /// <summary>
        /// Shows the value axis of the selected curve only
        /// </summary>
        /// <param name="updatexml">record the setting in the plot data and refresh</param>
        private void CollapsedExcessYAxes(bool updatexml)
        {
            SetExcessYAxesCollapsed(true, updatexml);
        }

        /// <summary>
        /// Shows the value axes of all curves
        /// </summary>
        /// <param name="updatexml">record the setting in the plot data and refresh</param>
        private void VisibleExcessAllYAxes(bool updatexml)
        {
            SetExcessYAxesCollapsed(false, updatexml);
        }

        private void SetExcessYAxesCollapsed(bool collapsed, bool updatexml)
        {
            // The flag is kept so SelectCurve2 applies the same rule after later selections.
            IsExcessMultiYAxesCollapsed = collapsed;
            foreach (AxesSetting setting in myCustomMultiYAxis.CustomRenderableAxes.Values)
            {
                // The base axis never collapses.
                setting.IsCollapsed = collapsed && !setting.IsBaseAxis;
            }
            myCustomMultiYAxis.ReStreachAxes();
            if (updatexml)
            {
                Parser.WriteYAxesShowAll(!collapsed);
                NotifyEngineDataChanged();
                PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData);
            }
        }

        #endregion

        #region strip chart: real-time bar and scooters

        private void AddCustomRealTimeBarVisul(Rect? rc)
        {
            RTBarVisual = new RealTimeBarVisual(this);
            myPlotControl.AddChildVisual(RTBarVisual);
            AdjustRTBarVisul(rc);
        }

        /// <summary>
        /// Places the real-time bar at the right of the graph area
        /// </summary>
        private void AdjustRTBarVisul(Rect? rc)
        {
            // Without a rectangle, the bar keeps its place.
            if (RTBarVisual == null || !rc.HasValue)
                return;
            Canvas.SetLeft(RTBarVisual, rc.Value.Right);
            Canvas.SetTop(RTBarVisual, rc.Value.Y);
            // The width clamps at 0 when the graph area reaches past the control's width.
            RTBarVisual.Width = Math.Max(0, myPlotControl.ActualWidth - rc.Value.Right);
            RTBarVisual.Height = rc.Value.Height;
            RTBarVisual.RenderRTPoints();
        }

        /// <summary>
        /// The curves of a strip chart take the mouse for dragging their value axes
        /// </summary>
        private void AdjustSeriesLineDragWith()
        {
            if (PlotType == "StripChartPlot")
                new DataSeriesRegion(this).ResumeDataSeriesMouseEvent();
        }

        /// <summary>
        /// The scooters dragged out of the real-time bar take the mouse
        /// </summary>
        private void AdjustScootorDragWidth()
        {
            foreach (IGraphScooter scooter in graph.ScooterCollection)
            {
                if (scooter.Tag is string && (string)scooter.Tag == "busy")
                {
                    // Removing before adding keeps exactly one handler per "busy" scooter, however
                    // often this runs.
                    scooter.Renderer.Visual.MouseLeftButtonDown -= myCtlRngProcessor.Scooter_MouseLeftButtonDown;
                    scooter.Renderer.Visual.MouseLeftButtonDown += myCtlRngProcessor.Scooter_MouseLeftButtonDown;
                }
            }
        }

        public void PauseRTBarVisulFeature()
        {
            PauseRTBarVisulCursor();
        }

        public void ResumeRTBarVisulFeature()
        {
            // The scroll cursor shows only while a free scooter exists; otherwise the cursor is an
            // arrow.
            if (GetTemporaryScooter() != null)
                ResumeRTBarVisulCursor();
            else
                PauseRTBarVisulCursor();
        }

        public void PauseRTBarVisulCursor()
        {
            if (RTBarVisual != null)
                RTBarVisual.Cursor = Cursors.Arrow;
        }

        public void ResumeRTBarVisulCursor()
        {
            if (RTBarVisual != null)
                RTBarVisual.Cursor = Cursors.ScrollW;
        }

        private void RefreshScooterData(int flag)
        {
            myPlotControl.Refresh();
            UpdateLiveVisibleDataRange();
        }

        /// <summary>
        /// Puts the scooters (rulers) of a new strip chart at the live end
        /// </summary>
        private void InitRulerUCProp()
        {
            // Reading the property first makes sure the base scooter and a free one exist before
            // the loop. Every other scooter becomes free and draws no line.
            IGraphScooter baseScooter = RealTimeBaseScooter;
            foreach (IGraphScooter scooter in graph.ScooterCollection)
            {
                scooter.ScooterPosition = 1.0;
                if (scooter != baseScooter)
                {
                    scooter.Tag = FreeScooterTag;
                    scooter.LineWidth = 0;
                }
            }
            ResumeRTBarVisulFeature();
        }

        #endregion

        #region strip chart: context menu

        /// <summary>
        /// The strip chart's context menu: its curves (to select one) and copy
        /// </summary>
        private void SetRMBDlgData()
        {
            myPlotControl.ContextMenu = new SCContextMenu();
            UpdateSelectItmesInContextMenu();
        }

        private void UpdateSelectItmesInContextMenu()
        {
            ContextMenu menu = myPlotControl.ContextMenu;
            if (menu == null || PlotType != "StripChartPlot")
                return;
            // Rebuilt from scratch each time: one checkable item per curve, checked for the
            // selected one, then a separator, then copy at 100%.
            menu.Items.Clear();
            IDataSeries current = _mycustomMultiYAxis == null ? null : _mycustomMultiYAxis.CurrentDataSeries();
            List<SCDataPlotConnected> list = SCDataSeriesSettingListPack.SCDataSeriesSettingList;
            if (list != null)
            {
                foreach (SCDataPlotConnected item in list)
                {
                    MenuItem curve = new MenuItem
                    {
                        Header = item.DisplayLabel,
                        IsCheckable = true,
                        IsChecked = current != null && compareSCseriesdsplabel(current, item.DisplayLabel),
                        Tag = item.DisplayLabel
                    };
                    // The display label kept in Tag is what gets selected.
                    curve.Click += (s, e) => SelectCurve((string)((MenuItem)s).Tag);
                    menu.Items.Add(curve);
                }
                menu.Items.Add(new Separator());
            }
            MenuItem copy = new MenuItem { Header = PlotWidgetResources.CopyItem };
            copy.Click += (s, e) => CopyHandler("100");
            menu.Items.Add(copy);
        }

        #endregion

        #region layout

        public bool IsInValidDouble(double value)
        {
            return double.IsNaN(value) || double.IsInfinity(value);
        }

        private bool IsInValideRect(Rect rc)
        {
            // Empty, non-finite or zero-sized rectangles count as invalid.
            return rc.IsEmpty || IsInValidDouble(rc.X) || IsInValidDouble(rc.Y) || IsInValidDouble(rc.Width) ||
                   IsInValidDouble(rc.Height) || rc.Width <= 0 || rc.Height <= 0;
        }

        /// <summary>
        /// Draws the graph area with the background and frame colours of the plot data
        /// </summary>
        private void SetBackGroundColor(Rect? rc)
        {
            // Strip charts use their own colour packs. A missing or hidden colour draws
            // transparent.
            bool stripchart = PlotType == "StripChartPlot";
            ColorAndVisible back = stripchart ? SCBackGroundColorPack.VisibleColour : BackGroundColorPack.VisibleColour;
            ColorAndVisible frame = stripchart ? SCFrameColorPack.VisibleColour : FrameColorPack.VisibleColour;
            Brush fill = back != null && back.Visible ? new SolidColorBrush(back.Colour) : Brushes.Transparent;
            Color stroke = frame != null && frame.Visible ? frame.Colour : Colors.Transparent;
            AddCustomBackColorVisual(rc, fill, stroke);
        }

        /// <summary>
        /// Underlines the text annotations whose font asks for it
        /// </summary>
        private void AdjustTextUnderLine()
        {
            if (GraphTextAnnotationCollection == null)
                return;
            foreach (CustomizedGraphTextAnnotation annotation in GraphTextAnnotationCollection)
            {
                TextBlock text = annotation.TextVisualElement as TextBlock;
                FontSetting font = annotation.TextSetting == null ? null : annotation.TextSetting.fontsetting;
                if (text != null && font != null)
                    text.TextDecorations = (font.Decorations & FontDecorations.UnderScore) != 0 ? TextDecorations.Underline : null;
            }
        }

        #endregion

        #region print and copy

        /// <summary>
        /// Prints the plot: the host may print it (PlotWidgetPrint event), else the print dialog does
        /// </summary>
        public void PrintPlot()
        {
            PrintDialog dialog = PrintDialogUnlessHostPrints(PrintType.PrintPlot);
            // Printing happens only when the dialog is confirmed.
            if (dialog != null && dialog.ShowDialog() == true)
                dialog.PrintVisual(myPlotControl, PlotType);
        }

        public void PrintSetup()
        {
            PrintDialog dialog = PrintDialogUnlessHostPrints(PrintType.PrintSetup);
            if (dialog != null)
                dialog.ShowDialog();
        }

        /// <summary>
        /// Raises PlotWidgetPrint; returns null when the host handled it, else the print dialog
        /// </summary>
        private PrintDialog PrintDialogUnlessHostPrints(PrintType type)
        {
            PlotWidgetPrintEventArgs args = new PlotWidgetPrintEventArgs(PlotWidgetPrintEvent, this, type) { PlotVisual = myPlotControl };
            RaiseEvent(args);
            // Handled means the host printed, so no dialog is shown.
            if (args.Handled)
                return null;
            if (_printDialog == null)
                _printDialog = new PrintDialog();
            return _printDialog;
        }

        /// <summary>
        /// Copies the plot to the clipboard as an image
        /// </summary>
        /// <param name="scale">size in percent</param>
        public void CopyHandler(string scale)
        {
            // Pixel size and DPI scale by the same factor, so the image keeps its size in
            // device-independent units. Example: "50" on a 400-wide control gives 200 pixels at 48
            // dpi. Sizes that truncate below one pixel copy nothing.
            double factor = LocalizationHelper.ConvertToDouble(scale) / 100.0;
            int width = (int)(myPlotControl.ActualWidth * factor);
            int height = (int)(myPlotControl.ActualHeight * factor);
            if (width <= 0 || height <= 0)
                return;
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96 * factor, 96 * factor, PixelFormats.Pbgra32);
            bitmap.Render(myPlotControl);
            System.Windows.Clipboard.SetImage(bitmap);
        }

        /// <summary>
        /// Asks for a size in percent and copies the plot at that size
        /// </summary>
        public void CustomGraphCopyScale()
        {
            System.Windows.Controls.TextBox box = new System.Windows.Controls.TextBox { Text = "100", Margin = new Thickness(8, 0, 8, 0) };
            System.Windows.Controls.Button ok = new System.Windows.Controls.Button { Content = "OK", IsDefault = true, Width = 75, Margin = new Thickness(8) };
            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = PlotWidgetResources.ScaleCutomized + " (%)", Margin = new Thickness(8) });
            panel.Children.Add(box);
            panel.Children.Add(ok);
            Window dialog = new Window
            {
                Title = PlotWidgetResources.CopyItem,
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                Owner = Window.GetWindow(this)
            };
            // Setting DialogResult closes the window; only OK yields true.
            ok.Click += (s, e) => dialog.DialogResult = true;
            double percent;
            // The text must parse as a positive number; the text itself, not the parsed value, is
            // passed on.
            if (dialog.ShowDialog() == true && LocalizationHelper.DoubleTryParseInvariant(box.Text, out percent) && percent > 0)
                CopyHandler(box.Text);
        }

        #endregion
    }
}
