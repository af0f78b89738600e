/*
 * Applies parsed Z-axis settings to the graph's Z axis: title, linear or logarithmic annotator,
 * data type, numeric label format and a manual value range. The settings arrays are indexed by a
 * single position chosen from the first ZAxisId, and both passes require a parsed Y setting with
 * at least one Y axis id. DoSetProperty applies the axis details first and the range second. The
 * range step reads the annotator that the first step may just have replaced, so the order matters
 * for logarithmic axes. GraphZAxisSetting caches the parsed setting until the parser reports a
 * change.
 */
namespace Odf2Xaml
{
    using AspenTech.Visualisation.Controls.Plot;
    using System;

    public class GraphZAxisSettingPack : PlotPropPack
    {
        private ZAxisSetting _GraphZAxisSetting;

        public GraphZAxisSettingPack(PlotWidget userctl) : base(userctl)
        {
        }

        /// <summary>
        /// Returns true only for a logarithmic annotator and outputs the low value to use;
        /// otherwise it returns false and the caller uses the raw low value. A non-positive low
        /// with a positive high is replaced by a positive minimum computed for the first Y axis id.
        /// Example: low 0 and high 1000 are replaced; low -5 and high -1 are kept.
        /// </summary>
        private bool CheckLogarithmicAxisScaleRange(IGraphAxis axis, int z, out double newLowVal)
        {
            newLowVal = 0.0;
            if (axis.AxisAnnotator is LogarithmicAxisAnnotator)
            {
                newLowVal = this.GraphZAxisSetting.LowVal[z];
                if (!(this.GraphZAxisSetting.HighVal[z] <= 0.0) && (this.GraphZAxisSetting.LowVal[z] <= 0.0))
                {
                    newLowVal = base.userctl.GetPositiveZScaleMinForLogAxis(base.userctl.YAxisSettingPack.GraphYAxisSetting.YAxisId[0], this.GraphZAxisSetting.LowVal[z], this.GraphZAxisSetting.HighVal[z]);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses index 0 when the first ZAxisId equals -32767, and index 1 otherwise. Scaling is
        /// switched to manual before the arrays are checked, so the axis becomes manual even when
        /// no range is set.
        /// </summary>
        public void SetZAxesScaleRange()
        {
            if (((this.GraphZAxisSetting != null) && (this.GraphZAxisSetting.ZAxisId != null)) && (this.GraphZAxisSetting.ZAxisId.Length != 0))
            {
                IGraphAxis axis = base.graph.Axes.GetAxis(PlotAxisID.ZAxis);
                int z = (this.GraphZAxisSetting.ZAxisId[0] == -32767) ? 0 : 1;
                if ((base.userctl.YAxisSettingPack.GraphYAxisSetting != null) && (base.userctl.YAxisSettingPack.GraphYAxisSetting.YAxisId.Length != 0))
                {
                    axis.Scaling = PlotAxisScaling.Manual;
                    double newLowVal = 0.0;
                    if (((this.GraphZAxisSetting.LowVal != null) && (this.GraphZAxisSetting.HighVal != null)) && ((this.GraphZAxisSetting.HighVal.Length > z) && (this.GraphZAxisSetting.LowVal.Length > z)))
                    {
                        bool bNewLowVal = this.CheckLogarithmicAxisScaleRange(axis, z, out newLowVal);
                        if (bNewLowVal)
                        {
                            PlotPropPack.SetAxisDataRange(axis, newLowVal, this.GraphZAxisSetting.HighVal[z]);
                        }
                        else
                        {
                            PlotPropPack.SetAxisDataRange(axis, this.GraphZAxisSetting.LowVal[z], this.GraphZAxisSetting.HighVal[z]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when axis formatting is enabled and the setting marks this index as numeric.
        /// It reuses the axis' existing AxisLableCustom or starts a new one with "0.0 fixed" and no
        /// zero sign. The callback is assigned, and the annotator replaced, only if the format or
        /// zero-sign flag actually changed. So a new callback whose computed format equals those
        /// defaults is not attached.
        /// </summary>
        private void SetZAxisLabelFormat(ZAxisSetting zsetting, ref IGraphAxis Z, int z)
        {
            if ((base.userctl.NeedFormatAxes && (zsetting.FormatType != null)) && ((zsetting.FormatType.Length > z) && ((zsetting.ZDataType != null) && ((zsetting.ZDataType.Length > z) && (zsetting.ZDataType[z] == PlotAxisDataType.Numeric)))))
            {
                string str;
                bool bresetlabel = false;
                AxisLableCustom axisLabelCallback = null;
                if (Z.LabelCallback is AxisLableCustom)
                {
                    axisLabelCallback = Z.LabelCallback as AxisLableCustom;
                }
                else
                {
                    axisLabelCallback = new AxisLableCustom {
                        numericalformatType = "0.0 fixed",
                        IsDspZeroSign = false
                    };
                }
                // Fixed decimal formats are built from the whole and decimal digit counts. Every
                // other format type is built from the significant-digit count together with that
                // type.
                if (zsetting.FormatType[z] == FormtAxes.FixedDecimalPoint)
                {
                    if (((zsetting.IsZeroSign != null) && (zsetting.IsZeroSign.Length > z)) && (((zsetting.Whole != null) && (zsetting.Whole.Length > z)) && ((zsetting.Decimal != null) && (zsetting.Decimal.Length > z))))
                    {
                        str = MakeFixedAxisFormatDesc(zsetting.Whole[z], zsetting.Decimal[z]);
                        if (axisLabelCallback.numericalformatType != str)
                        {
                            axisLabelCallback.numericalformatType = str;
                            bresetlabel = true;
                        }
                        if (axisLabelCallback.IsDspZeroSign != zsetting.IsZeroSign[z])
                        {
                            axisLabelCallback.IsDspZeroSign = zsetting.IsZeroSign[z];
                            bresetlabel = true;
                        }
                    }
                }
                else if ((zsetting.Significant != null) && (zsetting.Significant.Length > z))
                {
                    str = MakeSignificantFormatDesc(zsetting.Significant[z], zsetting.FormatType[z]);
                    if (axisLabelCallback.numericalformatType != str)
                    {
                        axisLabelCallback.numericalformatType = str;
                        bresetlabel = true;
                    }
                }
                if (bresetlabel)
                {
                    axisLabelCallback.datatype = PlotAxisDataType.Numeric;
                    Z.LabelCallback = axisLabelCallback;
                    // The annotator is always replaced with a new instance here, logarithmic only
                    // when the setting says "Logarithmic", and the axis is set to numeric to match
                    // the numeric label callback.
                    if ((zsetting.ZAnnotatorType != null) && (zsetting.ZAnnotatorType.Length > z) && (zsetting.ZAnnotatorType[z] == "Logarithmic"))
                    {
                        Z.AxisAnnotator = new LogarithmicAxisAnnotator();
                        Z.DataType = PlotAxisDataType.Numeric;
                    }
                    else
                    {
                        Z.AxisAnnotator = new LinearAxisAnnotator();
                        Z.DataType = PlotAxisDataType.Numeric;
                    }
                }
            }
        }

        /// <summary>
        /// Each property is written only when its array reaches the index and the value differs,
        /// and a changed annotator also marks the graph as needing a refresh. Label formatting runs
        /// last.
        /// </summary>
        private void SetZAxisInfos(ZAxisSetting zsetting, ref IGraphAxis Z, int index)
        {
            int num = index;
            if (((zsetting.ZLabel != null) && (zsetting.ZLabel.Length > num)) && (Z.Title != zsetting.ZLabel[num]))
            {
                Z.Title = zsetting.ZLabel[num];
            }
            if ((zsetting.ZAnnotatorType != null) && (zsetting.ZAnnotatorType.Length > num))
            {
                if (("Linear" == zsetting.ZAnnotatorType[num]) && !(Z.AxisAnnotator is LinearAxisAnnotator))
                {
                    Z.AxisAnnotator = new LinearAxisAnnotator();
                    base.graph.RefreshRequired = true;
                }
                else if (("Logarithmic" == zsetting.ZAnnotatorType[num]) && !(Z.AxisAnnotator is LogarithmicAxisAnnotator))
                {
                    Z.AxisAnnotator = new LogarithmicAxisAnnotator();
                    base.graph.RefreshRequired = true;
                }
            }
            if (((zsetting.ZDataType != null) && (zsetting.ZDataType.Length > num)) && (Z.DataType != zsetting.ZDataType[num]))
            {
                Z.DataType = zsetting.ZDataType[num];
            }
            this.SetZAxisLabelFormat(zsetting, ref Z, num);
        }

        /// <summary>
        /// Applies nothing unless the graph uses the two-dimensional axes style and a Y setting
        /// with at least one Y axis id is present. It uses the same index rule as
        /// SetZAxesScaleRange.
        /// </summary>
        private void SetZAxesInfos(ZAxisSetting zsetting)
        {
            if (base.graph.AxesStyle == PlotAxesStyle.Twod)
            {
                if (zsetting != null)
                {
                    if ((zsetting.ZAxisId != null) && (zsetting.ZAxisId.Length != 0))
                    {
                        IGraphAxis Z = base.graph.Axes.GetAxis(PlotAxisID.ZAxis);
                        int z = (zsetting.ZAxisId[0] == -32767) ? 0 : 1;
                        if ((base.userctl.YAxisSettingPack.GraphYAxisSetting != null) && (base.userctl.YAxisSettingPack.GraphYAxisSetting.YAxisId.Length != 0))
                        {
                            this.SetZAxisInfos(zsetting, ref Z, z);
                        }
                    }
                }
                else
                {
                    return;
                }
            }
        }

        public ZAxisSetting GraphZAxisSetting
        {
            get
            {
                if (!this.IsInited)
                {
                    return null;
                }
                if ((this._GraphZAxisSetting == null) || base.Parser.IsDataChanged(this.ParseId))
                {
                    this._GraphZAxisSetting = base.Parser.Parse(this.ParseId, null) as ZAxisSetting;
                }
                return this._GraphZAxisSetting;
            }
        }

        public override bool DoSetProperty()
        {
            if (this.GraphZAxisSetting != null)
            {
                this.SetZAxesInfos(this.GraphZAxisSetting);
                this.SetZAxesScaleRange();
            }
            return true;
        }

        protected override string ParseId
        {
            get
            {
                return "ZAxisInf";
            }
        }
    }
}
