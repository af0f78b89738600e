/*
 * Holds one font's settings, keyed by a font object id: size, colour, family name and decorations,
 * with no logic of its own.
 */
namespace Odf2Xaml
{
    using System;
    using System.Windows.Media;
     /// <summary>
    /// Handles Font setting
    /// </summary>
    public class FontSetting
    {
        public FontObjId fontid { get; set; }
        public double Size { get; set; }
        public Color Colour { get; set; }
        public String FontFamilyName { get; set; }
        public FontDecorations Decorations { get; set; }
    }
}
