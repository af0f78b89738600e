/*
 * Holds the grid line options for plot axes: whether minor grid lines show, which major grid type
 * is used, and the colour of each kind of line.
 */
namespace Odf2Xaml
{
    using System.Windows.Media;

    /// <summary>
    /// Grid Lines information
    /// </summary>
    public class AxesGridLines
    {
        public bool IsDspMinorGridLines { get; set; }
        public GridTypes DspMajorGridType { get; set; }
        public Color MajorGridLinesColour { get; set; }
        public Color MinorGridLinesColour { get; set; }
    }
}
