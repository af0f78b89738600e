using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Odf2Xaml
{
    public class SCAxisFunc : SCTimeAxisFunc
    {
        private void RemoveDataRangeNodes(XmlDocument copyDoc)
        {
            var prevnodes = PlotWidgetParser.SelectNodes(copyDoc, xmlkeystr[0] + "/Axis");
            if (prevnodes != null)
            {
                for (var i = 0; i < prevnodes.Count; ++i)
                {
                    if (prevnodes[i].Attributes != null)
                    {
                        prevnodes[i].Attributes.RemoveNamedItem("HighVal");
                        prevnodes[i].Attributes.RemoveNamedItem("LowVal");
                    }
                }
            }
            var prevnode = PlotWidgetParser.SelectSingleNode(copyDoc, xmlkeylist[1] + "/Columns");
            if(prevnode != null)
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
        public override void CheckDataChanged(XmlDocument doc)
        {
            StringBuilder sHashBuilder = new StringBuilder();
            XmlDocument copyDoc = new XmlDocument(); ;
            copyDoc = (XmlDocument)doc.CloneNode(true);
            RemoveDataRangeNodes(copyDoc);
            builddatasettingstring(copyDoc, sHashBuilder);
            IsPropSettingChanged = IsSha256HashUpdated(sHashBuilder.ToString(), ref lastplotdataHashCode);
            IsHighLimitChanged = true;
            IsLowLimitChanged = true;
        }
        private List<string> xmlkeystr = new List<string>() {
    #region keystrings
        #if !UNIT_TEST
                "/value/plot/StripChartPlotDataConnecteds/StripChartPlotDataConnected",
                "/value/plot/DataLogger/Columns"
        #else
                "/transaction/plot/StripChartPlotDataConnecteds/StripChartPlotDataConnected",
                "/transaction/plot/DataLogger/Columns"
        #endif
    #endregion
            };
        protected override List<string> xmlkeylist
        {
            get { return xmlkeystr; }
        }
        public ParseFunc.DelegateExchangeSelectedYAxis ExchangeSelectedYAxis { get; set; }

    }

    public class TextAnnotationParseFunc: SCGridLineParseFunc
    {
        protected override string xmlkey
	    {
            get {
             #if !UNIT_TEST
                        return "/value/plot/TextAnnotation";
             #else
                        return "/transaction/plot/TextAnnotation";
             #endif
            }
	    }
        public ParseFunc.DelegateAddGraphTextAnnotationItem AddGraphTextAnnotationItem {get; set;}
        public ParseFunc.DelegateRemoveGraphTextAnnotationItem RemoveGraphTextAnnotationItem {get; set;}
    }

}
