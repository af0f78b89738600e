/*
 * Version of the data series pack for SCDataPlotConnected items, which match graph series by
 * ObjectVariableName instead of legend label. DoSetProperty feeds the cached
 * SCDataSeriesSettingList, parsed under "SCPlotData", to SetDataSeriesData. That method removes
 * unmatched series together with their custom Y axis entries, then updates each remaining series
 * and refills its data through the inherited FillDataStore and SetDataSerisLineSymbolStyle. The
 * last point of refilled data gets the "stl" style, which draws it as a small square.
 */
using AspenTech.Visualisation.Controls.Plot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
namespace Odf2Xaml
{
    public class GraphSCDataSeriesSettingListPack : GraphDataSeriesSettingListPack
    {
        private List<SCDataPlotConnected> _SCDataSeriesSettingList = null;
        public GraphSCDataSeriesSettingListPack(PlotWidget userctl)
            : base(userctl)
        { 
        }
        /// <summary>
        /// Asks the series for a style under key "stl": a square symbol at half scale in the
        /// series' current line colour. It is called after SetDataSerisLineSymbolStyle, so it picks
        /// up the colour just applied.
        /// </summary>
        private IDataSeriesStyle NewEndPointSeriesStyle(IDataSeries series)
        {
            IDataSeriesStyle toReturn = series.NewStyle("stl");
                toReturn.SymbolScale = 0.50;
                toReturn.SymbolStyle = SymbolStyle.Square;
                toReturn.SymbolColour = series.LineColour;
                return toReturn;

        }

        private void SetDataSeriesData(List<SCDataPlotConnected> SCPlotDataList)
        {
            if (SCPlotDataList == null)
                return;
            //remove deleted dataseries data
            ClearGraphDataCollection(SCPlotDataList);
            foreach (SCDataPlotConnected item in SCPlotDataList)
            {
                // Items without SeriesData are skipped here and also count as unmatched in
                // ClearGraphDataCollection.
                if (item.SeriesData == null)
                    continue;
                IDataSeries series = userctl.GetSCDataseriesByObjVariNme(item.ObjectVariableName);
                if (series == null)
                {
                    series = this.graph.NewDataSeries();
                }
                series.Tag = item;
                // Visibility is switched through userctl.DisplayCurve and HiddenCurve, not the
                // Visible property.
                if (item.IsShow == true)
                {
                    userctl.DisplayCurve(series);
                }
                else
                {
                    userctl.HiddenCurve(series);
                }
                if (series.DataSourceType != item.SeriesData.SeriesDataSourceType)
                    series.DataSourceType = item.SeriesData.SeriesDataSourceType;


                // With a unit, the label becomes the legend label plus the trimmed unit in
                // brackets, so "Flow" and " kg/h " give "Flow (kg/h)"; an empty unit keeps the
                // plain legend label.
                string dataunit = item.DataUnit;
                if (dataunit != "")
                {
                    
                    string val = series.Label = item.SeriesData.LegendLabel + " (" + dataunit.Trim() + ")";
                    if (val != series.Label)
                    {
                        series.Label = val;
                    }
                }
                else if (series.Label != item.SeriesData.LegendLabel)
                    series.Label = item.SeriesData.LegendLabel;

                if (series.GetVisualElementVisibility(PlotSeriesVisualElements.LegendEntry) != item.SeriesData.IsShowInLegend)
                    series.SetVisualElementVisibility(PlotSeriesVisualElements.LegendEntry,
                        item.SeriesData.IsShowInLegend);

                if (!(series.FillBrush is SolidColorBrush)
                    || ((series.FillBrush as SolidColorBrush ).Color != item.SeriesData.FillColour))
                        series.FillBrush = new SolidColorBrush(item.SeriesData.FillColour);

                SetDataSerisLineSymbolStyle(ref series, item.SeriesData);
                IPlotDataStore pltStore = series.DataSource as IPlotDataStore;

                // Data is refilled only when IsDataSetsChanged is set.
                if (item.SeriesData.IsDataSetsChanged)
                {
                    NewEndPointSeriesStyle(series);
                    pltStore.Clear();

                    if (item.SeriesData.YData != null && item.SeriesData.YData.Length != 0)
                    {
                        FillDataStore(userctl.SCXAxisSettingPack.GraphXAxisSetting,
                            userctl.SCYAxisSettingPack.GraphYAxisSetting,
                            ref pltStore, item.SeriesData);
                        if (pltStore.Count > 0)
                        {
                            // Only the final point gets the "stl" style key, so only it is drawn
                            // with the end-point square.
                            pltStore[pltStore.Count - 1].StyleKey = "stl";
                        }
                    } 
                    // A store left empty gets one NaN point, so the series never has zero points
                    // after a refill.
                    if (pltStore.Count == 0)
                    {
                        pltStore.AddPoint(double.NaN, double.NaN);
                    }
                }
            }
        }

        /// <summary>
        /// Same two-pass removal as the base version, matched by userctl.compareSCseriesobjvarinme
        /// against items that have SeriesData. Each removed series also loses its entry in
        /// userctl.myCustomMultiYAxis.CustomRenderableAxes, and axes ordered after it move down by
        /// one: orders 0, 1, 2 with 1 removed leave 0 and 1.
        /// </summary>
        private void ClearGraphDataCollection(List<SCDataPlotConnected> SCPlotDataList)
        {
            if (SCPlotDataList == null || graph == null || graph.DataSeriesCollection == null)
                return;
            List<IDataSeries> series_To_Remove = new List<IDataSeries>();
            for (int i = 0; i < graph.DataSeriesCollection.Count; i++)
            {
                IDataSeries series = graph.DataSeriesCollection[i];
                int j = 0;
                for (; j < SCPlotDataList.Count; j++)
                {
                    if (SCPlotDataList[j].SeriesData != null 
                        && userctl.compareSCseriesobjvarinme(series, SCPlotDataList[j].ObjectVariableName))
                        break;
                }
                if (j == SCPlotDataList.Count)
                {
                    series_To_Remove.Add(series);
                }
            }
            foreach (IDataSeries serie in series_To_Remove)
            {
                // Order is read before the axis entry is removed, because the renumbering below
                // needs it.
                int seriesorder = userctl.myCustomMultiYAxis.CustomRenderableAxes[serie].Order;
                graph.DataSeriesCollection.Remove(serie);
                userctl.myCustomMultiYAxis.CustomRenderableAxes.Remove(serie);
                userctl.RTBarVisual.ResetTextViusula();
                foreach(AxesSetting setting in userctl.myCustomMultiYAxis.CustomRenderableAxes.Values)
                {
                    if(setting.Order > seriesorder)
                    {
                        setting.Order--;
                    }
                }
            }

        }
        /// <summary>
        /// Gets the DataSeriseSetting List
        /// </summary>
        public List<SCDataPlotConnected> SCDataSeriesSettingList
        {
            // Same caching rule as DataSeriesSettingList, with its own cache and the "SCPlotData"
            // key.
            get
            {
                if (IsInited == false)
                    return null;
                if (_SCDataSeriesSettingList == null || Parser.IsDataChanged(ParseId))
                {
                    _SCDataSeriesSettingList =
                        Parser.Parse(ParseId, null) as List<SCDataPlotConnected>;
                }
                return _SCDataSeriesSettingList;
            }
        }

        /// <summary>
        /// There is no plot-type check here; a null list clears all series. Always returns true.
        /// </summary>
        public override bool DoSetProperty()
        {
            if (SCDataSeriesSettingList != null)
            {
                SetDataSeriesData(SCDataSeriesSettingList);
            }
            else
                this.graph.DataSeriesCollection.Clear();
            return true;
        }

        protected override string ParseId
        {
            get { return "SCPlotData"; }
        }

        protected override void DoPlotRefresh()
        {
            // Refreshes the YAxisData part, not the two-dimensional plot area that the base pack
            // refreshes.
            userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
        } 
    }
}
