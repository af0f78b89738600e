/*
 * Fixed English texts for the plot widget's context menu, each a read-only static property that
 * returns a constant string, so callers read a menu text by name; nothing is stored, computed or
 * localized here.
 */
namespace Odf2Xaml.Resources
{
    /// <summary>
    /// The plot widget's menu strings (the context menu of PlotWidget)
    /// </summary>
    public static class PlotWidgetResources
    {
        /// <summary>
        /// Also the title of the 3-D graph control dialog.
        /// </summary>
        public static string GraphControlItem { get { return "Graph Control"; } }
        public static string zoomingmode { get { return "Zooming Mode"; } }
        public static string trackingmode { get { return "Tracking Mode"; } }
        public static string ScooterItem { get { return "Scooters"; } }
        public static string ScaleCutomized { get { return "Customized Scale"; } }
        /// <summary>
        /// The three preset scales are shown literally as percentages, beside the customized scale
        /// item above.
        /// </summary>
        public static string Scale50InPercent { get { return "50%"; } }
        public static string Scale100InPercent { get { return "100%"; } }
        public static string Scale200InPercent { get { return "200%"; } }
        public static string ResetZoomItem { get { return "Reset Zoom"; } }
        public static string Reset3DViewItem { get { return "Reset View"; } }
        public static string PrintSetupItem { get { return "Print Setup..."; } }
        public static string PrintItem { get { return "Print..."; } }
        /// <summary>
        /// Scooter items come in pairs: add vertical or horizontal, delete selected or all.
        /// </summary>
        public static string DeleteSelectedScooterItem { get { return "Delete Selected Scooter"; } }
        public static string DeleteAllScootersItem { get { return "Delete All Scooters"; } }
        public static string CopyItem { get { return "Copy"; } }
        public static string AddVScooterItem { get { return "Add Vertical Scooter"; } }
        public static string AddHScooterItem { get { return "Add Horizontal Scooter"; } }
        public static string AddText { get { return "Add Text"; } }
    }
}
