using Odf2Xaml;

namespace StripChartPropDlg
{
    /// <summary>
    /// View model of the strip chart property dialog: the strip chart it edits
    /// </summary>
    public class StripChartPropDlgMWViewModel
    {
        /// <summary>
        /// Static, so a single plot is shared by all instances of the view model.
        /// </summary>
        public static PlotWidget plotctl;
    }

    /// <summary>
    /// The strip chart dialog's command type (PlotWidget holds fields of it)
    /// </summary>
    public class DelegateCommand
    {
    }
}
