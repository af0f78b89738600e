/*
 * Carries the settings that connect one variable to a strip-chart plot. These are its tracking and
 * display flags, offset, text style, logger size, sampling figures, units, labels and the linked
 * DataSeriesSetting. Three small pairs follow: a text with visibility, a colour with visibility,
 * and a label with a scale.
 */
namespace Odf2Xaml
{
    using System;
    using System.Windows.Media;

    public class SCDataPlotConnected
    {
        public bool IsTraking { get; set; }
        public bool IsShow { get; set; }
        public double OffsetValue { get; set; }
        public String VariableType { get; set; }
        public Color TextColour { get; set; }
        public string TextStyle { get; set; }
        public double TextScale { get; set; }
        public int LoggerSize { get; set; }
        /// <summary>
        /// DataNumber
        /// </summary>
        public int NumberofDataPoints { get; set; }
        /// <summary>
        /// Sample Interval
        /// </summary>
        public double SampleInterval { get; set; }
        public double StartTime { get; set; }
        public double EndTime { get; set; }
        /// <summary>
        /// When a series' Tag holds this object, RealTimeBarVisual appends a non-empty DataUnit in
        /// brackets to that series' live-value label.
        /// </summary>
        public String DataUnit { get; set; }
        public String TimeUnit { get; set; }
        public String DisplayLabel { get; set; }
        public String ObjectVariableName { get; set; }
        public DataSeriesSetting SeriesData { get; set; }
    }

	public class TextAndVisible
    {
        public String Text { get; set; }
        public Boolean Visible { get; set; }
    }

	public class ColorAndVisible {
    	 public Color Colour { get; set; }
    	 public Boolean Visible { get; set; }
    }

	public class LineLabel
    {
        public String Label { get; set; }
        public Double Scale { get; set; }
    }
}
