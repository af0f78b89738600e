/*
 * Loads the axis grid-line settings that the parser holds under the "AxesGridLines" id and applies
 * them to the graph's X and Y axes. DoSetProperty reads the settings through the
 * GraphAxesGridLines property, which caches them. SetAxisGridInfos then passes them to
 * PlotWidget.SetGridLineProp, but only when both axes exist. DoPlotRefresh requests a refresh of
 * the two-dimensional plot area.
 */
namespace Odf2Xaml
{
    using AspenTech.Visualisation.Controls.Plot;

    public class GraphAxesGridLinesPack : PlotPropPack
    {
        private AxesGridLines _GraphAxesGridLines;

        public GraphAxesGridLinesPack(PlotWidget userctl) : base(userctl)
        {
        }

        /// <summary>
        /// Does nothing when the settings are null, when the X axis is missing, or when the Y axis
        /// is missing, so SetGridLineProp always receives two non-null axes.
        /// </summary>
        protected virtual void SetAxisGridInfos(AxesGridLines gridsetting)
        {
            if (gridsetting != null)
            {
                IGraphAxis minorAxis = null;
                IGraphAxis majorAxis = null;
                minorAxis = base.graph.Axes.GetAxis(PlotAxisID.XAxis);
                if (minorAxis != null)
                {
                    majorAxis = base.graph.Axes.GetAxis(PlotAxisID.YAxis);
                    if (majorAxis != null)
                    {
                        PlotWidget.SetGridLineProp(gridsetting, minorAxis, majorAxis);
                    }
                }
            }
        }

        public AxesGridLines GraphAxesGridLines
        {
            get
            {
                if (!this.IsInited)
                {
                    return null;
                }
                // The parsed object is reused until the parser reports that the data under this id
                // has changed. A null result from Parse, or a result of another type, is re-parsed
                // on the next read.
                if ((this._GraphAxesGridLines == null) || base.Parser.IsDataChanged(this.ParseId))
                {
                    this._GraphAxesGridLines = base.Parser.Parse(this.ParseId, null) as AxesGridLines;
                }
                return this._GraphAxesGridLines;
            }
        }

        public override bool DoSetProperty()
        {
            if (this.GraphAxesGridLines != null)
            {
                this.SetAxisGridInfos(this.GraphAxesGridLines);
            }
            return true;
        }

        protected override string ParseId
        {
            get
            {
                return "AxesGridLines";
            }
        }

        protected override void DoPlotRefresh()
        {
            base.userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.TwoDimPlotArea, 0);
        }
    }
}
