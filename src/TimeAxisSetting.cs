namespace Odf2Xaml
{
  /// <summary>
    /// Handles TimeAxis settings
    /// </summary>
    public class TimeAxisSetting:XAxisSetting
    {
        /// <summary>
        /// Time Axis Time Interval
        /// </summary>
        public double TimeInterval { get; set; }
        /// <summary>
        /// Time Axis Visible
        /// </summary>
        public bool Visible { get; set; }
        /// <summary>
        /// These flags cover the left Y axis and the value bar, not only the time axis.
        /// </summary>
        public bool LeftYAxisVisible { get; set; }
        public bool StripChartValueBarVisible { get; set; }
        public bool ShowAllAxis { get; set; }
    }
}
