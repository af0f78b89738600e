/*
 * Draws a live-value label beside the real-time bar for each data series in the owning
 * PlotWidget's graph. RenderRTPoints walks the series, reads the last Y value from each series'
 * data store and maps it to a height within the Y axis's visible range. It then creates or moves
 * one TextBlock per series, cached in _TextList. Labels with no usable value or out of range are
 * hidden, and a Tag string records why, so DisplayTextOptions brings back only labels hidden by
 * HiddenTextOptions. ResetTextViusula removes every label.
 */
namespace Odf2Xaml
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    using AspenTech.Visualisation.Controls.Plot;

    public class RealTimeBarVisual : PlotCanvasBase
    {
        private PlotWidget _userctl;
        /// <summary>
        /// Both graph and RealTimeBaseScooter are read from the PlotWidget on every access, so they
        /// follow whatever it currently holds.
        /// </summary>
        public IGraph graph { get { return _userctl.graph; } }
        public IGraphScooter RealTimeBaseScooter { get { return _userctl.RealTimeBaseScooter; } }

        /// <summary>
        /// Holds one label per series, keyed by the series object. Tag is null when the label is
        /// shown normally, "posioverrange" when it is hidden for lack of a position, and "Hidden"
        /// when HiddenTextOptions hid it.
        /// </summary>
        Dictionary<IDataSeries, TextBlock> _TextList = new Dictionary<IDataSeries, TextBlock>();

        public RealTimeBarVisual(PlotWidget userctl)
        {
            _userctl = userctl;

            ResetTextViusula();
        }

        /// <summary>
        /// Rewrites labelText only for positive data; zero or negative data leaves the caller's
        /// text unchanged. Values below 0.1 use exponent notation with sigfig-1 decimals. Otherwise
        /// the count of integer digits decides between exponent and fixed notation. Example with
        /// sigfig 4: 0.05 gives 5.000e-002, 12.3456 gives 12.35, and 123456 has 6 digits, more than
        /// 4, so it gives 1.235e+005.
        /// </summary>
        private void SignFigtureFormat(double data, double sigfig, ref string labelText)
        {
            if (data > 0)
            {
                if (data < 0.1 && data >0)
                {
                    if (sigfig > 0)
                    {
                        labelText = data.ToString("e" + (sigfig - 1).ToString());
                    }
                    else
                    {
                        labelText = data.ToString("e0");
                    }
                }
                else
                {
                    // Counts integer digits: values from 1 up to 10 give 1, and values from 0.1 up
                    // to 1 give 0. For example, 0.5 is formatted with f4 as 0.5000.
                    int test = (int)(Math.Log10(data) + 1);
                    if (test > sigfig)
                    {
                        if (sigfig > 0)
                        {
                            labelText = data.ToString("e" + (sigfig - 1).ToString());
                        }
                        else
                        {
                            labelText = data.ToString("e0");
                        }
                    }
                    else
                    {
                        // Uses fixed notation with enough decimals to reach sigfig digits in
                        // total; for example, 3 integer digits leave 1 decimal.
                        labelText = data.ToString("f" + (sigfig - test).ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Formats the value to 4 significant figures and appends the unit in brackets when the
        /// series Tag is an SCDataPlotConnected with a DataUnit. A negative value is formatted as
        /// its magnitude with a minus sign added, so -0.02 with unit kPa becomes -2.000e-002(kPa).
        /// Zero becomes 0.000 through f3.
        /// </summary>
        private string buildtextstring(double interval, IDataSeries item)
        {
            string unit = "";
            if (item.Tag is SCDataPlotConnected)
                unit = (item.Tag as SCDataPlotConnected).DataUnit;
            // The g4 text is only a starting value, since each branch below overwrites it.
            string labelText = interval.ToString("g4");
            int numberOfSignificant = 4;

            if (interval < 0)
            {
                double test = interval * (-1);

                SignFigtureFormat(test, numberOfSignificant, ref labelText);

                labelText = string.Format("-{0}", labelText);
            }
            else if (interval > 0)
            {
                SignFigtureFormat(interval, numberOfSignificant, ref labelText);
            }
            else
            {
                if (numberOfSignificant <= 1)
                    labelText = interval.ToString("g" + numberOfSignificant.ToString());
                else
                    labelText = interval.ToString("f" + (numberOfSignificant - 1).ToString());
            }
            String increase = "";
            if (unit != "")
            {
                increase = string.Format("{0}({1})", labelText, unit);
            }
            else
            {
                increase = string.Format("{0}", labelText);
            }
            return increase;
        }

        /// <summary>
        /// Finds the longest visible label and returns its width as a fraction of that width plus
        /// the plot visual's width. Example: a label 40 wide beside a 360-wide plot gives 40 / 400
        /// = 0.1. When no label is visible, the empty placeholder block has ActualWidth 0, so the
        /// result is 0.
        /// </summary>
        public double CalcMaxTextWidth()
        {
            if (_TextList == null)
                return 0;

            // Only Hidden returns 0 here; a Collapsed bar does not.
            if (_userctl.RTBarVisual.Visibility == Visibility.Hidden)
                return 0;

            TextBlock mainTxtBlock = new TextBlock() { Text = "" };
            foreach (var text in _TextList)
            {
                if (text.Value.Visibility == Visibility.Visible)
                {
                    // Picks the longest label by character count, not by measured width, and a tie
                    // keeps the first one found.
                    if (text.Value.Text.Length > mainTxtBlock.Text.Length)
                        mainTxtBlock = text.Value;
                }
            }

            IPlot myPlot = _userctl.myPlotControl.Plot;
            if (myPlot != null && myPlot.Renderer.Visual != null)
            {
                double Ratio = mainTxtBlock.ActualWidth / (mainTxtBlock.ActualWidth + myPlot.Renderer.Visual.ActualWidth);
                return Ratio;
            }
            else
                return 0;
        }

        public void RenderRTPoints()
        {
            // Nothing is drawn until the graph has at least one series and a scooter exists.
            if (graph.DataSeriesCollection == null || graph.DataSeriesCollection.Count <= 0 || RealTimeBaseScooter == null)
                return;

            for (int i = 0; i < graph.DataSeriesCollection.Count; i++)
            {
                IDataSeries series = graph.DataSeriesCollection[i];
                double interval = 0;
                // pos is null when the series has no usable last value or the value lies outside
                // the axis range.
                Point? pos = GetTextPosition(series, RealTimeBaseScooter, out interval);
                TextBlock text;
                if (_TextList.TryGetValue(series, out text))
                {
                    if (pos.HasValue)
                    {
                        text.Foreground = new SolidColorBrush(series.LineColour);
                        // A label tagged "Hidden" stays hidden even when it has a position again,
                        // though its colour, text and place are still refreshed.
                        if(text.Tag==null || (string)text.Tag=="posioverrange")
                            text.Visibility = Visibility.Visible;
                        text.Text = buildtextstring(interval, series);
                        SetChildPosition(text, pos.Value);
                    }
                    else
                    {
                        // A "Hidden" tag is kept so the hidden state survives; otherwise the label
                        // is marked out of range so it reappears once it has a position.
                        if ((string)text.Tag != "Hidden")
                            text.Tag = "posioverrange";
                        text.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    // New labels start hidden at font size 9 and are shown only when a position
                    // exists; otherwise they are placed at 0,0 with the out-of-range tag.
                    text = new TextBlock()
                    {
                        Background = Brushes.Transparent,
                        Foreground = new SolidColorBrush(series.LineColour),
                        FontSize = 9,
                        Visibility = Visibility.Hidden,
                    };
                    text.Text = buildtextstring(interval, series);
                    _TextList.Add(series, text);
                    if (pos.HasValue)
                    {
                        AddChild(text, pos.Value);
                        text.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        text.Tag = "posioverrange";
                        AddChild(text, new Point(0, 0));
                    }
                }
            }
            CalcMaxTextWidth();
        }

        private Object GetIntersectionValue(IDataSeries series, IGraphScooter scooter)
        {
           // Returns the boxed Y of the last point in the series' store. It returns null for a
           // source that is not an IPlotDataStore, an empty store, or a NaN Y.
           if (series.DataSource is IPlotDataStore)
            { 

                IPlotDataStore store = series.DataSource as IPlotDataStore;
                if (store.Count > 0)
                {
                    if (!double.IsNaN((double)store[store.Count - 1].Y))
                        return store[store.Count - 1].Y;
                    else
                        return null;
                }
            }
            else
                return null;
            return null;
        }

        /// <summary>
        /// Maps the value to a fraction of the axis's visible range, 0 at MinVisible and 1 at
        /// MaxVisible, and measures y from the scooter's Finish.Y, so higher values sit nearer the
        /// top. Example: range 0 to 100, value 25 and Finish.Y 200 give 0.25, then y = 200 × 0.75 −
        /// 5.2 = 144.8 and x = 10.
        /// </summary>
        private Point? GetTextPosition(IDataSeries series, IGraphScooter scooter, out double interval)
        {
            interval = 0;
            if (scooter == null)
                return null;

            object ans = GetIntersectionValue(series, scooter);
            if (ans == null)
                return null;

            interval = (double)ans;

            IMultiGraphAxis axisY = graph.Axes.GetAxis(PlotAxisID.AxisY) as IMultiGraphAxis;
            if (axisY == null || axisY.GetAxis(series)==null)
                return null;
            IGraphAxis axis = axisY.GetAxis(series);

            double positionPercentage = 0;
            double maxY = axis.AxisAnnotator.AnnotatorState.MaxVisible;
            double minY = axis.AxisAnnotator.AnnotatorState.MinVisible;
            double total = maxY - minY;
            // A zero-width range whose value equals it centres the label at 0.5 instead of
            // dividing by zero; any value outside the range gives no position.
            if (total == 0 && maxY == interval)
                positionPercentage = 0.5;
            else if (interval <= maxY && interval >= minY)
                positionPercentage = (interval - minY) * 1.0 / total;
            else
                return null;

            GraphScooterVisual scooterVisual = scooter.Renderer.Visual as GraphScooterVisual;

            Point textpoint = new Point();
            textpoint.Y = scooterVisual.Finish.Y * (1 - positionPercentage);
            textpoint.X = 0;

            // Applies fixed offsets that place the text 10 to the right and 5.2 up from the
            // computed point.
            textpoint.X += 10;
            textpoint.Y -= 5.2;

            return textpoint;
        }

        /// <summary>
        /// Removes each label from the canvas before clearing the dictionary, so the next
        /// RenderRTPoints builds them all again.
        /// </summary>
        public void ResetTextViusula()
        {
            foreach (var item in _TextList)
            {
                RemoveChild(item.Value);
            }
            _TextList.Clear();
        }

        /// <summary>
        /// The "Hidden" tag keeps RenderRTPoints from showing this label again; a series without a
        /// label is ignored.
        /// </summary>
        internal void HiddenTextOptions(IDataSeries curSeries)
        {
            TextBlock text = null;
            if (_TextList.TryGetValue(curSeries, out text))
            {
                text.Visibility = Visibility.Hidden;
                text.Tag = "Hidden";
            }
        }

        internal void DisplayTextOptions(IDataSeries curSeries)
        {
            TextBlock text = null;
            // Only a label tagged "Hidden" is shown again and untagged; an out-of-range label
            // stays hidden until RenderRTPoints finds it a position.
            if (_TextList.TryGetValue(curSeries, out text) && text.Tag!=null &&  (string)text.Tag != "posioverrange" )
            {
                text.Visibility = Visibility.Visible;
                text.Tag = null;
            }
        }
    }
}
