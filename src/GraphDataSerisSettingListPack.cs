/*
 * Turns parsed data series settings into series on the plot widget's graph. DoSetProperty reads
 * the cached DataSeriesSettingList and hands it to the two-dimensional or three-dimensional path
 * according to userctl.PlotType. The list is parsed again from Parser under ParseId whenever
 * Parser reports a change. Both paths first drop graph series that match no setting, then reuse or
 * create a series per setting, copy colours, styles and legend flags onto it, and refill its data
 * store through FillDataStore. The three-dimensional path first regroups grid points into
 * triangles with ReSort3DData and only then adds them to the store.
 */
using AspenTech.Visualisation.Controls.Plot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Windows.Media;
namespace Odf2Xaml
{
    /// <summary>
    /// SetDataSerisLineSymbolStyle and the two-axis FillDataStore are protected and are also called
    /// by GraphSCDataSeriesSettingListPack, so changes to them affect both packs.
    /// </summary>
    public class GraphDataSeriesSettingListPack : PlotPropPack
    {
        /// <summary>
        /// Cached result of the last parse; it stays null until the DataSeriesSettingList getter
        /// first parses after initialisation.
        /// </summary>
        private List<DataSeriesSetting> _DataSeriesSettingList = null;       

        public GraphDataSeriesSettingListPack(PlotWidget userctl)
            : base(userctl)
        {
        }

        #region DataSeriseSettings Transform

        /// <summary>
        /// translate Line Style from Simulation to Graph
        /// </summary>
        /// <param name="linestyle"></param>
        /// <returns></returns>
        private LineStyle TranslateOldLineStyle(string linestyle)
        {
            LineStyle style = LineStyle.Solid;
            // Unrecognised or null names fall through to the default and give Solid; "Dot_Dashed"
            // is the one name that maps to a differently spelled member, DottedDashed.
            switch (linestyle)
            {
                case "Solid":
                    style = LineStyle.Solid;
                    break;
                case "Dotted":
                    style = LineStyle.Dotted;
                    break;
                case "Dashed":
                    style = LineStyle.Dashed;
                    break;
                case "Dot_Dashed":
                    style = LineStyle.DottedDashed;
                    break;
                default:
                    style = LineStyle.Solid;
                    break;
            }
            return style;
        }


        /// <summary>
        /// Returns NaN for null, empty or unparsable text, so callers can add a point without
        /// checking first; for example "2.5" gives 2.5 and "n/a" gives NaN. Parsing goes through
        /// LocalizationHelper.DoubleTryParseInvariant.
        /// </summary>
        private double ParseNumericalData(string strData)
        {
            if (strData == null || strData == "")
                return double.NaN;

            double val;
            if (LocalizationHelper.DoubleTryParseInvariant(strData,
                out val))
                return val;
            else
                return double.NaN; 
        }

        /// <summary>
        /// translate Symbol Style from Simulation to Graph
        /// </summary>
        /// <param name="symbolstyle"></param>
        /// <returns></returns>
        private SymbolStyle TranslateOldSymbolStyle(string symbolstyle)
        {
            SymbolStyle style = SymbolStyle.None;

            // Unknown or null names give None, so the series draws no markers; "Cross2" maps to
            // AltCross and the two "TriangleDown" names map to the DownTriangle members.
            switch (symbolstyle)
            {
                case "Square":
                    style = SymbolStyle.Square;
                    break;
                case "Diamond":
                    style = SymbolStyle.Diamond;
                    break;
                case "Cross":
                    style = SymbolStyle.Cross;
                    break;
                case "Hexagon":
                    style = SymbolStyle.Hexagon;
                    break;
                case "Cross2":
                    style = SymbolStyle.AltCross;
                    break;
                case "Triangle":
                    style = SymbolStyle.Triangle;
                    break;
                case "TriangleDown":
                    style = SymbolStyle.DownTriangle;
                    break;
                case "SolidSquare":
                    style = SymbolStyle.SolidSquare;
                    break;
                case "SolidDiamond":
                    style = SymbolStyle.SolidDiamond;
                    break;
                case "SolidHexagon":
                    style = SymbolStyle.SolidHexagon;
                    break;
                case "SolidTriangle":
                    style = SymbolStyle.SolidTriangle;
                    break;
                case "SolidTriangleDown":
                    style = SymbolStyle.SolidDownTriangle;
                    break;
                default:
                    style = SymbolStyle.None;
                    break;
            }
            return style;
        }
        #endregion
        #region Set Properties

        /// <summary>
        /// Copies colour, width, symbol scale and line and marker styles from a setting onto a
        /// series, skipping writes whose value already matches. The symbol colour always follows
        /// the line colour. A thickness of zero or less becomes a width of 1.0, so LineThickness -1
        /// gives LineWidth 1.0.
        /// </summary>
        protected void SetDataSerisLineSymbolStyle(ref IDataSeries series, DataSeriesSetting item)
        {
            if (series.LineColour != item.LineColour)
                series.LineColour = item.LineColour;
            series.SymbolColour = item.LineColour;

            double valueToSet = (item.LineThickness > 0) ? item.LineThickness : 1.0;
            if (series.LineWidth != valueToSet)
                series.LineWidth = valueToSet;

            if (series.SymbolScale != item.SymbolScale)
                series.SymbolScale = item.SymbolScale;

            LineStyle lineStyle = TranslateOldLineStyle(item.LineStyle);

            SymbolStyle symbolStyle = TranslateOldSymbolStyle(item.SymbolStyle);
            // DisplayTypes decides which translated styles are applied: a part that is not
            // displayed gets the None style, and a display type outside the four cases leaves both
            // styles as they were.
            switch (item.DisplayTypes)
            {
                case DataSeriesDisplayTypes.LinesMarkers:
                    series.LineStyle = lineStyle;
                    series.SymbolStyle = symbolStyle;
                    break;
                case DataSeriesDisplayTypes.LinesOnly:  
                    series.SymbolStyle = SymbolStyle.None;
                    series.LineStyle = lineStyle;
                    break;
                case DataSeriesDisplayTypes.MarkersOnly:
                    series.SymbolStyle = symbolStyle; 
                    series.LineStyle = LineStyle.None;
                    break;
                case DataSeriesDisplayTypes.None:
                    series.LineStyle = LineStyle.None;
                    series.SymbolStyle = SymbolStyle.None;
                    break;
                default:
                    return;
            }       
        }

        /// <summary>
        /// Fills a two-dimensional store from the first Y column only (YData[0]). Does nothing when
        /// either axis setting is null, and throws NotImplementedException when the axis data types
        /// involved are not Double. Each text value passes through ParseNumericalData, so blank or
        /// bad entries become NaN points instead of being skipped.
        /// </summary>
        protected void FillDataStore(XAxisSetting xsetting, YAxisSetting ysetting,
            ref IPlotDataStore dataStore, DataSeriesSetting  item)
        {
            if (xsetting == null || ysetting == null)
                return;

            // With no X data the point index serves as X: Y values {"3","5"} give points (0,3) and
            // (1,5). A null YData[0] adds nothing.
            if (item.XData == null || item.XData.Length == 0)
            {
                if (ysetting.YDataType[0] == PlotAxisDataType.Double)
                {
                    for (int j = 0; item.YData[0] != null && j < item.YData[0].Length; j++)
                    {
                        dataStore.AddPoint(j, 
                           ParseNumericalData(item.YData[0][j] as string) );

                    }
                }
                else
                    throw new NotImplementedException();
            }
            else if (xsetting.XDataType == PlotAxisDataType.Double
                && ysetting.YDataType[0] == PlotAxisDataType.Double)
            {
                // X and Y are paired by position, so YData[0] needs at least as many entries as
                // XData.
                for (int j = 0; j < item.XData.Length; j ++)
                {
                    dataStore.AddPoint(
                        ParseNumericalData(item.XData[j] as string),
                       ParseNumericalData(item.YData[0][j] as string) );

                }
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Three-dimensional variant. It wraps each X value, first-column Y value and first-column
        /// Z value into an RDataPoint, regroups the points into triangles with ReSort3DData and
        /// adds the parsed coordinates. If ReSort3DData returns null nothing is added, so a store
        /// cleared by the caller stays empty.
        /// </summary>
        private void FillDataStore(XAxisSetting xsetting, YAxisSetting ysetting, ZAxisSetting zsetting,
           ref IPlotDataStore dataStore, DataSeriesSetting item)
        {
            if (xsetting == null || ysetting == null || zsetting == null)
                return;

            if (xsetting.XDataType == PlotAxisDataType.Double 
                && ysetting.YDataType[0] == PlotAxisDataType.Double 
                && zsetting.ZDataType[0] == PlotAxisDataType.Double)
            {
                List< IDataPoint> datasource = new List< IDataPoint>();
                for(int i = 0;i < item.XData.Length;i ++)
                {
                    IDataPoint point = new RDataPoint() { X = item.XData[i], Y = item.YData[0][i], Z = item.ZData[0][i] };
                    datasource.Add(point);
                }
                List< IDataPoint> ds = ReSort3DData(datasource);
                if (ds == null)
                    return;
                foreach (IDataPoint pt in ds)
                {
                    // Values go through ToString before parsing, so entries that are not strings
                    // are read from their text form.
                    dataStore.AddPoint(
                        ParseNumericalData(pt.X.ToString()),
                        ParseNumericalData(pt.Y.ToString()),
                        ParseNumericalData(pt.Z.ToString()) ); 
                }
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Treats the points as a grid stored row after row and returns two triangles per grid
        /// cell, three points per triangle. Returns null when there are fewer than two points, when
        /// no row length can be found, or when the grid is smaller than 2 by 2.
        /// </summary>
        private List<IDataPoint> ReSort3DData( List< IDataPoint> datasource)
        {
            if (datasource.Count < 2)
                return null;

            double unsorted_X = ParseNumericalData(datasource[0].X.ToString());
            double unsorted_Z = ParseNumericalData(datasource[0].Z.ToString());
            double compare_X = ParseNumericalData(datasource[1].X.ToString());
            // If the first two X values are equal, a row is a run of equal X values; otherwise a
            // row is a run of Z values equal to the first point's Z.
            bool sortbyXdata = unsorted_X == compare_X ? true : false;
            int per_count = 0;
            // per_count becomes the index of the first point outside the first row, which is the
            // row length; it stays 0 if every point belongs to the first row.
            for (int i = 1; i < datasource.Count; i++)
            {
                compare_X = ParseNumericalData(datasource[i].X.ToString());
                double compare_Z = ParseNumericalData(datasource[i].Z.ToString());
                if ((sortbyXdata && compare_X != unsorted_X) || (!sortbyXdata && compare_Z != unsorted_Z))
                {
                    per_count = i;
                    break;
                }
            }
            if (per_count <= 0)
                return null;

            // Number of full rows, rounded down, so trailing points that do not fill a row are
            // ignored. Example: 12 points with X = 0,0,0,0,1,1,1,1,2,2,2,2 give per_count 4 and
            // per_out_layer 3, so the loops visit 2 × 3 = 6 cells and return 36 points.
            int per_out_layer = datasource.Count / per_count;
            if (per_count < 2 || per_out_layer < 2)
                return null;
            List<IDataPoint> resorted3DData = new List< IDataPoint>();
            for (int outer = 0; outer < (per_out_layer - 1); outer++)
            {
                for (int inner = 0; inner < (per_count - 1); inner++)
                {
                    // index_1 and index_2 are the same column in this row and the next. Together
                    // with index + 1 they give the cell's four corners: pt11 and pt12 in this row,
                    // pt21 and pt22 in the next.
                    int index_1 = outer * per_count + inner;
                    int index_2 = (outer + 1) * per_count + inner;
                    RDataPoint pt11 = new RDataPoint();
                    pt11.X = datasource[index_1].X;
                    pt11.Y = datasource[index_1].Y;
                    pt11.Z = datasource[index_1].Z;

                    RDataPoint pt21 = new RDataPoint();
                    pt21.X = datasource[index_2].X;
                    pt21.Y = datasource[index_2].Y;
                    pt21.Z = datasource[index_2].Z;

                    RDataPoint pt12 = new RDataPoint();
                    pt12.X = datasource[index_1 + 1].X;
                    pt12.Y = datasource[index_1 + 1].Y;
                    pt12.Z = datasource[index_1 + 1].Z;

                    RDataPoint pt22 = new RDataPoint();
                    pt22.X = datasource[index_2 + 1].X;
                    pt22.Y = datasource[index_2 + 1].Y;
                    pt22.Z = datasource[index_2 + 1].Z;
                    // Z is read with "as string", so a corner whose Z is not a string parses as
                    // NaN.
                    double pt211 = ParseNumericalData(pt21.Z as string);
                    double pt121 = ParseNumericalData(pt12.Z as string);
                    double pt111 = ParseNumericalData(pt11.Z as string);
                    double pt221 = ParseNumericalData(pt22.Z as string);
                    // When none of the four corner heights is rejected by userctl.IsInValidDouble,
                    // the cell is split along the diagonal whose end heights differ less.
                    if (!userctl.IsInValidDouble(pt211) && !userctl.IsInValidDouble(pt121) && !userctl.IsInValidDouble(pt111) && !userctl.IsInValidDouble(pt221))
                    {
                        double delta10 = Math.Abs(pt211 - pt121);
                        double delta20 = Math.Abs(pt221 - pt111);
                        // The pt21–pt12 diagonal has the larger height change here, so the cell is
                        // split along pt11–pt22 instead, giving triangles (pt21, pt11, pt22) and
                        // (pt11, pt12, pt22).
                        if (delta10 > delta20)
                        {
                            resorted3DData.Add(pt21);
                            resorted3DData.Add(pt11);
                            resorted3DData.Add(pt22);

                            resorted3DData.Add(pt11);
                            resorted3DData.Add(pt12);
                            resorted3DData.Add(pt22);
                            continue;
                        }
                    }
                    // Default split along the pt12–pt21 diagonal, also used when any corner height
                    // is rejected. Example: z11=0, z12=5, z21=5, z22=1 give delta10 = 0 and
                    // delta20 = 1, so this branch forms (pt21, pt11, pt12) and (pt12, pt21, pt22).
                    resorted3DData.Add(pt21);
                    resorted3DData.Add(pt11);
                    resorted3DData.Add(pt12);

                    resorted3DData.Add(pt12);
                    resorted3DData.Add(pt21);
                    resorted3DData.Add(pt22);  
                }
            }
            return resorted3DData;
        }


        /// <summary>
        /// set dataseries data
        /// </summary>
        /// <param name="SeriesSettingList"></param>
        private void SetTwoDimDataSeriesData(List<DataSeriesSetting> SeriesSettingList)
        {
            // A null list leaves the graph unchanged. Otherwise each setting reuses the series
            // found by its legend label or gets a new one, and that series' properties and, when
            // needed, its data are brought into line with the setting.
            if (SeriesSettingList != null)
            {
                //remove deleted dataseries data
                ClearGraphDataCollection(SeriesSettingList);
                int index = 0;
                foreach (DataSeriesSetting item in SeriesSettingList)
                {
                    bool isNewCreated = false;
                    IDataSeries series = userctl.GetDataseriesByLabel(item.LegendLabel);
                    // A series created here sets isNewCreated, which forces its data to be filled
                    // below even when the setting reports no change.
                    if (series == null)
                    {
                        series = this.graph.NewDataSeries();
                        isNewCreated = true;
                    }
                    // Tag keeps a reference to the setting the series was last updated from.
                    series.Tag = item;
                    if (series.Visible != item.Visible)
                        series.Visible = item.Visible;
                    if ( series.DataSourceType != item.SeriesDataSourceType)
                        series.DataSourceType = item.SeriesDataSourceType;
                    if (series.Label != item.LegendLabel)
                        series.Label = item.LegendLabel;

                    graph.RefreshRequired = true;
         
                    if (series.GetVisualElementVisibility(PlotSeriesVisualElements.LegendEntry) != item.IsShowInLegend)
                        series.SetVisualElementVisibility(PlotSeriesVisualElements.LegendEntry, item.IsShowInLegend);

                    // A new SolidColorBrush is created only when the current brush is not solid or
                    // has a different colour.
                    if (!(series.FillBrush is SolidColorBrush)
                        || ((series.FillBrush as SolidColorBrush).Color != item.FillColour ))
                        series.FillBrush = new SolidColorBrush(item.FillColour);

                    SetDataSerisLineSymbolStyle(ref series, item);

                    // This runs after the IsShowInLegend update, so a series with display type
                    // None or a Bar source never shows a legend entry, whatever IsShowInLegend
                    // says.
                    if (item.DisplayTypes == DataSeriesDisplayTypes.None
                        || item.SeriesDataSourceType == PlotDataSourceType.Bar)
                        series.SetVisualElementVisibility(PlotSeriesVisualElements.LegendEntry, false);

                    // For bars, the line colour set by SetDataSerisLineSymbolStyle is replaced by
                    // the fill colour.
                    if (item.SeriesDataSourceType == PlotDataSourceType.Bar)
                        series.LineColour = item.FillColour;
                    // Data is refilled only when the setting reports changed data sets or the
                    // series was just created; otherwise the existing points are kept.
                    if (item.IsDataSetsChanged ||  isNewCreated )
                    {
                        IPlotDataStore pltStore = series.DataSource as IPlotDataStore;
                        // The store is cleared before YData is checked, so a setting with no Y
                        // data leaves the series empty.
                        pltStore.Clear();

                        if (item.YData != null && item.YData.Length != 0)
                        {
                            FillDataStore(userctl.XAxisSettingPack.GraphXAxisSetting,
                                userctl.YAxisSettingPack.GraphYAxisSetting, 
                                ref pltStore, 
                                item);
                            
                            // A series goes to the right Y axis only in a MultipleY graph with
                            // YAxisId not equal to -32767; all others use the left axis.
                            if (this.graph.AxesStyle == PlotAxesStyle.MultipleY
                              && item.YAxisId != -32767)
                            {
                               series.SetAxisMapping(PlotAxisID.Bottom, PlotAxisID.Right, PlotAxisID.None);    
                            }
                            else
                            { 
                                series.SetAxisMapping( PlotAxisID.Bottom, PlotAxisID.Left, PlotAxisID.None);
                            }
                            // An annotation label is attached to one middle point: a count of 1
                            // uses index 0, counts of 2 and 3 use index 1, and larger counts use
                            // Count / 2, so 10 points label index 5.
                            if (pltStore.Count > 0 && item.Annotation != null 
                                && item.Annotation.Label != "")
                            {
                                int middleIndex = 0;
                                if (pltStore.Count == 1)
                                {
                                    middleIndex = 0;
                                }
                                else if (pltStore.Count <= 3)
                                {
                                    middleIndex = 1;
                                }
                                else
                                {
                                    middleIndex = pltStore.Count / 2;
                                }
                                pltStore[middleIndex].Label = item.Annotation.Label;
                                series.SetVisualElementVisibility(
                                    PlotSeriesVisualElements.DataPointLabels,
                                    true);
                            }
                        }
                    }
                    

                    // Keeps graph order equal to settings order: the series for the n-th setting
                    // is moved to position n if it sits anywhere else.
                    if (series != graph.DataSeriesCollection.ElementAt<IDataSeries>(index))
                    {
                        graph.DataSeriesCollection.Remove(series);
                        graph.DataSeriesCollection.Insert(index, series); 

                    } 
                    index ++;
                } 
            }
        }


        /// <summary>
        /// Removes each graph series whose label matches no setting, using
        /// userctl.compareserieslabel. Matches are collected first and removed afterwards, so
        /// removals do not disturb the index loop. Does nothing if the list, the graph or its
        /// collection is null.
        /// </summary>
        private void ClearGraphDataCollection( List<DataSeriesSetting> SeriesSettingList)
        {
            if (SeriesSettingList == null || graph == null || graph.DataSeriesCollection == null)
                return;
            List<IDataSeries> series_To_Remove = new List<IDataSeries>();
            for (int i = 0; i < graph.DataSeriesCollection.Count; i++)
            {
                IDataSeries series = graph.DataSeriesCollection[i];
                int j = 0;
                for (; j < SeriesSettingList.Count; j++)
                {
                    if (userctl.compareserieslabel(series, SeriesSettingList[j].LegendLabel))
                        break;
                }
                if (j == SeriesSettingList.Count)
                {
                    series_To_Remove.Add(series);
                }
            }
            foreach (IDataSeries serie in series_To_Remove)
            {
                graph.DataSeriesCollection.Remove(serie);
            }
        }
        

        /// <summary>
        /// Three-dimensional counterpart of SetTwoDimDataSeriesData. Every series is forced to a
        /// Surface source with no symbols and a vertical gradient fill from TopFillColour at the
        /// top to BottomFillColour at the bottom. Unlike the two-dimensional path, it does not
        /// reorder the series.
        /// </summary>
        private void SetThreeDimSeriesData(List<DataSeriesSetting> SeriesSettingList)
        {
            if (SeriesSettingList == null)
                return;

            ClearGraphDataCollection(SeriesSettingList);
            foreach (DataSeriesSetting item in SeriesSettingList)
            {
                IDataSeries series = userctl.GetDataseriesByLabel(item.LegendLabel);
                if (series == null)
                {
                    series = this.graph.NewDataSeries();
                }
                series.Tag = item;
                if (series.DataSourceType !=  PlotDataSourceType.Surface)
                    series.DataSourceType = PlotDataSourceType.Surface;

                if (series.SymbolStyle != SymbolStyle.None)
                    series.SymbolStyle = SymbolStyle.None;

                // The line colour copied here is overwritten with black further down, so only
                // SymbolColour keeps the setting's colour.
                if (series.LineColour != item.LineColour)
                    series.LineColour = series.SymbolColour = item.LineColour;

                GradientStopCollection stopCollection1 = new GradientStopCollection();
                stopCollection1.Add(new GradientStop(item.TopFillColour, 0.0)); 
                stopCollection1.Add(new GradientStop(item.BottomFillColour, 1.0)); 
                series.FillBrush = new LinearGradientBrush(stopCollection1) 
                    { StartPoint = new Point(0.5, 0.0), EndPoint = new Point(0.5, 1.0)};                    

                graph.RefreshRequired = true;

                if (series.GetVisualElementVisibility(PlotSeriesVisualElements.LegendEntry) != item.IsShowInLegend)
                    series.SetVisualElementVisibility(PlotSeriesVisualElements.LegendEntry, item.IsShowInLegend);

                // Surface lines are always black, 1.5 wide and visible, with contours shown and no
                // contoured fill axis.
                series.LineColour = System.Windows.Media.Colors.Black;
                series.LineWidth = 1.5;
                series.SetVisualElementVisibility(PlotSeriesVisualElements.Lines, true);
                (series as ISurfaceDataSeries).FillMapping(PlotAxisID.Bottom, PlotAxisID.Left, 
                    null,null,null,null);
                (series as ISurfaceDataSeries).ContouredFillAxis = PlotAxisID.None;
                (series as ISurfaceDataSeries).ContoursVisible = true;
                // The store is cleared only when IsDataSetsChanged is set, and then refilled only
                // when both Y and Z data are present.
                if (item.IsDataSetsChanged)
                {
                    IPlotDataStore pltStore = series.DataSource as IPlotDataStore;
                    pltStore.Clear();
                    
                    if (item.YData != null && item.YData.Length != 0
                        && item.ZData != null && item.ZData.Length != 0)
                    {
                        FillDataStore(userctl.XAxisSettingPack.GraphXAxisSetting,
                            userctl.YAxisSettingPack.GraphYAxisSetting, 
                            userctl.ZAxisSettingPack.GraphZAxisSetting, 
                            ref pltStore, item);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the DataSeriseSetting List
        /// </summary>
        public List<DataSeriesSetting> DataSeriesSettingList
        {
            // Returns null before initialisation. Otherwise it returns the cached list, parsing
            // again under ParseId when there is no cache yet or Parser reports the data changed; a
            // parse result that is not a List<DataSeriesSetting> becomes null.
            get
            {
                if (IsInited == false)
                    return null;
                if (_DataSeriesSettingList == null || Parser.IsDataChanged(ParseId))
                {
                    _DataSeriesSettingList =
                        Parser.Parse(ParseId, null) as List<DataSeriesSetting>;
                }
                return _DataSeriesSettingList;
            }
        }

        public override bool DoSetProperty()
        {
            // A null list clears every series from the graph. Otherwise the list goes to the
            // handler for userctl.PlotType, and any other plot type leaves the graph untouched.
            // Always returns true.
            if (DataSeriesSettingList != null)
            {
 
                if ("TwoDimPlot" == userctl.PlotType)
                {
                    SetTwoDimDataSeriesData(DataSeriesSettingList);
                }
                else if ("ThreeDimPlot" == userctl.PlotType)
                {
                    SetThreeDimSeriesData(DataSeriesSettingList);
                }
 
            }
            else
                this.graph.DataSeriesCollection.Clear();
            return true;
        }

        protected override string ParseId
        {
            // Key used with Parser both to detect changes and to parse this pack's data.
            get { return "DataSeriesList"; }
        }

        protected override void DoPlotRefresh()
        {
            // Asks userctl to refresh only the TwoDimPlotArea part.
            userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.TwoDimPlotArea, 0);
        } 
        #endregion
    }
}
