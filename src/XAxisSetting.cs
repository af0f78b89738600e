namespace Odf2Xaml
{
    using System;
    using AspenTech.Visualisation.Controls.Plot;

    /// <summary>
    /// Holds the settings for a single X axis. YAxisSetting and ZAxisSetting hold the same fields
    /// as arrays with one slot per axis, plus an id array, so a new field here usually needs a
    /// matching array there.
    /// </summary>
    public class XAxisSetting
    {
        /// <summary>
        /// X Axis Data Type
        /// </summary>
        public PlotAxisDataType XDataType { get; set; }
        /// <summary>
        /// X Axis Label
        /// </summary>
        public String XLabel { get; set; }
        /// <summary>
        /// X Axis LabelVisible
        /// </summary>
        public bool XLabelVisible { get; set; }
        /// <summary>
        /// X Axis XUnit
        /// </summary>
        public String XUnit { get; set; }
        /// <summary>
        /// X Axis Annotator Type
        /// </summary>
        public String XAnnotatorType { get; set; }
        /// <summary>
        /// X Axis High Val
        /// </summary>
        public double HighVal { get; set; }
        /// <summary>
        /// X Axis Low Val
        /// </summary>
        public double LowVal { get; set; }
        /// <summary>
        /// X Axis IsAutoScaleMax
        /// </summary>
        public bool IsAutoScaleMax { get; set; }
        /// <summary>
        /// X Axis IsAutoScaleMin
        /// </summary>
        public bool IsAutoScaleMin { get; set; }
        /// <summary>
        /// X Axis Format Type
        /// </summary>
        public FormtAxes FormatType { get; set; }
        /// <summary>
        /// X Axis IsZeroSign
        /// </summary>
        public bool IsZeroSign { get; set; }
        /// <summary>
        /// X Axis Whole
        /// </summary>
        public int Whole { get; set; }
        /// <summary>
        /// X Axis Decimal
        /// </summary>
        private int _Decimal;
        /// <summary>
        /// A plain wrapper over a backing field. Setting it does no range check, so negative values
        /// are stored as given.
        /// </summary>
        public int Decimal
        {
            get { return _Decimal; }
            set { _Decimal = value; }
        }
        /// <summary>
        /// X Axis Significant
        /// </summary>
        public int Significant { get; set; }
    }
}
