using System.Collections.Generic;
using System.Text;
using System.Xml;
namespace Odf2Xaml
{
    public class SCDataSeriesParseFunc : DataSeriesParseFunc
    {
        private void RemoveDataRangeNodes(XmlDocument copyDoc)
        {
            var prevnodes = PlotWidgetParser.SelectNodes(copyDoc, xmlkeystr[0] + "/Axis");
            if (prevnodes != null)
            {
                for (var i = 0; i < prevnodes.Count; ++i)
                {
                    prevnodes[i].ParentNode.RemoveChild(prevnodes[i]);
                }
            }
            prevnodes = PlotWidgetParser.SelectNodes(copyDoc, xmlkeystr[0] + "/SelectedSCYAxis");
            if (prevnodes != null)
            {
                for (var i = 0; i < prevnodes.Count; ++i)
                {
                    prevnodes[i].ParentNode.RemoveChild(prevnodes[i]);
                }
            }
            prevnodes = PlotWidgetParser.SelectNodes(copyDoc, xmlkeystr[0] + "/AxisUnitSets");
            if (prevnodes != null)
            {
                for (var i = 0; i < prevnodes.Count; ++i)
                {
                    prevnodes[i].ParentNode.RemoveChild(prevnodes[i]);
                }
            }
            var prevnode = PlotWidgetParser.SelectSingleNode(copyDoc, xmlkeylist[1] + "/DataPoints");
            if (prevnode != null)
            {
                prevnode.ParentNode.RemoveChild(prevnode);
            }
        }
        private void builddatasettingstring(XmlDocument copyDoc, StringBuilder sBuilder)
        {
            var prevnodes = PlotWidgetParser.SelectNodes(copyDoc, xmlkeylist[0]);
            if (prevnodes != null)
            {
                for (var i = 0; i < prevnodes.Count; ++i)
                {
                    sBuilder.Append(prevnodes[i].OuterXml);
                }
            }
            var prevnode = PlotWidgetParser.SelectSingleNode(copyDoc, xmlkeylist[1]);
            if (prevnode != null)
            {
                sBuilder.Append(prevnode.OuterXml);
            }
        }
        private void builddatapoints(XmlDocument doc, StringBuilder sBuilder)
        {
            var pointsnodes = PlotWidgetParser.SelectSingleNode(doc, xmlkeystr[1] + "/DataPoints");
            if (pointsnodes != null)
            {
                    sBuilder.Append(pointsnodes.OuterXml);
            }
        }
        public override void CheckDataChanged(XmlDocument doc)
        {
            StringBuilder sHashBuilder = new StringBuilder();
            XmlDocument copyDoc = new XmlDocument(); ;
            copyDoc = (XmlDocument)doc.CloneNode(true);
            RemoveDataRangeNodes(copyDoc);
            builddatasettingstring(copyDoc, sHashBuilder);
            IsPropSettingChanged = IsSha256HashUpdated(sHashBuilder.ToString(), ref lastsettingHashCode);

            StringBuilder pHashBuilder = new StringBuilder();
            builddatapoints(doc, pHashBuilder);
            IsDataSetsChanged = IsSha256HashUpdated(pHashBuilder.ToString(), ref lastpointsHashCode);
        }
        private List<string> xmlkeystr = new List<string>() {
        #region keystrings
        #if !UNIT_TEST
                "/value/plot/StripChartPlotDataConnecteds/StripChartPlotDataConnected",
                "/value/plot/DataLogger" };
        #else
                "/transaction/plot/StripChartPlotDataConnecteds/StripChartPlotDataConnected",
                "/transaction/plot/DataLogger" };
        #endif
        #endregion
        protected override List<string> xmlkeylist
        {
            get { return xmlkeystr; }
        }
    }
}
