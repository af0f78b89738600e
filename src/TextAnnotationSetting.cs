/*
 * Describes one text annotation: index, text, position, whether the position is relative to the
 * axes, rotation and its font.
 */
namespace Odf2Xaml
{
    using System;

    /// <summary>
    /// Handles Text Annotation setting
    /// </summary>
    public class TextAnnotationSetting
    {
        public int Index { get; set; }
        public String Text { get; set; }
        /// <summary>
        /// Coordinates are kept as strings, and nothing here parses them.
        /// </summary>
        public String PointX { get; set; }
        public String PointY { get; set; }
        public bool IsRelativeToAxes { get; set; }
        public double Rotation { get; set; }
        public FontSetting fontsetting { get; set; }
    }
}
