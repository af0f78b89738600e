/*
 * Carries the settings of one plot data series. These are its index, Y axis binding, visibility,
 * legend text and display type, fill and line colours, line and symbol style, and the raw X, Y and
 * Z values. It is a plain property bag with no logic, so the meaning of each value rests with
 * whatever fills or reads it.
 */
namespace Odf2Xaml
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using AspenTech.Visualisation.Controls.Plot;

    public class DataSeriesSetting
    {
        public int Index { get; set; }
        public bool IsCreateByLegend { get; set; }
        public int YAxisId { get; set; }
        public bool Visible { get; set; }        
        public PlotDataSourceType SeriesDataSourceType { get; set; }
        public String LegendLabel { get; set; }
        public DataSeriesDisplayTypes DisplayTypes { get; set; }
        public bool IsShowInLegend { get; set; }
        public System.Windows.Media.Color TopFillColour { get; set; }
        public System.Windows.Media.Color BottomFillColour { get; set; }
        public System.Windows.Media.Color FillColour { get; set; }
        public System.Windows.Media.Color LineColour { get; set; }
        public String LineStyle { get; set; }
        public double LineThickness { get; set; }
        public String SymbolStyle { get; set; }
        public double SymbolScale { get; set; }
        public Object[] XData { get; set; }
        /// <summary>
        /// YData and ZData are jagged object arrays, unlike the flat XData array, and nothing here
        /// enforces any length relation between them.
        /// </summary>
        public Object[][] YData { get; set; }
        public Object[][] ZData { get; set; }
        public bool IsDataSetsChanged { get; set; }

        public LineLabel Annotation { get; set; }
        public Boolean EnableLineStyleEdit { get; set; }
    }
}
