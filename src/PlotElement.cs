using System;

namespace Odf2Xaml
{
    public class PlotElement
    {
        public PlotElement()
        {
            // -1 means no attribute has been set. Type and Value start as null.
            Attr = -1;
        }
        /// <summary>
        /// type
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// value
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// attribute
        /// </summary>
        public int Attr { get; set; }
    }
}
