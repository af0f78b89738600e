namespace Odf2Xaml
{
    using System;
    using AspenTech.Visualisation.Controls.Plot;

    /// <summary>
    /// Z AxisSetting
    /// </summary>
    public class ZAxisSetting
    {
        /// <summary>
        /// Z Axis ID
        /// </summary>
        public int[] ZAxisId { get; set; }
        /// <summary>
        /// Z Axis Data Type
        /// </summary>
        public PlotAxisDataType[] ZDataType { get; set; }
        /// <summary>
        /// Z Axis Label
        /// </summary>
        public String[] ZLabel { get; set; }
        /// <summary>
        /// Z Axis Label Visible
        /// </summary>
        public bool[] ZLabelVisible { get; set; }
        /// <summary>
        /// Z Axis Unit
        /// </summary>
        public String[] ZUnit { get; set; }
        /// <summary>
        /// Z Axis AnnotatorType
        /// </summary>
        public String[] ZAnnotatorType { get; set; }
        /// <summary>
        /// ZAxisHigh Val
        /// </summary>
        public double[] HighVal { get; set; }
        /// <summary>
        /// Z Axis Low Val
        /// </summary>
        public double[] LowVal { get; set; }
        /// <summary>
        /// Z Axis IsAutoScaleMax
        /// </summary>
        public bool[] IsAutoScaleMax { get; set; }
        /// <summary>
        /// Z Axis IsAutoScaleMin
        /// </summary>
        public bool[] IsAutoScaleMin { get; set; }
        /// <summary>
        /// Z Axis Format Type
        /// </summary>
        public FormtAxes[] FormatType { get; set; }
        /// <summary>
        /// Z Axis IsZeroSign
        /// </summary>
        public bool[] IsZeroSign { get; set; }
        /// <summary>
        /// Z Axis Whole
        /// </summary>
        public int[] Whole { get; set; }
        /// <summary>
        /// Z Axis Decimal
        /// </summary>
        public int[] Decimal { get; set; }
        /// <summary>
        /// Z Axis Significant
        /// </summary>
        public int[] Significant { get; set; }
    }
}
