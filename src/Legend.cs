/*
 * Describes a plot legend: an overall visible flag and a list of per-entry settings. Each
 * LegendSetting carries one entry's label, display type, and line, fill and symbol styling, plus
 * an Index and a DataSeriesIndex. The shown code holds no logic linking an entry to its data
 * series.
 */
namespace Odf2Xaml
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Handles Legend information
    /// </summary>
    public class Legend
    {
        /// <summary>
        /// May be null, since nothing here creates the list.
        /// </summary>
        public List<LegendSetting> LegendItems { get; set; }
        public Boolean Visible { get; set; }
    }
    /// <summary>
    /// Legend Setting
    /// </summary>
    public class LegendSetting
    {
        public bool DataVisible { get; set; }
        public int Index { get; set; }
        public AspenTech.Visualisation.Controls.Plot.PlotDataSourceType SeriesDataSourceType { get; set; }
        public String LegendLabel { get; set; }
        public DataSeriesDisplayTypes DisplayTypes { get; set; }
        public bool IsShowInLegend { get; set; }
        public System.Windows.Media.Color FillColour { get; set; }
        public System.Windows.Media.Color LineColour { get; set; }
        public String LineStyle { get; set; }
        public double LineThickness { get; set; }
        public System.Windows.Media.Color SymbolColour { get; set; }
        public String SymbolStyle { get; set; }
        public double SymbolScale { get; set; }
        public int DataSeriesIndex { get; set; }
    }
}
