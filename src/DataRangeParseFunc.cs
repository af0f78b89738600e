using System.Text;
using System.Xml;

namespace Odf2Xaml
{
    public class DataRangeParseFunc : ParseFunc
    {
        private static bool CheckAttributUpdated(XmlNode datanode, string attrinme, ref string lastres)
        {
            var res = "0";
            string val;
            if (PlotWidgetParser.AttrToString(datanode, attrinme, out val)==ErroCode.Success)
            {
                res = val;
                if (res != lastres)
                {
                    lastres = res;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        public PlotWidgetParser CurrentPlotWidgetParser { get; set; }
        protected string lastresult = "";
        public override void CheckDataChanged(XmlDocument doc)
        {
            if (xmlkey == "")
            {
                Updated = true;
                return;
            }
            var node = PlotWidgetParser.SelectSingleNode(doc, xmlkey);
            if (node != null)
            {
                Updated = CheckAttributUpdated(node, attriname, ref  lastresult);
            }
            ModifyAxisParseFunc(Updated);
        }

        protected virtual void ModifyAxisParseFunc(bool update)
        {

        }
        protected virtual string xmlkey { get { return ""; } }
        protected virtual string attriname { get { return ""; } }
    }


    public class SCTimeAxisHighParseFunc : DataRangeParseFunc
    {
        protected override string xmlkey
        {
            get
            {
      #if !UNIT_TEST
                    return "/value/plot/TimeAxis";
      #else
                  return "/transaction/plot/TimeAxis";
      #endif
            }
        }

        protected override string attriname
        {
            get { return "HightTime"; }
        }

        protected override void ModifyAxisParseFunc(bool update)
        {
            if(CurrentPlotWidgetParser == null)
            {
                return;
            }
            ParseFunc el;
            if (CurrentPlotWidgetParser._SCtable != null && CurrentPlotWidgetParser._SCtable.Count > 0 &&
                CurrentPlotWidgetParser._SCtable.TryGetValue("TimeAxisInf", out el))
            {
                (el as SCTimeAxisFunc).IsHighLimitChanged = update;
            }
        }
    }

    public class SCTimeAxisLowParseFunc : DataRangeParseFunc
    {
        protected override string xmlkey
        {
            get
            {
     #if !UNIT_TEST
                    return "/value/plot/TimeAxis";
     #else
                    return "/transaction/plot/TimeAxis";
     #endif
            }
        }

        protected override string attriname
        {
            get { return "LowTime"; }
        }

        protected override void ModifyAxisParseFunc(bool update)
        {
            if (CurrentPlotWidgetParser == null)
            {
                return;
            }
            ParseFunc el;
            if (CurrentPlotWidgetParser._SCtable != null && CurrentPlotWidgetParser._SCtable.Count > 0 &&
                CurrentPlotWidgetParser._SCtable.TryGetValue("TimeAxisInf", out el))
            {
                (el as SCTimeAxisFunc).IsLowLimitChanged = update;
            }
        }
    }

    public class SCAxisHighParseFunc : DataRangeParseFunc
    {
        protected virtual void builderyaxesdataranges(XmlDocument doc, StringBuilder sbuilder)
        {
            var node = PlotWidgetParser.SelectNodes(doc, xmlkey);
            if (node != null)
            {
                for (var i = 0; i < node.Count; ++i)
                {
                    string highvalstr = "";
                    string val;
                    if (PlotWidgetParser.AttrToString(node[i], attriname, out val) == ErroCode.Success)
                    {
                        highvalstr = val;
                    }
                    sbuilder.Append(highvalstr);
                }
            }
        }
        public override void CheckDataChanged(XmlDocument doc)
        {
            StringBuilder sBuilder = new StringBuilder();
            builderyaxesdataranges(doc, sBuilder);
            Updated = IsSha256HashUpdated(sBuilder.ToString(), ref lastresult);
            ModifyAxisParseFunc(Updated);

        }
        protected override string xmlkey
        {
            get
            {
     #if !UNIT_TEST
                    return "/value/plot/StripChartPlotDataConnecteds/StripChartPlotDataConnected/Axis";
     #else
                    return "/transaction/plot/StripChartPlotDataConnecteds/StripChartPlotDataConnected/Axis";
     #endif
            }
        }

        protected override string attriname
        {
            get { return "HighVal"; }
        }

        protected override void ModifyAxisParseFunc(bool update)
        {
            if (CurrentPlotWidgetParser == null)
            {
                return;
            }
            ParseFunc el;
            if (CurrentPlotWidgetParser._SCtable != null && CurrentPlotWidgetParser._SCtable.Count > 0 &&
                CurrentPlotWidgetParser._SCtable.TryGetValue("SCAxisInf", out el))
            {
                (el as SCAxisFunc).IsHighLimitChanged = update;
            }
        }
    }

    public class SCAxisLowParseFunc : SCAxisHighParseFunc
    {
        protected override string xmlkey
        {
            get
            {
     #if !UNIT_TEST
                    return "/value/plot/StripChartPlotDataConnecteds/StripChartPlotDataConnected/Axis";
     #else
                    return "/transaction/plot/StripChartPlotDataConnecteds/StripChartPlotDataConnected/Axis";
     #endif
            }
        }

        protected override string attriname
        {
            get { return "LowVal"; }
        }

        protected override void ModifyAxisParseFunc(bool update)
        {
            if (CurrentPlotWidgetParser == null)
            {
                return;
            }
            ParseFunc el;
            if (CurrentPlotWidgetParser._SCtable != null && CurrentPlotWidgetParser._SCtable.Count > 0 &&
                CurrentPlotWidgetParser._SCtable.TryGetValue("SCAxisInf", out el))
            {
                (el as SCAxisFunc).IsLowLimitChanged = update;
            }
        }

    }
}
