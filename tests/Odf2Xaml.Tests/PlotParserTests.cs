/*
 * Checks which part of the host's plot XML each parse function watches, how the attribute readers
 * report a missing value, and that what the parser writes into the XML reads back the same. Each
 * test calls CheckDataChanged, then sets LastParseResult to clear Updated, as the parser does
 * after a parse, before the next check; without that step Updated would still hold from the first
 * check. The non-public helpers of PlotWidgetParser are reached by reflection, and their out and
 * ref results are read back from the argument array.
 */
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Xml;
using Odf2Xaml;
using Xunit;

namespace Odf2Xaml.Tests
{
    /// <summary>
    /// The plot parser's change detection: when the host hands new plot XML, PlotWidgetParser asks each ParseFunc of
    /// its tables CheckDataChanged(doc) and parses again only where Updated is true; after a parse it stores
    /// LastParseResult, which clears Updated. PlotWidgetParser itself can't be built here (its FontSettingParseFunc
    /// holds FontSetting, which carries a WPF Color), so these tests drive the ParseFuncs as it does.
    /// </summary>
    public class PlotParserTests
    {
        /// <summary>
        /// Every XPath in these tests starts at /value/plot because of this wrapping.
        /// </summary>
        private static XmlDocument Doc(string plot)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<value><plot>" + plot + "</plot></value>");
            return doc;
        }

        /// <summary>
        /// The line colour goes into ConnectLine, a series setting, and the points go into DataSet,
        /// so a test can change either part on its own.
        /// </summary>
        private static string Series(string lineColor, string points)
        {
            return "<PlotData Visible=\"1\"><DataSets ShowLine=\"1\"><ConnectLine ColorR=\"" + lineColor + "\" ColorG=\"0\" ColorB=\"0\" />" +
                   "<DataSet>" + points + "</DataSet></DataSets></PlotData>";
        }

        [Fact]
        public void NewPointsReparseTheDataSetsButNotTheSeriesSettings()
        {
            DataSeriesParseFunc func = new DataSeriesParseFunc();
            func.CheckDataChanged(Doc(Series("0", "<XY X=\"0\" Y=\"1\" />")));
            // The first check finds everything new, so both flags are set.
            Assert.True(func.IsPropSettingChanged && func.IsDataSetsChanged);
            // Any stored result clears Updated; the value itself is not looked at.
            func.LastParseResult = new object();
            Assert.False(func.Updated);

            // The same XML a second time counts as no change.
            func.CheckDataChanged(Doc(Series("0", "<XY X=\"0\" Y=\"1\" />")));
            Assert.False(func.Updated);

            // Only a Y value inside DataSet changed, so only the data sets are flagged.
            func.CheckDataChanged(Doc(Series("0", "<XY X=\"0\" Y=\"2\" />")));
            Assert.True(func.IsDataSetsChanged);
            Assert.False(func.IsPropSettingChanged);

            // The flags compare against the previous check, not the last parse: the points equal
            // those of the check just before, so the data sets show no change even though no
            // result was stored after it; only the ColorR setting differs.
            func.CheckDataChanged(Doc(Series("255", "<XY X=\"0\" Y=\"2\" />")));
            Assert.True(func.IsPropSettingChanged);
            Assert.False(func.IsDataSetsChanged);
        }

        [Fact]
        public void NodeFuncsWatchOnlyTheirOwnNode()
        {
            SCPlotTitleParseFunc title = new SCPlotTitleParseFunc();
            TextAnnotationParseFunc annotations = new TextAnnotationParseFunc();
            string titleA = "<Title><AbsPlotText Text=\"A\" /></Title>";
            string note = "<TextAnnotation><AnnotationItem Text=\"n\" /></TextAnnotation>";

            title.CheckDataChanged(Doc("<type>TwoDimPlot</type>" + titleA + note));
            annotations.CheckDataChanged(Doc("<type>TwoDimPlot</type>" + titleA + note));
            title.LastParseResult = "A";
            annotations.LastParseResult = "n";

            // Changing only <type> updates neither function, because each watches only its own
            // node.
            XmlDocument retyped = Doc("<type>StripChartPlot</type>" + titleA + note);
            title.CheckDataChanged(retyped);
            annotations.CheckDataChanged(retyped);
            Assert.False(title.Updated);
            Assert.False(annotations.Updated);

            // Only the title text changes here, from A to B.
            XmlDocument retitled = Doc("<type>StripChartPlot</type><Title><AbsPlotText Text=\"B\" /></Title>" + note);
            title.CheckDataChanged(retitled);
            annotations.CheckDataChanged(retitled);
            Assert.True(title.Updated);
            Assert.False(annotations.Updated);
        }

        [Fact]
        public void RangeFuncsWatchOnlyTheirLimit()
        {
            SCTimeAxisHighParseFunc high = new SCTimeAxisHighParseFunc();
            SCTimeAxisFunc timeAxis = new SCTimeAxisFunc();
            high.CheckDataChanged(Doc("<TimeAxis Visible=\"1\" LowTime=\"0\" HightTime=\"60\" />"));
            timeAxis.CheckDataChanged(Doc("<TimeAxis Visible=\"1\" LowTime=\"0\" HightTime=\"60\" />"));
            high.LastParseResult = 60.0;
            timeAxis.LastParseResult = new object();

            // Moving only LowTime, from 0 to 10, leaves the high-limit function unchanged, and the
            // time-axis function does not count the limit as a property setting.
            XmlDocument scrolled = Doc("<TimeAxis Visible=\"1\" LowTime=\"10\" HightTime=\"60\" />");
            high.CheckDataChanged(scrolled);
            timeAxis.CheckDataChanged(scrolled);
            Assert.False(high.Updated);
            Assert.False(timeAxis.IsPropSettingChanged);

            // HightTime going from 60 to 70 is the change this function watches.
            high.CheckDataChanged(Doc("<TimeAxis Visible=\"1\" LowTime=\"10\" HightTime=\"70\" />"));
            Assert.True(high.Updated);

            // Visible going from 1 to 0 is a setting change for the time axis.
            timeAxis.CheckDataChanged(Doc("<TimeAxis Visible=\"0\" LowTime=\"10\" HightTime=\"70\" />"));
            Assert.True(timeAxis.IsPropSettingChanged);
        }

        [Fact]
        public void AxisLimitFuncsWatchTheLimitOfEveryAxis()
        {
            SCAxisHighParseFunc high = new SCAxisHighParseFunc();
            SCAxisLowParseFunc low = new SCAxisLowParseFunc();
            string first = "<StripChartPlotDataConnected><Axis LowVal=\"0\" HighVal=\"10\" /></StripChartPlotDataConnected>";
            // Two connected axes, with HighVal 10 and 5.
            XmlDocument doc = Doc("<StripChartPlotDataConnecteds>" + first +
                                  "<StripChartPlotDataConnected><Axis LowVal=\"0\" HighVal=\"5\" /></StripChartPlotDataConnected></StripChartPlotDataConnecteds>");
            high.CheckDataChanged(doc);
            low.CheckDataChanged(doc);
            high.LastParseResult = 10.0;
            low.LastParseResult = 0.0;

            XmlDocument secondHigher = Doc("<StripChartPlotDataConnecteds>" + first +
                                           "<StripChartPlotDataConnected><Axis LowVal=\"0\" HighVal=\"8\" /></StripChartPlotDataConnected></StripChartPlotDataConnecteds>");
            // The second axis's HighVal goes from 5 to 8 while the largest value stays 10, yet the
            // high function updates, so it watches the limit of each axis and not only the
            // largest; every LowVal is unchanged, so the low function does not update.
            high.CheckDataChanged(secondHigher);
            low.CheckDataChanged(secondHigher);
            Assert.True(high.Updated);
            Assert.False(low.Updated);
        }

        [Fact]
        public void AttributeReadersTellAMissingNodeFromAMissingAttribute()
        {
            // The Axis node has a LogAxis attribute and one LabelAxis child, but no HighVal
            // attribute and no ScaleAxis child.
            XmlNode axis = Doc("<XAxis><Axis LogAxis=\"1\"><LabelAxis Label=\"Opening\" /></Axis></XAxis>").SelectSingleNode("/value/plot/XAxis/Axis");
            string value;

            Assert.Equal(ErroCode.Success, PlotWidgetParser.AttrToString(axis, "LogAxis", out value));
            Assert.Equal("1", value);
            // An attribute that the node lacks gives ParseException.
            Assert.Equal(ErroCode.ParseException, PlotWidgetParser.AttrToString(axis, "HighVal", out value));
            Assert.Equal(ErroCode.NodeNull, PlotWidgetParser.AttrToString(axis.ParentNode, "LogAxis", out value));
            // A child path that matches nothing also gives ParseException.
            Assert.Equal(ErroCode.ParseException, PlotWidgetParser.ChildNodeToString(axis, "./ScaleAxis", "Scale", out value));

            // Writing goes to the Label attribute of the matched child, replacing "Opening", and
            // the read that follows returns the new text.
            Assert.Equal(ErroCode.Success, PlotWidgetParser.StringToChildNode(ref axis, "./LabelAxis", "Label", "Travel"));
            Assert.Equal(ErroCode.Success, PlotWidgetParser.ChildNodeToString(axis, "./LabelAxis", "Label", out value));
            Assert.Equal("Travel", value);
        }

        private static object Call(string method, params object[] args)
        {
            // Reflection writes out and ref results back into the args array, which is why callers
            // pass an array and read its slots afterwards.
            return typeof(PlotWidgetParser).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        // What the parser writes back into the host's plot XML, it reads the same way on the next update.
        [Fact]
        public void AxisSettingsWrittenBackReadTheSame()
        {
            // A Y-axis setting whose first format is significant figures with 4 digits; index 0
            // selects that entry when the AxisFormat text is built.
            YAxisSetting y = new YAxisSetting { FormatType = new[] { FormtAxes.SignificantFigures }, Significant = new[] { 4 } };
            XmlNode axis = Doc("<Axis AxisFormat=\"" + Call("GetAxisFormatStringYAxisSetting", y, 0) + "\" HighVal=\"1\" />").SelectSingleNode("/value/plot/Axis");
            object[] format = { axis, null, null, null, null, null };
            // The array is passed as the whole argument list, so the parser's out values land in
            // it: the format type in slot 1 and the significant-figure count in slot 5.
            Call("ParseAxisLabelFormat", format);
            Assert.Equal(FormtAxes.SignificantFigures, format[1]);
            Assert.Equal(4, format[5]);

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE writes decimals with a comma; the test expects 0.5 written under it to
                // read back as 0.5 once the thread's culture is restored.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Call("DoubleToAttr", axis, "HighVal", 0.5);
            }
            finally
            {
                // Restored in finally so that a failing call does not leave the thread in de-DE
                // for later tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
            object[] high = { axis, "HighVal", null };
            // The double read from HighVal lands in slot 2.
            Call("AttrToDouble", high);
            Assert.Equal(0.5, high[2]);
        }
    }
}
