namespace Odf2Xaml
{
    /// <summary>
    /// Help context of the current form for the host's help system: the selected tab and ply and their help panels.
    /// The host creates it and puts it in Global.helpManager; the widgets keep it current.
    /// </summary>
    public class HelpPanelManager
    {
        /// <summary>
        /// Plain settable state: no validation and no change notification.
        /// </summary>
        public string TabName { get; set; }
        public string Tab { get; set; }
        public string PlyName { get; set; }
        public string Ply { get; set; }
    }
}
