namespace Odf2Xaml
{
    using System;
    using AspenTech.Visualisation.Controls.Plot;

    /// <summary>
    /// Y Axis Setting
    /// </summary>
    public class YAxisSetting
    {
        /// <summary>
        /// Y Axis ID
        /// </summary>
        public int[] YAxisId { get; set; }
        /// <summary>
        /// Y Axis Data Type
        /// </summary>
        public PlotAxisDataType[] YDataType { get; set; }
        /// <summary>
        /// Y Axis Label
        /// </summary>
        public String[] YLabel { get; set; }
        /// <summary>
        /// Y Axis Label Visible
        /// </summary>
        public bool[] YLabelVisible { get; set; }
        /// <summary>
        /// Y Axis Unit
        /// </summary>
        public String[] YUnit { get; set; }
        /// <summary>
        /// Y Axis AnnotatorType
        /// </summary>
        public String[] YAnnotatorType { get; set; }
        /// <summary>
        /// YAxisHigh Val
        /// </summary>
        public double[] HighVal { get; set; }
        /// <summary>
        /// Y Axis Low Val
        /// </summary>
        public double[] LowVal { get; set; }        
        /// <summary>
        /// Y Axis IsAutoScaleMax
        /// </summary>
        public bool[] IsAutoScaleMax { get; set; }
        /// <summary>
        /// Y Axis IsAutoScaleMin
        /// </summary>
        public bool[] IsAutoScaleMin { get; set; }
        /// <summary>
        /// Y Axis Format Type
        /// </summary>
        public FormtAxes[] FormatType { get; set; }
        /// <summary>
        /// Y Axis IsZeroSign
        /// </summary>
        public bool[] IsZeroSign { get; set; }
        /// <summary>
        /// Y Axis Whole
        /// </summary>
        public int[] Whole { get; set; }
        /// <summary>
        /// Y Axis Decimal
        /// </summary>
        public int[] Decimal { get; set; }
        /// <summary>
        /// Y Axis Significant
        /// </summary>
        public int[] Significant { get; set; }

    }
}
