namespace Odf2Xaml
{
    /// <summary>
    /// A button drawn with the GraphicButton style. Without a Message it toggles the value at its TargetMoniker
    /// between ReleasedValue and StuckValue.
    /// </summary>
    public class GraphicButton : Button
    {
        /// <summary>
        /// Held as text; the button alternates between this and ReleasedValue.
        /// </summary>
        public string StuckValue { get; set; }
        public string ReleasedValue { get; set; }
    }
}
