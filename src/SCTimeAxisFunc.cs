using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Odf2Xaml
{
    public class SCTimeAxisFunc: ParseFunc
    {
        protected object _lastparseresult;
        private void RemoveDataRangeNodes(XmlDocument copyDoc)
        {
            var prevnode = PlotWidgetParser.SelectSingleNode(copyDoc, xmlkeystr[0]);
            if (prevnode != null && prevnode.Attributes != null)
            {
                prevnode.Attributes.RemoveNamedItem("LowTime");
                prevnode.Attributes.RemoveNamedItem("HightTime");
            }
            prevnode = PlotWidgetParser.SelectSingleNode(copyDoc, xmlkeystr[0] + "/Axis");
            if (prevnode != null && prevnode.Attributes != null)
            {
                prevnode.Attributes.RemoveNamedItem("HighVal");
                prevnode.Attributes.RemoveNamedItem("LowVal");
            }
        }
        public override void CheckDataChanged(XmlDocument doc)
        {
            StringBuilder sHashBuilder = new StringBuilder();
            XmlDocument copyDoc = new XmlDocument(); ;
            copyDoc = (XmlDocument)doc.CloneNode(true);
            RemoveDataRangeNodes(copyDoc);
            for (int i = 0; i < xmlkeylist.Count; ++i)
            {
                var node = PlotWidgetParser.SelectSingleNode(copyDoc, xmlkeylist[i]);
                if (node != null)
                {
                    if (i == 0)
                    {
                        sHashBuilder.Append(node.OuterXml);
                    }
                    else
                    {
                        sHashBuilder.Append(node.OuterXml);
                    }
                }
            }
            IsPropSettingChanged = IsSha256HashUpdated(sHashBuilder.ToString(), ref lastplotdataHashCode);
            IsHighLimitChanged = true;
            IsLowLimitChanged = true;
        }
        protected string lastplotdataHashCode = "";
        private List<string> xmlkeystr = new List<string>() {
    #region keystrings
        #if !UNIT_TEST
                "/value/plot/TimeAxis",
                "/value/plot/DataLogger/Columns/Column",
                "/value/plot/LeftYAxis",
                "/value/plot/StripChartValueBar",
                "/value/plot/PlotVisibility"
        #else
                "/transaction/plot/TimeAxis",
                "/transaction/plot/DataLogger/Columns/Column",
                "/transaction/plot/LeftYAxis",
                "/transaction/plot/StripChartValueBar",
                "/transaction/plot/PlotVisibility"
        #endif
    #endregion
            };

        public override bool Updated { get { return IsPropSettingChanged || IsHighLimitChanged || IsLowLimitChanged; } }
        public bool IsPropSettingChanged { get; set; }
        public bool IsHighLimitChanged { get; set; }
        public bool IsLowLimitChanged { get; set; }
        protected virtual List<string> xmlkeylist
        {
            get { return xmlkeystr; }
        }
        public override object LastParseResult
        {
            get { return _lastparseresult; }
            set
            {
                _lastparseresult = value;
                IsPropSettingChanged = false;
                IsHighLimitChanged = false;
                IsLowLimitChanged = false;
            }
        }
        public PlotWidgetParser CurrentPlotWidgetParser { get; set; }
        public ParseFunc.DelegatePropDoubleVal WriteSCTimeAxisInterval {get; set;}
        public ParseFunc.DelegatePorpVisible WriteYAxesShowAll {get; set;}
        public ParseFunc.DelegatePorpVisible WriteSCTimeAxisVisible {get; set;}
    }
}
