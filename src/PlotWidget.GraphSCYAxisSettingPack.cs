/*
 * Applies per-axis Y settings for a graph with several Y axes, where each data series is tied to a
 * Y axis id through its SCDataPlotConnected tag. DoSetProperty runs four passes over the series in
 * a fixed order. The first sets data type, label format and grid spacing. The second sets manual
 * value ranges. The third sets curve and live-value visibility. The last selects the curve of the
 * first selected axis. Each pass matches a series to its settings by finding the index whose
 * YAxisId equals the series' axis id. It then reads the parallel setting arrays at that index.
 */
namespace Odf2Xaml
{
    using AspenTech.Visualisation.Controls.Plot;

    public class GraphSCYAxisSettingPack : GraphYAxisSettingPack
    {
        private const int tmpMultiYAxesApproxNumverOfInterval = 5;

        public GraphSCYAxisSettingPack(PlotWidget userctl) : base(userctl)
        {
        }

        /// <summary>
        /// Every pass reads the same setting through GraphYAxisSetting, and each returns early when
        /// the graph has no series collection.
        /// </summary>
        public override bool DoSetProperty()
        {
            if (this.GraphYAxisSetting != null)
            {
                this.SetSCMultiYAxisInfos(this.GraphYAxisSetting);
                this.SetSCYAxesScaleRange();
                this.SetSCYAxesCurvesAndLiveValuesVisibility(this.GraphYAxisSetting);
                this.SetSelectedYAxis(this.GraphYAxisSetting);
            }
            return true;
        }

        /// <summary>
        /// Series are visited in collection order. For each series, the first matching axis index
        /// decides the outcome. If that axis is not flagged as selected, the search moves on to the
        /// next series. The first series whose axis is selected has its curve selected by display
        /// label, and the method returns, so at most one curve is selected.
        /// </summary>
        private void SetSelectedYAxis(YAxisSetting setting)
        {
            if (base.graph.DataSeriesCollection == null)
            {
                return;
            }
            SCYAxisSetting scsetting = setting as SCYAxisSetting;
            if (scsetting == null)
            {
                return;
            }
            if ((scsetting.YAxisId == null) || (scsetting.YAxisId.Length == 0))
            {
                return;
            }
            for (int i = 0; i < base.graph.DataSeriesCollection.Count; i++)
            {
                for (int j = 0; j < scsetting.YAxisId.Length; j++)
                {
                    if (scsetting.YAxisId[j] == (base.graph.DataSeriesCollection[i].Tag as SCDataPlotConnected).SeriesData.YAxisId)
                    {
                        if (!scsetting.IsSelectedSCYAxis[j])
                        {
                            break;
                        }
                        base.userctl.SelectCurve2((base.graph.DataSeriesCollection[i].Tag as SCDataPlotConnected).DisplayLabel, false, false, false);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// ShowCurve and ShowLiveValue are indexed in step with YAxisId. A hidden curve leaves its
        /// live values untouched, because the loop breaks right after HiddenCurve. For a shown
        /// curve, live values are shown or hidden only when RTBarVisual exists.
        /// </summary>
        private void SetSCYAxesCurvesAndLiveValuesVisibility(YAxisSetting setting)
        {
            if (base.graph.DataSeriesCollection == null)
            {
                return;
            }
            SCYAxisSetting scsetting = setting as SCYAxisSetting;
            if (scsetting == null)
            {
                return;
            }
            if ((scsetting.YAxisId == null) || (scsetting.YAxisId.Length == 0))
            {
                return;
            }
            for (int i = 0; i < base.graph.DataSeriesCollection.Count; i++)
            {
                for (int j = 0; j < scsetting.YAxisId.Length; j++)
                {
                    if (scsetting.YAxisId[j] == (base.graph.DataSeriesCollection[i].Tag as SCDataPlotConnected).SeriesData.YAxisId)
                    {
                        IDataSeries sampleSeries = base.graph.DataSeriesCollection[i];
                        bool showCurve = scsetting.ShowCurve[j];
                        bool showLiveValue = scsetting.ShowLiveValue[j];
                        if (sampleSeries == null)
                        {
                            break;
                        }
                        if (showCurve)
                        {
                            base.userctl.DisplayCurve(sampleSeries);
                        }
                        else
                        {
                            base.userctl.HiddenCurve(sampleSeries);
                            break;
                        }
                        if (showLiveValue)
                        {
                            if (base.userctl.RTBarVisual == null)
                            {
                                break;
                            }
                            base.userctl.DisplayLiveValues(sampleSeries);
                            break;
                        }
                        if (base.userctl.RTBarVisual == null)
                        {
                            break;
                        }
                        base.userctl.HiddenLiveValues(sampleSeries);
                        break;
                    }
                }
            }
        }

        protected override string ParseId
        {
            get
            {
                return "SCAxisInf";
            }
        }

        /// <summary>
        /// For each series that has its own sub-axis, this finds the matching axis index z and
        /// looks up the series' AxesSetting in the custom multi-axis map. It turns off auto
        /// scaling, so the !IsAutoScale test below always passes. It then sets the range from
        /// HighVal[z] and LowVal[z] when both arrays reach index z. Example: YAxisId {3, 7},
        /// HighVal {100, 50} and LowVal {0, -50} give a series on axis 7 the range -50 to 50.
        /// </summary>
        public void SetSCYAxesScaleRange()
        {
            if (base.graph.DataSeriesCollection == null)
            {
                return;
            }
            if (((this.GraphYAxisSetting == null) || (this.GraphYAxisSetting.YAxisId == null)) || (this.GraphYAxisSetting.YAxisId.Length == 0))
            {
                return;
            }
            IMultiGraphAxis axis = base.graph.Axes.GetAxis(PlotAxisID.YAxis) as IMultiGraphAxis;
            if (axis == null)
            {
                return;
            }
            for (int i = 0; i < base.graph.DataSeriesCollection.Count; i++)
            {
                if (axis.GetAxis(base.graph.DataSeriesCollection[i]) != null)
                {
                    for (int z = 0; z < this.GraphYAxisSetting.YAxisId.Length; z++)
                    {
                        if (this.GraphYAxisSetting.YAxisId[z] == (base.graph.DataSeriesCollection[i].Tag as SCDataPlotConnected).SeriesData.YAxisId)
                        {
                            AxesSetting setting;
                            if (!base.userctl.myCustomMultiYAxis.CustomRenderableAxes.TryGetValue(base.graph.DataSeriesCollection[i], out setting))
                            {
                                break;
                            }
                            AxesSetting axisSetting = setting;
                            axisSetting.IsAutoScale = false;
                            if (((!axisSetting.IsAutoScale && (this.GraphYAxisSetting.HighVal != null)) && ((this.GraphYAxisSetting.HighVal.Length > z) && (this.GraphYAxisSetting.LowVal != null))) && (this.GraphYAxisSetting.LowVal.Length > z))
                            {
                                axisSetting.DataRange.Maximum = new RRangeValue {
                                    Value = this.GraphYAxisSetting.HighVal[z],
                                    Valid = true
                                };
                                axisSetting.DataRange.Minimum = new RRangeValue {
                                    Value = this.GraphYAxisSetting.LowVal[z],
                                    Valid = true
                                };
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The interval count comes from the first axis that is flagged selected and has a positive
        /// NumOfDivision, and defaults to 5. Example: IsSelectedSCYAxis {true, true} with
        /// NumOfDivision {0, 6} gives 6. One count is then applied to every matched series' grid
        /// callback.
        /// </summary>
        public void SetSCMultiYAxisInfos(YAxisSetting ysetting)
        {
            if (base.graph.DataSeriesCollection == null)
            {
                return;
            }
            if (ysetting == null)
            {
                return;
            }
            if ((ysetting.YAxisId == null) || (ysetting.YAxisId.Length == 0))
            {
                return;
            }
            IMultiGraphAxis innerAxis = base.graph.Axes.GetAxis(PlotAxisID.YAxis) as IMultiGraphAxis;
            if (innerAxis == null)
            {
                return;
            }
            int approxNumOfInterval = 5;
            SCYAxisSetting scsetting = ysetting as SCYAxisSetting;
            if (scsetting != null)
            {
                // IsSelectedSCYAxis and NumOfDivision are indexed with YAxisId's length, so they
                // are expected to be at least as long as YAxisId.
                for (int j = 0; j < ysetting.YAxisId.Length; j++)
                {
                    if (scsetting.IsSelectedSCYAxis[j] && (scsetting.NumOfDivision[j] > 0))
                    {
                        approxNumOfInterval = scsetting.NumOfDivision[j];
                        break;
                    }
                }
            }
            for (int i = 0; i < base.graph.DataSeriesCollection.Count; i++)
            {
                IGraphAxis axis = innerAxis.GetAxis(base.graph.DataSeriesCollection[i]);
                if (axis != null)
                {
                    for (int k = 0; k < ysetting.YAxisId.Length; k++)
                    {
                        if (ysetting.YAxisId[k] == (base.graph.DataSeriesCollection[i].Tag as SCDataPlotConnected).SeriesData.YAxisId)
                        {
                            AxesSetting setting3;
                            this.SetSCYAxisInfos(ysetting, ref axis, k);
                            if (!base.userctl.myCustomMultiYAxis.CustomRenderableAxes.TryGetValue(base.graph.DataSeriesCollection[i], out setting3))
                            {
                                break;
                            }
                            AxesSetting setting4 = setting3;
                            if (setting4 == null)
                            {
                                break;
                            }
                            // A callback of another type, or none, is replaced by a new
                            // strip-chart grid map with at least 4 steps. An existing map only has
                            // its interval count updated.
                            if (!(setting4.gridcallback is StripChartYAxisGridMap))
                            {
                                setting4.gridcallback = new StripChartYAxisGridMap {
                                    MinSteps = 4,
                                    ApproxNumOfInterval = approxNumOfInterval
                                };
                                break;
                            }
                            (setting4.gridcallback as StripChartYAxisGridMap).ApproxNumOfInterval = approxNumOfInterval;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changes the axis data type only when the setting has an entry at this index and it
        /// differs from the current type, then applies the label format for the same index.
        /// </summary>
        private void SetSCYAxisInfos(YAxisSetting ysetting, ref IGraphAxis Y, int index)
        {
            int num = index;
            if (((ysetting.YDataType != null) && (ysetting.YDataType.Length > num)) && (Y.DataType != ysetting.YDataType[num]))
            {
                Y.DataType = ysetting.YDataType[num];
            }
            this.SetYAxisLabelFormat(ysetting, ref Y, num);
        }

        protected override void DoPlotRefresh()
        {
            base.userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
        }
    }
}
