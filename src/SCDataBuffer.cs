/*
 * Holds a list of points for one variable with a count, variable type and flags; nothing here ties
 * Count to DataPoints.
 */
namespace Odf2Xaml
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// Handles SCData
    /// </summary>
    public class SCDataBuffer
    {
        public int Count { get; set; }
        public String VariableType { get; set; }
        public bool IsUsingDefUnit { get; set; }
        public bool IsExtraDataVar { get; set; }
        public List<Point> DataPoints { get; set; }
    }    
}
