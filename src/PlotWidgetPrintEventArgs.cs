namespace Odf2Xaml
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// PlotWidget.Print Event Manager
    /// </summary>
    public class PlotWidgetPrintEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// initializes
        /// </summary>
        /// <param name="routedEvent"></param>
        /// <param name="source"></param>
        public PlotWidgetPrintEventArgs(RoutedEvent routedEvent, object source, PrintType printType):base(routedEvent,source)
        {
            // Only PrintType comes from the constructor. PlotVisual stays null until it is
            // assigned, so readers must allow for null.
            this.PrintType = printType;
        }
        #region public property
        /// <summary>
        /// PrintType
        /// </summary>
        public PrintType PrintType { get; set; }
        /// <summary>
        /// plotvisual
        /// </summary>
        public Visual PlotVisual { get; set; }
        #endregion
    }
}
