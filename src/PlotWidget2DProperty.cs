/*
 * Applies plot settings that the widget's parser reads from XML onto a graph. Each pack class owns
 * one parser section, named by its ParseId, and pushes it into one area: the title, text
 * annotations, 3D rotation, the legend, colours, the X or time axis, or the left and right Y axes.
 * Control flows through UpdateData, which asks the parser whether the section changed, then calls
 * the pack's DoSetProperty, then optionally DoPlotRefresh with a redraw kind chosen per pack. Each
 * pack caches its parsed object in a lazily filled property that re-parses when the cache is empty
 * or the parser reports a change, and yields null until the widget, parser, XML text and graph are
 * all present. All packs share the widget given to the constructor, its parser and its graph, and
 * some write back to widget state such as the saved floating legend position.
 */
using AspenTech.Visualisation.Controls.Plot;
using System;
namespace Odf2Xaml
{
    /// <summary>
    /// Base for every pack: a subclass overrides ParseId to pick its parser section and
    /// DoSetProperty to apply it, and may override DoPlotRefresh to choose what the widget redraws.
    /// </summary>
    public class PlotPropPack
    {
        /// <summary>
        /// 绘图控件对象
        /// </summary>
        protected PlotWidget userctl;

        /// <summary>
        /// 图形对象
        /// </summary>
        protected Graph graph { get { return userctl.graph; } }

        /// <summary>
        /// 解析器对象
        /// </summary>
        protected PlotWidgetParser Parser;

        /// <summary>
        /// Parse(xml,id)的Id值
        /// </summary>
        protected virtual string ParseId
        {
            get
            {
                // The base has no section, so a plain PlotPropPack asks the parser about an empty
                // id; each subclass returns its own fixed key, and the parser is asked about
                // exactly that string.
                return "";
            }
        }

        /// <summary>
        /// 属性是否已变化
        /// </summary>
        protected virtual bool IsDataChanged
        {
            // Reads the widget's current Parser on every call, while the Parser field keeps the
            // reference taken in the constructor; the two are the same object unless the widget
            // replaces its parser.
            get { return userctl.Parser.IsDataChanged(ParseId); }
        }

        /// <summary>
        /// 确认是否已经初始化过
        /// </summary>
        protected bool IsInited
        {
            // The checks run left to right and stop at the first failure, so userctl is tested
            // before graph, whose getter dereferences userctl. An empty XmlString counts as not
            // initialised, which makes every cached setting property return null.
            get { return userctl != null && this.Parser != null && this.Parser.XmlString != null && this.Parser.XmlString != "" && this.graph != null; }
        }

        /// <summary>
        /// 构造PlotProperty
        /// </summary>
        /// <param name="userctl">绘图控件对象</param>
        public PlotPropPack(PlotWidget userctl)
        {
            this.userctl = userctl;
            // userctl must not be null: this line dereferences it, so a null widget throws here.
            this.Parser = userctl.Parser;
        }

        /// <summary>
        /// 虚函数设置属性
        /// </summary>
        /// <returns>是否设置成功</returns>
        public virtual bool DoSetProperty()
        {
            // Returning false makes UpdateData report failure and skip the refresh whenever the
            // section changed and a subclass did not override this.
            return false;
        }

        /// <summary>
        /// 产生 X.Y fixed 格式串
        /// </summary>
        /// <param name="whlvalue">整数部分位数</param>
        /// <param name="decvalue">小数部分位数</param>
        /// <returns>格式串</returns>
        protected string MakeFixedAxisFormatDesc(int whlvalue, int decvalue)
        {
            string typeFormatstr = "";

            // Both counts must lie in 0..9; otherwise the empty string is returned, and callers
            // store that empty string as the label format. Example: 3 and 2 give "3.2 fixed"; 10
            // and 2 give "".
            if (whlvalue <= 9 && whlvalue >= 0 && decvalue <= 9 && decvalue >= 0)
            {
                typeFormatstr = whlvalue + "." + decvalue + " fixed";
            }

            return typeFormatstr;
        }

        /// <summary>
        /// 产生有效位的格式串
        /// </summary>
        /// <param name="value">有效位数值</param>
        /// <param name="type">有效位格式类型</param>
        /// <returns>格式串</returns>
        protected string MakeSignificantFormatDesc(int value, FormtAxes type)
        {
            string typeFormatstr = "";
            if (value <= 9 && value >= 0)
            {
                // Only SignificantDecimalPoint yields the exponent form; any other format type
                // passed here yields the significant-figure form. Example: 4 gives "4 dig E" or "4
                // sig fig"; a value outside 0..9 gives "".
                if (type == FormtAxes.SignificantDecimalPoint)
                {
                    typeFormatstr = value + " dig E";
                }
                else
                {
                    typeFormatstr = value + " sig fig";
                }
            }

            return typeFormatstr;
        }

        /// <summary>
        /// 根据读取的轴的范围数据调整绘图控件的轴的极限值
        /// </summary>
        /// <param name="axis">轴</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        public static void SetAxisDataRange(IGraphAxis axis, double min, double max)
        {
            // The range is rewritten when either limit differs from the request, or when the
            // current range has collapsed to one value, even if it already equals the request.
            if (axis.DataRange.Maximum.Value != max || axis.DataRange.Minimum.Value != min || axis.DataRange.Maximum.Value == axis.DataRange.Minimum.Value)
            {
                // With equal limits the axis would have zero width, so both are truncated toward
                // zero to int and widened by 5 each way. Example: min = max = 2.7 gives 2, so the
                // range becomes -3..7; min = max = -2.7 gives -2, so -7..3.
                if (max != min) axis.DataRange.SetAbsolute(min, max, true);
                else axis.DataRange.SetAbsolute((int)min - 5, (int)max + 5, true);
            }
        }

        /// <summary>
        /// 更新属性数据
        /// </summary>
        /// <returns>是否更新成功</returns>
        public bool UpdateData(bool refreshall = false)
        {
            // An unchanged section counts as success: nothing is reapplied and no refresh happens,
            // even with refreshall set.
            if (!this.IsDataChanged) return true;
            // A failed apply returns false before any refresh.
            if (!this.DoSetProperty()) return false;
            // The redraw runs only when refreshall is true; otherwise the graph is changed but
            // this method does not ask the widget to redraw.
            if (refreshall) DoPlotRefresh();
            return true;
        }

        protected virtual void DoPlotRefresh()
        {
            // The default redraw kind is Data; the axis and SC colour packs override this with
            // YAxisData or TwoDimPlotArea.
            userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.Data);//刷新
        }
    }

    /// <summary>
    /// 设置图形标题
    /// </summary>
    public class GraphTitlePack : PlotPropPack
    {
        private TextAndVisible _graphtitle = null;

        public GraphTitlePack(PlotWidget userctl) : base(userctl) { }


        /// <summary>
        /// 图形标题信息
        /// </summary>
        public TextAndVisible GraphTitle
        {
            get
            {
                // Before initialisation no title is parsed, and DoSetProperty then clears the
                // graph title.
                if (!this.IsInited)
                    return null;

                // Re-parses when nothing is cached yet or the parser reports this section changed;
                // otherwise the earlier object is reused. A Parse result of another type becomes
                // null through the as cast.
                if (this._graphtitle == null || this.userctl.Parser.IsDataChanged(ParseId))
                {
                    this._graphtitle = this.userctl.Parser.Parse(ParseId) as TextAndVisible;
                }

                return this._graphtitle;
            }
        }

        /// <summary>
        /// 设置图形标题
        /// </summary>
        public override bool DoSetProperty()
        {
            // A missing title, whether null or of the wrong type, empties the text and hides the
            // title position.
            if (GraphTitle == null)
            {
                this.graph.Title = "";
                this.graph.TitlePosition = GraphTitlePosition.None;
            }
            else
            {
                this.graph.Title = GraphTitle.Text;
                // The text is set even for an invisible title; visibility is expressed only
                // through TitlePosition, centred when shown and None when hidden.
                this.graph.TitlePosition = GraphTitlePosition.Center;

                if (!GraphTitle.Visible)
                {
                    this.graph.TitlePosition = GraphTitlePosition.None;
                }
            }

            // For the StripChartPlot type the position is forced to None after all of the above,
            // so that plot type never shows a title whatever the settings say.
            if ("StripChartPlot" == userctl.PlotType)//去除默认标题
            {
                this.graph.TitlePosition = GraphTitlePosition.None;
            }

            return true;
        }


        protected override string ParseId
        {
            get
            {
                return "PlotTitle";
            }
        }
    }

    /// <summary>
    /// 设置图形文本标注
    /// </summary>
    public class GraphTextAnnotationPack : PlotPropPack
    {
        private TextAnnotationInfos _graphtextannotationinfos = null;

        public GraphTextAnnotationPack(PlotWidget userctl) : base(userctl) { }

        /// <summary>
        /// 图形文本标注信息
        /// </summary>
        public TextAnnotationInfos GraphTextAnnotationInfos
        {
            get {
                if (!this.IsInited)
                    return null;

                if (this._graphtextannotationinfos == null || this.userctl.Parser.IsDataChanged(ParseId))
                {
                    this._graphtextannotationinfos = this.userctl.Parser.Parse(ParseId) as TextAnnotationInfos;
                }

                return this._graphtextannotationinfos;
            }
        }

        /// <summary>
        /// 设置图形文本标注
        /// </summary>
        public override bool DoSetProperty()
        {
            // Both the info object and its item list must exist; otherwise the current annotations
            // are left untouched. When they exist, the whole collection is cleared first and
            // rebuilt item by item through the widget, so an empty list removes every annotation.
            if (GraphTextAnnotationInfos != null && GraphTextAnnotationInfos.AnnotationItems != null)
            {
                this.graph.AnnotationCollection.Clear();
                foreach (TextAnnotationSetting info in GraphTextAnnotationInfos.AnnotationItems)
                {
                    userctl.UpdateGraphTextAnnotationList(info);
                }
            }

            return true;
        }


        protected override string ParseId
        {
            get
            {
                return "TextAnnotationList";
            }
        }

        /// <summary>
        /// Overridden to do nothing, so UpdateData with refreshall set never triggers a redraw for
        /// annotations.
        /// </summary>
        protected override void DoPlotRefresh()
        {
            //设定属性后绑定命令会被冲掉
        }
    }

    /// <summary>
    /// 设置图形3维旋转
    /// </summary>
    public class GraphThreeDimRotationPack : PlotPropPack
    {
        private ThreeDimRotationInfos _graphthreedimrotationInfos = null;

        public GraphThreeDimRotationPack(PlotWidget userctl) : base(userctl) { }

        /// <summary>
        /// 图形3维旋转信息
        /// </summary>
        public ThreeDimRotationInfos GraphThreeDimRotationInfos
        {
            get {
                if (!this.IsInited)
                    return null;

                if (this._graphthreedimrotationInfos == null || this.userctl.Parser.IsDataChanged(ParseId))
                {
                    this._graphthreedimrotationInfos = this.userctl.Parser.Parse(ParseId) as ThreeDimRotationInfos;
                }

                return this._graphthreedimrotationInfos;
            }
        }

        /// <summary>
        /// 设置图形3维旋转
        /// </summary>
        public override bool DoSetProperty()
        {
            // When no rotation data parses, the graph keeps its current rotation; otherwise the
            // widget applies the whole object.
            if (GraphThreeDimRotationInfos != null)
            {
                userctl.SetThreeDimGraphRotation(GraphThreeDimRotationInfos);
            }

            return true;
        }


        protected override string ParseId
        {
            get
            {
                // Returned as written; the parser is asked about exactly this string, so changing
                // it changes which section is read.
                return "ThreeDimGraphRoateionInfs";
            }
        }
    }

    /// <summary>
    /// 设置图形图例
    /// </summary>
    public class GraphLegendPack : PlotPropPack
    {
        private Legend _graphlegend = null;

        public GraphLegendPack(PlotWidget userctl) : base(userctl) { }

        /// <summary>
        /// 图例信息
        /// </summary>
        public Legend GraphLegend
        {
            get
            {
                if (!this.IsInited) return null;

                if (this._graphlegend == null||this.userctl.Parser.IsDataChanged(ParseId))
                {
                    this._graphlegend = this.userctl.Parser.Parse(ParseId) as Legend;
                }

                return this._graphlegend;
            }
        }


        /// <summary>
        /// 设置图例的显示与隐藏
        /// </summary>
        /// <returns>是否成功</returns>
        public override bool DoSetProperty()
        {
            if (this.GraphLegend != null)
            {
                // Only the Hide and Floating states are switched; any other legend position is
                // left as it is whether Visible is true or false.
                if (this.GraphLegend.Visible)
                {
                    if (graph.LegendPosition == GraphElementPosition.Hide)
                    {
                        graph.LegendPosition = GraphElementPosition.Floating;
                        // Showing restores the floating position that was saved on the widget when
                        // the legend was last hidden.
                        this.graph.FloatingLegendPosition = userctl.LegendFloatingPosi;
                    }
                }
                else
                {
                    if (graph.LegendPosition == GraphElementPosition.Floating)
                    {
                        graph.LegendPosition = GraphElementPosition.Hide;

                        // Hiding stores the current floating position on the widget so a later
                        // show puts the legend back in the same place. Example: a legend moved to
                        // a point, then hidden and shown again, reappears at that point.
                        userctl.LegendFloatingPosi = this.graph.FloatingLegendPosition;
                    }
                }
            }

            return true;
        }
        protected override string ParseId
        {
            get
            {
                return "Legend";
            }
        }
    }

    /// <summary>
    /// Reuses the cached VisibleColour of the background pack; because ParseId is overridden, the
    /// inherited getter reads the title background section instead.
    /// </summary>
    public class GraphTitleBackGroundColorPack : GraphBackGroundColorPack
    {
        public GraphTitleBackGroundColorPack(PlotWidget userctl) : base(userctl) { }

        /// <summary>
        /// 设置Plot标题背景色属性
        /// </summary>
        /// <returns>是否设置成功</returns>
        public override bool DoSetProperty()
        {
            if (VisibleColour != null)
            {
                // Colour and visibility are passed together; a null setting leaves the title
                // background as it is.
                userctl.SetPlotTitleBackGroundColor(VisibleColour.Colour, VisibleColour.Visible);
            }

            return true;
        }

        protected override string ParseId
        {
            get
            {
                return "PlotTitleBackGroundColour";
            }
        }

    }

    /// <summary>
    /// Same pattern as the title background pack, reading the title border section and applying it
    /// through the border call.
    /// </summary>
    public class GraphTitleBorderColorPack : GraphBackGroundColorPack
    {
        public GraphTitleBorderColorPack(PlotWidget userctl) : base(userctl) { }

        /// <summary>
        /// 设置Plot标题边框色属性
        /// </summary>
        /// <returns>是否设置成功</returns>
        public override bool DoSetProperty()
        {
            if (VisibleColour != null)
            {
                userctl.SetPlotTitleBorderColor(VisibleColour.Colour, VisibleColour.Visible);
            }

            return true;
        }

        protected override string ParseId
        {
            get
            {
                return "PlotTitleBorderColour";
            }
        }

    }

    /// <summary>
    /// 设置Plot背景色
    /// </summary>
    public class GraphBackGroundColorPack : PlotPropPack
    {
        /// <summary>
        /// Cached colour setting; subclasses share it through the VisibleColour getter, which picks
        /// the section from the overriding ParseId.
        /// </summary>
        private ColorAndVisible _visiblecolour = null;

        public GraphBackGroundColorPack(PlotWidget userctl):base(userctl){}

        /// <summary>
        /// 图形背景色
        /// </summary>
        public ColorAndVisible VisibleColour
        {
            get
            {
                if (!this.IsInited) return null;

                if (this._visiblecolour == null || this.Parser.IsDataChanged(ParseId))
                {
                    this._visiblecolour = this.Parser.Parse(ParseId) as ColorAndVisible;
                }

                return this._visiblecolour;
            }
        }


        /// <summary>
        /// 设置Plot背景色属性
        /// </summary>
        /// <returns>是否设置成功</returns>
        public override bool DoSetProperty()
        {
            if (this.VisibleColour != null)
            {
                // Applies through SetSCPlotBackGroundColor, the same widget call as the SC
                // subclass; the two packs differ only in the section they read and in what they
                // redraw.
                userctl.SetSCPlotBackGroundColor(VisibleColour.Colour, VisibleColour.Visible);
            }

            return true;
        }

        protected override string ParseId
        {
            get
            {
                return "PlotBackGroundColour";
            }
        }

    }

    /// <summary>
    /// Reads the SCPlotBackGroundColour section and redraws YAxisData instead of Data.
    /// </summary>
    public class GraphSCBackGroundColorPack : GraphBackGroundColorPack
    {
        public GraphSCBackGroundColorPack(PlotWidget userctl) : base(userctl) { }

        /// <summary>
        /// 设置Plot背景色属性
        /// </summary>
        /// <returns>是否设置成功</returns>
        public override bool DoSetProperty()
        {
            if (this.VisibleColour != null)
            {
                userctl.SetSCPlotBackGroundColor(VisibleColour.Colour, VisibleColour.Visible);
            }

            return true;
        }

        protected override string ParseId
        {
            get
            {
                return "SCPlotBackGroundColour";
            }
        }

        protected override void DoPlotRefresh()
        {
            userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData);//刷新
        }
    }

    /// <summary>
    /// 设置Plot边框色
    /// </summary>
    public class GraphFrameColorPack : GraphBackGroundColorPack
    {
        public GraphFrameColorPack(PlotWidget userctl) : base(userctl) { }


        /// <summary>
        /// 设置Plot边框色属性
        /// </summary>
        /// <returns>是否设置成功</returns>
        public override bool DoSetProperty()
        {
            if (this.VisibleColour != null)
            {
                // Edge colour goes through SetSCPlotFrameColor; GraphSCFrameColorPack makes the
                // same call and differs only by section key and redraw kind.
                userctl.SetSCPlotFrameColor(VisibleColour.Colour, VisibleColour.Visible);
            }

            return true;
        }

        protected override string ParseId
        {
            get
            {
                return "AxesEdgeColour";
            }
        }


    }

    /// <summary>
    /// Derives from the frame pack, so it also inherits the background pack's cached VisibleColour;
    /// only ParseId and DoPlotRefresh change the outcome.
    /// </summary>
    public class GraphSCFrameColorPack : GraphFrameColorPack
    {
        public GraphSCFrameColorPack(PlotWidget userctl) : base(userctl) { }

        /// <summary>
        /// 设置Plot边框色属性
        /// </summary>
        /// <returns>是否设置成功</returns>
        public override bool DoSetProperty()
        {
            if (this.VisibleColour != null)
            {
                userctl.SetSCPlotFrameColor(VisibleColour.Colour, VisibleColour.Visible);
            }

            return true;
        }

        protected override string ParseId
        {
            get
            {
                return "SCAxesEdgeColour";
            }
        }

        protected override void DoPlotRefresh()
        {
            userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData);//刷新
        }
    }

    /// <summary>
    /// 设置X轴
    /// </summary>
    public class GraphXAxisSettingPack : PlotPropPack
    {
        private XAxisSetting _GraphXAxisSetting = null;
        /// <summary>
        /// One label object is kept per pack and mutated in place, then assigned as the axis
        /// LabelCallback. Its current values are compared with each new setting to decide whether
        /// the axis label must be reset.
        /// </summary>
        private AxisLableCustom _Xcustomlabel = new AxisLableCustom()
        {
            numericalformatType = "0.0 fixed",
            IsDspZeroSign = false,
        };

        public GraphXAxisSettingPack(PlotWidget userctl) : base(userctl) { }

        /// <summary>
        /// X轴设置信息
        /// </summary>
        public XAxisSetting GraphXAxisSetting
        {
            get
            {
                if (!this.IsInited) return null;

                if (this._GraphXAxisSetting == null || this.Parser.IsDataChanged(ParseId))
                {
                    // A parsed object of another type, or none, yields null, and DoSetProperty
                    // then does nothing.
                    this._GraphXAxisSetting = this.Parser.Parse(ParseId) as XAxisSetting;
                }

                return this._GraphXAxisSetting;
            }
        }


        /// <summary>
        /// 设置X轴属性
        /// </summary>
        /// <returns>是否设置成功</returns>
        public override bool DoSetProperty()
        {
            // Order matters: SetXAxisInfos sets the annotator and data type first.
            // SetXAxisScaleRange then reads both, skipping non-numerical axes and using the
            // annotator to decide the log-axis lower limit.
            if (this.GraphXAxisSetting != null)
            {
                SetXAxisInfos(GraphXAxisSetting);

                SetXAxisScaleRange();
            }

            return true;
        }


        protected override string ParseId
        {
            get
            {
                return "XAxisInf";
            }
        }

        protected override void DoPlotRefresh()
        {
            // X axis changes redraw the whole 2D plot area.
            userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.TwoDimPlotArea);//刷新
        }

        protected virtual void SetXAxisLabelFormat(XAxisSetting xsetting, ref IGraphAxis axis)
        {
            //调整X轴
            if (userctl.NeedFormatAxes && xsetting != null && xsetting.XDataType == PlotAxisDataType.Numerical)
            {
                // Only numerical X axes are formatted, and only when the widget's NeedFormatAxes
                // is set. bresetlabel records whether the stored format text or zero-sign flag
                // changed. Example: Whole 2 and Decimal 1 produce "2.1 fixed", which differs from
                // the initial "0.0 fixed", so the label is reset.
                bool bresetlabel = false;
                if (xsetting.FormatType == FormtAxes.FixedDecimalPoint)
                {
                    string typeFormatstr = this.MakeFixedAxisFormatDesc(xsetting.Whole, xsetting.Decimal);

                    if (this._Xcustomlabel.numericalformatType != typeFormatstr)
                    {
                        bresetlabel = true;
                        this._Xcustomlabel.numericalformatType = typeFormatstr;
                    }

                    if (this._Xcustomlabel.IsDspZeroSign != xsetting.IsZeroSign)
                    {
                        bresetlabel = true;
                        this._Xcustomlabel.IsDspZeroSign = xsetting.IsZeroSign;
                    }
                }
                else
                {
                    // Non-fixed formats never touch the zero-sign flag; they only rebuild the
                    // format text.
                    string typeFormatstr = this.MakeSignificantFormatDesc(xsetting.Significant, xsetting.FormatType);
                    if (typeFormatstr != _Xcustomlabel.numericalformatType)
                    {
                        bresetlabel = true;
                        _Xcustomlabel.numericalformatType = typeFormatstr;
                    }

                }

                // The label is also attached when the axis has none yet, even if nothing changed.
                // On attach the annotator is replaced by a new instance, linear for anything but
                // "Logarithmic", so an annotator type left alone by SetXAxisInfos becomes linear
                // here.
                if (bresetlabel || axis.LabelCallback == null)
                {
                    this._Xcustomlabel.datatype = xsetting.XDataType;
                    axis.LabelCallback = this._Xcustomlabel;

                    if (xsetting.XAnnotatorType == "Logarithmic")
                    {
                        axis.AxisAnnotator = new LogarithmicAxisAnnotator();
                        axis.DataType = PlotAxisDataType.Numerical;
                    }
                    else
                    {
                        axis.AxisAnnotator = new LinearAxisAnnotator();
                        axis.DataType = PlotAxisDataType.Numerical;
                    }
                }
            }
        }

        private void SetXAxisInfos(XAxisSetting xsetting)
        {
            IGraphAxis X = graph.Axes.GetAxis(PlotAxisID.X);

            // A missing axis or setting stops here, leaving the axis unchanged.
            if (X == null || xsetting == null)
                return;

            if (xsetting.XLabel != X.Title)
            {
                X.Title = xsetting.XLabel;
            }

            // Hiding the label clears the title text just copied; a later visible setting restores
            // it from XLabel, because the comparison above then differs.
            if (!xsetting.XLabelVisible)
            {
                X.Title = "";
            }


            //重设标注器是为了恢复备份对象为初始绘图模式设置值
            if ("Linear" == xsetting.XAnnotatorType &&
                !(X.AxisAnnotator is LinearAxisAnnotator))
            {
                X.AxisAnnotator = new LinearAxisAnnotator();
                // Only a change of annotator kind sets RefreshRequired; type strings other than
                // "Linear" and "Logarithmic" leave the annotator as it is.
                graph.RefreshRequired = true;
            }
            else if ("Logarithmic" == xsetting.XAnnotatorType &&
                !(X.AxisAnnotator is LogarithmicAxisAnnotator))
            {
                X.AxisAnnotator = new LogarithmicAxisAnnotator();
                graph.RefreshRequired = true;
            }

            if (xsetting.XDataType != X.DataType)
            {
                X.DataType = xsetting.XDataType;
            }

            // Formatting runs last and may replace the annotator set above with a new instance.
            this.SetXAxisLabelFormat(xsetting, ref X);
        }

        /// <summary>
        /// 根据设置的数据极限值，对数轴的最小值作有效性调整
        /// </summary>
        /// <param name="axis">轴信息类对象</param>
        /// <param name="newLowVal">调整后的最小值</param>
        /// <returns>是否有新值</returns>
        private bool CheckLogarithmicAxisScaleRange(IGraphAxis axis, out double newLowVal)
        {
            // For a non-log axis newLowVal stays 0 and false is returned, so the caller uses
            // LowVal directly. For a log axis true is always returned, and the lower limit stays
            // LowVal unless the range straddles zero. Example: LowVal 0 with HighVal 100 asks the
            // widget for a positive minimum; LowVal -5 with HighVal -1 is kept, since HighVal is
            // not positive.
            newLowVal = 0;
            if (axis.AxisAnnotator is LogarithmicAxisAnnotator)
            {
                newLowVal = GraphXAxisSetting.LowVal;
                if (GraphXAxisSetting.HighVal > 0 && GraphXAxisSetting.LowVal <= 0)
                {
                    newLowVal = userctl.GetPositiveXScaleMinForLogAxis(GraphXAxisSetting.LowVal, GraphXAxisSetting.HighVal);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// 根据读取的X数据范围数据调整绘图控件的X轴的极限值
        /// </summary>
        public void SetXAxisScaleRange()
        {
            IGraphAxis X = graph.Axes.GetAxis(PlotAxisID.X);

            if (X == null||X.DataType!=PlotAxisDataType.Numerical)
                return;

            if (this.GraphXAxisSetting == null)
                return;

            double newLowVal;

            // The log check uses the annotator that SetXAxisInfos has just set.
            bool bNewLowVal = CheckLogarithmicAxisScaleRange(X, out newLowVal);

            // Scaling is reset to Normal before the limits are applied.
            X.Scaling = PlotAxisScaling.Normal;
            if (bNewLowVal)
            {
                SetAxisDataRange(X, newLowVal, GraphXAxisSetting.HighVal);
            }
            else
            {
                SetAxisDataRange(X, GraphXAxisSetting.LowVal, GraphXAxisSetting.HighVal);
            }
        }

    }

    /// <summary>
    /// SC X轴设置包
    /// </summary>
    public class GraphSCXAxisSettingPack : GraphXAxisSettingPack
    {
        //时间轴刻度
        //正常情况下，时间轴默认刻度是5秒，当修改采数周期时，对应变化为2倍/4倍/8倍……
        //采数周期设置后，存在加载历史数据的情况，此时自动计算这次加载的轴的刻度；同时要将相应变量设置为加载后的值
        //随着时间轴的变化，会话时会动态改变刻度（实时数据还是用最初设定的刻度）
        private const double tempTimeAxisInterval = 5000;

        /// <summary>
        /// Time-axis label object; the base field of the same name is private, so this is a
        /// separate instance, and the overridden SetXAxisLabelFormat uses only this one.
        /// </summary>
        private TimeAxisLableCustom _Xcustomlabel = new TimeAxisLableCustom()
        {
            TimeUnit = "Seconds",
        };

        public GraphSCXAxisSettingPack(PlotWidget userctl) : base(userctl) { }

        /// <summary>
        /// 设置时间轴属性
        /// </summary>
        /// <returns>是否设置成功</returns>
        public override bool DoSetProperty()
        {
            if (this.GraphXAxisSetting != null)
            {
                // Uses the time-axis variants instead of the base X methods, in the same order:
                // axis info first, then range.
                SetSCXAxisInfos(GraphXAxisSetting);

                SetSCXAxisScaleRange();
            }

            return true;
        }


        protected override string ParseId
        {
            get
            {
                return "TimeAxisInf";
            }
        }

        protected override void DoPlotRefresh()
        {
            userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData);//SC设置会影响YAXisData
        }

        protected override void SetXAxisLabelFormat(XAxisSetting xsetting, ref IGraphAxis axis)
        {
            // The label is reset only when the time unit changes or the axis has no label callback
            // yet; the fixed-decimal and zero-sign settings have no effect here. Example: XUnit
            // "Minutes" against the stored "Seconds" triggers a reset. The annotator is always
            // linear in this path.
            if (userctl.NeedFormatAxes && xsetting != null && xsetting.XDataType == PlotAxisDataType.Numerical)
            {
                bool bresetlabel = false;
                string typeFormatstr = this.MakeFixedAxisFormatDesc(xsetting.Whole, xsetting.Decimal);

                if (this._Xcustomlabel.TimeUnit != xsetting.XUnit)
                {
                    bresetlabel = true;
                    this._Xcustomlabel.TimeUnit = xsetting.XUnit;
                }

                if (bresetlabel || axis.LabelCallback == null)
                {
                    this._Xcustomlabel.datatype = xsetting.XDataType;
                    axis.LabelCallback = this._Xcustomlabel;

                    axis.AxisAnnotator = new LinearAxisAnnotator();
                    axis.DataType = PlotAxisDataType.Numerical;
                }
            }
        }

        private void SetSCXAxisInfos(XAxisSetting xsetting)
        {
            // Unlike the X pack, the title is copied without checking XLabelVisible, and the
            // annotator type from the setting is not consulted.
            IGraphAxis X = graph.Axes.GetAxis(PlotAxisID.X);

            if (X.DataType != xsetting.XDataType)
            {
                X.DataType = xsetting.XDataType;
            }

            if (X.Title != xsetting.XLabel)
            {
                X.Title = xsetting.XLabel;
            }

            //Check轴刻度是否与创建曲线生成的轴刻度保持一致
            double dinterval = tempTimeAxisInterval;
            TimeAxisSetting ts = this.GraphXAxisSetting as TimeAxisSetting;
            //增加空值判断，当工况中有加载*.olp文档时，timeseries值可能为null
            //如果值为null，则用默认值tempTimeAxisInterval填充
            if (ts != null && ts.TimeInterval > 0)
            {
                dinterval = ts.TimeInterval;
            }
            // An existing strip-chart grid map is updated in place only when its interval differs,
            // and minor tickmarks are then switched on. Example: a map at 5000 with a TimeInterval
            // of 10000 gets 10000 and minor ticks. Any other grid callback, or none, is replaced
            // by a new map with MinSteps 4.
            if (X.GridCallback is StripChartTimeAxisGridMap)
            {
                StripChartTimeAxisGridMap callback = X.GridCallback as StripChartTimeAxisGridMap;
                if (callback.DataRangeInterval != dinterval)
                {
                    //只有当设置的时间间隔与模型选择的time series时间间隔不同才作操作
                    callback.DataRangeInterval = dinterval;
                    X.GridCallback = callback;
                    X.SetVisualElementVisibility(PlotAxisVisualElements.MinorTickmarks, true);
                }
            }
            else
            {
                X.GridCallback = new StripChartTimeAxisGridMap()
                {
                    MinSteps = 4,
                    DataRangeInterval = dinterval,
                };
            }

            this.SetXAxisLabelFormat(xsetting, ref X);
        }

        public void SetSCXAxisScaleRange()
        {
            IGraphAxis X = graph.Axes.GetAxis(PlotAxisID.X);

            if (X == null || X.DataType != PlotAxisDataType.Numerical)
                return;

            if (this.GraphXAxisSetting == null)
                return;

            X.Scaling = PlotAxisScaling.Normal;
            // Unlike the X pack, no log-axis lower-limit adjustment is made here; the requested
            // limits go straight to SetAxisDataRange.
            SetAxisDataRange(X, GraphXAxisSetting.LowVal, GraphXAxisSetting.HighVal);

          
            // When the axis ends before the widget's current maximum time, the real-time bar is
            // hidden and the out-of-range flag set. Example: HighVal 60000 with CurrentMaxTime
            // 75000 hides the bar; HighVal 90000 shows it as StripChartValueBarVisible says.
            if (GraphXAxisSetting.HighVal < userctl.CurrentMaxTime)//实时线在时间轴最大值之后 HighVal只会倍增，不会小于CurrentMaxTime
            {
                this.userctl.SubmitSCRTBarVisible(false);

                this.IsRTValueBartOutOfTimeDataRange = true;
            }
            else
            {
                this.userctl.SubmitSCRTBarVisible((this.GraphXAxisSetting as TimeAxisSetting).StripChartValueBarVisible);

                this.IsRTValueBartOutOfTimeDataRange = false;
            }

            // Runs after the bar decision whenever the range was applied; the early returns above
            // skip it.
            this.userctl.UpdateLiveVisibleDataRange();
        }

        /// <summary>
        /// 实时显示棒是否超出当前时间轴范围
        /// </summary>
        public bool IsRTValueBartOutOfTimeDataRange { get; set; }
    }

    /// <summary>
    /// YAxis设置
    /// </summary>
    public class GraphYAxisSettingPack : PlotPropPack
    {
        private YAxisSetting _GraphYAxisSetting = null;

        #region Private functions
        /// <summary>
        /// 重置y轴范围
        /// </summary>
        /// <param name="Y">Y轴</param>
        /// <param name="y">y轴索引</param>
        private void SetYAxisScaleRange(ref IGraphAxis Y, int y)
        {
            // Scaling is reset even when the arrays are too short; the limits change only when
            // both LowVal and HighVal have an entry at index y.
            Y.Scaling = PlotAxisScaling.Normal;
            double newLowVal;

            if (GraphYAxisSetting.LowVal != null && GraphYAxisSetting.LowVal.Length > y && GraphYAxisSetting.HighVal != null && GraphYAxisSetting.HighVal.Length > y)
            {
                bool bNewLowVal = CheckLogarithmicAxisScaleRange(Y, y, out newLowVal);
                if (bNewLowVal)
                {
                    SetAxisDataRange(Y, newLowVal, GraphYAxisSetting.HighVal[y]);
                }
                else
                {
                    SetAxisDataRange(Y, GraphYAxisSetting.LowVal[y], GraphYAxisSetting.HighVal[y]);
                }
            }
        }

        /// <summary>
        /// 根据设置的数据极限值，对数轴的最小值作有效性调整
        /// </summary>
        /// <param name="axis">轴信息类对象</param>
        /// <param name="y">Y轴ID索引</param>
        /// <param name="newLowVal">调整后的最小值</param>
        /// <returns>是否有新值</returns>
        private bool CheckLogarithmicAxisScaleRange(IGraphAxis axis, int y, out double newLowVal)
        {
            // Same rule as the X pack, per index: the widget receives the axis id at index y to
            // choose a positive minimum when LowVal[y] <= 0 < HighVal[y].
            newLowVal = 0;
            if (axis.AxisAnnotator is LogarithmicAxisAnnotator)
            {
                newLowVal = GraphYAxisSetting.LowVal[y];
                if (GraphYAxisSetting.HighVal[y] > 0 && GraphYAxisSetting.LowVal[y] <= 0)
                {
                    newLowVal = userctl.GetPositiveYScaleMinForLogAxis(GraphYAxisSetting.YAxisId[y], GraphYAxisSetting.LowVal[y], GraphYAxisSetting.HighVal[y]);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// 根据读取的Y数据范围数据调整绘图控件的Y轴的极限值
        /// </summary>
        public void SetYAxesScaleRange()
        {
            // No ids means no axes to map, so nothing is ranged.
            if (GraphYAxisSetting == null || GraphYAxisSetting.YAxisId == null || GraphYAxisSetting.YAxisId.Length == 0)
            {
                return;
            }

            IGraphAxis Y1 = graph.Axes.GetAxis(PlotAxisID.Left);
            IGraphAxis Y2 = graph.Axes.GetAxis(PlotAxisID.Right);

            // The first id decides the mapping: when it equals -32767, entry 0 drives the left
            // axis and entry 1 the right; any other first id swaps them. Example: ids {-32767, 3}
            // give left 0, right 1; ids {3, -32767} give left 1, right 0.
            int index1 = -32767 == GraphYAxisSetting.YAxisId[0] ? 0 : 1;
            int index2 = -32767 == GraphYAxisSetting.YAxisId[0] ? 1 : 0;

            //根据不同的轴设置
            if (Y2 == null && Y1 != null)
            {
                // With only a left axis, entry 0 is always used regardless of the id mapping; with
                // no left axis nothing is ranged.
                if (Y1.DataType == PlotAxisDataType.Numerical)
                {
                    SetYAxisScaleRange(ref Y1, 0);
                }
            }
            else if (Y2 != null && Y1 != null)
            {
                if (GraphYAxisSetting.YAxisId.Length > 1)
                {
                    // Both axes must be numerical; if either is not, neither range is set. Fewer
                    // than two ids also skips both.
                    if (Y1.DataType == PlotAxisDataType.Numerical && Y2.DataType == PlotAxisDataType.Numerical)
                    {
                        SetYAxisScaleRange(ref Y1, index1);
                        SetYAxisScaleRange(ref Y2, index2);
                    }
                }
            }
        }

        /// <summary>
        /// 设置YAxis的标签格式
        /// </summary>
        /// <param name="ysetting">YAxis配置对象</param>
        /// <param name="Y">Y轴</param>
        /// <param name="y">标签索引</param>
        protected void SetYAxisLabelFormat(YAxisSetting ysetting, ref IGraphAxis Y, int y)
        {
            // Every per-axis array read below must reach index y, and the setting must mark that
            // axis numerical, or the label is left alone.
            if (userctl.NeedFormatAxes && ysetting.FormatType != null && ysetting.FormatType.Length > y && ysetting.YDataType != null && ysetting.YDataType.Length > y && ysetting.YDataType[y] == PlotAxisDataType.Numerical)
            {
                bool bresetlabel = false;
                AxisLableCustom tempY = null;
                // An existing AxisLableCustom on the axis is edited in place, so its fields change
                // on the live callback even before it is reassigned; otherwise a new object with
                // default values is prepared.
                if (Y.LabelCallback is AxisLableCustom)
                {
                    tempY = Y.LabelCallback as AxisLableCustom;
                }
                else
                {
                    tempY = new AxisLableCustom()
                    {
                        numericalformatType = "0.0 fixed",
                        IsDspZeroSign = false,
                    };
                }

                if (ysetting.FormatType[y] == FormtAxes.FixedDecimalPoint)
                {
                    // The fixed branch needs IsZeroSign, Whole and Decimal entries at y; if any is
                    // missing nothing changes.
                    if (ysetting.IsZeroSign != null && ysetting.IsZeroSign.Length > y && ysetting.Whole
                        != null && ysetting.Whole.Length > y && ysetting.Decimal != null && ysetting.Decimal.Length > y)
                    {
                        string typeFormatstr = this.MakeFixedAxisFormatDesc(ysetting.Whole[y], ysetting.Decimal[y]);
                        if (tempY.numericalformatType != typeFormatstr)
                        {
                            tempY.numericalformatType = typeFormatstr;
                            bresetlabel = true;
                        }

                        if (tempY.IsDspZeroSign != ysetting.IsZeroSign[y])
                        {
                            tempY.IsDspZeroSign = ysetting.IsZeroSign[y];
                            bresetlabel = true;
                        }
                    }
                }
                else if (ysetting.Significant != null && ysetting.Significant.Length > y)
                {
                    string typeFormatstr = MakeSignificantFormatDesc(ysetting.Significant[y], ysetting.FormatType[y]);
                    if (typeFormatstr != tempY.numericalformatType)
                    {
                        tempY.numericalformatType = typeFormatstr;
                        bresetlabel = true;
                    }

                }

                // Unlike the X pack, a missing callback alone does not attach the label. Example:
                // a fresh default object compared with Whole 0, Decimal 0 and no zero sign gives
                // "0.0 fixed" and false, so nothing changes and the new object is dropped.
                if (bresetlabel)
                {
                    tempY.datatype = ysetting.YDataType[y];
                    Y.LabelCallback = tempY;

                    // The annotator is rebuilt on every reset: logarithmic only for "Logarithmic"
                    // at y, linear otherwise, including when the array is too short.
                    if (ysetting.YAnnotatorType != null && ysetting.YAnnotatorType.Length > y && ysetting.YAnnotatorType[y] == "Logarithmic")
                    {
                        Y.AxisAnnotator = new LogarithmicAxisAnnotator();
                        Y.DataType = PlotAxisDataType.Numerical;
                    }
                    else
                    {
                        Y.AxisAnnotator = new LinearAxisAnnotator();
                        Y.DataType = PlotAxisDataType.Numerical;
                    }
                }
            }
        }

        /// <summary>
        /// 设置YAxis信息
        /// </summary>
        /// <param name="ysetting">YAxis设置对象</param>
        private void SetYAxisInfos(YAxisSetting ysetting, ref IGraphAxis Y, int index)
        {
            int id = index;
            //设置标题
            if (ysetting.YLabel != null && ysetting.YLabel.Length > id)
            {
                // Each property is applied only when its array has an entry at index; a shorter
                // array leaves that part of the axis as it is.
                if (Y.Title != ysetting.YLabel[id])
                {
                    Y.Title = ysetting.YLabel[id];
                }
            }

            if (ysetting.YLabelVisible != null && ysetting.YLabelVisible.Length > id)
            {
                // A hidden label blanks the title that was set just above.
                if (!ysetting.YLabelVisible[id])
                {
                    Y.Title = "";
                }
            }

            //重设标注器是为了恢复备份对象为初始绘图模式设置值
            if (ysetting.YAnnotatorType != null && ysetting.YAnnotatorType.Length > id)
            {
                if ("Linear" == ysetting.YAnnotatorType[id] &&
                    !(Y.AxisAnnotator is LinearAxisAnnotator))
                {
                    Y.AxisAnnotator = new LinearAxisAnnotator();
                    // Switching annotator kind marks the graph for refresh; other type strings
                    // leave the annotator unchanged.
                    graph.RefreshRequired = true;
                }
                else if ("Logarithmic" == ysetting.YAnnotatorType[id] &&
                    !(Y.AxisAnnotator is LogarithmicAxisAnnotator))
                {
                    Y.AxisAnnotator = new LogarithmicAxisAnnotator();
                    graph.RefreshRequired = true;
                }
            }

            if (ysetting.YDataType != null && ysetting.YDataType.Length > id)
            {
                if (Y.DataType != ysetting.YDataType[id])
                {
                    Y.DataType = ysetting.YDataType[id];
                }
            }

            // Label formatting comes last and may replace the annotator chosen above with a new
            // instance of the kind named at this index.
            this.SetYAxisLabelFormat(ysetting, ref Y, id);
        }

        private void SetYAxesInfos(YAxisSetting ysetting)
        {
            if (ysetting == null || ysetting.YAxisId == null || ysetting.YAxisId.Length == 0)
            {
                return;
            }

            IGraphAxis Y1 = graph.Axes.GetAxis(PlotAxisID.Left);
            IGraphAxis Y2 = graph.Axes.GetAxis(PlotAxisID.Right);

            int index1 = -32767 == ysetting.YAxisId[0] ? 0 : 1;
            int index2 = -32767 == ysetting.YAxisId[0] ? 1 : 0;
            // Same mapping as SetYAxesScaleRange: a lone left axis uses entry 0, while two axes
            // need at least two ids and take index1 and index2.
            if (Y2 == null && Y1 != null)
            {
                this.SetYAxisInfos(ysetting, ref Y1, 0);
            }
            else if (Y2 != null && Y1 != null)
            {
                if (ysetting.YAxisId.Length > 1)
                {
                    this.SetYAxisInfos(ysetting, ref Y1, index1);
                    this.SetYAxisInfos(ysetting, ref Y2, index2);
                    // After both axes are configured, the right axis's NeighbourLink element is
                    // hidden.
                    Y2.SetVisualElementVisibility(PlotAxisVisualElements.NeighbourLink, false);
                }
            }
        }
        #endregion

        public GraphYAxisSettingPack(PlotWidget userctl) : base(userctl) { }

        /// <summary>
        /// Y轴设置信息
        /// </summary>
        public YAxisSetting GraphYAxisSetting
        {
            get
            {
                if (!this.IsInited) return null;

                if (this._GraphYAxisSetting == null || this.Parser.IsDataChanged(ParseId))
                {
                    // Arrays inside the cached setting are indexed by axis entry and may be
                    // shorter than the id list; the methods above check each array's length before
                    // reading it.
                    this._GraphYAxisSetting = this.Parser.Parse(ParseId) as YAxisSetting;
                }

                return this._GraphYAxisSetting;
            }
        }


        /// <summary>
        /// 设置Y轴属性
        /// </summary>
        /// <returns>是否设置成功</returns>
        public override bool DoSetProperty()
        {
            if (this.GraphYAxisSetting != null)
            {
                // Axis info runs before ranges so the range step sees the updated data types and
                // annotators.
                this.SetYAxesInfos(GraphYAxisSetting);
                this.SetYAxesScaleRange();
            }

            return true;
        }

        protected override string ParseId
        {
            get
            {
                return "YAxisInf";
            }
        }

        protected override void DoPlotRefresh()
        {
            userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.TwoDimPlotArea);//YAxisSetting会影响TwoDimPlotArea
        }
    }
}
