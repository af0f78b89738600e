/*
 * Reads and writes a plot's display settings (background colour, grid lines, fonts, axis ranges,
 * data series) for whichever plot kind is loaded, and keeps the overlay visuals sized to the plot
 * area. Each public read or submit method first asks HadLoadedData whether a 2D graph, a strip
 * chart or a 3D plot is loaded, then works only on the packs and parser keys for that kind. Reads
 * hand back the pack's current values through ref or list parameters. Submits pass the edited
 * value through a CheckAndModifySumit… check, write it to Parser under a key, call
 * UpdateData(true) on the matching pack and only then call NotifyEngineDataChanged. The layout
 * half attaches handlers to myPlotControl, and on resize it recomputes the plot area rectangle and
 * moves the custom background rectangle, the real-time bar and the annotation view port to match
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using AspenTech.Visualisation.Controls.Plot;
using System.Windows.Markup;
using System.Diagnostics;
using Button = System.Windows.Controls.Button;

namespace Odf2Xaml
{
    public partial class PlotWidget : UserControl, IComponentConnector
    {
        #region ODF
        #region 2DPlotMenuAPIs

        /// <summary>
        /// get background color property from graph or strip chart part of Odf parser class
        /// </summary>
        /// <param name="backgroudcolor">返回Pack中GraphSCBackGroundColorPack.VisibleColour属性(in strip chart)或BackGroundColorPack.VisibleColour(in graph)的Colour属性值</param>
        public void ReadBackGroundColor(ref Color backgroudcolor, ref bool visible)
        {
            // Stays null unless the switch matches, so for a 3D plot or a plot that is not ready
            // the method takes the null branch and reports an invisible, transparent background.
            ColorAndVisible visiblecolour = null;
            // HadLoadedData decides which pack is read. BackGroundColorPack is used for a 2D graph
            // and SCBackGroundColorPack for a strip chart.
            PreparePlotDataStatus graphstatus = this.HadLoadedData();
            switch (graphstatus)
            {
            case PreparePlotDataStatus.TwoDimPlot:
                visiblecolour = BackGroundColorPack.VisibleColour;
                break;
            case PreparePlotDataStatus.StripDimPlot:
                visiblecolour = SCBackGroundColorPack.VisibleColour;
                break;
            default: break;
            }

            // Both ref outputs are assigned on every path. A hidden colour and a missing pack give
            // the same result, visible = false with Colors.Transparent, so callers cannot tell
            // these two cases apart.
            if (visiblecolour != null)
            {
                if (visiblecolour.Visible == true)
                {
                    visible = true;
                    backgroudcolor= visiblecolour.Colour;
                    return;
                }
                else
                {
                    visible = false;
                    backgroudcolor = Colors.Transparent;
                    return;
                }
            }
            else
            {
                visible = false;
                backgroudcolor = Colors.Transparent;
                return;
            }
        }


        /// <summary>
        /// submit background color property to graph or strip chart part of Odf parser class when the modify(image background color) is confirmed in current graph plot
        /// </summary>
        /// <param name="backgroudcolor">Submit Color to GraphSCBackGroundColorPack.VisibleColour(in strip chart) or BackGroundColorPack.VisibleColour(in graph) property</param>
        public void SubmitBackGroundColor(Color backgroudcolor, bool visible)
        {
            // Colour and visibility travel together in one ColorAndVisible, so hiding the
            // background still stores the chosen colour.
            ColorAndVisible visiblecolour = new ColorAndVisible() { Colour = backgroudcolor ,Visible=visible};
            PreparePlotDataStatus graphstatus = this.HadLoadedData();

            switch (graphstatus)
            {
                case PreparePlotDataStatus.TwoDimPlot:
                    // The parser key picks the graph section: "PlotBackGroundColour" for 2D and
                    // "SCPlotBackGroundColour" for a strip chart. The pack is refreshed after the
                    // write and the engine is told last; the other submit methods follow the same
                    // order.
                    this.Parser.Write("PlotBackGroundColour", visiblecolour);
                    BackGroundColorPack.UpdateData(true);
                    this.NotifyEngineDataChanged();
                    return;
                case PreparePlotDataStatus.StripDimPlot:
                    this.Parser.Write("SCPlotBackGroundColour", visiblecolour);
                    SCBackGroundColorPack.UpdateData(true);
                    this.NotifyEngineDataChanged();
                    return;
                // For a 3D plot or a plot that is not ready, nothing is written and the engine is
                // not notified, so the call has no effect.
                default: break;
            }
            
        }


        /// <summary>
        /// get grid info property from graph or strip chart part of Odf parser class
        /// </summary>
        /// <param name="gridsetting">返回Pack中GraphSCAxesGridLinesPack.GraphAxesGridLines(in strip chart)或AxesGridLinesPack.GraphAxesGridLines(in graph)属性</param>
        public void ReadGridInfos(ref AxesGridLines gridsetting)
        {

            // For a 3D plot or a plot that is not ready, gridsetting keeps whatever the caller
            // passed in.
            PreparePlotDataStatus graphstatus = this.HadLoadedData();
            switch (graphstatus)
            {
                case PreparePlotDataStatus.TwoDimPlot:
                    gridsetting = AxesGridLinesPack.GraphAxesGridLines;
                    return;
                case PreparePlotDataStatus.StripDimPlot:
                    gridsetting = SCAxesGridLinesPack.GraphAxesGridLines;
                    return;
                default: break;
            }
        }


        /// <summary>
        /// get or set the major grid type of the last submitted grid setting
        /// </summary>
        public GridTypes TypeID { get; set; }
        /// <summary>
        /// submit grid info property to graph or strip chart part of Odf parser class when the modify is confirmed in current graph plot
        /// </summary>
        /// <param name="gridsetting">Submit AxesGridLines to GraphSCAxesGridLinesPack.GraphAxesGridLines(in strip chart) or AxesGridLinesPack.GraphAxesGridLines(in graph) property</param>
        public void SubmitGridSettingData(AxesGridLines gridsetting)
        {
            // TypeID is recorded before the plot kind is checked and before validation. It
            // therefore changes even when the switch falls to default or the check rejects the
            // setting.
            this.TypeID = gridsetting.DspMajorGridType;
            PreparePlotDataStatus graphstatus = this.HadLoadedData();
            switch (graphstatus)
            {
                case PreparePlotDataStatus.TwoDimPlot:
                    // The check takes the setting by ref and may adjust it before the write. When
                    // it returns false, nothing is written, no pack is refreshed and the engine is
                    // not notified.
                    if (CheckAndModifySumitGridSetting(ref gridsetting))
                    {
                        this.Parser.Write("AxesGridLines", gridsetting);
                        AxesGridLinesPack.UpdateData(true);
                        this.NotifyEngineDataChanged();
                    }
                    return;
                case PreparePlotDataStatus.StripDimPlot:
                    if (CheckAndModifySumitGridSetting(ref gridsetting))
                    {
                        // Strip charts store grid lines under "SCAxesGridLines" and refresh
                        // SCAxesGridLinesPack, not the 2D pack.
                        this.Parser.Write("SCAxesGridLines", gridsetting);
                        SCAxesGridLinesPack.UpdateData(true);
                        this.NotifyEngineDataChanged();
                    }
                    return;
                default: break;
            }
            
        }


        /// <summary>
        /// get or set the id of the last read font
        /// </summary>
        public FontObjId FontID { get; set; }
        /// <summary>
        /// get font info property from graph or strip chart part of Odf parser class
        /// </summary>
        /// <param name="fontID">返回属性FontSettingPack.fontid</param>
        /// <param name="fsetting">返回Pack中FontSettingPack.GraphFontSetting属性</param>
        public void ReadFontInfos(short fontId, ref FontSetting fsetting)
        {
            // The short is cast straight to FontObjId with no range check, so any value reaches
            // the pack.
            FontObjId fontID = (FontObjId)fontId;
            PreparePlotDataStatus graphstatus = this.HadLoadedData();
            switch (graphstatus)
            {
                case PreparePlotDataStatus.TwoDimPlot:
                    // fontid is set on the pack before GraphFontSetting is read, so keep this
                    // order when editing; the 3D branch does the same.
                    FontSettingPack.fontid = fontID;
                    fsetting = FontSettingPack.GraphFontSetting;
                    break;
                case PreparePlotDataStatus.StripDimPlot:
                    // Strip charts have no font settings here, so callers get null and must handle
                    // it.
                    fsetting = null;
                    break;
                case PreparePlotDataStatus.ThreeDimPlot:
                    FontSettingPack.fontid = fontID;
                    fsetting = FontSettingPack.GraphFontSetting;
                    break;
                default: break;
            }
            // FontID is updated after the switch for every plot status, including not ready, even
            // when fsetting was left unchanged.
            this.FontID = fontID;
        }


        /// <summary>
        /// Returns 0 when no graph exists yet; otherwise it returns the numeric value of the
        /// graph's AxesStyle.
        /// </summary>
        public int GetAxesType()
        {
            if (this.graph == null)
                return 0;

            return (int)this.graph.AxesStyle;
        }

        /// <summary>
        /// determan the visibility of Axis part or its element
        /// </summary>
        /// <param name="id"> which axis to be opearte</param>
        /// <param name="ele"> which element to be detect</param>
        /// <returns></returns>
        public bool IsAxisElementVisible(int id, int ele)
        {
            bool bRes = false;
            if (this.graph != null)
            {
                // Both ints are cast to PlotAxisID and PlotAxisVisualElements without validation.
                // An axis the graph does not have gives null, and the method returns false.
                IGraphAxis axis = this.graph.Axes.GetAxis((PlotAxisID)id);
                if (axis != null)
                {
                    bRes = axis.GetVisualElementVisibility((PlotAxisVisualElements)ele);
                    // A title counts as visible only if its visibility flag is on and it has text.
                    // For example, flag true with Title "" gives false; flag false gives false
                    // whatever the text is.
                    if (bRes && ele == (int)PlotAxisVisualElements.AxisTitle)
                    {
                        bRes = !String.IsNullOrEmpty(axis.Title);
                    }
                }
            }

            return bRes;

        }

        /// <summary>
        /// submit foantsetting property to graph or strip chart part of Odf parser class when the modify is confirmed in current graph plot
        /// </summary>
        /// <param name="fontId">Submit Short id to FontSetting.fontid property</param>
        /// <param name="fsetting">Submit FontSetting to FontSettingPack.GraphFontSetting property</param>
        public void SubmitFontSetting(short fontId, FontSetting fsetting)
        {
            FontObjId fontID = (FontObjId)fontId;
            PreparePlotDataStatus graphstatus = this.HadLoadedData();
            switch (graphstatus)
            {
                case PreparePlotDataStatus.TwoDimPlot:
                    // The id is stamped on the setting before the write so the parser knows which
                    // font entry it is replacing. The pack's fontid is then set to the same id
                    // before it is refreshed.
                    fsetting.fontid = fontID;
                    this.Parser.Write("FontSetting", fsetting);
                    FontSettingPack.fontid = fontID;
                    FontSettingPack.UpdateData(true);
                    this.NotifyEngineDataChanged();
                    return;
                case PreparePlotDataStatus.ThreeDimPlot:
                    fsetting.fontid = fontID;
                    this.Parser.Write("FontSetting", fsetting);
                    FontSettingPack.fontid = fontID;
                    FontSettingPack.UpdateData(true);
                    this.NotifyEngineDataChanged();
                    return;
                // Strip charts and plots that are not ready fall through here, so font edits on a
                // strip chart are dropped without notice.
                default: break;
            }
        }
        
        /// <summary>
        /// get axes object list
        /// </summary>
        /// <param name="AxesNameList"> return axes name string list</param>
        public void ReadAxesObjectList(List<string> AxesNameList)
        {
            // The Y setting is chosen by comparing the PlotType string, not by HadLoadedData. If
            // the chosen pack holds nothing usable as a YAxisSetting, the method returns before
            // adding any name, not even "XAxis".
            YAxisSetting ysetting = (PlotType == "StripChartPlot") ? SCYAxisSettingPack.GraphYAxisSetting as YAxisSetting : YAxisSettingPack.GraphYAxisSetting as YAxisSetting;
            if (ysetting == null)
                return;

            PreparePlotDataStatus graphstatus = this.HadLoadedData();
            switch (graphstatus)
            {
                case PreparePlotDataStatus.TwoDimPlot:
                    // "XAxis" is added before the Y names, and the whole list is sorted
                    // afterwards, so its final position depends on the sort.
                    AxesNameList.Add("XAxis");
                    YAxisSetting ysetting2d = ysetting as YAxisSetting;
                    if (ysetting2d != null && ysetting2d.YAxisId != null)
                    {
                        for (int i = 0; i < ysetting2d.YAxisId.Length; i++)
                        {
                            // The sentinel id -32767 is listed as plain "YAxis"; every other id n
                            // becomes "YAxis" followed by n. Example: ids {2, -32767, 1} give
                            // XAxis, YAxis2, YAxis, YAxis1, which sort to XAxis, YAxis, YAxis1,
                            // YAxis2. The string sort would place "YAxis10" before "YAxis2".
                            if (ysetting2d.YAxisId[i] == -32767)
                            {
                                AxesNameList.Add("YAxis");
                                continue;
                            }
                            string item = string.Format("YAxis{0}", ysetting2d.YAxisId[i]);
                            AxesNameList.Add(item);
                        }
                        // Sorting happens only when Y ids exist. Without ids the list holds just
                        // "XAxis".
                        AxesNameList.Sort();
                    }
                    //此处不必将ZAxis添加到列表中，因为：如果是涉及ZAxis的2d Plot显示，则只能是3d Plot，EO中的单轴Plot的EO只有3Dplot处理ZAxis，由Integrator考虑2D Plot是否显示z轴，因为strip chart也支持z轴，Integrator需要考虑图形类型
                    return;
                // The strip-chart list is always exactly "XAxis" and "YAxis", whatever Y ids the
                // setting holds. A 3D plot adds nothing here.
                case PreparePlotDataStatus.StripDimPlot:
                    AxesNameList.Add("XAxis");
                    AxesNameList.Add("YAxis");
                    return;
                default: break;
            }

        }


        /// <summary>
        /// get or set the id of a 2d plot axis
        /// </summary>
        public string ElementId { get; set; }
        /// <summary>
        /// get axis data info from graph or strip chart part of Odf parser class
        /// </summary>
        /// <param name="ElementId"> which axis get data from</param>
        /// <param name="axisSetting"> returned axis setting type</param>
        public void ReadAxesDataInfos(string ElementId, ref object axisSetting)
        {
            // ElementId is stored before the plot kind is checked, so it updates even when
            // axisSetting is left unchanged.
            this.ElementId = ElementId;
            PreparePlotDataStatus graphstatus = this.HadLoadedData();
            switch (graphstatus)
            {
                case PreparePlotDataStatus.TwoDimPlot:
                    // Names are matched with Contains, and "XAxis" is tested first. Any Y name,
                    // such as "YAxis2", returns the whole 2D YAxisSetting with all axes, not just
                    // the named one. A name that matches nothing leaves axisSetting as passed in.
                    if (ElementId.Contains("XAxis"))
                    {
                        axisSetting = XAxisSettingPack.GraphXAxisSetting;
                        return;
                    }
                    if (ElementId.Contains("YAxis"))
                    {
                        axisSetting = YAxisSettingPack.GraphYAxisSetting;
                        return;
                    }
                    return;
                case PreparePlotDataStatus.StripDimPlot:
                    if (ElementId.Contains("XAxis"))
                    {
                        axisSetting = SCXAxisSettingPack.GraphXAxisSetting;
                        return;
                    }
                    if (ElementId.Contains("YAxis"))
                    {
                        // For a strip chart, only one axis is handed out. The pack must hold an
                        // SCYAxisSetting with at least one id, or axisSetting is left unchanged.
                        if (SCYAxisSettingPack.GraphYAxisSetting != null && SCYAxisSettingPack.GraphYAxisSetting is SCYAxisSetting _scyaxisSetting)
                        {
                            //在读取YPlot对话框时，只会将一个选中的轴信息实给它
                            if (_scyaxisSetting.YAxisId != null && _scyaxisSetting.YAxisId.Length > 0)
                            {
                                // The first index whose IsSelectedSCYAxis flag is true wins. If no
                                // axis is selected, axisSetting is left unchanged. Example: flags
                                // {false, true, true} copy entry 1.
                                for (int i = 0; i < _scyaxisSetting.YAxisId.Length; i++)
                                {
                                    if (_scyaxisSetting.IsSelectedSCYAxis[i])
                                    {
                                        SCYAxisSetting scyAxisSetting = new SCYAxisSetting();
                                        // InitYSettingStru is called with 1 before index 0 of each
                                        // array is written below.
                                        PlotWidgetParser.InitYSettingStru(ref scyAxisSetting, 1);

                                        //Fix this to show as "Process Time" text as it does in HYSYS, not the unit name
                                        scyAxisSetting.YAxisId[0] = -32767;
                                        // Every property is copied from entry i into entry 0
                                        // except the id, which is set to the sentinel.
                                        // SubmitAxesDataSetting later swaps the id back to the
                                        // selected axis's real id.
                                        scyAxisSetting.YDataType[0] = _scyaxisSetting.YDataType[i];
                                        scyAxisSetting.YLabel[0] = _scyaxisSetting.YLabel[i];
                                        scyAxisSetting.YLabelVisible[0] = _scyaxisSetting.YLabelVisible[i];
                                        scyAxisSetting.YUnit[0] = _scyaxisSetting.YUnit[i];

                                        scyAxisSetting.YAnnotatorType[0] = _scyaxisSetting.YAnnotatorType[i];
                                        scyAxisSetting.HighVal[0] = _scyaxisSetting.HighVal[i];
                                        scyAxisSetting.LowVal[0] = _scyaxisSetting.LowVal[i];
                                        scyAxisSetting.IsAutoScaleMax[0] = _scyaxisSetting.IsAutoScaleMax[i];
                                        scyAxisSetting.IsAutoScaleMin[0] = _scyaxisSetting.IsAutoScaleMin[i];
                                        scyAxisSetting.FormatType[0] = _scyaxisSetting.FormatType[i];
                                        scyAxisSetting.IsZeroSign[0] = _scyaxisSetting.IsZeroSign[i];
                                        scyAxisSetting.Whole[0] = _scyaxisSetting.Whole[i];
                                        scyAxisSetting.Decimal[0] = _scyaxisSetting.Decimal[i];
                                        scyAxisSetting.Significant[0] = _scyaxisSetting.Significant[i];
                                        scyAxisSetting.YAliasLabel[0] = _scyaxisSetting.YAliasLabel[i];
                                        scyAxisSetting.NumOfDivision[0] = _scyaxisSetting.NumOfDivision[i];
                                        scyAxisSetting.ShowCurve[0] = _scyaxisSetting.ShowCurve[i];
                                        scyAxisSetting.ShowLiveValue[0] = _scyaxisSetting.ShowLiveValue[i];
                                        scyAxisSetting.IsSelectedSCYAxis[0] = _scyaxisSetting.IsSelectedSCYAxis[i];
                                        // The loop stops after the first copy, so the dialog edits
                                        // a single-axis setting even when several axes are
                                        // selected.
                                        axisSetting = scyAxisSetting;
                                        
                                        break;
                                    }
                                }
                            }
                        }
                        return;
                    }
                    return;
                case PreparePlotDataStatus.ThreeDimPlot:
                    // The 3D branch is the only one that recognises "ZAxis". The X and Y checks
                    // come first, so a name containing both "XAxis" and "ZAxis" returns the X
                    // setting.
                    if (ElementId.Contains("XAxis"))
                    {
                        axisSetting = XAxisSettingPack.GraphXAxisSetting;
                        return;
                    }
                    if (ElementId.Contains("YAxis"))
                    {
                        axisSetting = YAxisSettingPack.GraphYAxisSetting;
                        return;
                    }
                    if (ElementId.Contains("ZAxis"))
                    {
                        axisSetting = ZAxisSettingPack.GraphZAxisSetting;
                        return;
                    }
                    return;
                default: break;
            }

        }


        /// <summary>
        /// submit axis setting info property to graph or strip chart part of Odf parser class when the modify is confirmed in current graph plot
        /// </summary>
        /// <param name="ElementId">which axis setting info to be submitted</param>
        /// <param name="AxisSetting"> setting of the axis</param>
        /// <param name="MinScale">return minscale</param>
        /// <param name="MaxScale">return maxscale</param>
        public void SubmitAxesDataSetting(string ElementId, object AxisSetting, ref double MinScale, ref double MaxScale)
        {
            PreparePlotDataStatus graphstatus = this.HadLoadedData();
            switch (graphstatus)
            {
                case PreparePlotDataStatus.TwoDimPlot:
                    {
                        // Stays 0 when the Y check fails or an X axis is submitted. The read-back
                        // below then looks for an axis with id 0.
                        int index = 0;
                        if (ElementId.Contains("XAxis"))
                        {
                            // The 'as' cast gives null when the object is not an XAxisSetting, and
                            // that null is what reaches the check by ref.
                            XAxisSetting xsetting = AxisSetting as XAxisSetting;

                            if (CheckAndModifySumitXSetting(ref xsetting))
                            {
                                this.Parser.Write("XAxisInf", xsetting);
                                XAxisSettingPack.UpdateData(true);
                                this.NotifyEngineDataChanged();
                            }
                        }
                        else if (ElementId.Contains("YAxis"))
                        {
                            YAxisSetting ysetting = AxisSetting as YAxisSetting;
                            if (CheckAndModifySumitYSetting(ref ysetting))
                            {
                                // The id is taken after the check because the check may rewrite
                                // the setting. It is later used to find the same axis in the
                                // refreshed pack.
                                index = ysetting.YAxisId[0];
                                this.Parser.Write("YAxisInf", ysetting);
                                YAxisSettingPack.UpdateData(true);
                                this.NotifyEngineDataChanged();
                            }
                        }
                        // Update data after changed
                        if (ElementId.Contains("XAxis"))
                        {
                            // The outputs are read back from the pack after the possible write, so
                            // they show the stored values. When the check rejected the edit, they
                            // show the old range.
                            XAxisSetting xsetting = XAxisSettingPack.GraphXAxisSetting;
                            MinScale = xsetting.LowVal;
                            MaxScale = xsetting.HighVal;
                        }
                        else if (ElementId.Contains("YAxis"))
                        {
                            YAxisSetting ysetting = YAxisSettingPack.GraphYAxisSetting;
                            if (ysetting != null && ysetting.YAxisId != null)
                            {
                                // Finds the pack entry whose id equals the submitted one. Example:
                                // submitted id 3, pack ids {1, 3} picks LowVal[1] and HighVal[1].
                                // If no id matches, MinScale and MaxScale keep the caller's
                                // values.
                                for (int i = 0; i < ysetting.YAxisId.Length; i++)
                                {
                                    if (ysetting.YAxisId[i] == index)
                                    {
                                        MinScale = ysetting.LowVal[i];
                                        MaxScale = ysetting.HighVal[i];
                                        break;
                                    }
                                }
                            }

                        }
                        return;
                    }
                case PreparePlotDataStatus.StripDimPlot:
                    {
                        // Same role as index in the 2D branch: the id used to find the edited
                        // strip-chart axis when reading back its range.
                        int index3 = 0;
                        if (ElementId.Contains("XAxis"))
                        {
                            XAxisSetting xsetting = AxisSetting as XAxisSetting;

                            if (CheckAndModifySumitXSetting(ref xsetting))
                            {
                                // The strip-chart time axis is stored under "TimeAxisInf" and
                                // refreshes SCXAxisSettingPack.
                                this.Parser.Write("TimeAxisInf", xsetting);
                                SCXAxisSettingPack.UpdateData(true);
                                this.NotifyEngineDataChanged();
                            }
                        }
                        else if (ElementId.Contains("YAxis"))
                        {
                            YAxisSetting ysetting = AxisSetting as YAxisSetting;
                            // The dialog's setting carries the sentinel id set by
                            // ReadAxesDataInfos. Here index 0 is given the real id of the first
                            // selected axis in the pack, so the write reaches the right axis.
                            if (SCYAxisSettingPack.GraphYAxisSetting != null && SCYAxisSettingPack.GraphYAxisSetting is SCYAxisSetting yaxisSetting)
                            { 
                            //在修改YPlot对话框，将YAxisSetting变量传回时，只会将一个选中的轴信息传回
                                if (yaxisSetting.YAxisId != null && yaxisSetting.YAxisId.Length > 0)
                                {
                                    for (int i = 0; i < yaxisSetting.YAxisId.Length; i++)
                                    {
                                        if (yaxisSetting.IsSelectedSCYAxis[i])
                                        {
                                            ysetting.YAxisId[0] = yaxisSetting.YAxisId[i];
                                            break;
                                        }
                                    }
                                }
                            }
                            //需要通过对话框传回来的YAxisId才能判断是哪一根Yaxis的属性被修改
                            if (ysetting.YAxisId[0] == -32767)
                            {
                                //特殊处理，-32767代表的是默认的单位SCAxisInf是变化的，需要转化成0：strip chart的yaxis和schart.Yaxis.cs中的index一一对应
                                ysetting.YAxisId[0]=0;
                            }
                            // The sentinel is tested again after CheckAndModifySumitYSetting
                            // because that call may change the id. Either way, -32767 is stored
                            // and looked up as 0. Example: selected id -32767 becomes 0 before the
                            // check, and if the check sets it back to -32767 it becomes 0 again.
                            if (CheckAndModifySumitYSetting(ref ysetting))
                            {
                                index3 = ysetting.YAxisId[0];
                                if (index3 == -32767)
                                {
                                    //特殊处理，-32767代表的是默认的单位SCAxisInf是变化的，需要转化成0：strip chart的yaxis和schart.Yaxis.cs中的index一一对应
                                    index3 = 0;
                                    ysetting.YAxisId[0] = 0;
                                }
                                // Strip-chart Y axes are written under "SCAxisInf", one axis per
                                // submit, because only index 0 of the setting is filled from the
                                // dialog.
                                this.Parser.Write("SCAxisInf", ysetting);
                                SCYAxisSettingPack.UpdateData(true);
                                this.NotifyEngineDataChanged();
                            }
                        }

                        //再修改完数据后更新内存中最大值和最小值：Update data after changed
                        if (ElementId.Contains("XAxis"))
                        {
                            // Read from the strip-chart pack, not the 2D XAxisSettingPack, so the
                            // returned range matches what was just written under "TimeAxisInf".
                            XAxisSetting xsetting = SCXAxisSettingPack.GraphXAxisSetting;
                            MinScale = xsetting.LowVal;
                            MaxScale = xsetting.HighVal;
                        }
                        else if (ElementId.Contains("YAxis"))
                        {
                            YAxisSetting ysetting = SCYAxisSettingPack.GraphYAxisSetting;
                            if (ysetting != null && ysetting.YAxisId != null)
                            {
                                for (int i = 0; i < ysetting.YAxisId.Length; i++)
                                {
                                    // index3 is already mapped from the sentinel to 0, so the
                                    // default axis is found under id 0 in the pack.
                                    if (ysetting.YAxisId[i] == index3)
                                    {
                                        MinScale = ysetting.LowVal[i];
                                        MaxScale = ysetting.HighVal[i];
                                        break;
                                    }
                                }
                            }
                            
                        }
                        return;
                    }
                case PreparePlotDataStatus.ThreeDimPlot:
                    {
                        // Same role as index in the 2D branch, for 3D Y axes only. The Z read-back
                        // does not use an id.
                        int index2 = 0;
                        if (ElementId.Contains("XAxis"))
                        {
                            XAxisSetting xsetting = AxisSetting as XAxisSetting;

                            if (CheckAndModifySumitXSetting(ref xsetting))
                            {
                                this.Parser.Write("XAxisInf", xsetting);
                                XAxisSettingPack.UpdateData(true);
                                this.NotifyEngineDataChanged();
                            }
                        }
                        else if (ElementId.Contains("YAxis"))
                        {
                            YAxisSetting ysetting = AxisSetting as YAxisSetting;
                            if (CheckAndModifySumitYSetting(ref ysetting))
                            {
                                index2 = ysetting.YAxisId[0];
                                this.Parser.Write("YAxisInf", ysetting);
                                YAxisSettingPack.UpdateData(true);
                                this.NotifyEngineDataChanged();
                            }
                        }
                        else if (ElementId.Contains("ZAxis"))
                        {
                            ZAxisSetting zsetting = AxisSetting as ZAxisSetting;
                            if (CheckAndModifySumitZSetting(ref zsetting))
                            {
                                // index1 is assigned but not used afterwards. The Z read-back
                                // always takes entry 0.
                                int index1 = zsetting.ZAxisId[0];
                                this.Parser.Write("ZAxisInf", zsetting);
                                ZAxisSettingPack.UpdateData(true);
                                this.NotifyEngineDataChanged();
                            }
                        }
                        // Update data after changed
                        if (ElementId.Contains("XAxis"))
                        {
                            XAxisSetting xsetting = XAxisSettingPack.GraphXAxisSetting;
                            MinScale = xsetting.LowVal;
                            MaxScale = xsetting.HighVal;
                        }
                        else if (ElementId.Contains("YAxis"))
                        {
                            YAxisSetting ysetting = YAxisSettingPack.GraphYAxisSetting;
                            if (ysetting != null && ysetting.YAxisId != null)
                            {
                                for (int i = 0; i < ysetting.YAxisId.Length; i++)
                                {
                                    if (ysetting.YAxisId[i] == index2)
                                    {
                                        MinScale = ysetting.LowVal[i];
                                        MaxScale = ysetting.HighVal[i];
                                        break;
                                    }
                                }
                            }
                            
                        }
                        else if (ElementId.Contains("ZAxis"))
                        {
                            ZAxisSetting zsetting = ZAxisSettingPack.GraphZAxisSetting;
                            // MinScale and MaxScale come from entry 0 of the Z setting whichever Z
                            // id was submitted.
                            MinScale = zsetting.LowVal[0];
                            MaxScale = zsetting.HighVal[0];
                        }
                        return;
                    }
                default: break;
            }
        }


        /// <summary>
        /// get data series source string from graph or strip chart part of Odf parser class
        /// </summary>
        /// <param name="datasourceList"> source string"</param>
        public void ReadDataSeriesSourceItems(List<string> datasourceList)
        {
            // Legend labels are appended in list order to the caller's list, which is not cleared
            // first. A missing list or a plot that is not ready adds nothing.
            PreparePlotDataStatus graphstatus = this.HadLoadedData();
            switch (graphstatus)
            {
                case PreparePlotDataStatus.TwoDimPlot:
                    {
                        List<DataSeriesSetting> datalist = DataSeriesSettingListPack.DataSeriesSettingList;
                        if (datalist == null)
                            return;
                        foreach (var e in datalist)
                        {
                            datasourceList.Add(e.LegendLabel);
                        }

                        return;
                    }
                case PreparePlotDataStatus.StripDimPlot:
                    {
                        List<SCDataPlotConnected> scdatalist = SCDataSeriesSettingListPack.SCDataSeriesSettingList;
                        if (scdatalist == null)
                            return;

                        foreach (var e in scdatalist)
                        {
                            // Strip-chart entries wrap the series, so the label comes from
                            // SeriesData rather than the entry itself.
                            datasourceList.Add(e.SeriesData.LegendLabel);
                        }

                        return;
                    }
                case PreparePlotDataStatus.ThreeDimPlot:
                    {
                        List<DataSeriesSetting> datalist = DataSeriesSettingListPack.DataSeriesSettingList;
                        if (datalist == null)
                            return;
                        foreach (var e in datalist)
                        {
                            datasourceList.Add(e.LegendLabel);
                        }

                        return;
                    }
                default: break;
            }
        }


        /// <summary>
        /// if enabled to edit the style of a dataseries of current 2D graph
        /// 如果不是switch某个值，默认的，设置为true表示可以修改该序列的style 2d 对话框（FMVDataPlotWindow.cs）的LineStyleEditEnabled变量为默认值ture
        /// 如果是switch某种状态且返回false，表示该序列的style 2d 对话框（FMVDataPlotWindow.cs）的LineStyleEditEnabled变量为false，不可以修改其style
        /// </summary>
        /// <param name="Index"> Selected serier index</param>
        public bool IsLineStyleEditEnabled(int Index)
        {
            // Goes through ReadDataSeriesInfos, so on a strip chart this check also changes
            // SymbolStyle and calls SelectCurve3 for the matched series.
            DataSeriesSetting dataSeriesSetting = null;
            ReadDataSeriesInfos(Index, ref dataSeriesSetting);
            if (dataSeriesSetting != null)
            {
                return dataSeriesSetting.EnableLineStyleEdit;
            }

            // When no series has that Index, or the plot kind has no series list, line-style
            // editing defaults to enabled.
            return true;
        }


        /// <summary>
        ///  /// get data series info from graph or strip chart part of Odf parser class
        /// </summary>
        /// <param name="Index">index of data series</param>
        /// <param name="setting">Returned data series setting prop [reference]</param>
        public void ReadDataSeriesInfos(int Index, ref DataSeriesSetting setting)
        {
            PreparePlotDataStatus graphstatus = this.HadLoadedData();
            switch (graphstatus)
            {
                case PreparePlotDataStatus.TwoDimPlot:
                    {

                        List<DataSeriesSetting> datalist = DataSeriesSettingListPack.DataSeriesSettingList;
                        if (datalist == null)
                            return;
                        for (int i = 0; i < datalist.Count; i++)
                        {
                            // Matches on the series' own Index property, not on its position in
                            // the list, and stops at the first match. With no match, setting keeps
                            // the caller's value.
                            if (datalist[i].Index == Index)//存在的index与valueindex无关
                            {
                                setting = datalist[i];
                                break;
                            }
                        }

                        return;
                    }
                case PreparePlotDataStatus.StripDimPlot:
                    {

                        List<SCDataPlotConnected> scdatalist = SCDataSeriesSettingListPack.SCDataSeriesSettingList;
                        if (scdatalist == null)
                            return;
                        for (int i = 0; i < scdatalist.Count; i++)
                        {
                            if (scdatalist[i].SeriesData.Index == Index)//存在的index与valueindex无关
                            {
                                setting = scdatalist[i].SeriesData;
                                // SymbolStyle is forced to "Square" for the dialog.
                                // SubmitSeriesData sets it to "NoSymbol" before writing the series
                                // back.
                                setting.SymbolStyle= "Square";
                                // Reading a strip-chart series also calls SelectCurve3 with its
                                // legend label, so this read has a side effect the 2D and 3D
                                // branches lack.
                                SelectCurve3(setting.LegendLabel);
                                break;
                            }
                        }

                        return;
                    }
                case PreparePlotDataStatus.ThreeDimPlot:
                    {
                        List<DataSeriesSetting> datalist = DataSeriesSettingListPack.DataSeriesSettingList;
                        if (datalist == null)
                            return;
                        for (int i = 0; i < datalist.Count; i++)
                        {
                            if (datalist[i].Index == Index)
                            {
                                setting = datalist[i];
                                break;
                            }
                        }

                        return;
                    }
                default: break;
            }
        }


        /// <summary>
        /// submit series data info to graph or strip chart part of Odf parser class when the modify is confirmed in current graph plot
        /// </summary>
        /// <param name="datasource"> data source of current serie</param>
        /// <param name="setting">data series setting prop</param>
        public void SubmitSeriesData(string datasource, DataSeriesSetting setting)
        {
            PreparePlotDataStatus graphstatus = this.HadLoadedData();
            switch (graphstatus)
            {
                case PreparePlotDataStatus.TwoDimPlot:
                    {
                        // Only the edited series is written, wrapped in a one-element list under
                        // "DataSeriesList". The check may change the setting by ref before it is
                        // added.
                        List<DataSeriesSetting> datalist = new List<DataSeriesSetting>();
                        if (!CheckAndModifySumitDataSeris(ref setting))//valueindex没用
                        {
                            return;
                        }
                        datalist.Add(setting);
                        this.Parser.Write("DataSeriesList", datalist);
                        DataSeriesSettingListPack.UpdateData(true);
                        this.NotifyEngineDataChanged();
                        return;
                    }
                case PreparePlotDataStatus.StripDimPlot:
                    {
                        //为了操作与2D Plot统一，设置showsymbol时用显示符串“square”，与后台的“Square”不一致，需要手动转化add 20201119
                        setting.SymbolStyle = "NoSymbol";
                        // The strip-chart list is parsed fresh from the parser rather than taken
                        // from the pack, and SymbolStyle has already been set to "NoSymbol" at
                        // this point.
                        List<SCDataPlotConnected> originalscdatalist = this.Parser.Parse("SCPlotData", null) as List<SCDataPlotConnected>;
                        int sciindex = 0;
                        if (originalscdatalist != null && originalscdatalist.Count > 0)//存在的index与valueindex无关
                        {
                            // Linear search by series Index. Example: entries with Index {4, 7}
                            // and setting.Index 7 stop at sciindex 1. If nothing matches, sciindex
                            // ends equal to Count.
                            for (; sciindex < originalscdatalist.Count; sciindex++)
                            {
                                if (originalscdatalist[sciindex].SeriesData.Index == setting.Index)
                                {
                                    break;
                                }
                            }
                        }
                        // A series that is missing from the parsed list is dropped before
                        // validation, so nothing is written and the engine is not notified.
                        if (originalscdatalist == null || sciindex == originalscdatalist.Count)//不存在
                        {
                            return;
                        }

                        List<SCDataPlotConnected> scdatalist = new List<SCDataPlotConnected>();
                        if (!CheckAndModifySumitSCDataSeris(ref setting))//valueindex没用
                        {
                            return;
                        }
                        // All connection properties are copied from the matching entry and only
                        // SeriesData is replaced. The write therefore changes the series' style
                        // without touching its logging or time settings.
                        SCDataPlotConnected actuallydatalist = new SCDataPlotConnected()
                        {
                            DataUnit = originalscdatalist[sciindex].DataUnit,
                            DisplayLabel = originalscdatalist[sciindex].DisplayLabel,
                            EndTime = originalscdatalist[sciindex].EndTime,
                            IsShow = originalscdatalist[sciindex].IsShow,
                            IsTraking = originalscdatalist[sciindex].IsTraking,
                            LoggerSize = originalscdatalist[sciindex].LoggerSize,
                            NumberofDataPoints = originalscdatalist[sciindex].NumberofDataPoints,
                            ObjectVariableName = originalscdatalist[sciindex].ObjectVariableName,
                            OffsetValue = originalscdatalist[sciindex].OffsetValue,
                            SampleInterval = originalscdatalist[sciindex].SampleInterval,
                            StartTime = originalscdatalist[sciindex].StartTime,
                            TextColour = originalscdatalist[sciindex].TextColour,
                            TextScale = originalscdatalist[sciindex].TextScale,
                            TextStyle = originalscdatalist[sciindex].TextStyle,
                            TimeUnit = originalscdatalist[sciindex].TimeUnit,
                            VariableType = originalscdatalist[sciindex].VariableType,
                            SeriesData = setting
                        };
                        scdatalist.Add(actuallydatalist);
                        // Like the 2D path, only the one edited entry is written under
                        // "SCPlotData", then the strip-chart series pack is refreshed.
                        this.Parser.Write("SCPlotData", scdatalist);
                        SCDataSeriesSettingListPack.UpdateData(true);
                        this.NotifyEngineDataChanged();
                        return;
                    }
                case PreparePlotDataStatus.ThreeDimPlot:
                    {
                        List<DataSeriesSetting> datalist = new List<DataSeriesSetting>();
                        if (!CheckAndModifySumitDataSeris(ref setting))//valueindex没用
                        {
                            return;
                        }
                        datalist.Add(setting);
                        this.Parser.Write("DataSeriesList", datalist);
                        DataSeriesSettingListPack.UpdateData(true);
                        this.NotifyEngineDataChanged();
                        return;
                    }
                default: break;
            }
        }


        /// <summary>
        /// Pop or dock a grahp for annotations drawing/changing
        /// </summary>
        public void AddText()
        {
            // Entering text mode needs GraphAnnotationBasedCanvas. Without it, or for a 3D plot or
            // a plot that is not ready, the call does nothing.
            PreparePlotDataStatus graphstatus = this.HadLoadedData();
            switch (graphstatus)
            {
                case PreparePlotDataStatus.TwoDimPlot:
                    if(this.GraphAnnotationBasedCanvas != null)
                    {
                        this.LaunchTwoDimAddTextMode();
                    }
                    return;
                case PreparePlotDataStatus.StripDimPlot:
                    if (this.GraphAnnotationBasedCanvas != null)
                    {
                        this.LaunchStripChartAddTextMode();
                    }
                    return;
                case PreparePlotDataStatus.NotReady:
                    return;
                default: break;
            }
        }
        #endregion
        #endregion

        #region Old Design

        #region Private Methods-Graph Layout

        private void SetPlotCtrlMouseEvent(bool stripchart = true)
        {
            // Each event is detached before it is attached, so repeated calls leave exactly one
            // subscription. Removing a handler that is not attached does nothing in .NET.
            this.myPlotControl.MouseDoubleClick -= new System.Windows.Input.MouseButtonEventHandler(myPlotControl_MouseDoubleClick);
            this.myPlotControl.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(myPlotControl_MouseDoubleClick);

            // Strip charts get the SizeChanged handler that runs ReRenderSCGraphLayout, plus the
            // context-menu handlers; other plots get only myPlotControl_SizeChanged2. Switching
            // modes does not detach the other mode's SizeChanged handler.
            if (stripchart)
            {
                this.myPlotControl.SizeChanged -= new System.Windows.SizeChangedEventHandler(myPlotControl_SizeChanged);
                this.myPlotControl.SizeChanged += new System.Windows.SizeChangedEventHandler(myPlotControl_SizeChanged);

                this.myPlotControl.ContextMenuOpening -= new System.Windows.Controls.ContextMenuEventHandler(myPlotControl_ContextMenuOpening);
                this.myPlotControl.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(myPlotControl_ContextMenuOpening);

                this.myPlotControl.ContextMenuClosing -= new System.Windows.Controls.ContextMenuEventHandler(myPlotControl_ContextMenuClosing);
                this.myPlotControl.ContextMenuClosing += new System.Windows.Controls.ContextMenuEventHandler(myPlotControl_ContextMenuClosing);
                return;
            }

            this.myPlotControl.SizeChanged -= new System.Windows.SizeChangedEventHandler(myPlotControl_SizeChanged2);
            this.myPlotControl.SizeChanged += new System.Windows.SizeChangedEventHandler(myPlotControl_SizeChanged2);
        }

        /// <summary>
        /// 重新设计Begin-End Box,Title/scooter及RT Bar的大小
        /// </summary>
        private void ReRenderSCGraphLayout(PlotWidgetFreshTypes type)
        {
            // A visible real-time bar first narrows the frame area. AdjustFrameAreaWidth receives
            // 1 minus the bar's widest text, for example 0.85 when CalcMaxTextWidth returns 0.15.
            if (this.RTBarVisual != null && this.RTBarVisual.Visibility == Visibility.Visible)
            {
                this.AdjustFrameAreaWidth(1 - this.RTBarVisual.CalcMaxTextWidth());
            }
            // The plot area is measured after the width change so the overlays below follow the
            // narrowed frame. The rectangle may be null, and each adjust method receives it as is.
            var rcPlotArea = this.CalcGraphArea();
            this.AdjustBackColorVisul(rcPlotArea);
            this.AdjustRTBarVisul(rcPlotArea);
            this.AdjustSeriesLineDragWith();
            this.AdjustScootorDragWidth();
        }

        private void ReRenderGraphLayout()
        {
            // The 2D layout only moves the background rectangle and annotation view port and
            // refreshes text underlines. It has no real-time bar or drag widths.
            var rcPlotArea = this.CalcGraphArea();
            this.AdjustBackColorVisul(rcPlotArea);
            this.AdjustTextUnderLine();
        }

        #endregion


        private void myPlotControl_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Without a parent, the menu opens without pausing anything.
            if (this._parent != null)
            {
                this._parent.SendMessage("PauseIntegrator");//Note: 所有的自定义的对strip chart画图区域的操作都必须在pause后
            }

        }

        private void myPlotControl_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {

        }

        private void myPlotControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Layout is skipped until the parser holds non-empty XML and a graph exists, since
            // CalcGraphArea reads this.graph.Axes.
            if (Parser == null || Parser.XmlString == null || Parser.XmlString == ""||this.graph == null)
            { return; }

            this.ReRenderSCGraphLayout(PlotWidgetFreshTypes.YAxisData);
        }

        private void myPlotControl_SizeChanged2(object sender, SizeChangedEventArgs e)
        {
            // Same guard as the strip-chart handler, followed by the lighter 2D layout.
            if (Parser == null || Parser.XmlString == null || Parser.XmlString == ""||this.graph == null)
            { return; }

            this.ReRenderGraphLayout();
        }

        private void myPlotControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the routed event handled stops the double-click from reaching handlers
            // further up the element tree.
            e.Handled = true;
        }

        #region 2D graph layout
        private void AddCustomBackColorVisual(Rect? rc, Brush fill, Color clr)
        {
            // Without a plot rectangle, neither the background nor the annotation view port is
            // added.
            if (!rc.HasValue)
                return;

            // The frame's own background is made transparent so the added rectangle alone shows
            // the chosen fill.
            PlotFrameVisual pFVisual = this.myPlotControl.Plot.SelectedFrame.Renderer.Visual as PlotFrameVisual;
            pFVisual.Background = System.Windows.Media.Brushes.Transparent;
            // The previous background rectangle is removed before a new one is added, so each call
            // leaves a single GraphArea in the frame.
            pFVisual.RemoveChild(this.GraphArea);
            this.GraphArea = pFVisual.AddRectangle(new PlotPen(clr) { Fill = fill, StrokeThickness= 2.0,StrokeColour = clr}, rc.Value);
            // A Z-index of -2 draws the rectangle behind frame children that keep the default
            // Z-index of 0.
            Panel.SetZIndex(this.GraphArea, -2);

            // The annotation view port is set up against the same rectangle and frame visual as
            // the background.
            AddCustomGraphAnnotationViewPort(rc, pFVisual);
        }

        #endregion

        #region PRIVATE APIs for adjusting element visuals when graph plot window is docked

        private Rect? CalcGraphArea(double woff = 0.0, double hoff = 0.0)
        {
            // Returns null until the axes have been rendered and report a valid PlotArea, so
            // callers must allow for a missing rectangle.
            if (this.graph.Axes == null || this.graph.Axes.Renderer.Visual == null)
                return null;

            AxesVisual axesVisual = this.graph.Axes.Renderer.Visual as AxesVisual;
            if (axesVisual == null || IsInValideRect(axesVisual.PlotArea))
                return null;

            PlotCanvasBase pFCvsBase = axesVisual.Parent as PlotCanvasBase;
            PlotCanvasBase plotBase = this.graph.Renderer.Visual as PlotCanvasBase;

            if (pFCvsBase == null || plotBase == null)
                return null;

            // PlotArea is relative to the axes visual, so it is shifted into frame coordinates.
            Rect rcPlot = axesVisual.PlotArea;
            Point pos = rcPlot.Location;

            // X uses the plot visual's Canvas.Left and Y uses the axes parent's Canvas.Top.
            // Example: PlotArea at (40, 10), left 5 and top 20 give (45, 30). An unset Canvas.Left
            // or Canvas.Top reads as NaN in WPF.
            rcPlot.X = pos.X + Canvas.GetLeft(plotBase);
            rcPlot.Y = pos.Y + Canvas.GetTop(pFCvsBase);
            return rcPlot;
        }

        private void AdjustBackColorVisul(Rect? rc)
        {
            if (!rc.HasValue)
                return;

            // GraphArea exists only after AddCustomBackColorVisual has run. Before that, only the
            // annotation view port is moved.
            if (this.GraphArea != null)
            {
                this.GraphArea.Width = rc.Value.Width;
                this.GraphArea.Height = rc.Value.Height;
                Canvas.SetLeft(this.GraphArea, rc.Value.X);
                Canvas.SetTop(this.GraphArea, rc.Value.Y);
            }

            AdjustGraphAnnotationViewPort(rc);
        }

        #endregion
        #endregion
    }
}
