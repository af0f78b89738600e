namespace Odf2Xaml
{
    /// <summary>
    /// A vertical slider showing a level (such as a liquid level) whose set point the user drags.
    /// </summary>
    public class Level : Slider
    {
        public Level()
        {
            // Always vertical; the flag takes the string "true".
            Vertical = "true";
        }
    }
}
