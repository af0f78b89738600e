/*
 * Detects change in one part of a plot XML document by hashing that node's outer XML. Each
 * subclass only swaps the XPath. CheckDataChanged sets Updated from IsSha256HashUpdated, which
 * keeps the previous hash in each instance.
 */
namespace Odf2Xaml
{
    using System.Xml;

    /// <summary>
    /// SCGridLineParseFunc
    /// </summary>
    public class SCGridLineParseFunc:ParseFunc
    {
        protected string lastplotdataHashCode = "";
        public override void CheckDataChanged(XmlDocument doc)
        {
            XmlNode node = PlotWidgetParser.SelectSingleNode(doc, this.xmlkey);

            // When the node is missing, Updated is left as it was.
            if (node != null)
            {
                // The first check after construction always reports an update, because the stored
                // hash starts empty and a SHA-256 hex string never is.
                Updated = IsSha256HashUpdated(node.OuterXml, ref lastplotdataHashCode);
            }
        }
        /// <summary>
        /// Subclasses override this path to watch the plot type, title, back fill or border node
        /// instead.
        /// </summary>
        protected virtual string xmlkey { get { return @"/value/plot/StripChartDataPlotArea/Grid"; } }
    }

    public class SCPlotTypeParseFunc : SCGridLineParseFunc
    {
        protected override string xmlkey { get { return @"/value/plot/type"; } }
    }

    public class SCPlotTitleParseFunc : SCGridLineParseFunc
    {
        protected override string xmlkey { get { return @"/value/plot/Title"; } }
    }
    public class SCBackColorParseFunc : SCGridLineParseFunc
    {
        protected override string xmlkey { get { return @"/value/plot/StripChartDataPlotArea/DoFill"; } }
    }
    public class SCFrameColorParseFunc : SCGridLineParseFunc
    {
        protected override string xmlkey { get { return @"/value/plot/StripChartDataPlotArea/DoBorder"; } }
    }
}
