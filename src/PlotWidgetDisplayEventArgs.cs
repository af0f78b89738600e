namespace Odf2Xaml
{
    using System.Windows;
    /// <summary>
    /// PlotWidget.DisplayEvent Event Mananger
    /// </summary>
    public class PlotWidgetDisplayEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Passes the routed event and its source to the base class unchanged; plot is not set here
        /// and stays null until assigned.
        /// </summary>
        public PlotWidgetDisplayEventArgs(RoutedEvent routedEvent, object source):base(routedEvent,source)
        {
        }
        #region public property
        /// <summary>
        /// Parent Plot
        /// </summary>
        public object plot { get; set; }
        #endregion
    }
}
