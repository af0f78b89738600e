using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AspenTech.Visualisation.Controls.Plot;

namespace Odf2Xaml
{
    /// <summary>
    /// A text annotation of a plot: a text block on the plot's annotation canvas, placed at a fraction of the
    /// graph area, that the user can drag.
    /// </summary>
    public class CustomizedGraphTextAnnotation
    {
        /// <summary>
        /// True while an annotation is being placed or moved
        /// </summary>
        public static bool DraggingAnnotation;

        private readonly PlotWidget _plot;
        private TextAnnotationSetting _textsetting;

        public CustomizedGraphTextAnnotation(PlotWidget plot, IGraph graph, bool create)
        {
            _plot = plot;
            if (create)
            {
                // the add-text mode paused the plot's mouse handling: the text is placed now
                ResumePlotMouseEvent();
            }
        }

        /// <summary>
        /// The text block shown on the plot
        /// </summary>
        public UIElement TextVisualElement { get; private set; }

        /// <summary>
        /// Where the mouse took hold of the text block while it is moved (null when not moving)
        /// </summary>
        public Point? RelativeStartPoint { get; private set; }

        public TextAnnotationSetting TextSetting
        {
            get { return _textsetting; }
            set
            {
                _textsetting = value;
                // Assigning a setting again replaces the earlier text block on the plot instead of
                // adding a second one.
                if (TextVisualElement != null)
                    _plot.DeleteGraphAnnotationText(TextVisualElement);
                TextBlock text = new TextBlock { Text = value.Text, Cursor = Cursors.SizeAll };
                if (value.fontsetting != null)
                {
                    text.FontFamily = new FontFamily(value.fontsetting.FontFamilyName);
                    text.FontSize = value.fontsetting.Size;
                    text.Foreground = new SolidColorBrush(value.fontsetting.Colour);
                    if ((value.fontsetting.Decorations & FontDecorations.Bold) != 0)
                        text.FontWeight = FontWeights.Bold;
                    if ((value.fontsetting.Decorations & FontDecorations.Italic) != 0)
                        text.FontStyle = FontStyles.Italic;
                    if ((value.fontsetting.Decorations & FontDecorations.UnderScore) != 0)
                        text.TextDecorations = TextDecorations.Underline;
                }
                // Negated because a positive WPF RotateTransform angle turns clockwise, so a
                // Rotation of 30 tilts the text 30 degrees counter-clockwise.
                text.RenderTransform = new RotateTransform(-value.Rotation);
                text.MouseLeftButtonDown += Text_MouseLeftButtonDown;
                TextVisualElement = text;
                double x, y;
                LocalizationHelper.DoubleTryParseInvariant(value.PointX, out x);
                LocalizationHelper.DoubleTryParseInvariant(value.PointY, out y);
                _plot.AddGraphAnnotationText(text, new Point(x, y));
            }
        }

        private void Text_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _plot.ActivedTBAnnotation = this;
            RelativeStartPoint = e.GetPosition(TextVisualElement);
            DraggingAnnotation = true;
            if (_plot.PlotType == "StripChartPlot")
                _plot.PauseStripChartMouseEvent();
            else
                _plot.PauseTwoDimChartMouseEvent();
            // Removed before adding so that repeated presses never attach the move handler twice.
            // Removing a handler that is not attached does nothing.
            _plot.myPlotControl.MouseMove -= _plot.myPlotControl_MouseMove2;
            _plot.myPlotControl.MouseMove += _plot.myPlotControl_MouseMove2;
            // Marked handled so the press does not bubble on to the plot's own mouse handling.
            e.Handled = true;
        }

        /// <summary>
        /// Ends a move: the plot gets its mouse back and the engine the new position
        /// </summary>
        public void StopAnnTextBlockMoving()
        {
            // Only a move started by a press on the text is ended, so calling this again, or
            // without a move, does nothing.
            if (RelativeStartPoint == null)
                return;
            RelativeStartPoint = null;
            DraggingAnnotation = false;
            _plot.myPlotControl.MouseMove -= _plot.myPlotControl_MouseMove2;
            ResumePlotMouseEvent();
            _plot.NotifyEngineDataChanged();
        }

        /// <summary>
        /// Records the position (fractions of the graph area) in the setting and in the plot data
        /// </summary>
        public void UpdateAnnotationProperties(object x, object y)
        {
            // Invariant culture keeps the stored text parseable by DoubleTryParseInvariant on any
            // locale. For example, 0.25 stays "0.25" rather than "0,25".
            _textsetting.PointX = Convert.ToString(x, CultureInfo.InvariantCulture);
            _textsetting.PointY = Convert.ToString(y, CultureInfo.InvariantCulture);
            // The list written holds only this annotation's setting.
            _plot.Parser.Write("TextAnnotationList",
                new TextAnnotationInfos { AnnotationItems = new List<TextAnnotationSetting> { _textsetting } });
        }

        private void ResumePlotMouseEvent()
        {
            if (_plot.PlotType == "StripChartPlot")
                _plot.ResumeStripChartMouseEvent();
            else if (_plot.PlotType == "TwoDimPlot")
                _plot.ResumeTwoDimChartMouseEvent();
        }
    }
}
