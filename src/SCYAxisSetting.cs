namespace Odf2Xaml
{
    using AspenTech.Visualisation.Controls.Plot;

    /// <summary>
    /// The added arrays sit beside those in YAxisSetting, one slot per axis; their lengths are not
    /// checked.
    /// </summary>
    public class SCYAxisSetting : YAxisSetting
    {
        /// <summary>
        /// Alias Label
        /// </summary>
        public string[] YAliasLabel { get; set; }
        /// <summary>
        /// NumofDivision Label
        /// </summary>
        public int[] NumOfDivision { get; set; }
        /// <summary>
        /// Show Curve
        /// </summary>
        public bool[] ShowCurve { get; set; }
        /// <summary>
        /// Show Live Value
        /// </summary>
        public bool[] ShowLiveValue { get; set; }
        /// <summary>
        /// Selected State
        /// </summary>
        public bool[] IsSelectedSCYAxis { get; set; }
    }

	/// <summary>
	/// LimitVal and YAxisId are separate arrays whose lengths are not checked.
	/// </summary>
	public class SCYAxisDataLimit
	{
        public int[] YAxisId { get; set; }
        public double[] LimitVal { get; set; }
	}
}
