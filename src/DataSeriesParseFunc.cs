using System.Collections.Generic;
using System.Text;
using System.Xml;
namespace Odf2Xaml
{
    public class DataSeriesParseFunc : ParseFunc
    {
        private object _lastparseresult;
        private void RemoveDataRangeNodes(XmlDocument copyDoc)
        {
            var prevnodes = PlotWidgetParser.SelectNodes(copyDoc, xmlkeystr[0] + "/DataSets/DataSet");
            if (prevnodes != null)
            {
                for (var i = 0; i < prevnodes.Count; ++i)
                {
                    prevnodes[i].ParentNode.RemoveChild(prevnodes[i]);
                }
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
            var pointsnodes = PlotWidgetParser.SelectNodes(doc, xmlkeystr[0] + "/DataSets/DataSet");
            if (pointsnodes != null)
            {
                for (var i = 0; i < pointsnodes.Count; ++i)
                {
                    sBuilder.Append(pointsnodes[i].OuterXml);
                }
            }
        }
        public override void CheckDataChanged(XmlDocument doc)
        {
            StringBuilder sHashBuilder = new StringBuilder();
            XmlDocument copyDoc = new XmlDocument(); ;
            copyDoc  = (XmlDocument)doc.CloneNode(true);
            RemoveDataRangeNodes(copyDoc);
            builddatasettingstring(copyDoc, sHashBuilder);
            IsPropSettingChanged = IsSha256HashUpdated(sHashBuilder.ToString(), ref lastsettingHashCode);

            StringBuilder pHashBuilder = new StringBuilder();
            builddatapoints(doc, pHashBuilder);
            IsDataSetsChanged = IsSha256HashUpdated(pHashBuilder.ToString(), ref lastpointsHashCode);
        }
        protected string lastsettingHashCode = "";
        protected string lastpointsHashCode = "";
        private List<string> xmlkeystr = new List<string>() {
        #region keystrings
        #if !UNIT_TEST
                "/value/plot/PlotData",
                "/value/plot/Legend" };
        #else
                "/transaction/plot/PlotData",
                "/transaction/plot/Legend" };
        #endif
        #endregion


        public override bool Updated { get { return IsPropSettingChanged || IsDataSetsChanged; } }
        public bool IsPropSettingChanged { get; set; }
        public bool IsDataSetsChanged { get; set; }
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
                IsDataSetsChanged = false;
            }
        }
        public PlotWidgetParser CurrentPlotWidgetParser { get; set; }
    }
}
