namespace Odf2Xaml
{
    /// <summary>
    /// Text read from the TargetMoniker and shown without a border; the user can't edit it.
    /// </summary>
    public class StaticText : TextBox
    {
        public StaticText()
        {
            // Set in the constructor, so attribute values given later can still replace them.
            ViewOnly = "true";
            NoBorder = "true";
        }
    }
}
