/*
 * Routes mouse input on a plot widget's drawing canvas to rectangular control regions (y axis,
 * graph, x axis, data series, scooter). It turns left-button drags into axis pans, axis scaling or
 * scooter moves. Assign the UserCtl setter before calling RgnEventInit, because the setter builds
 * the region objects that every handler queries. A press records the start point and the current
 * region id. Each later move while the button is held applies the offset since the previous event
 * to the matching axis or scooter. Series-line handlers and a static format callback share one
 * static tooltip string, shown in a popup on the canvas.
 */
using Odf2Xaml.StripChartPropDlg;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AspenTech.Visualisation.Controls.Plot;
using System.Windows.Controls.Primitives;
using WinForms = System.Windows.Forms;

namespace Odf2Xaml
{
    /// <summary>
    /// CtlRgnProcessor
    /// </summary>
    public class CtlRgnProcessor
    {
        /// <summary>
        /// Prefix searched by DeleteTopScooterAxisText: the first TextBlock in a scooter visual
        /// whose trimmed text starts with it is blanked.
        /// </summary>
        public static string StripChartScotterLabel = "SCSL";

        /// <summary>
        /// Region objects are rebuilt each time UserCtl is assigned; each one reports an Area
        /// rectangle, a cursor and a RegionId.
        /// </summary>
        private ControlRegion defaultrgn;
        private ControlRegion yaxisrgn;
        private ControlRegion xaxisrgn;
        private ControlRegion graphrgn;
        private ControlRegion dataseriesrgn;
        private ControlRegion scooterrgn;
        private PlotWidget _userctl;
        /// <summary>
        /// Last pointer position in myPlotVisual coordinates. Drag offsets are measured from it,
        /// and Process_MouseMove moves it forward on every drag step, so offsets are incremental
        /// rather than measured from the press.
        /// </summary>
        private Point _StartPoint;
        /// <summary>
        /// Region chosen when the drag started. RegionId.None means no drag is active, and
        /// Process_MouseMove then only updates the hover cursor.
        /// </summary>
        private RegionId currentRgn;
        /// <summary>
        /// Created lazily by ShowScooterAxisToolTip and set back to null by
        /// HiddenScooterAxisToolTip.
        /// </summary>
        private ScooterAxisTip _StripChartAxisTip;

        /// <summary>
        /// Write-only. Assigning a widget resets the start point and creates fresh region objects
        /// bound to it. RgnEventInit, UnRgnEventInit and all handlers dereference these fields, so
        /// assign it first.
        /// </summary>
        public PlotWidget UserCtl
        {
            set
            {
                _userctl = value;
                _StartPoint.X = 0;
                _StartPoint.Y = 0;
                yaxisrgn = new YAxisRegion(_userctl);
                graphrgn = new GraphRegion(_userctl);
                xaxisrgn = new XAxisRegion(_userctl);
                scooterrgn = new ScooterRegion(_userctl);
                dataseriesrgn = new DataSeriesRegion(_userctl);
                defaultrgn = new ControlRegion(_userctl);
            }
        }

        /// <summary>
        /// Region mouse event initialization
        /// </summary>
        public void RgnEventInit()
        {
            // Detaching first means repeated calls do not stack duplicate handlers; removing a
            // delegate that was never added has no effect on a .NET event.
            _userctl.myPlotVisual.MouseLeftButtonDown -= new MouseButtonEventHandler(Process_MouseLeftButtonDown);
            _userctl.myPlotVisual.MouseLeftButtonUp -= new MouseButtonEventHandler(Process_MouseLeftButtonUp);
            _userctl.myPlotVisual.MouseMove -= new MouseEventHandler(Process_MouseMove);

            // Ensures the canvas handlers are attached at most once, by the first region (in
            // checking order) whose area is non-empty.
            bool isRegistMouseEvent = true;

            if (IsValidArea(yaxisrgn.Area))
            {
                if (isRegistMouseEvent == true)
                {
                    _userctl.myPlotVisual.MouseLeftButtonDown += new MouseButtonEventHandler(Process_MouseLeftButtonDown);
                    _userctl.myPlotVisual.MouseLeftButtonUp += new MouseButtonEventHandler(Process_MouseLeftButtonUp);
                    _userctl.myPlotVisual.MouseMove += new MouseEventHandler(Process_MouseMove);
                    isRegistMouseEvent = false;
                }
            }
            if (IsValidArea(graphrgn.Area))
            {
                if (isRegistMouseEvent == true)
                {
                    _userctl.myPlotVisual.MouseLeftButtonDown += new MouseButtonEventHandler(Process_MouseLeftButtonDown);
                    _userctl.myPlotVisual.MouseLeftButtonUp += new MouseButtonEventHandler(Process_MouseLeftButtonUp);
                    _userctl.myPlotVisual.MouseMove += new MouseEventHandler(Process_MouseMove);
                    isRegistMouseEvent = false;
                }
            }
            if (IsValidArea(xaxisrgn.Area))
            {
                if (isRegistMouseEvent == true)
                {
                    _userctl.myPlotVisual.MouseLeftButtonDown += new MouseButtonEventHandler(Process_MouseLeftButtonDown);
                    _userctl.myPlotVisual.MouseLeftButtonUp += new MouseButtonEventHandler(Process_MouseLeftButtonUp);
                    _userctl.myPlotVisual.MouseMove += new MouseEventHandler(Process_MouseMove);
                    isRegistMouseEvent = false;
                }
            }
            IsValidArea(dataseriesrgn.Area);
            // The scooter region attaches only MouseMove to the canvas, and only if no earlier
            // region did. When the scooter region alone is valid, canvas presses are therefore not
            // routed to Process_MouseLeftButtonDown.
            if (IsValidArea(scooterrgn.Area))
            {
                if (isRegistMouseEvent == true)
                {
                    _userctl.myPlotVisual.MouseMove += new MouseEventHandler(Process_MouseMove);
                    isRegistMouseEvent = false;
                }

                // The RT bar handlers are removed and then re-added, so calling this method
                // repeatedly leaves exactly one copy of each.
                _userctl.RTBarVisual.MouseEnter -= new MouseEventHandler(RTBarVisual_MouseEnter);
                _userctl.RTBarVisual.MouseLeave -= new MouseEventHandler(RTBarVisual_MouseLeave);
                _userctl.RTBarVisual.MouseLeftButtonDown -= new MouseButtonEventHandler(RTBarVisual_MouseLeftButtonDown);
                _userctl.RTBarVisual.MouseLeftButtonUp -= new MouseButtonEventHandler(RTBarVisual_MouseLeftButtonUp);

                _userctl.RTBarVisual.MouseLeftButtonDown += new MouseButtonEventHandler(RTBarVisual_MouseLeftButtonDown);
                _userctl.RTBarVisual.MouseLeftButtonUp += new MouseButtonEventHandler(RTBarVisual_MouseLeftButtonUp);
                _userctl.RTBarVisual.MouseEnter += new MouseEventHandler(RTBarVisual_MouseEnter);
                _userctl.RTBarVisual.MouseLeave += new MouseEventHandler(RTBarVisual_MouseLeave);

                _userctl.ResumeRTBarVisulFeature();
            }
        }

        /// <summary>
        /// Dispose the mouse event
        /// </summary>
        public void UnRgnEventInit()
        {
            // Reverses RgnEventInit: detaches the canvas and RT bar handlers, then pauses
            // data-series mouse events and the RT bar feature.
            _userctl.myPlotVisual.MouseLeftButtonDown -= new MouseButtonEventHandler(Process_MouseLeftButtonDown);
            _userctl.myPlotVisual.MouseLeftButtonUp -= new MouseButtonEventHandler(Process_MouseLeftButtonUp);
            _userctl.myPlotVisual.MouseMove -= new MouseEventHandler(Process_MouseMove);
            (dataseriesrgn as DataSeriesRegion).PauseDataSeriesMouseEvent();
            _userctl.RTBarVisual.MouseEnter -= new MouseEventHandler(RTBarVisual_MouseEnter);
            _userctl.RTBarVisual.MouseLeave -= new MouseEventHandler(RTBarVisual_MouseLeave);
            _userctl.RTBarVisual.MouseLeftButtonDown -= new MouseButtonEventHandler(RTBarVisual_MouseLeftButtonDown);
            _userctl.RTBarVisual.MouseLeftButtonUp -= new MouseButtonEventHandler(RTBarVisual_MouseLeftButtonUp);
            _userctl.PauseRTBarVisulFeature();
        }

        /// <summary>
        /// Check the area is axis region or not
        /// </summary>
        /// <param name="rect">area</param>
        /// <returns> true: axis region; false :not axis region</returns>
        static private bool IsValidArea(Rect rect)
        {
            // A rectangle counts as usable only when both width and height are nonzero; the empty
            // rectangle returned by ControlRegion.Area fails this test.
            return !(0 == rect.Width || 0 == rect.Height);
        }

        /// <summary>
        /// Check the point in the area or not
        /// </summary>
        /// <param name="posi">point</param>
        /// <param name="rect">area</param>
        /// <returns>
        ///       true: area contains the point; false: area dose not contain the point
        /// </returns>
        static public bool PointInRect(Point posi, Rect rect)
        {
            // Left and top edges are excluded, right and bottom edges included. With X=10 and
            // Width=20, x=10 is outside and x=30 inside. A zero-size rectangle contains no point.
            return posi.X > rect.X && posi.X <= rect.X + rect.Width &&
                posi.Y > rect.Y && posi.Y <= rect.Y + rect.Height;
        }

        /// <summary>
        /// Reset Rigion
        /// </summary>
        /// <param name="region">ControlRegion</param>
        private void ResetRegion(ControlRegion region)
        {
            // Sets the region's cursor and records its id, so the following moves are treated as a
            // drag in that region.
            _userctl.myPlotVisual.Cursor = region.DisplayCursor();
            currentRgn = region.Id();
        }

        /// <summary>
        /// Reset Rigion
        /// </summary>
        /// <param name="region">ControlRegion</param>
        private void ResetRegionIdHodeCursor(ControlRegion region)
        {
            // Shows the region's cursor but sets the id to None. This ends any drag, so later
            // moves only give hover feedback.
            _userctl.myPlotVisual.Cursor = region.DisplayCursor();
            currentRgn = RegionId.None;
        }

        /// <summary>
        /// Reset Cursor of Rigion
        /// </summary>
        /// <param name="region">ControlRegion</param>
        private void RestRegionCursor(ControlRegion region)
        {
            // Changes only the cursor and leaves currentRgn untouched.
            _userctl.myPlotVisual.Cursor = region.DisplayCursor();
        }

        /// <summary>
        /// Process the special region
        /// </summary>
        /// <param name="posi">point</param>
        private void RestSpecialRegion(Point posi)
        {
            // The y axis is checked before the x axis, and the first match wins. The graph area is
            // not tested, so it falls to the default arrow. A point inside the scooter area (and
            // neither axis) changes neither the cursor nor currentRgn.
            if (PointInRect(posi, yaxisrgn.Area))
            {
                ResetRegionIdHodeCursor(yaxisrgn);
            }
            else if (PointInRect(posi, xaxisrgn.Area))
            {
                ResetRegionIdHodeCursor(xaxisrgn);
            }
            else if (!PointInRect(posi, scooterrgn.Area))
            {
                ResetRegionIdHodeCursor(defaultrgn);
            }
        }


        /// <summary>
        /// MouseLeftButtonDown Event
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">MouseButtonEventArgs</param>
        public void Process_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The position is taken relative to the canvas and stored as the drag origin for the
            // offsets computed in Process_MouseMove.
            Point posi = e.GetPosition(_userctl.myPlotVisual);
            _StartPoint = posi;

            // Precedence is y axis, graph, x axis, then default. The data-series and scooter
            // regions are never chosen here; SeriesLine_MouseLeftButtonDown and
            // Scooter_MouseLeftButtonDown select them.
            if (PointInRect(posi, yaxisrgn.Area))
            {
                ResetRegion(yaxisrgn);
            }
            else if (PointInRect(posi, graphrgn.Area))
            {
                ResetRegion(graphrgn);
            }
            else if (PointInRect(posi, xaxisrgn.Area))
            {
                ResetRegion(xaxisrgn);
            }
            else
            {
                ResetRegion(defaultrgn);
            }
        }

        /// <summary>
        /// MouseLeftButtonUp Event
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">MouseButtonEventArgs</param>
        public void Process_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point posi = e.GetPosition(_userctl.myPlotVisual);
            // Normally ends the drag by setting currentRgn to None. A release inside the scooter
            // area outside both axes leaves currentRgn as it was.
            RestSpecialRegion(posi);
            e.Handled = true;
            HiddenScooterAxisToolTip();
        }

        /// <summary>
        ///  Show the tooltip of the scooter
        /// </summary>
        /// <param name="scooter">scooter</param>
        private void ShowScooterAxisToolTip(IGraphScooter scooter)
        {
            // A null scooter shows nothing.
            if (scooter == null)
            {
                return;
            }

            // The scooter's visual becomes the tooltip's placement target, and its Finish value is
            // passed to Update.
            GraphScooterVisual gsv = scooter.Renderer.Visual as GraphScooterVisual;
            IGraphAxis x_axis = scooter.LinkedAxis;
            ICAxisAnnotator xaxis = x_axis.AxisAnnotator;
            string text = string.Empty;

            // Only time scooters produce text; for any other type the tooltip still opens, with an
            // empty string.
            if (scooter.ScooterType == ScooterType.Time)
            {
                double time_scooterpos;
                // get the time scooter position
                double dataMinTime = scooter.LinkedAxis.VisibleRange.Minimum.Value;
                double dataMaxTime = scooter.LinkedAxis.VisibleRange.Maximum.Value;
                // ScooterPosition is a fraction across the visible range. With a visible range of
                // 100..200 and position 0.25, the time is 0.25*100+100 = 125.
                time_scooterpos = (double)scooter.ScooterPosition * (dataMaxTime - dataMinTime) + dataMinTime;

                object newvalue = 0.0;
                bool isneedshowscooter = false;

                //handled the ValueText
                TimeAxisLableCustom label_callback_custom = scooter.LinkedAxis.LabelCallback as TimeAxisLableCustom;
                // The tooltip text is filled by the linked axis's label callback for the computed
                // time.
                label_callback_custom.AxisLabelCallback(null, time_scooterpos, ref text,
                    ref newvalue, ref isneedshowscooter);
            }

            // Built once with the font of the scooter shown first. It is reused until
            // HiddenScooterAxisToolTip sets it to null.
            if (_StripChartAxisTip == null)
            {
                _StripChartAxisTip = new ScooterAxisTip(scooter.LabelFontFamily, PlacementMode.Relative);
            }
            _StripChartAxisTip.Update(text, gsv, gsv.Finish);
            _StripChartAxisTip.IsOpen = true;
        }

        /// <summary>
        /// Hidden the tooltip of the scooter 
        /// </summary>
        private void HiddenScooterAxisToolTip()
        {
            // Closing and dropping the tooltip means the next show creates a new one with the
            // current scooter's font.
            if (_StripChartAxisTip != null)
            {
                _StripChartAxisTip.IsOpen = false;
                _StripChartAxisTip = null;
            }
        }


        /// <summary>
        /// MouseMove Event
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">MouseEventArgs</param>
        public void Process_MouseMove(object sender, MouseEventArgs e)
        {
            Point posi = e.GetPosition(_userctl.myPlotVisual);

            // No drag is active: only hover feedback is given, and the event is marked handled.
            if (currentRgn == RegionId.None)
            {
                RestSpecialRegion(posi);
                e.Handled = true;
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Offsets are relative to the previous event. A press at (50,80) and a move to
                // (53,78) give offsetX=3 and offsetY=-2; a further move to (55,78) gives offsetX=2
                // and offsetY=0.
                double offsetY = posi.Y - _StartPoint.Y;
                double offsetX = posi.X - _StartPoint.X;
                _StartPoint = posi;

                // A move with no motion returns without marking the event handled.
                if (offsetX == 0 && offsetY == 0)
                    return;

                // This test stands apart from the else-if chain below. After it runs, the chain is
                // still evaluated, but none of its branches match FirstYAxisArea.
                if (currentRgn == RegionId.FirstYAxisArea)
                {
                    ModifyYAxisScale(offsetY);
                    _userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
                    ResetRegion(yaxisrgn);
                }
                if (currentRgn == RegionId.XAxisArea)
                {
                    ModifyXAxisScale(offsetX);
                    _userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.XAxisScale, 0);
                    ResetRegion(xaxisrgn);
                }
                else if (currentRgn == RegionId.GraphArea)
                {
                    ModifyAllYAxisScale(offsetX, offsetY);
                    _userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
                    ResetRegion(graphrgn);
                }
                else if (currentRgn == RegionId.DataSeriesArea)
                {
                    // Dragging a data series scales the current y axis by the vertical offset
                    // only.
                    ModifyYAxisScale(offsetY);
                    _userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
                    ResetRegion(dataseriesrgn);
                }
                else if (currentRgn == RegionId.LaunchScooterArea)
                {
                    // Uses only the horizontal offset. ModifyScooterPosition does nothing when no
                    // scooter is selected.
                    ModifyScooterPosition(offsetX);
                    ResetRegion(scooterrgn);
                }
                e.Handled = true;
            }
            else
            {
                // Moving with the button up resets to the default region. Its id is None, so the
                // next move takes the hover path.
                ResetRegion(defaultrgn);
            }
        }

        public double GetXAxisAreaWidth()
        {
            // Pixel width of the x-axis region; 0 when its area cannot be computed.
            return xaxisrgn.Area.Width;
        }

        public double GetXAxisWeight(IGraphAxis axisX)
        {
            if (axisX == null)
                return 0;
            RAxisAnnotatorState state = axisX.AxisAnnotator.AnnotatorState;
            // Data units per pixel. A visible range of 0..600 over 300 pixels gives 2. When the
            // width is 0, the double division yields infinity or NaN instead of throwing.
            return (state.MaxVisible - state.MinVisible) / xaxisrgn.Area.Width;
        }

        public double GetYAxisWeight(IGraphAxis axisY)
        {
            if (axisY == null)
                return 0;
            RAxisAnnotatorState state = axisY.AxisAnnotator.AnnotatorState;
            // Same conversion for a y axis, using the y-axis region height.
            return (state.MaxVisible - state.MinVisible) / yaxisrgn.Area.Height;
        }

        /// <summary>
        /// Pans the time axis by a pixel offset converted to data units, keeping the span. A
        /// positive offset moves the range earlier and stops at CurrentMinTime; a negative one
        /// moves it later and stops at CurrentMaxTime.
        /// </summary>
        public void ModifyXAxisScale(double offset)
        {
            if (offset == 0)
                return;
            AspenTech.Visualisation.Controls.Plot.IGraphAxis axisX = _userctl.graph.Axes.GetAxis(PlotAxisID.X);

            if (axisX != null)
            {
                double weight = GetXAxisWeight(axisX);
                double maxtime = 0;
                double mintime = 0;
                if (offset < 0)
                {
                    // With a range of 100..200, weight 2 and offset -10, the candidate is
                    // 120..220. It is used if 220 is below CurrentMaxTime; otherwise the range is
                    // pinned to end at CurrentMaxTime with the same 100-unit span.
                    if (axisX.DataRange.Maximum.Value - offset * weight < _userctl.CurrentMaxTime)
                    {
                        maxtime = axisX.DataRange.Maximum.Value - offset * weight;
                        mintime = axisX.DataRange.Minimum.Value - offset * weight;
                    }
                    else
                    {
                        maxtime = _userctl.CurrentMaxTime;
                        mintime = _userctl.CurrentMaxTime - (axisX.DataRange.Maximum.Value - axisX.DataRange.Minimum.Value);
                    }
                }
                if (offset > 0)
                {
                    // With offset 10 and weight 2, the candidate is 80..180 when 80 exceeds
                    // CurrentMinTime. Otherwise the range starts at CurrentMinTime and its end is
                    // capped at CurrentMaxTime, which can shorten the span.
                    if (axisX.DataRange.Minimum.Value - offset * weight > _userctl.CurrentMinTime)
                    {
                        maxtime = axisX.DataRange.Maximum.Value - offset * weight;
                        mintime = axisX.DataRange.Minimum.Value - offset * weight;
                    }
                    else
                    {
                        maxtime = _userctl.CurrentMinTime + (axisX.DataRange.Maximum.Value - axisX.DataRange.Minimum.Value);
                        if (maxtime > _userctl.CurrentMaxTime)
                        {
                            maxtime = _userctl.CurrentMaxTime;
                        }

                        mintime = _userctl.CurrentMinTime;
                    }
                }
                _userctl.ModifyTimeAxisDataRange(mintime, maxtime);
            }
        }


        /// <summary>
        /// Moves one end of the time range by the offset taken directly in data units. When left is
        /// true, the minimum moves by +offset, floored at CurrentMinTime; otherwise the maximum
        /// moves by -offset, capped at CurrentMaxTime. The positive and negative branches compute
        /// the same thing.
        /// </summary>
        public void ModifySignleSideXAxisScale(double offset, bool left)
        {
            if (offset == 0)
                return;
            AspenTech.Visualisation.Controls.Plot.IGraphAxis axisX = _userctl.graph.Axes.GetAxis(PlotAxisID.X);

            if (axisX != null)
            {                
                double mintime = 0;
                double maxtime = 0;
                if (offset < 0)
                {
                     if (!left)
                     {
                         double newMax = axisX.DataRange.Maximum.Value - offset;
                         mintime = axisX.DataRange.Minimum.Value;                       
                         maxtime = newMax > _userctl.CurrentMaxTime ? _userctl.CurrentMaxTime : newMax;
                         // Leaves the range unchanged when it would collapse or invert. For
                         // example, min 100, max 200 and offset 150 on the right side give a new
                         // maximum of 50.
                         if (mintime >= maxtime)
                             return;
                     }
                     else
                     {
                         double newMin = axisX.DataRange.Minimum.Value + offset;                       
                         mintime = newMin < _userctl.CurrentMinTime ? _userctl.CurrentMinTime : newMin;
                         maxtime = axisX.DataRange.Maximum.Value;
                         if (mintime >= maxtime)
                             return;
                     }
                }
                else
                {
                    if (!left)
                    {
                        double newMax = axisX.DataRange.Maximum.Value - offset;
                        mintime = axisX.DataRange.Minimum.Value;
                        maxtime = newMax > _userctl.CurrentMaxTime ? _userctl.CurrentMaxTime : newMax;
                        if (mintime >= maxtime)
                            return;
                    }
                    else
                    {
                        double newMin = axisX.DataRange.Minimum.Value + offset;
                        mintime = newMin < _userctl.CurrentMinTime ? _userctl.CurrentMinTime : newMin;
                        maxtime = axisX.DataRange.Maximum.Value;
                        if (mintime >= maxtime)
                            return;
                    }
                }
                _userctl.ModifyTimeAxisDataRange(mintime, maxtime);
            }
        }

        /// <summary>
        /// ModifyYAxisScale
        /// </summary>
        /// <param name="offset">offset</param>
        private void ModifyYAxisScale(double offset)
        {
            // A zero offset changes nothing. Otherwise the y grid is moved and the current y axis
            // is rescaled by the same pixel offset.
            if (offset == 0)
                return;
            
            _userctl.MoveYAxisGrid(offset);
            
            _userctl.ModifyCurrentYAxisScale( offset);
            
        }

        /// <summary>
        /// ModifyAllYAxisScale
        /// </summary>
        /// <param name="offsetX">offsetX</param>
        /// <param name="offsetY">offsetY</param>
        private void ModifyAllYAxisScale(double offsetX, double offsetY)
        {
            // A graph drag applies the vertical offset to all y axes and pans the time axis with
            // the horizontal offset; ModifyXAxisScale ignores a zero offset itself.
            if (offsetX == 0 && offsetY == 0)
                return;
            _userctl.MoveYAxisGrid(offsetY);
            _userctl.ModifyYAxesScale(offsetY);
            ModifyXAxisScale(offsetX);
        }

        /// <summary>
        /// SetGraphAxisValidValue
        /// </summary>
        /// <param name="dest">dest axis</param>
        /// <param name="src">src axis</param>
        static void CopyGraphAxisValidValue(IGraphAxis dest, IGraphAxis src)
        {
            // Copies the range limits, the AboveZero flag, the label format and the data type from
            // src to dest.
            dest.DataRange.Maximum = src.DataRange.Maximum;
            dest.DataRange.Minimum = src.DataRange.Minimum;
            dest.DataRange.AboveZero = src.DataRange.AboveZero;
            dest.DataLabelFormatString = src.DataLabelFormatString;
            dest.DataType = src.DataType;
        }


        /// <summary>
        /// Shared by all instances. SeriesLine_ValueToTextFormat writes it, and the series tooltip
        /// shows whatever text was formatted last.
        /// </summary>
        static private string SeriesToolTipText = "";

        public void SeriesLine_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Selects the clicked curve only when more than one series exists and the series tag
            // is an SCDataPlotConnected.
            if (_userctl.graph.DataSeriesCollection != null && _userctl.graph.DataSeriesCollection.Count > 1 && sender is DataSeriesVisual && (sender as DataSeriesVisual).DataSeries != null && (sender as DataSeriesVisual).DataSeries.Tag is SCDataPlotConnected)
            {
                _userctl.SelectCurve(((sender as DataSeriesVisual).DataSeries.Tag as SCDataPlotConnected).DisplayLabel);               
            }

            // Recorded in canvas coordinates, so later offsets in Process_MouseMove use the same
            // space. The data-series region is then made current, so moves scale the current y
            // axis.
            _StartPoint = e.GetPosition(_userctl.myPlotVisual);

            currentRgn = RegionId.DataSeriesArea;
            ResetRegion(dataseriesrgn);
            e.Handled = true;
        }

        public void SeriesLine_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The default region's id is None, so releasing on a series line ends the drag and
            // restores the arrow cursor.
            ResetRegion(defaultrgn);
            e.Handled = true;
        }

        public void SeriesLine_MouseEnter(object sender, MouseEventArgs e)
        {
            // Enter and move both refresh the text and position of the shared tooltip popup.
            Canvas vs = _userctl.myPlotVisual;
            if (vs == null || vs.Children == null)
            {
                return;
            }

            Point ps = e.GetPosition(vs);
            SeriesLineShowToolTip(ps, vs);
        }

        public void SeriesLine_MouseMove(object sender, MouseEventArgs e)
        {
            Canvas vs = _userctl.myPlotVisual;
            if (vs == null || vs.Children == null)
            {
                return;
            }

            Point ps = e.GetPosition(vs);
            SeriesLineShowToolTip(ps, vs);
        }

        public void SeriesLine_MouseLeave(object sender, MouseEventArgs e)
        {
            Canvas vs = _userctl.myPlotVisual;
            if (vs == null || vs.Children == null)
            {
                return;
            }

            // Closes the first popup named csttooltip but leaves it among the canvas children for
            // reuse.
            for (int i = 0; i < vs.Children.Count; ++i)
            {
                if (vs.Children[i] is Popup)
                {
                    if ((vs.Children[i] as Popup).Name == "csttooltip")
                    {
                        (vs.Children[i] as Popup).IsOpen = false;
                        return;
                    }
                }
            }
        }

        private static void SeriesLineShowToolTip(Point posi, Canvas vs)
        {
            // The tooltip sits 15 pixels below the pointer.
            posi.Y += 15;

            int i;
            // The loop index stays below Count only when the popup is found, so the check after
            // the loop decides whether to create one. The cast chain expects the Border and
            // TextBlock structure built below.
            for (i = 0; i < vs.Children.Count; ++i)
            {
                if (vs.Children[i] is Popup)
                {
                    if ((vs.Children[i] as Popup).Name == "csttooltip")
                    {
                        (((((vs.Children[i] as Popup).Child as Border).Child) as TextBlock)).Text = SeriesToolTipText;
                        if ((vs.Children[i] as Popup).IsOpen == false)
                        {
                            (vs.Children[i] as Popup).IsOpen = true;
                        }
                        SetPopupPosition(vs.Children[i] as Popup, posi);
                        break;
                    }
                }
            }
            if (i == vs.Children.Count)
            {
                // Created once per canvas, named so later lookups find it, and placed relative to
                // the canvas.
                Popup seriestooltip = new Popup() { Name = "csttooltip", IsOpen = true, Child = new Border(){Child =new TextBlock(){ Text = SeriesToolTipText,Foreground = new SolidColorBrush(Color.FromArgb(255, 140,114, 114)),Background =  new SolidColorBrush(Color.FromArgb(255, 249, 249, 252)) },BorderBrush = new SolidColorBrush(Color.FromArgb(255,140, 114, 114)),BorderThickness = new Thickness(1),Background = Brushes.White } };
                vs.Children.Add(seriestooltip);
                seriestooltip.PlacementTarget = vs;
                SetPopupPosition(seriestooltip, posi);
            }
        }

        private static void SetPopupPosition(Popup seriestooltip, Point posi)
        {
            if (seriestooltip.Placement != PlacementMode.Relative)
            {
                seriestooltip.Placement = PlacementMode.Relative;
            }

            // Offsets change only when the position moves by more than 0.5% of the new value. With
            // a current offset of 200, a new X of 200.5 gives 0.0025 and is ignored, while 202
            // gives about 0.0099 and moves the popup.
            double x = Math.Abs((posi.X - seriestooltip.HorizontalOffset) / posi.X);
            double y = Math.Abs((posi.Y - seriestooltip.VerticalOffset) / posi.Y);

            if (x > 0.005 || y > 0.005)
            {
                seriestooltip.HorizontalOffset = posi.X;
                seriestooltip.VerticalOffset = posi.Y;
            }
        }

        public static void SeriesLine_ValueToTextFormat(object sender, ValueTextFormatEventArgs e)
        {
            // Static format callback: the text stays unchanged when the series has no visual.
            IDataSeries series = sender as IDataSeries;
            if (series.Renderer.Visual == null)
            {
                return;
            }

            // The time line goes after a line break and always uses the Seconds unit.
            string timeymd = string.Format("\r\nTime              {0} {1}", e.XValueText, "Seconds");
            string[] seriesnameunit = PlotWidget.SplitSCDataSerisUnit(series);
            // Element 1 of the split is the unit. When it is present, element 0 and the unit are
            // shown; otherwise the series label is used without a unit.
            if (seriesnameunit[1] != "")
            {
                SeriesToolTipText = string.Format("{0}              {1} {2}", seriesnameunit[0], e.YValueText, seriesnameunit[1]) + timeymd;
            }
            else
            {
               
                SeriesToolTipText = string.Format("{0}      {1}", series.Label, e.YValueText) + timeymd;
            }
        }

        /// <summary>
        /// The scooter being dragged. It is set when a temporary scooter is pulled out of the RT
        /// bar or a scooter is clicked, and cleared by a press on the RT bar.
        /// </summary>
        IGraphScooter SelectedScooter;

        public void RTBarVisual_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shows the real-time base scooter's tooltip only while a temporary scooter exists.
            SelectedScooter = null;
            IGraphScooter temp = _userctl.GetTemporaryScooter();
            if (temp != null)
            {
                ShowScooterAxisToolTip(_userctl.RealTimeBaseScooter);
            }
            e.Handled = true;
        }

        public void RTBarVisual_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HiddenScooterAxisToolTip();
            e.Handled = true;
        }

        public void RTBarVisual_MouseLeave(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Leaving through the left edge with the button held pulls out the temporary
                // scooter. It is marked busy and shown with intersect ticks. Its press handler is
                // attached once, and currentRgn is set so canvas moves drag it.
                if (e.GetPosition(_userctl.RTBarVisual).X <= 0)
                {
                    SelectedScooter = _userctl.GetTemporaryScooter();
                    if (SelectedScooter != null)
                    {
                        SelectedScooter.Tag = "busy";
                        SelectedScooter.ShowIntersectTicks = true;
                        SelectedScooter.ShowIntersectValues = true;
                        SelectedScooter.LineWidth = 1;


                        _userctl.RealTimeBaseScooter.ShowIntersectTicks = false;
                        _userctl.RealTimeBaseScooter.ShowIntersectValues = false;

                        SelectedScooter.Renderer.Visual.MouseLeftButtonDown -= new MouseButtonEventHandler(Scooter_MouseLeftButtonDown);
                        SelectedScooter.Renderer.Visual.MouseLeftButtonDown += new MouseButtonEventHandler(Scooter_MouseLeftButtonDown);
                        currentRgn = scooterrgn.Id();
                        // Asks for the temporary scooter again and pauses the RT bar cursor only
                        // if none is returned now.
                        if (_userctl.GetTemporaryScooter() == null)
                            _userctl.PauseRTBarVisulCursor();
                    }
                }
            }
            e.Handled = true;
        }

        public void RTBarVisual_MouseEnter(object sender, MouseEventArgs e)
        {
            // Re-entering the bar while the button is held returns the selected scooter to the
            // right end (position 1.0) and hides its line and intersect data. SelectedScooter
            // itself stays set until the next press on the bar.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (SelectedScooter != null)
                {
                    SelectedScooter.Tag = "free";
                    SelectedScooter.ShowIntersectTicks = false;
                    SelectedScooter.ShowIntersectValues = false;
                    SelectedScooter.LineWidth = 0;

                    SelectedScooter.ScooterPosition = 1.0;
                    _userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.ScooterData, 0);
                    _userctl.ResumeRTBarVisulCursor();
                }
            }
            e.Handled = true;
        }

        private void ModifyScooterPosition(double offset)
        {
            AspenTech.Visualisation.Controls.Plot.IGraphAxis axisX = _userctl.graph.Axes.GetAxis(PlotAxisID.X);

            if (axisX != null)
            {
                if (SelectedScooter != null)
                {
                    // Converts the pixel offset to a fraction of the x-axis width, clamped to
                    // 0..1. With width 400 and position 0.5, offset 20 gives 0.55; offset -220
                    // gives -0.05, clamped to 0.0.
                    double weight = offset / (xaxisrgn.Area.Width);
                    if (offset > 0)
                    {
                        if ((double)(SelectedScooter.ScooterPosition) + weight < 1)
                        {
                            SelectedScooter.ScooterPosition = (double)(SelectedScooter.ScooterPosition) + weight;
                        }
                        else
                        {
                            SelectedScooter.ScooterPosition = 1.0;
                        }
                    }
                    if (offset < 0)
                    {
                        if ((double)(SelectedScooter.ScooterPosition) + weight > 0)
                        {
                            SelectedScooter.ScooterPosition = (double)(SelectedScooter.ScooterPosition) + weight;
                        }
                        else
                        {
                            SelectedScooter.ScooterPosition = 0.0;
                        }
                    }

                    // Refreshes the scooter data before the tooltip recomputes its time from the
                    // new position.
                    _userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.ScooterData, 0);
                    ShowScooterAxisToolTip(SelectedScooter);
                }
            }
        }

        public void Scooter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The sender is treated as the scooter's visual. Its scooter becomes the selection,
            // and the scooter region makes later canvas moves drag it.
            GraphScooterVisual gsv = sender as GraphScooterVisual;

            _StartPoint = e.GetPosition(_userctl.myPlotVisual);

            SelectedScooter = gsv.GraphScooter;

            ResetRegion(scooterrgn);
            e.Handled = true;
            ShowScooterAxisToolTip(SelectedScooter);
        }

        public static void DeleteTopScooterAxisText(IGraphScooter scooter)
        {
            if (scooter == null)
            {
                return;
            }

            RTimeScaleAnnotator xaxis = scooter.LinkedAxis.AxisAnnotator as RTimeScaleAnnotator;

            GraphScooterVisual gsv = scooter.Renderer.Visual as GraphScooterVisual;
            TextBlock textitem;

            // Only the first matching TextBlock is blanked; the method returns right after it.
            foreach (UIElement item in gsv.Children)
            {
                if (item is TextBlock)
                {
                    {
                        textitem = item as TextBlock;
                        if (textitem.Text.Trim().StartsWith(CtlRgnProcessor.StripChartScotterLabel))
                        {
                            textitem.Text = string.Empty;
                            return;
                        }
                    }
                }
            }
        }

        public static void DeleteAllScootersAxisText(PlotWidget pwidget)
        {
            if (pwidget == null)
            {
                return;
            }
            // Clears the labelled text of every scooter in the widget's graph; a null widget is
            // ignored.
            foreach (IGraphScooter scooter in pwidget.graph.ScooterCollection)
            {
                DeleteTopScooterAxisText(scooter);
            }
        }
    }

    #region region sub class

    /// <summary>
    /// ControlRegion
    /// </summary>
    public class ControlRegion : Control
    {
        /// <summary>
        /// Overwritten on each Area read rather than cached between reads.
        /// </summary>
        protected Rect _Area;

        protected PlotWidget _userctl;

        /// <summary>
        /// Recomputed on every read through CalcArea. A false result, or any exception, yields the
        /// empty rectangle (0,0,0,0). IsValidArea rejects that rectangle, and PointInRect never
        /// contains a point in it.
        /// </summary>
        public Rect Area
        {
            get
            {
                try
                {
                    if (!CalcArea())
                    {
                        _Area.X = 0;
                        _Area.Y = 0;
                        _Area.Width = 0;
                        _Area.Height = 0;
                    }
                    return _Area;

                }
                catch
                {
                    _Area.X = 0;
                    _Area.Y = 0;
                    _Area.Width = 0;
                    _Area.Height = 0;
                    return _Area;
                }
            }
        }

        /// <summary>
        /// The base returns false, so a plain ControlRegion such as the default region always has
        /// an empty area.
        /// </summary>
        protected virtual bool CalcArea()
        {
            return false;
        }

        public virtual bool IsReady()
        {
            return false;
        }

        public virtual Cursor DisplayCursor()
        {
            return Cursors.Arrow;
        }

        public virtual void ChrgDisplayCursor(int id)
        {
        }
        /// <summary>
        /// The base id is None, which is why ResetRegion(defaultrgn) ends a drag.
        /// </summary>
        public virtual RegionId Id()
        {
            return RegionId.None;
        }
        public ControlRegion(PlotWidget userctl)
        {
            _userctl = userctl;
        }
    }

    /// <summary>
    /// YAxisRegion
    /// </summary>
    public class YAxisRegion : ControlRegion
    {
        /// <summary>
        /// The vertical resize cursor matches the vertical drag that rescales this axis.
        /// </summary>
        public override Cursor DisplayCursor()
        {
            return Cursors.SizeNS;
        }

        public override bool IsReady()
        {
            return true;
        }

        public override RegionId Id()
        {
            return RegionId.FirstYAxisArea;
        }
        /// <summary>
        /// YAxisRegion
        /// </summary>
        /// <param name="userctl">cst control</param>
        public YAxisRegion(PlotWidget userctl)
            : base(userctl)
        {
        }

        /// <summary>
        /// Needs more than two children in the current y axis visual. Child 0 gives the top, height
        /// and right edge; child 2 gives the left edge plus its content offset. With child 2 at
        /// left 10 and content left 5, X is 15; child 0 at left 60 then gives width 45.
        /// </summary>
        protected override bool CalcArea()
        {
            if (_userctl.CurrentYAxis != null)
            {
                IGraphAxis yAxis = _userctl.CurrentYAxis;
                AspenTech.Visualisation.Controls.Plot.PlotCanvasBase yVisual;
                if (yAxis.Renderer.Visual.Children.Count > 2)
                {
                    yVisual = yAxis.Renderer.Visual.Children[0] as AspenTech.Visualisation.Controls.Plot.PlotCanvasBase;
                    AspenTech.Visualisation.Controls.Plot.PlotCanvasBase axisYVisual = yAxis.Renderer.Visual.Children[2] as AspenTech.Visualisation.Controls.Plot.PlotCanvasBase;
                    if (axisYVisual != null)
                    {
                        _Area.X = Canvas.GetLeft(axisYVisual) + axisYVisual.ContentBounds.Left;
                        _Area.Y = Canvas.GetTop(yVisual);
                        double tmpWidth = Canvas.GetLeft(yVisual);
                        // A negative width means the layout is not usable yet, so the area is
                        // reported as empty.
                        if (tmpWidth - _Area.X < 0)
                        {
                            return false;
                        }
                        _Area.Width = tmpWidth - _Area.X;
                        _Area.Height = yVisual.Height;
                        return true;
                    }
                }
            }
            return false;
        }
    }
    #endregion
}
