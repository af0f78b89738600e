/*
 * Reuses the grid-line pack's parsing and axis application, but reads settings under
 * "SCAxesGridLines" and refreshes Y-axis data instead of the plot area.
 */
namespace Odf2Xaml
{
    public class GraphSCAxesGridLinesPack : GraphAxesGridLinesPack
    {
        public GraphSCAxesGridLinesPack(PlotWidget userctl) : base(userctl)
        {
        }

        protected override string ParseId
        {
            get
            {
                return "SCAxesGridLines";
            }
        }

        protected override void DoPlotRefresh()
        {
            base.userctl.PlotWidgetRefresh(PlotWidgetFreshTypes.YAxisData, 0);
        }
    }
}
