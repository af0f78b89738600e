/*
 * Reads a plot widget's XML into setting objects (titles, colours, grids, legend, data series,
 * axes, fonts, annotations, 3D rotation, strip-chart axes and series) and writes edited settings
 * back into the same XmlDocument. In one of two per-instance tables, each key maps to an entry
 * holding an XPath, a reader and a writer. Parse and Write put the entry into the static
 * CurrentParseFunc and call the delegate, which caches its result on that entry. Delegates that
 * need other keys call back through CurrentPlotWidgetParser, saving and restoring
 * CurrentParseFunc. Loading new XML notifies every entry, then inserts missing default nodes.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using System.Xml;
using System.Xml.XPath;
using AspenTech.AspenHysys.Infrastructure.Utilities;
using AspenTech.Visualisation.Controls.Plot;

#endregion

namespace Odf2Xaml
{
    #region verbose class

    public class PlotWidgetParser
    {
        /// <summary>
        /// The single document every reader and writer works on. It is created empty in the
        /// constructor and reloaded in place by the XmlString setter, so no entry ever holds a
        /// different document.
        /// </summary>
        private XmlDocument doc;
        /// <summary>
        /// Static, so one value is shared by every PlotWidgetParser instance. Parse, Write and the
        /// public helpers set it to the entry being run, and the static delegates reach their own
        /// cache through it. A delegate that calls Parse or Write on the owning parser must save it
        /// first and restore it afterwards. Otherwise its later LastParseResult updates land on the
        /// nested entry instead of its own.
        /// </summary>
        private static ParseFunc CurrentParseFunc;

        /// <summary>
        ///     用于动态变化的数据，否则每次调用解析函数会解析09次数据
        /// </summary>
        private string _lastxmlstring = "";

        /// <summary>
        /// Current XML text. The constructor stores it without setting _lastxmlstring, which stays
        /// empty until the setter runs, so the first non-empty assignment through the setter always
        /// reloads.
        /// </summary>
        private string _xmlstring = "";

        /// <summary>
        ///     xml数据
        /// </summary>
        public string XmlString
        {
            get { return _xmlstring; }
            set
            {
                // The value is stored even when null or empty. The document is only reloaded for a
                // non-empty string that differs from the last one loaded through this setter, so
                // assigning the same text again leaves doc and every cache untouched.
                _xmlstring = value;

                if (_xmlstring != null && _xmlstring != "" && _lastxmlstring != _xmlstring)
                {
                    _lastxmlstring = _xmlstring;
                    // LoadXml replaces the content of the existing XmlDocument object in place and
                    // throws XmlException for malformed text.
                    doc.LoadXml(_xmlstring);

                    // Every entry in both tables receives the new document before defaults are
                    // inserted, so CheckDataChanged sees the text exactly as loaded. The count
                    // checks only skip empty tables.
                    if (_table != null && _table.Count > 0)
                        foreach (var item in _table)
                            item.Value.CheckDataChanged(doc);

                    if (_SCtable != null && _SCtable.Count > 0)
                        foreach (var item in _SCtable)
                            item.Value.CheckDataChanged(doc);

                    // Defaults are inserted after the change notifications, so the document the
                    // readers later query already contains the added font, scale, format and
                    // rotation nodes.
                    ModifyXmlData();
                }
            }
        }

        /// <summary>
        /// Fills in rendering defaults on each axis node matched by xmlpath. A LabelAxis without
        /// FontFamilyName gets Segoe UI and Decorations 0. An Axis without a ScaleAxis child gets
        /// one with Segoe UI, black colour and Scale 1.2. An Axis without AxisFormat gets %4.2f.
        /// Existing values other than these are left alone, so a second run changes nothing.
        /// </summary>
        private void ModifyAxisInf(string xmlpath)
        {
            var axessnodelist = SelectNodes(doc, xmlpath);
            // A null list means the query helper failed or doc is null. An empty list means the
            // plot has no such axis, for example no ZAxis in a two-dimensional plot.
            if (axessnodelist == null || axessnodelist.Count <= 0)
                return;

            for (var i = 0; i < axessnodelist.Count; i++)
            {
                var datanode = axessnodelist[i];
                if (datanode == null)
                    continue;

                // Only the first Axis child of each matched node is patched.
                var axisnode = SelectSingleNode(datanode, "./Axis");
                XmlNode childnode;

                if (axisnode != null && axisnode.Attributes != null)
                {
                    childnode = SelectSingleNode(axisnode, "./LabelAxis");
                    // XmlAttributeCollection.Append replaces an attribute that already has the
                    // same name. A label that had Decorations but no FontFamilyName therefore ends
                    // up with Decorations reset to 0.
                    if (childnode != null && childnode.Attributes != null &&
                        childnode.Attributes.GetNamedItem("FontFamilyName") == null)
                    {
                        // Segoe UI is also the family FontSettings reports when FontFamilyName
                        // cannot be read, so reading and writing agree.
                        var fontfamilyname = doc.CreateAttribute("FontFamilyName");
                        fontfamilyname.InnerText = "Segoe UI";
                        var decorations = doc.CreateAttribute("Decorations");
                        decorations.InnerText = "0";
                        childnode.Attributes.Append(fontfamilyname);
                        childnode.Attributes.Append(decorations);
                    }

                    // The new ScaleAxis element carries every attribute the font reader and writer
                    // use: colour channels, Scale, family and decorations. The writers only update
                    // attributes that already exist, so each one has to be present from the start.
                    if (SelectSingleNode(axisnode, "./ScaleAxis") == null)
                    {
                        var scalenode = doc.CreateElement("ScaleAxis");

                        var fontfamilyname = doc.CreateAttribute("FontFamilyName");
                        fontfamilyname.InnerText = "Segoe UI";
                        var decorations = doc.CreateAttribute("Decorations");
                        decorations.InnerText = "0";
                        var colorb = doc.CreateAttribute("ColorB");
                        colorb.InnerText = "0";
                        var colorg = doc.CreateAttribute("ColorG");
                        colorg.InnerText = "0";
                        var colorr = doc.CreateAttribute("ColorR");
                        colorr.InnerText = "0";
                        var scale = doc.CreateAttribute("Scale");
                        // Scale 1.2 matches the scale-font default in FontSettings: 1.2 times the
                        // factor 8 gives the 9.6 size used when Scale cannot be read.
                        scale.InnerText = "1.2";


                        scalenode.Attributes.Append(fontfamilyname);
                        scalenode.Attributes.Append(decorations);
                        scalenode.Attributes.Append(colorb);
                        scalenode.Attributes.Append(colorg);
                        scalenode.Attributes.Append(colorr);
                        scalenode.Attributes.Append(scale);

                        // Appended as the last child of Axis. Readers find it by name, so its
                        // position among the children does not matter.
                        axisnode.AppendChild(scalenode);
                    }

                    // AxisFormat is read by ParseAxisLabelFormat and replaced by the axis writers
                    // only when present. The value %4.2f parses as fixed decimal with Whole 4 and
                    // Decimal 2.
                    if (axisnode.Attributes != null && axisnode.Attributes.GetNamedItem("AxisFormat") == null)
                    {
                        var axisformat = doc.CreateAttribute("AxisFormat");
                        axisformat.InnerText = "%4.2f";
                        axisnode.Attributes.Append(axisformat);
                    }
                }
            }
        }

        /// <summary>
        ///     三维图3d旋转标签是后加的，兼容一下
        /// </summary>
        /// <param name="xmlpath"></param>
        private void Modify3dRotateInf(string xmlpath)
        {
            // Only the first node matched by xmlpath gets the rotation default. When the plot-area
            // node is absent nothing is added.
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode == null)
                return;

            // The default written here (axis 1, 0, 0 and angle 45) is what
            // ThreeDimGraphRoateionInfs reads back when the document had no rotation node.
            if (SelectSingleNode(datanode, "./AxisAngleRotation") == null)
            {
                var angleNode = doc.CreateElement("AxisAngleRotation");

                var x = doc.CreateAttribute("X");
                x.InnerText = "1.0";
                var y = doc.CreateAttribute("Y");
                y.InnerText = "0.0";
                var z = doc.CreateAttribute("Z");
                z.InnerText = "0.0";
                var angle = doc.CreateAttribute("Angle");
                angle.InnerText = "45.0";

                angleNode.Attributes.Append(x);
                angleNode.Attributes.Append(y);
                angleNode.Attributes.Append(z);
                angleNode.Attributes.Append(angle);

                datanode.AppendChild(angleNode);
            }
        }

        private void ModifyXmlData()
        {
            // PlotType goes through Parse, so it also sets CurrentParseFunc to the PlotType entry,
            // and the answer may come from that entry's cache instead of the freshly loaded
            // document.
            var plottype = Parse("PlotType") as string;

            // Two-dimensional plots keep Axis directly under XAxis and YAxis. Three-dimensional
            // plots nest it under Dim3Axis and also get a default rotation node. Strip charts and
            // unknown types only get the title and legend defaults below.
            if (plottype == "TwoDimPlot")
            {
                // The YAxis path can match several nodes, and ModifyAxisInf patches each of them.
                ModifyAxisInf("/value/plot/XAxis");
                ModifyAxisInf("/value/plot/YAxis");
            }
            else if (plottype == "ThreeDimPlot")
            {
                // Z axis defaults are only added for three-dimensional plots, the only type here
                // that has a ZAxis path.
                ModifyAxisInf("/value/plot/XAxis/Dim3Axis");
                ModifyAxisInf("/value/plot/YAxis/Dim3Axis");
                ModifyAxisInf("/value/plot/ZAxis/Dim3Axis");
                Modify3dRotateInf("/value/plot/ThreeDimDataPlotArea");
            }

            // Title and legend-title text need FontFamilyName and Decorations for FontSettings and
            // WFontSettings. Both are added together, and only when FontFamilyName is missing.
            var title = SelectSingleNode(doc, "/value/plot/Title");
            if (title != null)
            {
                // Only the first AbsPlotText under the title is patched.
                var plotTextnode = SelectSingleNode(title, "./AbsPlotText");
                if (plotTextnode != null && plotTextnode.Attributes != null &&
                    plotTextnode.Attributes.GetNamedItem("FontFamilyName") == null)
                {
                    var fontfamilyname = doc.CreateAttribute("FontFamilyName");
                    fontfamilyname.InnerText = "Segoe UI";
                    var decorations = doc.CreateAttribute("Decorations");
                    decorations.InnerText = "0";
                    plotTextnode.Attributes.Append(fontfamilyname);
                    plotTextnode.Attributes.Append(decorations);
                }
            }

            var legendNode = SelectSingleNode(doc, "/value/plot/Legend");
            if (legendNode != null)
            {
                // The legend title is the Title child of Legend, the same node FontSettings reads
                // for FontObjId.Legend.
                var legendtitle = SelectSingleNode(legendNode, "./Title");
                if (legendtitle != null && legendtitle.Attributes != null &&
                    legendtitle.Attributes.GetNamedItem("FontFamilyName") == null)
                {
                    var fontfamilyname = doc.CreateAttribute("FontFamilyName");
                    fontfamilyname.InnerText = "Segoe UI";
                    var decorations = doc.CreateAttribute("Decorations");
                    decorations.InnerText = "0";
                    legendtitle.Attributes.Append(fontfamilyname);
                    legendtitle.Attributes.Append(decorations);
                }
            }
        }

        /// <summary>
        ///     处理函数表,用于解析
        /// </summary>
        public Dictionary<string, ParseFunc> _table = new Dictionary<string, ParseFunc>
        {
            {
                "PlotType", new SCPlotTypeParseFunc
                {
                    xmlpath = "/value/plot/type",
                    func = PlotType,
                    write = WPlotType
                }
            },
            {
                "PlotTitle", new SCPlotTitleParseFunc
                {
                    xmlpath = "/value/plot/Title",
                    func = PlotTitle,
                    write = WPlotTitle
                }
            },
            {
                "PlotTitleBackGroundColour", new ParseFunc
                {
                    xmlpath = "/value/plot/Title/AbsPlotText/FillBackground",
                    func = PlotTitleBackGroundColour,
                    write = WPlotTitleBackGroundColour
                }
            },
            {
                "PlotTitleBorderColour", new ParseFunc
                {
                    xmlpath = "/value/plot/Title/AbsPlotText/ShowBorder",
                    func = PlotTitleBorderColour,
                    write = WPlotTitleBorderColour
                }
            },

            {
                "PlotBackGroundColour", new ParseFunc
                {
                    xmlpath = "/value/plot/TwoDimDataPlotArea/DoFill",
                    func = PlotBackGroundColour,
                    write = WPlotBackGroundColour
                }
            },
            {
                "AxesEdgeColour", new ParseFunc
                {
                    xmlpath = "/value/plot/TwoDimDataPlotArea/DoBorder",
                    func = AxesEdgeColour,
                    write = WAxesEdgeColour
                }
            },


            {
                "AxesGridLines", new ParseFunc
                {
                    xmlpath = "/value/plot/TwoDimDataPlotArea/Grid",
                    func = AxesGridLine,
                    write = WAxesGridLine
                }
            },


            {
                "DataSeriesList", new DataSeriesParseFunc
                {
                    xmlpath = "/value/plot/PlotData",
                    func = DataSeriesList,
                    write = WDataSeriesList
                }
            },

            {
                "Legend", new ParseFunc
                {
                    xmlpath = "/value/plot/Legend",
                    func = LegendInf,
                    write = WLegendInf
                }
            },
            {
                "LegendTitle", new ParseFunc
                {
                    xmlpath = "/value/plot/Legend/Title",
                    func = LegendTitle,
                    write = null
                }
            },

            {
                "XAxisInf", new ParseFunc
                {
                    xmlpath = "/value/plot/XAxis",
                    func = XAxisInf,
                    write = WXAxisInf
                }
            },
            {
                "YAxisInf", new ParseFunc
                {
                    xmlpath = "/value/plot/YAxis",
                    func = YAxisInf,
                    write = WYAxisInf
                }
            },
            {
                "ZAxisInf", new ParseFunc
                {
                    xmlpath = "/value/plot/ZAxis",
                    func = ZAxisInf,
                    write = WZAxisInf
                }
            },

            {
                "FontSetting", new FontSettingParseFunc
                {
                    xmlpath = "/value/plot",
                    func = FontSettings,
                    write = WFontSettings
                }
            },

            {
                "TextAnnotationList", new TextAnnotationParseFunc
                {
                    xmlpath = "/value/plot/TextAnnotation/AnnotationItem",
                    func = TextAnnotationList,
                    write = WTextAnnotationList,
                    AddGraphTextAnnotationItem = AddGraphTextAnnotation,
                    RemoveGraphTextAnnotationItem = RemoveGraphTextAnnotation
                }
            },

            {
                "ThreeDimGraphRoateionInfs", new ParseFunc
                {
                    xmlpath = "/value/plot/ThreeDimDataPlotArea/AxisAngleRotation",
                    func = ThreeDimGraphRoateionInfs,
                    write = WThreeDimGraphRoateionInfs
                }
            }
        };

        /// <summary>
        /// Entries for strip-chart documents. Parse and Write search _table first, so for keys
        /// present in both tables (PlotType, PlotTitle, TextAnnotationList) the _table entry
        /// answers. The copies here are still notified by the XmlString setter. Both dictionaries
        /// are instance fields, so every parser has its own entries and caches while sharing the
        /// static delegates.
        /// </summary>
        public Dictionary<string, ParseFunc> _SCtable = new Dictionary<string, ParseFunc>
        {
            {
                "PlotType", new SCPlotTypeParseFunc
                {
                    xmlpath = "/value/plot/type",
                    func = PlotType,
                    write = WPlotType
                }
            },
            {
                "PlotTitle", new SCPlotTitleParseFunc
                {
                    xmlpath = "/value/plot/Title",
                    func = PlotTitle,
                    write = WPlotTitle
                }
            },

            {
                "SCPlotBackGroundColour", new SCBackColorParseFunc
                {
                    xmlpath = "/value/plot/StripChartDataPlotArea/DoFill",
                    func = PlotBackGroundColour,
                    write = WPlotBackGroundColour
                }
            },
            {
                "SCAxesEdgeColour", new SCFrameColorParseFunc
                {
                    xmlpath = "/value/plot/StripChartDataPlotArea/DoBorder",
                    func = AxesEdgeColour,
                    write = WAxesEdgeColour
                }
            },
            {
                "SCAxesGridLines", new SCGridLineParseFunc
                {
                    xmlpath = "/value/plot/StripChartDataPlotArea/Grid",
                    func = AxesGridLine,
                    write = WAxesGridLine
                }
            },

            {
                "SCPlotData", new SCDataSeriesParseFunc
                {
                    xmlpath = "/value/plot/StripChartPlotDataConnecteds/StripChartPlotDataConnected",
                    func = SCPlotData,
                    write = WSCPlotData
                }
            },
            {
                "TimeAxisInf", new SCTimeAxisFunc
                {
                    xmlpath = "/value/plot/TimeAxis",
                    func = TimeAxisInf,
                    write = WTimeAxisInf,
                    WriteYAxesShowAll = writeshowall,
                    WriteSCTimeAxisVisible = writevisible,
                    WriteSCTimeAxisInterval = writeinterval
                }
            },
            {
                "TimeAxisHighVal", new SCTimeAxisHighParseFunc
                {
                    xmlpath = "/value/plot/TimeAxis",
                    func = TimeAxisHighVal,
                    write = WTimeAxisHighVal
                }
            },
            {
                "TimeAxisLowVal", new SCTimeAxisLowParseFunc
                {
                    xmlpath = "/value/plot/TimeAxis",
                    func = TimeAxisLowVal,
                    write = WTimeAxisLowVal
                }
            },
            {
                "SCAxisInf", new SCAxisFunc
                {
                    xmlpath = "/value/plot/StripChartPlotDataConnecteds/StripChartPlotDataConnected",
                    func = SCAxisInf,
                    write = WSCAxisInf,
                    ExchangeSelectedYAxis = ExchangeYAxis
                }
            },
            {
                "SCAxisHighVal", new SCAxisHighParseFunc
                {
                    xmlpath = "/value/plot/StripChartPlotDataConnecteds/StripChartPlotDataConnected/Axis",
                    func = SCAxisHighVal,
                    write = WSCAxisHighVal
                }
            },
            {
                "SCAxisLowVal", new SCAxisLowParseFunc
                {
                    xmlpath = "/value/plot/StripChartPlotDataConnecteds/StripChartPlotDataConnected/Axis",
                    func = SCAxisLowVal,
                    write = WSCAxisLowVal
                }
            },

            {
                "TextAnnotationList", new TextAnnotationParseFunc
                {
                    xmlpath = "/value/plot/TextAnnotation/AnnotationItem",
                    func = TextAnnotationList,
                    write = WTextAnnotationList,
                    AddGraphTextAnnotationItem = AddGraphTextAnnotation,
                    RemoveGraphTextAnnotationItem = RemoveGraphTextAnnotation
                }
            }
        };

        #region constructed

        /// <summary>
        /// Loads the initial XML and adds defaults. It then gives a reference to this instance to
        /// the entries whose readers or writers call back into the parser. The back-references are
        /// set after ModifyXmlData, which only uses the PlotType entry, and that entry does not
        /// call back.
        /// </summary>
        public PlotWidgetParser(string xmlstring)
        {
            // A null or empty string leaves doc as an empty document. Every reader then finds no
            // node and returns null or its own default.
            _xmlstring = xmlstring;
            doc = new XmlDocument();
            if (_xmlstring != null && _xmlstring != "")
            {
                doc.LoadXml(_xmlstring);
                ModifyXmlData();
            }
            // Each link is set only when the key exists and the entry is of the type that holds
            // CurrentPlotWidgetParser. The four limit entries are linked when they are
            // DataRangeParseFunc instances.
            ParseFunc tmp;
            if (_table.TryGetValue("DataSeriesList", out tmp))
                if (tmp is DataSeriesParseFunc)
                    (tmp as DataSeriesParseFunc).CurrentPlotWidgetParser = this;
            if (_table.TryGetValue("FontSetting", out tmp))
                if (tmp is FontSettingParseFunc)
                    (tmp as FontSettingParseFunc).CurrentPlotWidgetParser = this;
            // The time-axis entry calls back for its high and low limits. The limit entries call
            // back to reach the TimeAxisInf and SCAxisInf caches.
            if (_SCtable.TryGetValue("TimeAxisInf", out tmp))
                if (tmp is SCTimeAxisFunc)
                    (tmp as SCTimeAxisFunc).CurrentPlotWidgetParser = this;

            if (_SCtable.TryGetValue("TimeAxisHighVal", out tmp))
                if (tmp is DataRangeParseFunc)
                    (tmp as DataRangeParseFunc).CurrentPlotWidgetParser = this;

            if (_SCtable.TryGetValue("TimeAxisLowVal", out tmp))
                if (tmp is DataRangeParseFunc)
                    (tmp as DataRangeParseFunc).CurrentPlotWidgetParser = this;

            if (_SCtable.TryGetValue("SCAxisInf", out tmp))
                if (tmp is SCAxisFunc)
                    (tmp as SCAxisFunc).CurrentPlotWidgetParser = this;

            if (_SCtable.TryGetValue("SCAxisHighVal", out tmp))
                if (tmp is DataRangeParseFunc)
                    (tmp as DataRangeParseFunc).CurrentPlotWidgetParser = this;

            if (_SCtable.TryGetValue("SCAxisLowVal", out tmp))
                if (tmp is DataRangeParseFunc)
                    (tmp as DataRangeParseFunc).CurrentPlotWidgetParser = this;
        }

        #endregion

        #region interface

        /// <summary>
        ///     解析指定类型值数据
        /// </summary>
        /// <param name="typekey"></param>
        /// <returns></returns>
        public object Parse(string typekey, object DataDesc = null)
        {
            // Looks typekey up in _table, then in _SCtable. An unknown key, or an entry without a
            // reader, returns null. A fresh read happens only while the entry reports Updated.
            // Otherwise the cached LastParseResult is returned, or for keyed caches such as fonts,
            // the entry's GetLastParseResultByDesc(DataDesc).
            object ret = null;
            ParseFunc desc;
            if (_table.TryGetValue(typekey, out desc))
            {
                // Set before the reader runs, because the static readers store their result
                // through CurrentParseFunc.LastParseResult.
                CurrentParseFunc = desc;

                if (desc.func != null)
                {
                    // When the entry is not Updated, doc is not queried at all. The answer is
                    // whatever the last read or the writers left in the cache.
                    if (desc.Updated)
                    {
                        ret = desc.func(doc, desc.xmlpath, DataDesc);
                    }
                    else if (DataDesc == null)
                    {
                        ret = desc.LastParseResult;
                    }
                    else
                    {
                        // DataDesc selects a cached sub-result. For example, a FontObjId selects
                        // one of the FontSetting values the font reader stores per id.
                        ret = desc.GetLastParseResultByDesc(DataDesc);
                    }
                }
            }
            else if (_SCtable.TryGetValue(typekey, out desc))
            {
                CurrentParseFunc = desc;
                if (desc.func != null)
                {
                    if (desc.Updated)
                    {
                        ret = desc.func(doc, desc.xmlpath, DataDesc);
                    }
                    else if (DataDesc == null)
                    {
                        ret = desc.LastParseResult;
                    }
                    else 
                    {
                        ret = desc.GetLastParseResultByDesc(DataDesc);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        ///     写入指定类型
        /// </summary>
        /// <param name="typekey"></param>
        /// <param name="DataDesc"></param>
        public void Write(string typekey, object DataDesc)
        {
            // Writes DataDesc into the document through the entry's writer. Unknown keys and
            // entries without a writer do nothing, for example LegendTitle. Writers also patch the
            // entry's cached result where one exists, so a later Parse served from the cache
            // reflects the write.
            ParseFunc desc;
            if (_table.TryGetValue(typekey, out desc))
            {
                CurrentParseFunc = desc;
                if (desc.write != null)
                    desc.write(doc, desc.xmlpath, DataDesc);
            }
            else if (_SCtable.TryGetValue(typekey, out desc))
            {
                CurrentParseFunc = desc;
                if (desc.func != null)
                    desc.write(doc, desc.xmlpath, DataDesc);
            }
        }

        /// <summary>
        /// Returns the plot's XML with the bulky data removed. For 2D and 3D plots that is every
        /// PlotData/DataSets/DataSet node; for strip charts it is the DataLogger/DataPoints node.
        /// The removal works on a deep clone, so doc and every cache keep their data.
        /// </summary>
        public string getPlotPropertiesString()
        {
            var tempDoc = new XmlDocument();
            // CloneNode(true) copies the whole tree, so the removals below never affect doc.
            tempDoc = (XmlDocument) doc.CloneNode(true);
            var plottype = Parse("PlotType") as string;
            // Any other type value, or a document with no type node, returns the full XML
            // unchanged.
            if (plottype == "TwoDimPlot" || plottype == "ThreeDimPlot")
            {
                var nodelist = tempDoc.SelectNodes("/value/plot/PlotData/DataSets/DataSet");
                if (nodelist != null && nodelist.Count > 0)
                    for (var i = 0; i < nodelist.Count; i++)
                    {
                        var datanode = nodelist[i];
                        if (datanode != null)
                            datanode.ParentNode.RemoveChild(datanode);
                    }
            }
            else if (plottype == "StripChartPlot")
            {
                // Only the first DataPoints node under DataLogger is removed.
                var node = tempDoc.SelectSingleNode("/value/plot/DataLogger/DataPoints");
                if (node != null)
                    node.ParentNode.RemoveChild(node);
            }
            return tempDoc.InnerXml;
        }

        #endregion

        #region Static member

        /// <summary>
        /// True only for a non-null node that has at least one attribute, with a non-empty
        /// attribute name. A node with no attributes is therefore reported as NodeNull by the
        /// callers, not as a missing attribute.
        /// </summary>
        private static bool IsValidNodeAttr(XmlNode datanode, string attrname)
        {
            return datanode != null && datanode.Attributes != null && datanode.Attributes.Count > 0 && attrname != null
                   && attrname != "";
        }

        /// <summary>
        /// Same test for child lookups. The node must have at least one child node of any kind
        /// (element, text or comment), and the path must be non-empty.
        /// </summary>
        private static bool IsValidChildNode(XmlNode datanode, string childname)
        {
            return datanode != null && datanode.ChildNodes != null && datanode.ChildNodes.Count > 0
                   && childname != null && childname != "";
        }

        #endregion

        #region Static Method

        /// <summary>
        /// Reads one attribute as text. Returns Success with its InnerText, ParseException when the
        /// node has attributes but not this one, and NodeNull when the node is null or has none. In
        /// both failure cases ret is the empty string. Callers compare it with "0" or "1", so it
        /// counts as neither.
        /// </summary>
        private static ErroCode GetNodeAttrValue(XmlNode datanode, string attrname, out string ret)
        {
            ret = "";
            var err = ErroCode.Success;
            if (IsValidNodeAttr(datanode, attrname))
            {
                var tmpNode = datanode.Attributes.GetNamedItem(attrname);
                if (tmpNode != null)
                    ret = tmpNode.InnerText;
                else
                    err = ErroCode.ParseException;
            }
            else
            {
                err = ErroCode.NodeNull;
            }
            return err;
        }

        /// <summary>
        /// Finds an existing attribute node by name and never creates one. This is why every writer
        /// built on it leaves the document unchanged, returning ParseException, when the attribute
        /// is missing.
        /// </summary>
        private static ErroCode GetNodeByAttrName(ref XmlNode datanode, string p, out XmlNode ret)
        {
            ret = null;
            var err = ErroCode.Success;
            if (!IsValidNodeAttr(datanode, p))
                return ErroCode.NodeNull;
            var childnode = datanode.Attributes.GetNamedItem(p);
            if (childnode != null)
                ret = childnode;
            else
                err = ErroCode.ParseException;

            return err;
        }

        /// <summary>
        /// Resolves childpath as XPath relative to datanode and returns the first match. Returns
        /// NodeNull when datanode has no children, and ParseException when nothing matches or the
        /// expression is invalid.
        /// </summary>
        private static ErroCode GetNodeByNodePath(ref XmlNode datanode, string childpath, out XmlNode ret)
        {
            ret = null;
            var err = ErroCode.Success;
            if (!IsValidChildNode(datanode, childpath))
                return ErroCode.NodeNull;
            var childnode = SelectSingleNode(datanode, childpath);
            if (childnode != null)
                ret = childnode;
            else
                err = ErroCode.ParseException;
            return err;
        }

        /// <summary>
        /// Public wrapper with the same result codes and the same empty-string fallback as
        /// GetNodeAttrValue.
        /// </summary>
        public static ErroCode AttrToString(XmlNode datanode, string p, out string ret)
        {
            return GetNodeAttrValue(datanode, p, out ret);
        }

        /// <summary>
        /// Sets the text of an existing attribute. A missing attribute leaves the node unchanged;
        /// the error code is returned, and the callers in this class ignore it.
        /// </summary>
        public static ErroCode StringToAttr(ref XmlNode datanode, string p, string value)
        {
            XmlNode ret = null;
            var err = GetNodeByAttrName(ref datanode, p, out ret);
            if (err == ErroCode.Success)
                ret.InnerText = value;
            return err;
        }

        /// <summary>
        /// Parses through LocalizationHelper.DoubleTryParseInvariant. A present but unparsable
        /// value gives ParseException and ret 0, so callers keep their own defaults.
        /// </summary>
        private static ErroCode AttrToDouble(XmlNode datanode, string p, out double ret)
        {
            ret = 0d;
            string tmp;
            var err = GetNodeAttrValue(datanode, p, out tmp);
            if (err == ErroCode.Success)
            {
                if (!LocalizationHelper.DoubleTryParseInvariant(tmp, out ret))
                    err = ErroCode.ParseException;
            }

            return err;
        }

        /// <summary>
        /// Writes with the invariant culture, so 1.5 is stored as "1.5" whatever the thread culture
        /// is.
        /// </summary>
        private static ErroCode DoubleToAttr(ref XmlNode datanode, string p, double value)
        {
            XmlNode ret = null;
            var err = GetNodeByAttrName(ref datanode, p, out ret);
            if (err == ErroCode.Success)
                ret.InnerText = value.ToString(CultureInfo.InvariantCulture);
            return err;
        }

        /// <summary>
        /// byte.TryParse accepts 0 to 255 only, so "256" or "-1" gives ParseException.
        /// </summary>
        private static ErroCode AttrToByte(XmlNode datanode, string p, out byte ret)
        {
            ret = 0;
            string tmp;
            var err = GetNodeAttrValue(datanode, p, out tmp);
            if (err == ErroCode.Success)
            {
                if (!byte.TryParse(tmp, out ret))
                    err = ErroCode.ParseException;
            }

            return err;
        }

        /// <summary>
        /// Colour is split over ColorB, ColorG and ColorR on the node itself. All three must parse
        /// as bytes, otherwise the result stays opaque black with ParseException. A successful read
        /// is always fully opaque: B 0, G 128, R 255 gives a Color with A 255 and those channels.
        /// </summary>
        private static ErroCode AttrToColors(XmlNode datanode, string p, out Color ret)
        {
            ret = Colors.Black;
            var err = ErroCode.Success;
            byte b, g, r;
            // The && chain short-circuits, so a bad ColorB stops the G and R reads.
            if (AttrToByte(datanode, "ColorB", out b) == ErroCode.Success &&
                AttrToByte(datanode, "ColorG", out g) == ErroCode.Success &&
                AttrToByte(datanode, "ColorR", out r) == ErroCode.Success)
            {
                ret.A = 255;
                ret.B = b;
                ret.G = g;
                ret.R = r;
            }
            else
            {
                err = ErroCode.ParseException;
            }
            return err;
        }

        /// <summary>
        /// Writes the three channels as decimal bytes; the alpha channel is not stored. Nothing is
        /// written unless all three attributes already exist, because all three are looked up
        /// before any is changed.
        /// </summary>
        private static ErroCode ColorsToAttr(ref XmlNode datanode, string p, Color color)
        {
            XmlNode b, g, r;
            var err = ErroCode.Success;
            if (GetNodeByAttrName(ref datanode, "ColorB", out b) == ErroCode.Success &&
                GetNodeByAttrName(ref datanode, "ColorG", out g) == ErroCode.Success &&
                GetNodeByAttrName(ref datanode, "ColorR", out r) == ErroCode.Success)
            {
                b.InnerText = color.B.ToString();
                g.InnerText = color.G.ToString();
                r.InnerText = color.R.ToString();
            }
            else
            {
                err = ErroCode.ParseException;
            }
            return err;
        }

        /// <summary>
        /// Int32.TryParse with the current culture and the default integer style, which allows
        /// surrounding whitespace and a leading sign.
        /// </summary>
        private static ErroCode AttrToInt32(XmlNode datanode, string p, out int ret)
        {
            ret = 0;
            string tmp;
            var err = GetNodeAttrValue(datanode, p, out tmp);
            if (err == ErroCode.Success)
            {
                if (!Int32.TryParse(tmp, out ret))
                    err = ErroCode.ParseException;
            }

            return err;
        }

        /// <summary>
        /// Writes the integer text into an existing attribute only.
        /// </summary>
        private static ErroCode Int32ToAttr(ref XmlNode datanode, string p, int value)
        {
            XmlNode ret = null;
            var err = GetNodeByAttrName(ref datanode, p, out ret);
            if (err == ErroCode.Success)
                ret.InnerText = value.ToString();
            return err;
        }

        /// <summary>
        /// Used for Decorations values. Anything outside -32768 to 32767 is a ParseException.
        /// </summary>
        private static ErroCode AttrToInt16(XmlNode datanode, string p, out Int16 ret)
        {
            ret = 0;
            string tmp;
            var err = GetNodeAttrValue(datanode, p, out tmp);
            if (err == ErroCode.Success)
            {
                if (!Int16.TryParse(tmp, out ret))
                    err = ErroCode.ParseException;
            }

            return err;
        }

        /// <summary>
        /// Writes a 16-bit value into an existing attribute only.
        /// </summary>
        private static ErroCode Int16ToAttr(ref XmlNode datanode, string p, Int16 value)
        {
            XmlNode ret = null;
            var err = GetNodeByAttrName(ref datanode, p, out ret);
            if (err == ErroCode.Success)
                ret.InnerText = value.ToString();
            return err;
        }


        /// <summary>
        /// Two-step read: first the child found by the relative XPath, then its colour channels.
        /// ret stays black unless both steps succeed, and the code of the first failing step is
        /// returned.
        /// </summary>
        private static ErroCode ChildNodeToColor(XmlNode datanode, string xmlpath, string attrname, out Color ret)
        {
            ret = Colors.Black;
            XmlNode childnode = null;
            var err = GetNodeByNodePath(ref datanode, xmlpath, out childnode);
            if (err == ErroCode.Success)
            {
                Color tmpret;
                err = AttrToColors(childnode, attrname, out tmpret);
                if (err == ErroCode.Success) ret = tmpret;
            }
            return err;
        }

        /// <summary>
        /// Mirrors ChildNodeToColor for writing. A missing child or a missing channel attribute
        /// leaves the document unchanged.
        /// </summary>
        private static ErroCode ColorToChildNode(ref XmlNode datanode, string xmlpath, string attrname, Color value)
        {
            XmlNode ret = null;
            var err = GetNodeByNodePath(ref datanode, xmlpath, out ret);
            if (err == ErroCode.Success)
                err = ColorsToAttr(ref ret, attrname, value);
            return err;
        }

        /// <summary>
        /// Public two-step string read. ret is empty unless both the child and its attribute exist.
        /// </summary>
        public static ErroCode ChildNodeToString(XmlNode datanode, string xmlpath, string attrname, out string ret)
        {
            ret = "";
            XmlNode childnode = null;
            var err = GetNodeByNodePath(ref datanode, xmlpath, out childnode);
            if (err == ErroCode.Success)
            {
                string tmpret;
                err = AttrToString(childnode, attrname, out tmpret);
                if (err == ErroCode.Success) ret = tmpret;
            }
            return err;
        }

        /// <summary>
        /// Public two-step string write into an attribute that must already exist on the child.
        /// </summary>
        public static ErroCode StringToChildNode(ref XmlNode datanode, string xmlpath, string attrname, string value)
        {
            XmlNode ret = null;
            var err = GetNodeByNodePath(ref datanode, xmlpath, out ret);
            if (err == ErroCode.Success)
                err = StringToAttr(ref ret, attrname, value);
            return err;
        }

        /// <summary>
        /// Two-step integer read. ret stays 0 unless the child exists and the attribute parses.
        /// </summary>
        private static ErroCode ChildNodeToInt32(XmlNode datanode, string xmlpath, string attrname, out int ret)
        {
            ret = 0;
            XmlNode childnode = null;
            var err = GetNodeByNodePath(ref datanode, xmlpath, out childnode);
            if (err == ErroCode.Success)
            {
                int tmpret;
                err = AttrToInt32(childnode, attrname, out tmpret);
                if (err == ErroCode.Success) ret = tmpret;
            }
            return err;
        }

        /// <summary>
        /// Two-step integer write into an existing attribute of the child.
        /// </summary>
        private static ErroCode Int32ToChildNode(ref XmlNode datanode, string xmlpath, string attrname, int value)
        {
            XmlNode ret = null;
            var err = GetNodeByNodePath(ref datanode, xmlpath, out ret);
            if (err == ErroCode.Success)
                err = Int32ToAttr(ref ret, attrname, value);
            return err;
        }

        /// <summary>
        /// Two-step 16-bit read, used for Decorations under title, legend and axis text nodes.
        /// </summary>
        private static ErroCode ChildNodeToInt16(XmlNode datanode, string xmlpath, string attrname, out Int16 ret)
        {
            ret = 0;
            XmlNode childnode = null;
            var err = GetNodeByNodePath(ref datanode, xmlpath, out childnode);
            if (err == ErroCode.Success)
            {
                Int16 tmpret;
                err = AttrToInt16(childnode, attrname, out tmpret);
                if (err == ErroCode.Success) ret = tmpret;
            }
            return err;
        }

        /// <summary>
        /// Two-step 16-bit write into an existing attribute.
        /// </summary>
        private static ErroCode Int16ToChildNode(ref XmlNode datanode, string xmlpath, string attrname, Int16 value)
        {
            XmlNode ret = null;
            var err = GetNodeByNodePath(ref datanode, xmlpath, out ret);
            if (err == ErroCode.Success)
                err = Int16ToAttr(ref ret, attrname, value);
            return err;
        }

        /// <summary>
        /// Two-step double read. ret stays 0 unless the child exists and the value parses.
        /// </summary>
        private static ErroCode ChildNodeToDouble(XmlNode datanode, string xmlpath, string attrname, out double ret)
        {
            ret = 0d;
            XmlNode childnode = null;
            var err = GetNodeByNodePath(ref datanode, xmlpath, out childnode);
            if (err == ErroCode.Success)
            {
                double tmpret;
                err = AttrToDouble(childnode, attrname, out tmpret);
                if (err == ErroCode.Success) ret = tmpret;
            }
            return err;
        }

        /// <summary>
        /// Two-step double write with invariant formatting into an existing attribute.
        /// </summary>
        private static ErroCode DoubleToChildNode(ref XmlNode datanode, string xmlpath, string attrname, double value)
        {
            XmlNode ret = null;
            var err = GetNodeByNodePath(ref datanode, xmlpath, out ret);
            if (err == ErroCode.Success)
                err = DoubleToAttr(ref ret, attrname, value);
            return err;
        }

        /// <summary>
        /// Runs XPath against the whole document and returns the first match or null. Invalid
        /// expressions and any other exception also become null, so callers cannot tell a bad
        /// expression from a missing node.
        /// </summary>
        public static XmlNode SelectSingleNode(XmlDocument doc, string xmlpath)
        {
            XmlNode ret = null;
            // A null document or an empty path returns null without running XPath.
            if (doc == null || xmlpath == null || xmlpath == "")
                return null;
            try
            {
                ret = doc.SelectSingleNode(xmlpath);
            }
            catch (XPathException)
            {
                return null;
            }
            catch
            {
                return null;
            }
            return ret;
        }

        /// <summary>
        /// List form of the document query. Returns null on any failure, and an empty list when the
        /// expression is valid but matches nothing.
        /// </summary>
        public static XmlNodeList SelectNodes(XmlDocument doc, string xmlpath)
        {
            XmlNodeList ret = null;
            if (doc == null || xmlpath == null || xmlpath == "")
                return null;
            try
            {
                ret = doc.SelectNodes(xmlpath);
            }
            catch (XPathException)
            {
                return null;
            }
            catch
            {
                return null;
            }
            return ret;
        }

        /// <summary>
        /// Node-relative version. Paths starting with ./ are evaluated from node, while absolute
        /// paths still search from the document root.
        /// </summary>
        private static XmlNode SelectSingleNode(XmlNode node, string xmlpath)
        {
            XmlNode ret = null;
            if (node == null || xmlpath == null || xmlpath == "")
                return null;
            try
            {
                ret = node.SelectSingleNode(xmlpath);
            }
            catch (XPathException)
            {
                return null;
            }
            catch
            {
                return null;
            }
            return ret;
        }

        /// <summary>
        /// Node-relative list query with the same null-on-error rule.
        /// </summary>
        private static XmlNodeList SelectNodes(XmlNode node, string xmlpath)
        {
            XmlNodeList ret = null;
            if (node == null || xmlpath == null || xmlpath == "")
                return null;
            try
            {
                ret = node.SelectNodes(xmlpath);
            }
            catch (XPathException)
            {
                return null;
            }
            catch
            {
                return null;
            }
            return ret;
        }

        /// <summary>
        /// Converts a stored symbol name back to PlotPointSymbolsEnum with the case-sensitive
        /// Enum.Parse. Any exception makes it return false and leaves Square in the out value.
        /// Enum.Parse also accepts numeric strings. Callers only write a Shape when this returns
        /// true.
        /// </summary>
        private static bool SymbolStyleEnumParse(string style, out PlotPointSymbolsEnum symbolstyle)
        {
            symbolstyle = PlotPointSymbolsEnum.Square;
            try
            {
                symbolstyle = (PlotPointSymbolsEnum) Enum.Parse(typeof (PlotPointSymbolsEnum), style);
            }
            catch (ArgumentNullException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same conversion for line-style names. A failure returns false with Solid in the out
        /// value, and the callers then skip writing Style.
        /// </summary>
        private static bool LineStyleEnumParse(string style, out PlotLineStyles linestyle)
        {
            linestyle = PlotLineStyles.Solid;
            try
            {
                linestyle = (PlotLineStyles) Enum.Parse(typeof (PlotLineStyles), style);
            }
            catch (ArgumentNullException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        #endregion

        #region funcs

        /// <summary>
        ///     plot类型
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static object PlotType(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Returns the text of the type node, such as TwoDimPlot, ThreeDimPlot or
            // StripChartPlot, which the rest of the parser compares against. Returns null when the
            // node is missing.
            object ret = null;
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode != null)
                ret = datanode.InnerText;
             // The result is cached even when null, so a missing type node is remembered until the
             // entry is updated.
             CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        /// Replaces the node text only when DataDesc is a string. The cache is refreshed only if an
        /// earlier read left a non-null result, so an entry never parsed stays empty until its next
        /// read.
        /// </summary>
        private static object WPlotType(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var node = SelectSingleNode(doc, xmlpath);
            if (node != null && DataDesc is String)
            {
                node.InnerText = DataDesc as String;
                if (CurrentParseFunc.LastParseResult != null)
                {
                    CurrentParseFunc.LastParseResult = DataDesc;
                }
            }
            return null;
        }

        /// <summary>
        ///     标题文本
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static object PlotTitle(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Builds a TextAndVisible from the AbsPlotText child of the title. Text defaults to
            // empty and Visible to true. Any stored Visible other than "1" turns it off, but a
            // missing attribute keeps true. Returns null when either node is missing.
            TextAndVisible ret = null;
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode != null)
            {
                var plotTextnode = SelectSingleNode(datanode,"./AbsPlotText");
                if (plotTextnode != null)
                {
                    ret = new TextAndVisible();
                    ret.Text = "";
                    ret.Visible = true;
                    string tmp;

                    // A missing Text attribute keeps the empty string.
                    if (AttrToString(plotTextnode, "Text", out tmp) == ErroCode.Success)
                        ret.Text = tmp;

                    if (AttrToString(plotTextnode, "Visible", out tmp) == ErroCode.Success)
                        ret.Visible =tmp=="1"?true:false;
                }
            }
            // A missing title or AbsPlotText caches null.
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        /// Writes Text, and Visible as 1 or 0, into existing AbsPlotText attributes. DataDesc of
        /// any other type is ignored.
        /// </summary>
        private static object WPlotTitle(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode != null)
            {
                var plotTextnode = SelectSingleNode(datanode, "./AbsPlotText");
                if (plotTextnode != null && DataDesc is TextAndVisible)
                {
                    StringToAttr(ref plotTextnode, "Text", (DataDesc as TextAndVisible).Text);
                    StringToAttr(ref plotTextnode, "Visible", (DataDesc as TextAndVisible).Visible?"1":"0");
                    if (CurrentParseFunc.LastParseResult != null)
                    {
                        CurrentParseFunc.LastParseResult = DataDesc;
                    }
                }
            }

            return null;
        }

        /// <summary>
        ///     标题背景
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static object PlotTitleBackGroundColour(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Title fill: Action "0" means no fill. Any other Action, including a missing one read
            // as empty, leads to a colour read, and only a readable colour makes the result
            // visible. Action 1 with a broken colour therefore still comes back as invisible
            // black. Returns null when the FillBackground node is missing.
            object ret = null;
            var datanode =  SelectSingleNode(doc, xmlpath);
            if (datanode != null)
            {
                var result = new ColorAndVisible();
                result.Colour = Colors.Black;
                result.Visible = false;
                string visible;
                // The return code is ignored. A missing Action leaves visible empty, which is
                // treated like a set flag.
                AttrToString(datanode, "Action", out visible);
                Color tmpcolor;
                if (visible != "0")
                    if (AttrToColors(datanode, "Color", out tmpcolor) == ErroCode.Success)
                    {
                        result.Colour = tmpcolor;
                        result.Visible = true;
                    }
                ret = result;
            }
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        /// Stores the colour channels, and Action as 1 or 0, each only if its attributes already
        /// exist.
        /// </summary>
        private static object WPlotTitleBackGroundColour(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var datanode = SelectSingleNode(doc,xmlpath);
            if (datanode != null)
            {
                if (DataDesc != null && DataDesc is ColorAndVisible)
                {
                    ColorsToAttr(ref datanode, "Color", (DataDesc as ColorAndVisible).Colour);
                    StringToAttr(ref datanode, "Action", (DataDesc as ColorAndVisible).Visible ? "1" : "0");
                    if (CurrentParseFunc.LastParseResult != null)
                    {
                        CurrentParseFunc.LastParseResult = DataDesc;
                    }
                }
            }

            return null;
        }

        /// <summary>
        ///     标题边框颜色
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static object PlotTitleBorderColour(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Same rule as the fill. The ShowBorder node's Action and colour give a
            // ColorAndVisible, which is invisible black when Action is "0" or the colour is
            // unreadable.
            object ret = null;
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode != null)
            {
                var result = new ColorAndVisible();
                result.Colour = Colors.Black;
                result.Visible = false;
                string visible;
                AttrToString(datanode, "Action", out visible);
                Color tmpcolor;
                if (visible != "0")
                    if (AttrToColors(datanode, "Color", out tmpcolor) == ErroCode.Success)
                    {
                        result.Colour = tmpcolor;
                        result.Visible = true;
                    }
                ret = result;
            }
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        /// Border counterpart of the title-fill writer, with the same existing-attribute rule.
        /// </summary>
        private static object WPlotTitleBorderColour(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode != null)
            {
                if (DataDesc != null && DataDesc is ColorAndVisible)
                {
                    ColorsToAttr(ref datanode, "Color", (DataDesc as ColorAndVisible).Colour);
                    StringToAttr(ref datanode, "Action", (DataDesc as ColorAndVisible).Visible ? "1" : "0");
                    if (CurrentParseFunc.LastParseResult != null)
                    {
                        CurrentParseFunc.LastParseResult = DataDesc;
                    }
                }
            }

            return null;
        }

        /// <summary>
        ///     图绘制区颜色
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static object PlotBackGroundColour(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Plot-area fill. The xmlpath comes from the entry, so one function serves both the 2D
            // and the strip-chart DoFill node. Example: Action 1 with all three channels 255 gives
            // visible opaque white. Action 0 gives invisible black, whatever the channels hold.
            object ret = null;
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode != null)
            {
                var result = new ColorAndVisible();
                result.Colour = Colors.Black;
                result.Visible = false;
                string isFilled;
                AttrToString(datanode, "Action", out isFilled);
                Color fillcolor;
                if (isFilled != "0")
                    if (AttrToColors(datanode, "Color", out fillcolor) == ErroCode.Success)
                    {
                        result.Colour = fillcolor;
                        result.Visible = true;
                    }
                ret = result;
            }
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        /// Writer shared by the 2D and strip-chart fill entries through their xmlpath.
        /// </summary>
        private static object WPlotBackGroundColour(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode != null)
            {
                if (DataDesc != null && DataDesc is ColorAndVisible)
                {
                    ColorsToAttr(ref datanode, "Color", (DataDesc as ColorAndVisible).Colour);
                    StringToAttr(ref datanode, "Action", (DataDesc as ColorAndVisible).Visible ? "1" : "0");
                    if (CurrentParseFunc.LastParseResult != null)
                    {
                        CurrentParseFunc.LastParseResult = DataDesc;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The border node has the same Action-plus-colour layout as the fill node, so the fill
        /// reader is reused with the border path.
        /// </summary>
        private static object AxesEdgeColour(XmlDocument doc, string xmlpath, object DataDesc)
        {
            return PlotBackGroundColour(doc, xmlpath,DataDesc);
        }

        /// <summary>
        /// The border writer reuses the fill writer for the same reason.
        /// </summary>
        private static object WAxesEdgeColour(XmlDocument doc,string xmlpath, object DataDesc)
        {
            return WPlotBackGroundColour(doc, xmlpath, DataDesc);
        }

        /// <summary>
        /// Derives the major grid type from three Visible flags. Grid "0" gives NoGrid. Otherwise,
        /// XGrid and YGrid both not "0" give Mesh; XGrid anything but "1" gives VerticalGrid; the
        /// remaining case, XGrid "1" with YGrid "0", gives HorizontalGrid. Missing flags read as
        /// empty, which counts as not "0", so a bare Grid node means Mesh.
        /// </summary>
        private static void GridTypesOfAxesGridLine(XmlNode datanode, ref AxesGridLines tmp)
        {
            if (datanode == null || tmp == null)
                return;
            string gridvisible;
            AttrToString(datanode, "Visible", out gridvisible);

            string Xgridvisible;
            ChildNodeToString(datanode, "./XGrid", "Visible", out Xgridvisible);
            string Ygridvisible;
            ChildNodeToString(datanode, "./YGrid", "Visible", out Ygridvisible);

            if (gridvisible != "0")
            {
                if (Xgridvisible != "0" && Ygridvisible != "0")
                    tmp.DspMajorGridType = GridTypes.Mesh;
                else if (Xgridvisible != "1")
                    tmp.DspMajorGridType = GridTypes.VerticalGrid;
                else
                    tmp.DspMajorGridType = GridTypes.HorizontalGrid;
            }
            else
            {
                tmp.DspMajorGridType = GridTypes.NoGrid;
            }
        }

        /// <summary>
        /// Inverse of GridTypesOfAxesGridLine. HorizontalGrid writes XGrid 1 and YGrid 0, and the
        /// final branch (vertical) writes XGrid 0 and YGrid 1, so reading back gives the same type.
        /// Only existing Visible attributes change.
        /// </summary>
        private static void WGridTypesOfAxesGridLine(AxesGridLines gridlinesinf, ref XmlNode datanode)
        {
            if (gridlinesinf == null || datanode == null)
                return;

            if (gridlinesinf.DspMajorGridType == GridTypes.NoGrid)
            {
                StringToAttr(ref datanode, "Visible", "0");

                // With no grid, both axis flags are also cleared. Switching back to Mesh sets them
                // again in the branch below.
                StringToChildNode(ref datanode, "./XGrid", "Visible", "0");
                StringToChildNode(ref datanode, "./YGrid", "Visible", "0");
            }
            else
            {
                StringToAttr(ref datanode, "Visible", "1");
                if (gridlinesinf.DspMajorGridType == GridTypes.Mesh)
                {
                    StringToChildNode(ref datanode, "./XGrid", "Visible", "1");
                    StringToChildNode(ref datanode, "./YGrid", "Visible", "1");
                }

                else if (gridlinesinf.DspMajorGridType == GridTypes.HorizontalGrid)
                {
                    StringToChildNode(ref datanode, "./XGrid", "Visible", "1");
                    StringToChildNode(ref datanode, "./YGrid", "Visible", "0");
                }


                else
                {
                    StringToChildNode(ref datanode, "./XGrid", "Visible", "0");
                    StringToChildNode(ref datanode, "./YGrid", "Visible", "1");
                }
            }
        }

        /// <summary>
        /// Builds AxesGridLines from the Grid node. The grid type comes from the Visible flags, the
        /// minor grid is on unless PlotMinorGrid is "0", and the major and minor colours come from
        /// the MajorGridLine and MinorGridLine children. Unreadable colours give black.
        /// GridTypesOfAxesGridLine replaces the Mesh default on every path.
        /// </summary>
        private static object AxesGridLine(XmlDocument doc, string xmlpath, object DataDesc)
        {
            object ret = null;
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode != null)
            {
                var tmp = new AxesGridLines();
                tmp.DspMajorGridType = GridTypes.Mesh;
                GridTypesOfAxesGridLine(datanode, ref tmp);
                string visible;
                // The return code is ignored, so a missing PlotMinorGrid reads as empty and counts
                // as on.
                AttrToString(datanode, "PlotMinorGrid", out visible);
                tmp.IsDspMinorGridLines = visible != "0" ? true : false;
                tmp.MajorGridLinesColour = Colors.Black;
                tmp.MinorGridLinesColour = Colors.Black;
                Color tmpcolor;
                if (ChildNodeToColor(datanode, "./MajorGridLine", "Color", out tmpcolor) == ErroCode.Success)
                    tmp.MajorGridLinesColour = tmpcolor;
                if (ChildNodeToColor(datanode, "./MinorGridLine", "Color", out tmpcolor) == ErroCode.Success)
                    tmp.MinorGridLinesColour = tmpcolor;
                ret = tmp;
            }
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        /// Writes the grid type flags, PlotMinorGrid and the two colours. Each write is skipped on
        /// its own when its attribute or child is missing. The DataDesc object itself becomes the
        /// cache when one existed.
        /// </summary>
        private static object WAxesGridLine(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var gridlinesinf = DataDesc as AxesGridLines;
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode != null && gridlinesinf != null)
            {
                WGridTypesOfAxesGridLine(gridlinesinf, ref datanode);
                if (gridlinesinf.IsDspMinorGridLines)
                    StringToAttr(ref datanode, "PlotMinorGrid", "1");
                else
                    StringToAttr(ref datanode, "PlotMinorGrid", "0");
                ColorToChildNode(ref datanode, "./MajorGridLine", "Color", gridlinesinf.MajorGridLinesColour);
                ColorToChildNode(ref datanode, "./MinorGridLine", "Color", gridlinesinf.MinorGridLinesColour);
                if (CurrentParseFunc.LastParseResult != null)
                {
                    CurrentParseFunc.LastParseResult = DataDesc;
                }
            }

            return null;
        }

        /// <summary>
        ///     图标题
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static object LegendTitle(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Returns the legend title's Text attribute, or null. This key has no writer, so Write
            // leaves the title untouched.
            object ret = null;
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode != null)
            {
                var node = datanode.Attributes.GetNamedItem("Text");
                if (node != null)
                    ret = node.Value;
            }
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        ///     图legend列表
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static object LegendList(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Builds one LegendSetting per LegItem under the legend, in document order, with Index
            // equal to its position. Returns null when there are no items. Display type comes from
            // SymbolShow and LineShow, colours come from the Line and Symbol children, and
            // duplicate labels are renamed at the end.
            var datalist = SelectNodes(doc, xmlpath + "/LegItem");
            if (datalist == null || datalist.Count <= 0)
                return null;

            var ret = new List<LegendSetting>();
            for (var i = 0; i < datalist.Count; i++)
            {
                var datanode = datalist[i];
                var tmp = new LegendSetting();
                tmp.Index = i;

                string visible;
                AttrToString(datanode, "VisibleInLegend", out visible);
                // Only an exact "1" shows the item in the legend; missing or other values hide it.
                tmp.IsShowInLegend = visible == "1" ? true : false;

                // The fallback label uses the 1-based position, so the third item becomes ID_3
                // unless LegText has a Text attribute.
                tmp.LegendLabel = string.Format("ID_{0}", (i + 1));
                string text;
                if (ChildNodeToString(datanode, "./LegText", "Text", out text) == ErroCode.Success)
                    tmp.LegendLabel = text;

                // DataSeriesIndex stays -1 here. SetDataSeriesLegendInfos later assigns the
                // position of the matching PlotData node for items whose DataVisible is "1".
                tmp.DataSeriesIndex = -1;
                tmp.DataVisible = false;

                string datavisible;
                // DataVisible defaults to false when absent. Only items with "1" are bound to a
                // parsed PlotData series later.
                if (AttrToString(datanode, "DataVisible", out datavisible) == ErroCode.Success)
                    tmp.DataVisible = datavisible == "1" ? true : false;
                // Item type names map to data-source kinds: Line, unknown or missing types go to
                // XY, eBar to XYerr, and ePlane to eZ.
                var typeattrnode = datanode.Attributes.GetNamedItem("Type");
                if (typeattrnode == null)
                {
                    tmp.SeriesDataSourceType = PlotDataSourceType.XY;
                }
                else
                {
                    if (typeattrnode.InnerText == "Line")
                        tmp.SeriesDataSourceType = PlotDataSourceType.XY;
                    else if (typeattrnode.InnerText == "eBar")
                        tmp.SeriesDataSourceType = PlotDataSourceType.XYerr;
                    else if (typeattrnode.InnerText == "ePlane")
                        tmp.SeriesDataSourceType = PlotDataSourceType.eZ;
                    else
                        tmp.SeriesDataSourceType = PlotDataSourceType.XY;
                }

                // Fill colour is not stored on legend items. Green is the fixed value handed to
                // series built from them.
                tmp.FillColour = Colors.Green;

                // The error codes record whether LineShow and SymbolShow exist at all, which later
                // decides whether the Line and Symbol colours are read. Their values decide the
                // display type.
                string symbolshow, lineshow;
                var lineshowflag = ErroCode.Success;
                var symbolshowflag = AttrToString(datanode, "SymbolShow", out symbolshow);
                lineshowflag = AttrToString(datanode, "LineShow", out lineshow);
                // Both "1" gives LinesMarkers, only SymbolShow gives MarkersOnly, only LineShow
                // gives LinesOnly, and anything else gives None.
                if (symbolshow == "1" && lineshow == "1")
                    tmp.DisplayTypes = DataSeriesDisplayTypes.LinesMarkers;
                else if (symbolshow == "1")
                    tmp.DisplayTypes = DataSeriesDisplayTypes.MarkersOnly;
                else if (lineshow == "1")
                    tmp.DisplayTypes = DataSeriesDisplayTypes.LinesOnly;
                else if (symbolshow != "1" && lineshow != "1")
                    tmp.DisplayTypes = DataSeriesDisplayTypes.None;

                // Line style and thickness are not read from legend items, so they keep Solid and
                // 0.
                tmp.LineStyle = PlotLineStyles.Solid.ToString();
                tmp.LineThickness = 0d;
                tmp.LineColour = Colors.Black;
                Color tmpcolor;
                // The line colour is read only when a LineShow attribute exists, even if its value
                // is "0".
                if (lineshowflag == ErroCode.Success)
                    if (ChildNodeToColor(datanode, "./Line", "Color", out tmpcolor) == ErroCode.Success)
                        tmp.LineColour = tmpcolor;

                tmp.SymbolStyle = PlotPointSymbolsEnum.Square.ToString();
                tmp.SymbolColour = Colors.Black;
                tmp.SymbolScale = 1d;
                // An item that has a symbol flag but no LineShow attribute takes its symbol colour
                // as its line colour too, so markers-only items still carry a usable line colour.
                if (symbolshowflag == ErroCode.Success)
                {
                    if (ChildNodeToColor(datanode, "./Symbol", "Color", out tmpcolor) == ErroCode.Success)
                    {
                        tmp.SymbolColour = tmpcolor;
                        if (lineshowflag != ErroCode.Success)
                            tmp.LineColour = tmpcolor;
                    }
                    int tmpint;
                    // Shape is stored as a number and turned into the symbol name through
                    // MatchSymbolStyle; for example, 101 becomes SolidDiamond.
                    if (ChildNodeToInt32(datanode, "./Symbol", "Shape", out tmpint) == ErroCode.Success)
                    {
                        tmp.SymbolStyle = MatchSymbolStyle(tmpint);
                    }
                }

                ret.Add(tmp);
            }

            // Renaming happens after all items are built, so every later duplicate is numbered
            // against the first occurrence.
            ret = modifysamelegendlabels(ret);

            return ret;
        }

        /// <summary>
        /// Writes each incoming LegendSetting onto the LegItem whose position equals its Index, and
        /// mirrors the change into the cached Legend's item at the same position. Items whose Index
        /// matches no node are skipped. Always returns null.
        /// </summary>
        private static object WLegendList(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var datalist = SelectNodes(doc, xmlpath + "/LegItem");
            if (datalist == null || datalist.Count <= 0)
                return null;
            // An empty or non-list DataDesc writes nothing.
            var legenddata = DataDesc as List<LegendSetting>;
            if (legenddata == null || legenddata.Count <= 0)
                return null;
            List<LegendSetting> temptmp = null;
            if (CurrentParseFunc.LastParseResult != null)
            {
                // The cache belongs to whichever entry CurrentParseFunc holds. When this runs from
                // WLegendInf that is the Legend entry, whose cache is a Legend.
                temptmp = (CurrentParseFunc.LastParseResult as Legend).LegendItems;
            }
            // For each incoming item, the node loop stops at the node whose position equals its
            // Index.
            for (var i = 0; i < legenddata.Count; i++)
            {
                var tmp = legenddata[i];
                for (var k = 0; k < datalist.Count; k++)
                {
                    var datanode = datalist[k];
                    if (tmp.Index == k)
                    {
                        LegendSetting temptmptmp = null;
                        // The cached item at the same position is mirrored, if the cache is long
                        // enough to have one.
                        if (temptmp !=null && temptmp.Count > k)
                        {
                            temptmptmp = temptmp[k];
                        }
                        if (tmp.IsShowInLegend)
                        {
                            StringToAttr(ref datanode, "VisibleInLegend", "1");
                            if (temptmptmp != null) temptmptmp.IsShowInLegend = true;
                        }
                        else
                        {
                            StringToAttr(ref datanode, "VisibleInLegend", "0");
                            if (temptmptmp != null) temptmptmp.IsShowInLegend = false;
                        }

                        string visible;
                        var lineshowerr = ErroCode.Success;
                        var symbolshowerr = ErroCode.Success;
                        // The presence of LineShow, not its value, gates the line colour write.
                        lineshowerr = AttrToString(datanode, "LineShow", out visible);
                        if (lineshowerr == ErroCode.Success)
                        {
                            ColorToChildNode(ref datanode, "./Line", "Color", tmp.LineColour);
                            if (temptmptmp != null) temptmptmp.LineColour = tmp.LineColour;
                        }


                        symbolshowerr = AttrToString(datanode, "SymbolShow", out visible);
                        // An item without a SymbolShow attribute stops here, so its symbol colour,
                        // shape and both show flags are not written.
                        if (symbolshowerr != ErroCode.Success)
                            break;
                        // The symbol colour is written whenever SymbolShow exists, even if the
                        // item is not displaying markers.
                        ColorToChildNode(ref datanode, "./Symbol", "Color", tmp.SymbolColour);
                        if (temptmptmp != null) temptmptmp.SymbolColour = tmp.SymbolColour;
                        PlotPointSymbolsEnum symboltmp;
                        if (SymbolStyleEnumParse(tmp.SymbolStyle, out symboltmp))
                        {
                            // The symbol name is turned back into its numeric code before storing;
                            // for example, SolidDiamond becomes 101.
                            StringToChildNode(ref datanode, "./Symbol", "Shape",
                                RevertMatchSymbolStyle(symboltmp).ToString());
                            if (temptmptmp != null) temptmptmp.SymbolStyle = tmp.SymbolStyle;
                        }


                        if (tmp.DisplayTypes == DataSeriesDisplayTypes.LinesMarkers)
                        {
                            if (symbolshowerr == ErroCode.Success)
                                StringToAttr(ref datanode, "SymbolShow", "1");
                            if (lineshowerr == ErroCode.Success)
                                StringToAttr(ref datanode, "LineShow", "1");
                        }
                        else if (tmp.DisplayTypes == DataSeriesDisplayTypes.MarkersOnly)
                        {
                            if (symbolshowerr == ErroCode.Success)
                                StringToAttr(ref datanode, "SymbolShow", "1");
                            if (lineshowerr == ErroCode.Success)
                                StringToAttr(ref datanode, "LineShow", "0");
                        }
                        else if (tmp.DisplayTypes == DataSeriesDisplayTypes.LinesOnly)
                        {
                            if (symbolshowerr == ErroCode.Success)
                                StringToAttr(ref datanode, "SymbolShow", "0");
                            if (lineshowerr == ErroCode.Success)
                                StringToAttr(ref datanode, "LineShow", "1");
                        }
                        else
                        {
                            if (symbolshowerr == ErroCode.Success)
                                StringToAttr(ref datanode, "SymbolShow", "0");
                            if (lineshowerr == ErroCode.Success)
                                StringToAttr(ref datanode, "LineShow", "0");
                        }

                        // Without a cached item the display type is not mirrored. Either way, the
                        // inner loop ends once the matching node has been handled.
                        if (temptmptmp == null) break;

                        temptmptmp.DisplayTypes = tmp.DisplayTypes;
                        break;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Renames later duplicates in place by appending -1, -2 and so on, in order of appearance.
        /// A, A, A becomes A, A-1, A-2. A, A-1, A becomes A, A-1, A-1-1, because the third item is
        /// first renamed A-1 and then clashes with the second. The result holds the same objects in
        /// the same order.
        /// </summary>
        private static List<LegendSetting> modifysamelegendlabels(List<LegendSetting> datalist)
        {
            if (datalist == null || datalist.Count<=1)
                return datalist;

            var ret = new List<LegendSetting>();
            for (var i = 0; i < datalist.Count; i++)
            {
                var tmp = datalist[i];
                var labelstr = tmp.LegendLabel;
                ret.Add(tmp);
                if (i + 1 < datalist.Count)
                {
                    var tmpdupcount = 0;
                    for (var j = i + 1; j < datalist.Count; j++)
                    {
                        var tmpj = datalist[j];
                        if (tmpj.LegendLabel == labelstr)
                        {
                            tmpdupcount++;
                            tmpj.LegendLabel = string.Format("{0}-{1}",tmpj.LegendLabel, tmpdupcount );
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        ///     图Legend分析
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static object LegendInf(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Combines the legend's Visible flag (only "1" is visible) with the items from
            // LegendList. Returns null when the legend node is missing, and an empty item list
            // when it has no LegItem children.
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode == null)
                return null;

            var ret = new Legend();
            ret.LegendItems = new List<LegendSetting>();
            ret.Visible = false;
            // LegendList is called directly, not through Parse, so CurrentParseFunc stays on the
            // Legend entry and LegendList touches no cache.
            var datalist = LegendList(doc, xmlpath, null) as List<LegendSetting>;
            if (datalist != null)
                ret.LegendItems = datalist;

            string visible;
            // Visible defaults to false when the attribute is missing.
            if (AttrToString(datanode, "Visible", out visible) == ErroCode.Success)
                ret.Visible = visible == "1" ? true : false;
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        /// Writes the legend's Visible attribute and cache flag first. It then writes every item
        /// through WLegendList, with CurrentParseFunc still on the Legend entry.
        /// </summary>
        private static object WLegendInf(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var legend = DataDesc as Legend;

            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode == null || legend == null)
                return null;
            StringToAttr(ref datanode, "Visible", legend.Visible ? "1" : "0");
            if (CurrentParseFunc.LastParseResult != null)
            {
                // The cached legend is only patched when it really is a Legend.
                var tmpparse = CurrentParseFunc.LastParseResult as Legend;
                if (tmpparse != null) tmpparse.Visible = legend.Visible;
            }
            WLegendList(doc, xmlpath, legend.LegendItems);

            return null;
        }

        /// <summary>
        /// Fills the property part of a DataSeriesSetting from one PlotData node: Y-axis link,
        /// visibility and display type, fill colours, connect line, symbol and annotation label.
        /// Each value falls back to a default when its node or attribute is missing or unreadable.
        /// </summary>
        private static void ParseDataSeriesPropSetting(XmlNode datanode, ref DataSeriesSetting tmp, int i)
        {
            tmp.Index = i;
            // -32767 is the value kept when CustomXYAxis has no readable YAxisID. The same value
            // is the missing-ID default in YAxisInf and ZAxisInf.
            tmp.YAxisId = -32767;
            int tmpyaxisid;
            if (ChildNodeToInt32(datanode, "./CustomXYAxis", "YAxisID", out tmpyaxisid) == ErroCode.Success)
                tmp.YAxisId = tmpyaxisid;
            string datavisible;
            // Return codes are ignored for these flags. A missing value becomes empty, which the
            // tests below treat as shown.
            AttrToString(datanode, "Visible", out datavisible);
            string symbolshow;
            ChildNodeToString(datanode, "./DataSets", "ShowSymbol", out symbolshow);
            string lineshow;
            ChildNodeToString(datanode, "./DataSets", "ShowLine", out lineshow);
            string datalineshow;
            ChildNodeToString(datanode, "./DataSets", "ShowLine", out datalineshow);
            // EnableLineStyleEdit is off only when ShowLine is exactly "0".
            tmp.EnableLineStyleEdit = datalineshow != "0";
            // A hidden series (Visible "0") always gets None. For a visible one: both flags not
            // "0" gives LinesMarkers; ShowSymbol alone not "0" gives MarkersOnly; both "0" gives
            // None; ShowSymbol "0" with ShowLine not "0" gives LinesOnly.
            if (datavisible != "0")
            {
                tmp.Visible = true;
                if (symbolshow != "0" && lineshow != "0")
                    tmp.DisplayTypes = DataSeriesDisplayTypes.LinesMarkers;
                else if (symbolshow != "0")
                    tmp.DisplayTypes = DataSeriesDisplayTypes.MarkersOnly;
                else if (symbolshow == "0" && lineshow == "0")
                    tmp.DisplayTypes = DataSeriesDisplayTypes.None;
                else
                    tmp.DisplayTypes = DataSeriesDisplayTypes.LinesOnly;
            }
            else
            {
                tmp.Visible = false;
                tmp.DisplayTypes = DataSeriesDisplayTypes.None;
            }

            // Fill, top and bottom colours default to green, green and blue when the matching
            // nodes or channels are missing.
            tmp.FillColour = Colors.Green;
            Color tmpcolor;
            if (ChildNodeToColor(datanode, "./DataSets/Fill", "Color", out tmpcolor) == ErroCode.Success)
                tmp.FillColour = tmpcolor;

            tmp.TopFillColour = Colors.Green;
            // Top and bottom colours are located as nodes first, so a missing node keeps the
            // default without attempting the channel read.
            var topfillcolor = SelectSingleNode(datanode, "./DataSets/TopColourFill");
            if (topfillcolor != null)
                if (AttrToColors(topfillcolor, "Color", out tmpcolor) == ErroCode.Success)
                    tmp.TopFillColour = tmpcolor;

            tmp.BottomFillColour = Colors.Blue;
            var bottomfillcolor = SelectSingleNode(datanode, "./DataSets/BottomColourFill");
            if (bottomfillcolor != null)
                if (AttrToColors(bottomfillcolor, "Color", out tmpcolor) == ErroCode.Success)
                    tmp.BottomFillColour = tmpcolor;

            tmp.SeriesDataSourceType = PlotDataSourceType.XY;
            tmp.LineStyle = PlotLineStyles.Solid.ToString();
            tmp.LineColour = Colors.Black;
            tmp.LineThickness = 0d;
            // Thickness, style code and colour come from ConnectLine. Style codes map through
            // MatchLineStyle; for example, 2 becomes Dashed.
            var Connectline = SelectSingleNode(datanode,"./DataSets/ConnectLine");
            if (Connectline != null)
            {
                tmp.SeriesDataSourceType = PlotDataSourceType.XY;
                double tmpthickness;
                if (AttrToDouble(Connectline, "Thickness", out tmpthickness) == ErroCode.Success)
                    tmp.LineThickness = tmpthickness;
                int tmpstyle;
                if (AttrToInt32(Connectline, "Style", out tmpstyle) == ErroCode.Success)
                    tmp.LineStyle = MatchLineStyle(tmpstyle);
                if (AttrToColors(Connectline, "Color", out tmpcolor) == ErroCode.Success)
                    tmp.LineColour = tmpcolor;
            }

            tmp.SymbolStyle = PlotPointSymbolsEnum.Square.ToString();
            tmp.SymbolScale = 1d;
            // Symbol style defaults to Square and scale to 1 when the Symbol node is missing.
            var symbol = SelectSingleNode(datanode,"./DataSets/Symbol");
            if (symbol != null)
            {
                double tmpscale;
                if (AttrToDouble(symbol, "Scale", out tmpscale) == ErroCode.Success)
                    tmp.SymbolScale = tmpscale <= 0 ? 1 : tmpscale;
                int tmpshape;
                if (AttrToInt32(symbol, "Shape", out tmpshape) == ErroCode.Success)
                    tmp.SymbolStyle = MatchSymbolStyle(tmpshape);
            }

            tmp.Annotation = new LineLabel();
            tmp.Annotation.Scale = 1.5;
            tmp.Annotation.Label = "";
            // The first LineLabel found under DataSets/DataSet becomes the series annotation. Its
            // scale follows the same non-positive-to-1 rule and defaults to 1.5 when absent.
            var markerlabel = SelectSingleNode(datanode,"./DataSets/DataSet/LineLabel");
            if (markerlabel != null)
            {
                double tmpscale;
                if (AttrToDouble(markerlabel, "Scale", out tmpscale) == ErroCode.Success)
                    tmp.Annotation.Scale = tmpscale <= 0 ? 1 : tmpscale;
                string tmplabel;
                if (AttrToString(markerlabel, "Label", out tmplabel) == ErroCode.Success)
                    tmp.Annotation.Label = tmplabel;
            }
        }

        /// <summary>
        /// Copies X, Y and Z of each XYZ point as strings into XData and into the single rows
        /// YData[0] and ZData[0], all sized by the point count. A point missing X leaves all three
        /// slots null, and a missing Y leaves Y and Z null. With no points, the arrays are left as
        /// they were.
        /// </summary>
        private static void ParseThreeDimDataSets(XmlNode datanode, ref DataSeriesSetting tmp, int i)
        {
            var datalist = SelectNodes(datanode,"./DataSets/DataSet/XYZ");
            if (datalist != null && datalist.Count > 0)
            {
                // Y and Z are jagged arrays with a single row, the same layout the 2D reader uses
                // for Y.
                tmp.XData = new string[datalist.Count];
                tmp.YData = new string[1][];
                tmp.YData[0] = new string[datalist.Count];
                tmp.ZData = new string[1][];
                tmp.ZData[0] = new string[datalist.Count];
                for (var j = 0; j < datalist.Count; j++)
                {
                    string xval;
                    // The checks are nested: Y is read only when X was present, and Z only when Y
                    // was present.
                    if (AttrToString(datalist[j], "X", out xval) == ErroCode.Success)
                    {
                        tmp.XData[j] = xval;
                        string yval;
                        if (AttrToString(datalist[j], "Y", out yval) == ErroCode.Success)
                        {
                            tmp.YData[0][j] = yval;
                            string zval;
                            if (AttrToString(datalist[j], "Z", out zval) == ErroCode.Success)
                            {
                                tmp.ZData[0][j] = zval;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two-dimensional version over XY points. With no points it sets empty arrays, so XData
        /// and YData[0] are never null afterwards.
        /// </summary>
        private static void ParseTwoDimDataSets(XmlNode datanode, ref DataSeriesSetting tmp, int i)
        {
            var datalist = SelectNodes(datanode ,"./DataSets/DataSet/XY");
            if (datalist != null && datalist.Count > 0)
            {
                tmp.XData = new string[datalist.Count];
                tmp.YData = new string[1][];
                tmp.YData[0] = new string[datalist.Count];
                for (var j = 0; j < datalist.Count; j++)
                {
                    string xval;
                    if (AttrToString(datalist[j], "X", out xval) == ErroCode.Success)
                    {
                        tmp.XData[j] = xval;
                        string yval;
                        if (AttrToString(datalist[j], "Y", out yval) == ErroCode.Success)
                        {
                            tmp.YData[0][j] = yval;
                        }
                    }
                }
            }
            else
            {
                tmp.XData = new string[0];
                tmp.YData = new string[1][];
                tmp.YData[0] = new string[0];
            }
        }

        /// <summary>
        /// Aligns parsed series with the legend and refills SeriesList in legend order. The n-th
        /// item with DataVisible set takes the n-th series and gives it the item's label, legend
        /// flag, source type and Index. Other items, and items beyond the parsed series, become new
        /// settings built from the legend and flagged IsCreateByLegend. Example: DataVisible false,
        /// true, true with two series gives new (Index 0), series 0 (Index 1), series 1 (Index 2).
        /// </summary>
        private static void SetDataSeriesLegendInfos(Legend legend, List<DataSeriesSetting> SeriesList)
        {
            // Nothing happens without legend items, so SeriesList keeps its PlotData order.
            if (legend == null || legend.LegendItems == null || legend.LegendItems.Count <= 0)
                return;

            List<DataSeriesSetting> ret=new List<DataSeriesSetting>();

            var dataid = 0;
            for (var i= 0;i< legend.LegendItems.Count;i++)
            {
                var tmplegnd = legend.LegendItems[i];
                if (tmplegnd.DataVisible)
                {
                    // Legend items beyond the number of parsed series fall through to the
                    // synthetic case, even though DataVisible is set.
                    if (SeriesList != null && SeriesList.Count > dataid)
                    {
                        // An empty legend label keeps the series' own label.
                        if ("" != tmplegnd.LegendLabel)
                            SeriesList[dataid].LegendLabel = tmplegnd.LegendLabel;
                        SeriesList[dataid].IsShowInLegend = tmplegnd.IsShowInLegend;
                        SeriesList[dataid].SeriesDataSourceType = tmplegnd.SeriesDataSourceType;
                        SeriesList[dataid].Index = i;
                        // Recording the series' PlotData position on the legend item is what
                        // GetDataSeriesXmlIndex later uses to find the node to write.
                        tmplegnd.DataSeriesIndex = dataid;
                        ret.Add(SeriesList[dataid]);
                        dataid++;
                    }
                    else
                    {
                        var tmp = new DataSeriesSetting();

                        tmp.Index = i;
                        tmp.LegendLabel = tmplegnd.LegendLabel == "" ? string.Format("ID_{0}", (i + 1)) : tmplegnd.LegendLabel;
                        tmp.Visible = true;
                        tmp.YAxisId = -32767;
                        tmp.DisplayTypes = tmplegnd.DisplayTypes;
                        tmp.FillColour = tmplegnd.FillColour;
                        tmp.IsShowInLegend = tmplegnd.IsShowInLegend;
                        // A markers-only legend item contributes its symbol colour as the line
                        // colour.
                        tmp.LineColour = tmplegnd.DisplayTypes == DataSeriesDisplayTypes.MarkersOnly
                            ? tmplegnd.SymbolColour
                            : tmplegnd.LineColour;
                        tmp.LineStyle = tmplegnd.LineStyle;
                        tmp.LineThickness = tmplegnd.LineThickness;
                        tmp.SymbolScale = tmplegnd.SymbolScale;
                        tmp.SymbolStyle = tmplegnd.SymbolStyle;
                        tmp.SeriesDataSourceType = tmplegnd.SeriesDataSourceType;

                        // Series created from the legend are marked with IsDataSetsChanged and
                        // IsCreateByLegend and carry no data arrays.
                        tmp.IsDataSetsChanged = true;
                        tmp.IsCreateByLegend = true;

                        ret.Add(tmp);
                    }
                }
                else
                {
                    // Items not bound to data also get a visible synthetic series. Its label falls
                    // back to ID_n for an empty legend label.
                    var tmp = new DataSeriesSetting();

                    tmp.Index = i;
                    tmp.LegendLabel = tmplegnd.LegendLabel == "" ? string.Format("ID_{0}", (i + 1)) : tmplegnd.LegendLabel;
                    tmp.Visible = true;
                    tmp.YAxisId = -32767;
                    tmp.DisplayTypes = tmplegnd.DisplayTypes;
                    tmp.FillColour = tmplegnd.FillColour;
                    tmp.IsShowInLegend = tmplegnd.IsShowInLegend;
                    tmp.LineColour = tmplegnd.DisplayTypes == DataSeriesDisplayTypes.MarkersOnly
                        ? tmplegnd.SymbolColour
                        : tmplegnd.LineColour;
                    tmp.LineStyle = tmplegnd.LineStyle;
                    tmp.LineThickness = tmplegnd.LineThickness;
                    tmp.SymbolScale = tmplegnd.SymbolScale;
                    tmp.SymbolStyle = tmplegnd.SymbolStyle;
                    tmp.SeriesDataSourceType = tmplegnd.SeriesDataSourceType;

                    tmp.IsDataSetsChanged = true;
                    tmp.IsCreateByLegend = true;

                    ret.Add(tmp);
                }
            }

            // The caller's list object is kept and refilled, so the list DataSeriesList returns
            // and caches is the reordered one.
            if (ret.Count>0)
            {
                SeriesList.Clear();
                for (var i=0;i<ret.Count;i++)
                {
                    SeriesList.Add(ret[i]);
                }
            }
        }

        /// <summary>
        /// Finds the legend item whose Index equals the series' Index and returns its
        /// DataSeriesIndex, which is the position of the matching PlotData node. Returns -1 when
        /// there is no such item or the item was created from the legend alone.
        /// </summary>
        private static int GetDataSeriesXmlIndex(DataSeriesSetting datasetting, Legend tmplegend)
        {
            if (datasetting == null || tmplegend == null || tmplegend.LegendItems == null)
                return -1;
            for (var i=0;i<tmplegend.LegendItems.Count;i++)
            {
                if (tmplegend.LegendItems[i].Index == datasetting.Index)
                    return tmplegend.LegendItems[i].DataSeriesIndex;
            }
            return -1;
        }

        /// <summary>
        /// Reads every PlotData node into a DataSeriesSetting, reusing cached parts when the entry
        /// says they are unchanged. IsPropSettingChanged governs the properties and
        /// IsDataSetsChanged the point arrays. The legend is parsed through the owning parser, then
        /// merged in by SetDataSeriesLegendInfos, which also sets the list order, legend order,
        /// that the cache keeps.
        /// </summary>
        private static object DataSeriesList(XmlDocument doc, string xmlpath, object DataDesc)
        {
            object ret = null;
            // A failed query returns null without caching. A valid query with no matches still
            // produces an empty list.
            var datalist = SelectNodes(doc, xmlpath);
            if (datalist == null)
                return ret;

            // Both flags stay true when the entry is not a DataSeriesParseFunc, so everything is
            // parsed afresh.
            var curdescAsDataset = CurrentParseFunc as DataSeriesParseFunc;
            var IsPropSetting = true;
            var IsDataSets = true;
            DataSeriesSetting tmpDataSerisSettin = null;
            List<DataSeriesSetting> tempdataseiesarrays = null;
            if (curdescAsDataset != null)
            {
                IsPropSetting = curdescAsDataset.IsPropSettingChanged;
                IsDataSets = curdescAsDataset.IsDataSetsChanged;
                tempdataseiesarrays = curdescAsDataset.LastParseResult as List<DataSeriesSetting>;
            }

            // Parse("Legend") replaces CurrentParseFunc with the Legend entry, so the current
            // entry is saved and restored before its cache is used again.
            Legend tmplegend = null;
            if ((CurrentParseFunc as DataSeriesParseFunc).CurrentPlotWidgetParser != null)
            {
                var tmp = CurrentParseFunc;
                tmplegend =
                    (CurrentParseFunc as DataSeriesParseFunc).CurrentPlotWidgetParser.Parse("Legend") as
                        Legend;
                CurrentParseFunc = tmp;
            }
         

            var tmpret = new List<DataSeriesSetting>();
            for (var i = 0; i < datalist.Count; i++)
            {
                var datanode = datalist[i];
                var tmp = new DataSeriesSetting();
                if (tempdataseiesarrays != null)
                {
                    // The cache is in legend order, so the i-th PlotData node sits at the legend
                    // position of the i-th item with DataVisible set. With DataVisible false,
                    // true, true, node 1 is cache slot 2.
                    var dataseriesindex = GetLastDataseris(i, tmplegend);
                    if (tempdataseiesarrays.Count > dataseriesindex)
                    {
                        tmpDataSerisSettin = tempdataseiesarrays[dataseriesindex];
                    }
                }
                // With unchanged properties the cached object itself is reused, and the data
                // handling below updates it in place.
                if (IsPropSetting)
                    ParseDataSeriesPropSetting(datanode, ref tmp, i);
                else if (tmpDataSerisSettin != null)
                    tmp = tmpDataSerisSettin;

                // The plot type is read straight from the document rather than through Parse, so
                // CurrentParseFunc is not disturbed.
                var tmpnode = SelectSingleNode(doc, "./value/plot/type");
                if (tmpnode != null)
                {
                    if (tmpnode.InnerText == "TwoDimPlot")
                    {
                        // Unchanged point data is taken over by reference from the cached setting.
                        if (IsDataSets)
                        {
                            // Marks the setting as carrying freshly read arrays, as opposed to
                            // arrays reused from the cache.
                            tmp.IsDataSetsChanged = true;
                            ParseTwoDimDataSets(datanode, ref tmp, i);
                        }
                        else if (tmpDataSerisSettin != null)
                        {
                            tmp.XData = tmpDataSerisSettin.XData;
                            tmp.YData = tmpDataSerisSettin.YData;
                            tmp.IsDataSetsChanged = false;
                        }
                    }
                    else if (tmpnode.InnerText == "ThreeDimPlot")
                    {
                        if (curdescAsDataset != null && curdescAsDataset.IsDataSetsChanged)
                        {
                            tmp.IsDataSetsChanged = true;
                            ParseThreeDimDataSets(datanode, ref tmp, i);
                        }
                        else if (tmpDataSerisSettin != null)
                        {
                            tmp.XData = tmpDataSerisSettin.XData;
                            tmp.YData = tmpDataSerisSettin.YData;
                            tmp.ZData = tmpDataSerisSettin.ZData;
                            tmp.IsDataSetsChanged = false;
                        }
                    }
                }
                // Freshly parsed series start hidden from the legend with the label ID_n.
                // SetDataSeriesLegendInfos then applies the legend's label and flag to series that
                // have a bound legend item.
                if (IsPropSetting)
                {
                    tmp.IsShowInLegend = false; //新创建的DataSeries默认在legend里是不显示的
                    tmp.LegendLabel = string.Format("ID_{0}", (i + 1));
                }
                else if (tmpDataSerisSettin != null)
                {
                    tmp.IsShowInLegend = tmpDataSerisSettin.IsShowInLegend;
                    tmp.LegendLabel = tmpDataSerisSettin.LegendLabel;
                }

                tmpret.Add(tmp);
            }

            // Without a legend the list stays in PlotData order.
            if (tmplegend != null)
                SetDataSeriesLegendInfos(tmplegend, tmpret);

            ret = tmpret;
            // The cache stores the same legend-ordered list that is returned.
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        }


        /// <summary>
        /// 除掉，因legend里面dataseries不显示的情况下所计算出来的真实的dataseries编号
        /// </summary>
        /// <param name="i"></param>
        /// <param name="tmplegend"></param>
        /// <returns></returns>
        private static int GetLastDataseris(int i, Legend tmplegend)
        {
            // Maps a PlotData position i to the legend position of the i-th item whose DataVisible
            // is set. Without a legend, or with fewer such items than i + 1, i is returned
            // unchanged. Example: DataVisible true, false, true and i = 1 give 2.
            if (tmplegend == null || tmplegend.LegendItems == null || tmplegend.LegendItems.Count <= 0)
                return i;
            int tmpi = -1;
            for (var k=0;k< tmplegend.LegendItems.Count;k++)
            {
                if (tmplegend.LegendItems[k].DataVisible)
                {
                    tmpi++;
                    if (tmpi == i)
                        return k;
                }
            }

            return i;
        }

        /// <summary>
        /// 写DateSeries
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="xmlpath"></param>
        /// <param name="DataDesc"></param>
        /// <returns></returns>
        private static object WDataSeriesList(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Writes a list of series back. It first rewrites the legend items from the series
            // (label, legend flag, colours, style) through Write("Legend"). It then writes each
            // series onto the PlotData node found through the legend, updating the cached series
            // at position Index as it goes. An empty or non-list DataDesc writes nothing.
            var datalist = SelectNodes(doc, xmlpath);
            if (datalist == null)
                return null;
            var dataseriesarrat = DataDesc as List<DataSeriesSetting>;
            if (dataseriesarrat == null || dataseriesarrat.Count <= 0)
                return null;

            //处理legend
            var tmplegend = new List<LegendSetting>();
            for (var i = 0; i < dataseriesarrat.Count; i++)
            {
                var tmpdata = dataseriesarrat[i];
               
                        // The legend copy uses the series' line colour for the symbol colour as
                        // well.
                        tmplegend.Add(new LegendSetting {
                            Index = tmpdata.Index,
                            IsShowInLegend = tmpdata.IsShowInLegend,
                            LegendLabel = tmpdata.LegendLabel,
                            DisplayTypes = tmpdata.DisplayTypes,
                            FillColour = tmpdata.FillColour,
                            LineColour = tmpdata.LineColour,
                            LineStyle = tmpdata.LineStyle,
                            LineThickness = tmpdata.LineThickness,
                            SymbolColour = tmpdata.LineColour,
                            SymbolScale = tmpdata.SymbolScale,
                            SymbolStyle = tmpdata.SymbolStyle,
                            SeriesDataSourceType = tmpdata.SeriesDataSourceType
                        });
            }

            var tmp = CurrentParseFunc;
            // The current legend is parsed before the legend write below, so the DataSeriesIndex
            // values used later come from that earlier legend.
            var curlegend =
                (CurrentParseFunc as DataSeriesParseFunc).CurrentPlotWidgetParser.Parse("Legend") as
                    Legend;
            CurrentParseFunc = tmp;
           

            var tmplens = new Legend();
            tmplens.LegendItems = tmplegend;
            // The legend's own visibility is carried over unchanged.
            tmplens.Visible = curlegend != null && curlegend.Visible;
            // Writing the legend runs WLegendInf with CurrentParseFunc on the Legend entry. The
            // series entry is restored afterwards so the cache below is its own.
            if ((CurrentParseFunc as DataSeriesParseFunc).CurrentPlotWidgetParser != null)
            {
                var tmpp = CurrentParseFunc;
                (CurrentParseFunc as DataSeriesParseFunc).CurrentPlotWidgetParser.Write("Legend",
                    tmplens);
                CurrentParseFunc = tmpp;
            }
            

            // The series cache is in legend order, and its entries are updated in place alongside
            // the XML writes.
            List<DataSeriesSetting> tmpds = null;
            if (CurrentParseFunc.LastParseResult != null)
                tmpds = CurrentParseFunc.LastParseResult as List<DataSeriesSetting>;


            for (var i = 0; i < dataseriesarrat.Count; i++)
            {
                var tmpdata = dataseriesarrat[i];
                var tmpi = GetDataSeriesXmlIndex(tmpdata, curlegend);
                // A series with no PlotData node, one created from the legend, only updates the
                // cached copy.
                if (tmpi == -1)
                {
                    DataSeriesSetting tmpdsd = null;
                    // Because the cache is in legend order, the series' Index, a legend position,
                    // addresses it directly.
                    if (tmpds != null && tmpds.Count > tmpdata.Index)
                        tmpdsd = tmpds[tmpdata.Index];
                    if (tmpdsd != null)
                    {
                        tmpdsd.Visible = tmpdata.Visible;
                        tmpdsd.IsShowInLegend = tmpdata.IsShowInLegend;

                        tmpdsd.DisplayTypes = tmpdata.DisplayTypes;
                        tmpdsd.FillColour = tmpdata.FillColour;
                        tmpdsd.LineColour = tmpdata.LineColour;
                        tmpdsd.TopFillColour = tmpdata.TopFillColour;
                        tmpdsd.BottomFillColour = tmpdata.BottomFillColour;
                        tmpdsd.LineStyle = tmpdata.LineStyle;
                        tmpdsd.LineThickness = tmpdata.LineThickness;
                        tmpdsd.SymbolScale = tmpdata.SymbolScale;
                        tmpdsd.SymbolStyle = tmpdata.SymbolStyle;
                    }
                }
                else
                {
                    // Searches the PlotData nodes for the position given by the legend.
                    for (var k = 0; k < datalist.Count; k++)
                    {
                        var tmpk = datalist[k];
                        if (tmpi == k)
                        {
                            DataSeriesSetting tmpdsd = null;
                            if (tmpds != null && tmpds.Count > tmpdata.Index)
                                tmpdsd = tmpds[tmpdata.Index];
                            if (tmpdsd != null)
                                tmpdsd.IsShowInLegend = tmpdata.IsShowInLegend;
                            // Hiding a series writes only Visible 0 and leaves the show flags as
                            // they were.
                            if (tmpdata.Visible == false)
                            {
                                StringToAttr(ref tmpk, "Visible", "0"); //是否显示在图表里
                                if (tmpdsd != null)
                                    tmpdsd.Visible = false;
                            }
                            else
                            {
                                StringToAttr(ref tmpk, "Visible", "1");
                                // Visible series write both show flags: LinesMarkers 1 and 1,
                                // MarkersOnly 1 and 0, LinesOnly 0 and 1, anything else 0 and 0.
                                if (tmpdata.DisplayTypes == DataSeriesDisplayTypes.LinesMarkers)
                                {
                                    StringToChildNode(ref tmpk, "./DataSets", "ShowSymbol", "1");
                                    StringToChildNode(ref tmpk, "./DataSets", "ShowLine", "1");
                                }
                                else if (tmpdata.DisplayTypes == DataSeriesDisplayTypes.MarkersOnly)
                                {
                                    StringToChildNode(ref tmpk, "./DataSets", "ShowSymbol", "1");
                                    StringToChildNode(ref tmpk, "./DataSets", "ShowLine", "0");
                                }
                                else if (tmpdata.DisplayTypes == DataSeriesDisplayTypes.LinesOnly)
                                {
                                    StringToChildNode(ref tmpk, "./DataSets", "ShowSymbol", "0");
                                    StringToChildNode(ref tmpk, "./DataSets", "ShowLine", "1");
                                }
                                else
                                {
                                    StringToChildNode(ref tmpk, "./DataSets", "ShowSymbol", "0");
                                    StringToChildNode(ref tmpk, "./DataSets", "ShowLine", "0");
                                }
                                if (tmpdsd != null)
                                {
                                    tmpdsd.Visible = true;
                                    tmpdsd.DisplayTypes = tmpdata.DisplayTypes;
                                }
                            }

                            // The fill colour is written only for error-bar (XYerr) series, and
                            // the connect-line colour, style and thickness only for XY series.
                            if (tmpdata.SeriesDataSourceType == PlotDataSourceType.XYerr)
                            {
                                ColorToChildNode(ref tmpk, "./DataSets/Fill", "Color", tmpdata.FillColour);
                                if (tmpdsd != null)
                                    tmpdsd.FillColour = tmpdata.FillColour;
                            }

                            if (tmpdata.SeriesDataSourceType == PlotDataSourceType.XY)
                            {
                                // Without a ConnectLine node nothing is written to the document,
                                // but the cached line fields below are still updated.
                                var connectlinenode = SelectSingleNode(tmpk,"./DataSets/ConnectLine");
                                if (connectlinenode != null)
                                {
                                    ColorsToAttr(ref connectlinenode, "Color", tmpdata.LineColour);
                                    PlotLineStyles linestyle;
                                    if (LineStyleEnumParse(tmpdata.LineStyle, out linestyle))
                                    {
                                        // The style is stored as its numeric code; for example,
                                        // Dot_Dashed is stored as 3.
                                        StringToAttr(ref connectlinenode, "Style", RevertMatchLineStyle(linestyle)
                                            .ToString());
                                    }
                                    DoubleToAttr(ref connectlinenode, "Thickness", tmpdata.LineThickness);
                                }
                                if (tmpdsd != null)
                                {
                                    tmpdsd.LineColour = tmpdata.LineColour;
                                    tmpdsd.LineStyle = tmpdata.LineStyle;
                                    tmpdsd.LineThickness = tmpdata.LineThickness;
                                }
                            }

                            // Symbol scale and shape, and the top and bottom fill colours, are
                            // written whenever those nodes exist, whatever the source type.
                            var symbol = SelectSingleNode(tmpk,"./DataSets/Symbol");
                            if (symbol != null)
                            {
                                // The scale is written as given; the reader later turns
                                // non-positive values into 1.
                                DoubleToAttr(ref symbol, "Scale", tmpdata.SymbolScale);
                                PlotPointSymbolsEnum symboltmp;
                                if (SymbolStyleEnumParse(tmpdata.SymbolStyle, out symboltmp))
                                {
                                    StringToAttr(ref symbol, "Shape", RevertMatchSymbolStyle(symboltmp).ToString());
                                }
                                if (tmpdsd != null)
                                {
                                    tmpdsd.SymbolStyle = tmpdata.SymbolStyle;
                                    tmpdsd.SymbolScale = tmpdata.SymbolScale;
                                }
                            }

                            var tmpcolor = SelectSingleNode(tmpk, "./DataSets/TopColourFill");
                            if (tmpcolor != null)
                            {
                                ColorsToAttr(ref tmpcolor, "Color", tmpdata.TopFillColour);
                                if (tmpdsd != null)
                                    tmpdsd.TopFillColour = tmpdata.TopFillColour;
                            }

                            var tmpcolor1 = SelectSingleNode(tmpk, "./DataSets/BottomColourFill");
                            if (tmpcolor1 != null)
                            {
                                ColorsToAttr(ref tmpcolor1, "Color", tmpdata.BottomFillColour);
                                if (tmpdsd != null)
                                    tmpdsd.BottomFillColour = tmpdata.BottomFillColour;
                            }
                            break;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 解析坐标轴上下限
        /// </summary>
        /// <param name="childnode"></param>
        /// <param name="LowVal"></param>
        /// <param name="HighVal"></param>
        /// <param name="IsAutoScaleMax"></param>
        /// <param name="IsAutoScaleMin"></param>
        private static void ParseAxisScaleRanges(XmlNode childnode, out double LowVal, out double HighVal,
            out bool IsAutoScaleMax, out bool IsAutoScaleMin)
        {
            // Reads an axis range. The auto-scale flags default to true and turn false for any
            // value other than "1". With auto scaling the limits come from AutoScaleManager's
            // AutoScaleMax and AutoScaleMin, otherwise from the Axis's HighVal and LowVal.
            // Defaults are -0.5 and 0.5. A high below the low becomes low plus 5: Low 10 and High
            // 3 give High 15.
            LowVal = -0.5d;
            HighVal = 0.5d;
            IsAutoScaleMax = true;
            IsAutoScaleMin = true;
            if (childnode != null)
            {
                string tmpAutoScaleMin = "1";
                string tmpAutoScaleMax = "1";
                // A missing AutoScaleManager leaves both flags on and both limits at their
                // defaults.
                if (ChildNodeToString(childnode, "./AutoScaleManager ", "doAutoScaleMin", out tmpAutoScaleMin) ==
                    ErroCode.Success)
                    IsAutoScaleMin = tmpAutoScaleMin == "1" ? true : false;
                if (ChildNodeToString(childnode, "./AutoScaleManager ", "doAutoScaleMax", out tmpAutoScaleMax) ==
                    ErroCode.Success)
                    IsAutoScaleMax = tmpAutoScaleMax == "1" ? true : false;

                double tmpred;
                if (IsAutoScaleMax)
                {
                    if (ChildNodeToDouble(childnode, "./AutoScaleManager ", "AutoScaleMax", out tmpred) ==
                        ErroCode.Success)
                        HighVal = tmpred;
                }
                else
                {
                    if (AttrToDouble(childnode, "HighVal", out tmpred) == ErroCode.Success)
                        HighVal = tmpred;
                }

                double tmplred;
                if (IsAutoScaleMin)
                {
                    if (ChildNodeToDouble(childnode, "./AutoScaleManager ", "AutoScaleMin", out tmplred) ==
                        ErroCode.Success)
                        LowVal = tmplred;
                }
                else
                {
                    if (AttrToDouble(childnode, "LowVal", out tmplred) == ErroCode.Success)
                        LowVal = tmplred;
                }
            }
            // The correction applies to defaults and to auto-scale values alike.
            if (HighVal < LowVal)
                HighVal = LowVal + 5;
        }

        /// <summary>
        ///     写坐标轴的上下限
        /// </summary>
        /// <param name="childnode"></param>
        /// <param name="LowVal"></param>
        /// <param name="HighVal"></param>
        /// <param name="IsAutoScaleMax"></param>
        /// <param name="IsAutoScaleMin"></param>
        private static void ParseAxisScaleRanges2(XmlNode childnode, out double LowVal, out double HighVal,
            bool IsAutoScaleMax, bool IsAutoScaleMin)
        {
            // Same limit selection as ParseAxisScaleRanges, but the auto flags come from the
            // caller. The writers use it to refresh the cached limits after changing flags and
            // values.
            LowVal = -0.5d;
            HighVal = 0.5d;
            if (childnode != null)
            {
                double tmpred;
                if (IsAutoScaleMax)
                {
                    if (ChildNodeToDouble(childnode, "./AutoScaleManager ", "AutoScaleMax", out tmpred) ==
                        ErroCode.Success)
                        HighVal = tmpred;
                }
                else
                {
                    if (AttrToDouble(childnode, "HighVal", out tmpred) == ErroCode.Success)
                        HighVal = tmpred;
                }
                double tmplred;
                if (IsAutoScaleMin)
                {
                    if (ChildNodeToDouble(childnode, "./AutoScaleManager ", "AutoScaleMin", out tmplred) ==
                        ErroCode.Success)
                        LowVal = tmplred;
                }
                else
                {
                    if (AttrToDouble(childnode, "LowVal", out tmplred) == ErroCode.Success)
                        LowVal = tmplred;
                }
            }
            if (HighVal < LowVal)
                HighVal = LowVal + 5;
        }

        /// <summary>
        ///     X轴
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static object XAxisInf(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Reads the X axis. For 3D plots the Dim3Axis child replaces the XAxis node, so the
            // same relative paths work for both layouts. Label visibility needs an exact "1" when
            // present. Label and unit default to Unknow and Unit. Range, label format and linear
            // or log scaling come from the Axis child.
            object ret = null;
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode != null)
            {
                // An XAxis that has a Dim3Axis child is read through it, whatever PlotType says.
                var childnode = SelectSingleNode(datanode,"./Dim3Axis");
                if (childnode != null)
                    datanode = childnode;
            }

            if (datanode != null)
            {
                var data = new XAxisSetting();
                data.XLabelVisible = true;
                string visible;
                // Label visibility defaults to true when the attribute is missing.
                if (ChildNodeToString(datanode, "./Axis/LabelAxis", "Visible", out visible) == ErroCode.Success)
                    data.XLabelVisible = visible == "1" ? true : false;
                data.XLabel = "Unknow";
                data.XUnit = "Unit";
                var tmpnode = SelectSingleNode(datanode,"./Axis/LabelAxis");
                if (tmpnode != null)
                {
                    string label;
                    if (AttrToString(tmpnode, "Label", out label) == ErroCode.Success)
                        data.XLabel = label;
                    string unit;
                    if (AttrToString(tmpnode, "Unit", out unit) == ErroCode.Success)
                        data.XUnit = unit;
                }
                tmpnode = SelectSingleNode(datanode, "./Axis");
                double lowval;
                double highval;
                bool isAutoScaleMax;
                bool isAutoScaleMin;
                // A missing Axis child passes null and yields the default range with both auto
                // flags on.
                ParseAxisScaleRanges(tmpnode,out lowval,out highval,out isAutoScaleMax,out isAutoScaleMin);

                data.LowVal = lowval;
                data.HighVal = highval;
                data.IsAutoScaleMin = isAutoScaleMin;
                data.IsAutoScaleMax = isAutoScaleMax;

                data.XDataType = PlotAxisDataType.Double;

                // When the Axis node is missing, the format fields are not set here.
                tmpnode = SelectSingleNode(datanode, "./Axis");
                if (tmpnode != null)
                {
                    FormtAxes type;
                    bool iszerosign;
                    int whole, dec, sig;
                    ParseAxisLabelFormat(tmpnode, out type, out iszerosign, out whole, out dec, out sig);
                    data.FormatType = type;
                    data.IsZeroSign = iszerosign;
                    data.Whole = whole;
                    data.Decimal = dec;
                    data.Significant = sig;
                }

                data.XAnnotatorType = "Linear";
                tmpnode = SelectSingleNode(datanode, "./Axis");
                string logic;
                if (tmpnode != null)
                {
                    if (AttrToString(tmpnode, "LogAxis", out logic) == ErroCode.Success)
                        data.XAnnotatorType = MatchAnnotatorType(logic);
                }
                ret = data;
            }
            // A missing XAxis caches null.
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        /// Writes one X axis setting and mirrors it into the cached XAxisSetting: log flag, manual
        /// limits, auto flags and the AxisFormat string. A limit is written only when its side is
        /// not auto-scaled and the value is not NaN. After the flags are written, the cached limits
        /// are recomputed from the document, so an auto-scaled side gets AutoScaleManager's value.
        /// </summary>
        private static object WXAxisInf(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var data = DataDesc as XAxisSetting;

            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode != null)
            {
                var childnode = SelectSingleNode(datanode, "./Dim3Axis");
                if (childnode != null)
                    datanode = childnode;
            }

            var xinfo = CurrentParseFunc.LastParseResult as XAxisSetting;

            if (datanode != null)
            {
                var axisnode = SelectSingleNode(datanode,"./Axis");
                if (axisnode != null)
                {
                    // Logarithmic becomes 1; any other annotator string becomes 0.
                    StringToAttr(ref axisnode, "LogAxis", RevertMatchAnnotatorType(data.XAnnotatorType).ToString());
                    if (xinfo != null)
                        xinfo.XAnnotatorType = data.XAnnotatorType;
                    // A NaN limit is skipped even when that side is manual, leaving the stored
                    // value.
                    if (!data.IsAutoScaleMax && !double.IsNaN(data.HighVal))
                    {
                        DoubleToAttr(ref axisnode, "HighVal", data.HighVal);
                        if (xinfo != null)
                            xinfo.HighVal = data.HighVal;
                    }
                    if (!data.IsAutoScaleMin && !double.IsNaN(data.LowVal))
                    {
                        DoubleToAttr(ref axisnode, "LowVal", data.LowVal);
                        if (xinfo != null)
                            xinfo.LowVal = data.LowVal;
                    }

                    // The auto flags are written after the limits, and the recomputation below
                    // then uses the new flags.
                    StringToChildNode(ref axisnode, "./AutoScaleManager ", "doAutoScaleMax",
                        data.IsAutoScaleMax ? "1" : "0");
                    StringToChildNode(ref axisnode, "./AutoScaleManager ", "doAutoScaleMin",
                        data.IsAutoScaleMin ? "1" : "0");
                    if (xinfo != null)
                    {
                        xinfo.IsAutoScaleMax = data.IsAutoScaleMax;
                        xinfo.IsAutoScaleMin = data.IsAutoScaleMin;
                        // The Axis node is fetched again before the cached limits are recomputed
                        // from the document.
                        axisnode = SelectSingleNode(datanode,"./Axis");
                        if (axisnode != null)
                        {
                            double dtmp1, dtmp2;
                            ParseAxisScaleRanges2(axisnode, out dtmp1, out dtmp2, data.IsAutoScaleMax,
                                data.IsAutoScaleMin);
                            xinfo.LowVal = dtmp1;
                            xinfo.HighVal = dtmp2;
                        }
                    }


                    var labelnode = SelectSingleNode(axisnode,"./LabelAxis");
                    // The format attribute is only replaced when present. ModifyAxisInf adds it on
                    // load, so it normally exists. FixedDecimalPoint with Whole 4, Decimal 2 and
                    // IsZeroSign writes %+4.2f.
                    if (axisnode.Attributes.GetNamedItem("AxisFormat") != null)
                        axisnode.Attributes["AxisFormat"].Value = GetAxisFormatStringXAxisSetting(data);
                    if (xinfo != null)
                    {
                        xinfo.FormatType = data.FormatType;
                        // Only the fields used by the chosen format are copied to the cache; the
                        // others keep their cached values.
                        if (data.FormatType == FormtAxes.FixedDecimalPoint)
                        {
                            xinfo.IsZeroSign = data.IsZeroSign;
                            xinfo.Whole = data.Whole;
                            xinfo.Decimal = data.Decimal;
                        }
                        else
                        {
                            xinfo.Significant = data.Significant;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        ///     Y轴
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static object YAxisInf(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Reads every node matched by the YAxis path into parallel arrays of one YAxisSetting,
            // slot i for the i-th node, so a plot with a second Y axis yields arrays of length 2.
            // Each slot gets its ID (default -32767), label, unit, range, format and scaling by
            // the same rules as the X axis. Returns null when no Y axis exists.
            object ret = null;
            var axessnodelist = SelectNodes(doc, xmlpath);
            if (axessnodelist == null || axessnodelist.Count <= 0)
                return null;
            var data = new YAxisSetting();
            var count = axessnodelist.Count;
            InitYSettingStru(ref data, count);
            for (var i = 0; i < axessnodelist.Count; i++)
            {
                var datanode = axessnodelist[i];

                var childnode = SelectSingleNode(datanode,"./Dim3Axis");
                if (childnode != null)
                    datanode = childnode;

                data.YAxisId[i] = -32767;
                int tmpyaxisid;
                if (AttrToInt32(datanode, "ID", out tmpyaxisid) == ErroCode.Success)
                    data.YAxisId[i] = tmpyaxisid;

                data.YLabelVisible[i] = true;
                string visible;
                // Label visibility defaults to true and needs an exact "1" when present.
                if (ChildNodeToString(datanode, "./Axis/LabelAxis", "Visible", out visible) == ErroCode.Success)
                    data.YLabelVisible[i] = visible == "1" ? true : false;

                data.YLabel[i] = "Unknow";
                data.YUnit[i] = "Unit";
                string label;
                if (ChildNodeToString(datanode, "./Axis/LabelAxis", "Label", out label) == ErroCode.Success)
                    data.YLabel[i] = label;
                string unit;
                if (ChildNodeToString(datanode, "./Axis/LabelAxis", "Unit", out unit) == ErroCode.Success)
                    data.YUnit[i] = unit;
                var tmpnode = SelectSingleNode(datanode, "./Axis");
                double lowval;
                double highval;
                bool isAutoScaleMax;
                bool isAutoScaleMin;
                ParseAxisScaleRanges(tmpnode,out lowval,out highval,out isAutoScaleMax,out isAutoScaleMin);
                data.LowVal[i] = lowval;
                data.HighVal[i] = highval;
                data.IsAutoScaleMin[i] = isAutoScaleMin;
                data.IsAutoScaleMax[i] = isAutoScaleMax;
                data.YDataType[i] = PlotAxisDataType.Double;

                // Array elements can be passed as out arguments, so the format fields land
                // directly in slot i.
                ParseAxisLabelFormat(tmpnode, out data.FormatType[i],out data.IsZeroSign[i],out data.Whole[i],out data.Decimal[i],out data.Significant[i]);
               

                data.YAnnotatorType[i] = "Linear";
                string logic;
                if (ChildNodeToString(datanode, "./Axis", "LogAxis", out logic) == ErroCode.Success)
                    data.YAnnotatorType[i] = MatchAnnotatorType(logic);
            }
            if (axessnodelist.Count > 0)
                ret = data;
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        /// Writes the single axis described in slot 0 of DataDesc onto the YAxis node whose ID
        /// attribute equals YAxisId[0]. It mirrors the write into the cache slot with the same ID.
        /// Nodes without a readable ID count as -32767.
        /// </summary>
        private static object WYAxisInf(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var data = DataDesc as YAxisSetting;
            if (data == null)
                return null;
            var axessnodelist = SelectNodes(doc, xmlpath);
            if (axessnodelist == null || axessnodelist.Count <= 0)
                return null;

            var yinfo = CurrentParseFunc.LastParseResult as YAxisSetting;

            // ifound is the cache slot for this ID, or -1 when the axis was never parsed. Cache
            // updates are skipped then, but the document is still written.
            var ifound = -1;
            if (yinfo != null && yinfo.YAxisId != null && yinfo.YAxisId.Length > 0)
            {
                for (var i = 0; i < yinfo.YAxisId.Length; i++)
                    if (yinfo.YAxisId[i] == data.YAxisId[0])
                    {
                        ifound = i;
                        break;
                    }
            }

            // Nodes are matched by their ID attribute, not by position, so a second Y axis is
            // reached through its own ID.
            for (var i = 0; i < axessnodelist.Count; i++)
            {
                var datanode = axessnodelist[i];

                var childnode = SelectSingleNode(datanode,"./Dim3Axis");
                if (childnode != null)
                    datanode = childnode;
                var yaxisid = -32767;
                int tmpyaxisid;
                if (AttrToInt32(datanode, "ID", out tmpyaxisid) == ErroCode.Success)
                    yaxisid = tmpyaxisid;
                if (yaxisid == data.YAxisId[0])
                {
                    StringToChildNode(ref datanode, "./Axis", "LogAxis",
                        RevertMatchAnnotatorType(data.YAnnotatorType[0]).ToString());
                    if (ifound != -1)
                        yinfo.YAnnotatorType[ifound] = data.YAnnotatorType[0];
                    // Manual limits go to the Axis child's HighVal and LowVal attributes.
                    if (!data.IsAutoScaleMax[0] && !double.IsNaN(data.HighVal[0]))
                    {
                        DoubleToChildNode(ref datanode, "./Axis", "HighVal", data.HighVal[0]);
                        if (ifound != -1)
                            yinfo.HighVal[ifound] = data.HighVal[0];
                    }
                    if (!data.IsAutoScaleMin[0] && !double.IsNaN(data.LowVal[0]))
                    {
                        DoubleToChildNode(ref datanode, "./Axis", "LowVal", data.LowVal[0]);
                        if (ifound != -1)
                            yinfo.LowVal[ifound] = data.LowVal[0];
                    }

                    var axisnode = SelectSingleNode(datanode, "./Axis");
                    if (axisnode != null)
                    {
                        StringToChildNode(ref axisnode, "./AutoScaleManager ", "doAutoScaleMax",
                            data.IsAutoScaleMax[0] ? "1" : "0");
                        StringToChildNode(ref axisnode, "./AutoScaleManager ", "doAutoScaleMin",
                            data.IsAutoScaleMin[0] ? "1" : "0");
                        if (ifound != -1)
                        {
                            yinfo.IsAutoScaleMax[ifound] = data.IsAutoScaleMax[0];
                            yinfo.IsAutoScaleMin[ifound] = data.IsAutoScaleMin[0];
                            double dtmp1, dtmp2;
                            ParseAxisScaleRanges2(axisnode, out dtmp1, out dtmp2, data.IsAutoScaleMax[0],
                                data.IsAutoScaleMin[0]);
                            yinfo.LowVal[ifound] = dtmp1;
                            yinfo.HighVal[ifound] = dtmp2;
                        }
                    }

                    // The AxisFormat string is built from slot 0, by the same rules as for the X
                    // axis.
                    if (axisnode.Attributes.GetNamedItem("AxisFormat") != null)
                        axisnode.Attributes["AxisFormat"].Value = GetAxisFormatStringYAxisSetting(data, 0);
                    if (ifound != -1)
                    {
                        yinfo.FormatType[ifound] = data.FormatType[0];
                        if (data.FormatType[0] == FormtAxes.FixedDecimalPoint)
                        {
                            yinfo.IsZeroSign[ifound] = data.IsZeroSign[0];
                            yinfo.Whole[ifound] = data.Whole[0];
                            yinfo.Decimal[ifound] = data.Decimal[0];
                        }
                        else
                        {
                            yinfo.Significant[ifound] = data.Significant[0];
                        }
                    }
                    // Only the first node with this ID is written.
                    break;
                }
            }

            return null;
        }

        /// <summary>
        ///     Z轴
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static object ZAxisInf(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Z axis counterpart of YAxisInf, with one slot per ZAxis node. ZLabelVisible is set
            // to true for every slot and is not read from the document.
            object ret = null;
            var axesnodelist = SelectNodes(doc, xmlpath);
            if (axesnodelist == null || axesnodelist.Count <= 0)
                return null;
            var data = new ZAxisSetting();
            var count = axesnodelist.Count;
            InitZSettingStru(ref data, count);
            for (var i = 0; i < axesnodelist.Count; i++)
            {
                var datanode = axesnodelist[i];

                var childnode = SelectSingleNode(datanode,"./Dim3Axis");
                if (childnode != null)
                    datanode = childnode;

                // Missing or unreadable IDs become -32767, as for Y axes.
                data.ZAxisId[i] = -32767;
                int tmpzaxisid;
                if (AttrToInt32(datanode, "ID", out tmpzaxisid) == ErroCode.Success)
                    data.ZAxisId[i] = tmpzaxisid;

                data.ZLabelVisible[i] = true;
                data.ZLabel[i] = "Unknow";
                data.ZUnit[i] = "Unit";
                string label;
                if (ChildNodeToString(datanode, "./Axis/LabelAxis", "Label", out label) == ErroCode.Success)
                    data.ZLabel[i] = label;
                string unit;
                if (ChildNodeToString(datanode, "./Axis/LabelAxis", "Unit", out unit) == ErroCode.Success)
                    data.ZUnit[i] = unit;
                var tmpnode = SelectSingleNode(datanode, "./Axis");
                double lowval;
                double highval;
                bool isAutoScaleMax;
                bool isAutoScaleMin;
                ParseAxisScaleRanges(tmpnode, out lowval, out highval, out isAutoScaleMax, out isAutoScaleMin);
                data.LowVal[i] = lowval;
                data.HighVal[i] = highval;
                data.IsAutoScaleMin[i] = isAutoScaleMin;
                data.IsAutoScaleMax[i] = isAutoScaleMax;
                data.ZDataType[i] = PlotAxisDataType.Double;
               

                ParseAxisLabelFormat(tmpnode, out data.FormatType[i], out data.IsZeroSign[i], out data.Whole[i],
                    out data.Decimal[i], out data.Significant[i]);

                data.ZAnnotatorType[i] = "Linear";
                string logic;
                if (ChildNodeToString(datanode, "./Axis", "LogAxis", out logic) == ErroCode.Success)
                    data.ZAnnotatorType[i] = MatchAnnotatorType(logic);
            }
            if (axesnodelist.Count > 0)
                ret = data;
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        /// Z axis writer. The node is matched by its ID attribute against ZAxisId[0], and the cache
        /// slot by the same ID.
        /// </summary>
        private static object WZAxisInf(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var data = DataDesc as ZAxisSetting;
            if (data == null)
                return null;
            var axessnodelist = SelectNodes(doc, xmlpath);
            if (axessnodelist == null || axessnodelist.Count <= 0)
                return null;
            var zinfo = CurrentParseFunc.LastParseResult as ZAxisSetting;

            var ifound = -1;
            if (zinfo != null && zinfo.ZAxisId != null && zinfo.ZAxisId.Length > 0)
            {
                for (var i = 0; i < zinfo.ZAxisId.Length; i++)
                    if (zinfo.ZAxisId[i] == data.ZAxisId[0])
                    {
                        ifound = i;
                        break;
                    }
            }

            for (var i = 0; i < axessnodelist.Count; i++)
            {
                var datanode = axessnodelist[i];

                var childnode = SelectSingleNode(datanode, "./Dim3Axis");
                if (childnode != null)
                    datanode = childnode;

                var yaxisid = -32767;
                int tmpyaxisid;
                if (AttrToInt32(datanode, "ID", out tmpyaxisid) == ErroCode.Success)
                    yaxisid = tmpyaxisid;

                // The Z axis is matched by ID in the same way as the Y axis.
                if (yaxisid == data.ZAxisId[0])
                {
                    StringToChildNode(ref datanode, "./Axis", "LogAxis",
                        RevertMatchAnnotatorType(data.ZAnnotatorType[0]).ToString());
                    if (ifound != -1)
                        zinfo.ZAnnotatorType[ifound] = data.ZAnnotatorType[0];
                    if (!data.IsAutoScaleMax[0] && !double.IsNaN(data.HighVal[0]))
                    {
                        DoubleToChildNode(ref datanode, "./Axis", "HighVal", data.HighVal[0]);
                        if (ifound != -1)
                            zinfo.HighVal[ifound] = data.HighVal[0];
                    }
                    if (!data.IsAutoScaleMin[0] && !double.IsNaN(data.LowVal[0]))
                    {
                        DoubleToChildNode(ref datanode, "./Axis", "LowVal", data.LowVal[0]);
                        if (ifound != -1)
                            zinfo.LowVal[ifound] = data.LowVal[0];
                    }

                    var axisnode = SelectSingleNode(datanode, "./Axis");
                    if (axisnode != null)
                    {
                        StringToChildNode(ref axisnode, "./AutoScaleManager ", "doAutoScaleMax",
                            data.IsAutoScaleMax[0] ? "1" : "0");
                        StringToChildNode(ref axisnode, "./AutoScaleManager ", "doAutoScaleMin",
                            data.IsAutoScaleMin[0] ? "1" : "0");

                        if (ifound != -1)
                        {
                            zinfo.IsAutoScaleMax[ifound] = data.IsAutoScaleMax[0];
                            zinfo.IsAutoScaleMin[ifound] = data.IsAutoScaleMin[0];
                            double dtmp1, dtmp2;
                            ParseAxisScaleRanges2(axisnode, out dtmp1, out dtmp2, data.IsAutoScaleMax[0],
                                data.IsAutoScaleMin[0]);
                            zinfo.LowVal[ifound] = dtmp1;
                            zinfo.HighVal[ifound] = dtmp2;
                        }
                    }

                    if (axisnode.Attributes.GetNamedItem("AxisFormat") != null)
                        axisnode.Attributes["AxisFormat"].Value = GetAxisFormatStringZAxisSetting(data, 0);
                    if (ifound != -1)
                    {
                        zinfo.FormatType[ifound] = data.FormatType[0];
                        if (data.FormatType[0] == FormtAxes.FixedDecimalPoint)
                        {
                            zinfo.IsZeroSign[ifound] = data.IsZeroSign[0];
                            zinfo.Whole[ifound] = data.Whole[0];
                            zinfo.Decimal[ifound] = data.Decimal[0];
                        }
                        else
                        {
                            zinfo.Significant[ifound] = data.Significant[0];
                        }
                    }
                    break;
                }
            }
            return null;
        }

        /// <summary>
        ///     字体设置
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static object FontSettings(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Reads one font, chosen by the FontObjId in DataDesc: plot title, legend title, axis
            // label or axis scale text. Size is the stored Scale times a factor: 11 for title and
            // legend, 9 for labels, 8 for scales. Scale 1.2 therefore gives 13.2, 10.8 and 9.6,
            // the defaults used when Scale is unreadable. The result is cached per id.
            object ret = null;
            if (DataDesc == null)
                return null;
            // An unboxing cast, so DataDesc must be a boxed FontObjId.
            var id = (FontObjId) DataDesc;
            string plottype = null;
            // PlotType is needed to choose the 3D path. The nested Parse changes CurrentParseFunc,
            // so it is saved and restored around the call.
            if ((CurrentParseFunc as FontSettingParseFunc).CurrentPlotWidgetParser != null)
            {
                var tmp = CurrentParseFunc;
                plottype = (CurrentParseFunc as FontSettingParseFunc).CurrentPlotWidgetParser.Parse("PlotType") as string;
                CurrentParseFunc = tmp;
            }

            // font starts as a fresh FontSetting, but ret stays null unless the element for this
            // id is found.
            var font = new FontSetting();
            if (id == FontObjId.Title)
            {
                var datanode = SelectSingleNode(doc, xmlpath + "/Title");
                if (datanode != null)
                {
                    font.fontid = FontObjId.Title;
                    font.Size = 13.2;
                    double tmpsize;
                    // Example: Scale 1.5 on the title gives size 16.5.
                    if (ChildNodeToDouble(datanode, "./AbsPlotText", "Scale", out tmpsize) == ErroCode.Success)
                        font.Size = tmpsize*11;
                    font.Colour = Colors.Black;
                    Color tmpcolor;
                    if (ChildNodeToColor(datanode, "./AbsPlotText", "Color", out tmpcolor) == ErroCode.Success)
                        font.Colour = tmpcolor;
                    font.Decorations = FontDecorations.None;
                    Int16 tmpdec;
                    // Decorations is read as a 16-bit integer and cast to FontDecorations.
                    if (ChildNodeToInt16(datanode, "./AbsPlotText", "Decorations", out tmpdec) == ErroCode.Success)
                        font.Decorations = (FontDecorations) tmpdec;
                    font.FontFamilyName = "Segoe UI";
                    string tmpfontfamilyname;
                    if (ChildNodeToString(datanode, "./AbsPlotText", "FontFamilyName", out tmpfontfamilyname) ==
                        ErroCode.Success)
                        font.FontFamilyName = tmpfontfamilyname;
                ret = font;
                }
            }
            else if (id == FontObjId.Legend)
            {
                var datanode = SelectSingleNode(doc, xmlpath + "/Legend");
                if (datanode != null)
                {
                    font.fontid = FontObjId.Legend;
                    font.Size = 13.2;
                    double tmpsize;
                    if (ChildNodeToDouble(datanode, "./Title", "Scale", out tmpsize) == ErroCode.Success)
                        font.Size = tmpsize*11;
                    font.Colour = Colors.Black;
                    Color tmpcolor;
                    if (ChildNodeToColor(datanode, "./Title", "Color", out tmpcolor) == ErroCode.Success)
                        font.Colour = tmpcolor;
                    font.Decorations = FontDecorations.None;
                    Int16 tmpdec;
                    if (ChildNodeToInt16(datanode, "./Title", "Decorations", out tmpdec) == ErroCode.Success)
                        font.Decorations = (FontDecorations) tmpdec;
                    font.FontFamilyName = "Segoe UI";
                    string tmpfontfamilyname;
                    if (ChildNodeToString(datanode, "./Title", "FontFamilyName", out tmpfontfamilyname) ==
                        ErroCode.Success)
                        font.FontFamilyName = tmpfontfamilyname;
               ret = font;
                }
            }
            else if (id >= FontObjId.XLabel && id <= FontObjId.ZLabel)
            {
                var tmppath = "/XAxis";
                if (id == FontObjId.YLabel || id == FontObjId.Y2Label)
                    tmppath = "/YAxis";
                if (id == FontObjId.ZLabel)
                    tmppath = "/ZAxis";

                var datanode = SelectSingleNode(doc, xmlpath + tmppath);
                // YLabel uses the first YAxis node and Y2Label the second. XmlNodeList's indexer
                // returns null past the end, so a plot with a single Y axis yields no Y2 font.
                if (id == FontObjId.YLabel)
                    datanode = SelectNodes (doc, xmlpath + tmppath)[0];
                if (id == FontObjId.Y2Label)
                    datanode = SelectNodes (doc, xmlpath + tmppath)[1];
                if (datanode != null)
                {
                    font.fontid = id;
                    font.Size = 10.8;
                    double tmpsize;
                    string tmp = "./Axis/LabelAxis";
                    // In 3D plots the label sits under Dim3Axis, the layout ModifyAxisInf patches.
                    if ("ThreeDimPlot" == plottype)
                        tmp = "./Dim3Axis/Axis/LabelAxis";
                    if (ChildNodeToDouble(datanode, tmp, "Scale", out tmpsize) ==
                        ErroCode.Success)
                        font.Size = tmpsize*9;
                    font.Colour = Colors.Black;
                    Color tmpcolor;
                    if (ChildNodeToColor(datanode, tmp, "Color", out tmpcolor) == ErroCode.Success)
                        font.Colour = tmpcolor;
                    font.Decorations = FontDecorations.None;
                    Int16 tmpdec;
                    if (ChildNodeToInt16(datanode, tmp, "Decorations", out tmpdec) == ErroCode.Success)
                        font.Decorations = (FontDecorations) tmpdec;
                    font.FontFamilyName = "Segoe UI";
                    string tmpfontfamilyname;
                    if (ChildNodeToString(datanode, tmp, "FontFamilyName", out tmpfontfamilyname) ==
                        ErroCode.Success)
                        font.FontFamilyName = tmpfontfamilyname;
               ret = font;
                }
            }
            else if (id >= FontObjId.XScales && id <= FontObjId.ZScales)
            {
                var tmppath = "/XAxis";
                if (id == FontObjId.YScales || id == FontObjId.Y2Scales)
                    tmppath = "/YAxis";
                if (id == FontObjId.ZScales)
                    tmppath = "/ZAxis";
                var datanode = SelectSingleNode(doc, xmlpath + tmppath);
                // Scale text uses the same node choice as labels but reads ScaleAxis, the element
                // ModifyAxisInf adds with Scale 1.2.
                if (id == FontObjId.YScales)
                    datanode = SelectNodes(doc, xmlpath + tmppath)[0];
                if (id == FontObjId.Y2Scales)
                    datanode = SelectNodes(doc, xmlpath + tmppath)[1];
                if (datanode != null)
                {
                    font.fontid = id;
                    font.Size = 9.6;
                    double tmpsize;
                    string tmp = "./Axis/ScaleAxis";
                    if ("ThreeDimPlot" == plottype)
                        tmp = "./Dim3Axis/Axis/ScaleAxis";
                    if (ChildNodeToDouble(datanode, tmp, "Scale", out tmpsize) ==
                        ErroCode.Success)
                        font.Size = tmpsize*8;
                    font.Colour = Colors.Black;
                    Color tmpcolor;
                    if (ChildNodeToColor(datanode, tmp, "Color", out tmpcolor) == ErroCode.Success)
                        font.Colour = tmpcolor;
                    font.Decorations = FontDecorations.None;
                    Int16 tmpdec;
                    if (ChildNodeToInt16(datanode, tmp, "Decorations", out tmpdec) == ErroCode.Success)
                        font.Decorations = (FontDecorations) tmpdec;
                    font.FontFamilyName = "Segoe UI";
                    string tmpfontfamilyname;
                    if (ChildNodeToString(datanode, tmp, "FontFamilyName", out tmpfontfamilyname) ==
                        ErroCode.Success)
                        font.FontFamilyName = tmpfontfamilyname;
               ret = font;
                }
            }
            // Stores the font, or null when its node was missing, in the slot for this id so that
            // GetLastParseResultByDesc can return it later.
            var tmppr = CurrentParseFunc as FontSettingParseFunc;
            if (tmppr != null)
                tmppr.SetLastParseResultByDesc(id, ret as FontSetting);
            return ret;
        }

        /// <summary>
        ///     字体设置
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="DataDesc"></param>
        /// <returns></returns>
        private static object WFontSettings(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Writes a FontSetting back to the element chosen by its fontid, dividing Size by the
            // factor the reader multiplied by. 13.2 for the title becomes Scale 1.2, and 9.6 for
            // scale text also becomes 1.2. Decorations are stored as their numeric value. Only
            // existing attributes change.
            var inffont = DataDesc as FontSetting;
            if (inffont == null)
                return null;
            // PlotType chooses between the ./Axis and ./Dim3Axis/Axis paths, as in the reader.
            string plottype = null;
            if ((CurrentParseFunc as FontSettingParseFunc).CurrentPlotWidgetParser != null)
            {
                var tmp = CurrentParseFunc;
                plottype =
                    (CurrentParseFunc as FontSettingParseFunc).CurrentPlotWidgetParser.Parse("PlotType") as
                        string;
                CurrentParseFunc = tmp;
            }

            var tmpFontSetting = CurrentParseFunc as FontSettingParseFunc;
            FontSetting lastparafont = null;
                // The cached font for this id, or null when it was never read.
                if (tmpFontSetting != null)
                    lastparafont = tmpFontSetting.GetLastParseResultByDesc(inffont.fontid) as FontSetting;
            var id = inffont.fontid;

            if (id == FontObjId.Title)
            {
                var datanode = SelectSingleNode(doc, xmlpath + "/Title");
                if (datanode != null)
                {
                    // The title scale is formatted with the invariant culture directly; the other
                    // branches use DoubleToChildNode, which formats the same way.
                    StringToChildNode(ref datanode, "./AbsPlotText", "Scale", (inffont.Size/11d).ToString(CultureInfo.InvariantCulture));
                    ColorToChildNode(ref datanode, "./AbsPlotText", "Color", inffont.Colour);
                    StringToChildNode(ref datanode, "./AbsPlotText", "Decorations", ((short) inffont.Decorations).ToString());
                    StringToChildNode(ref datanode, "./AbsPlotText", "FontFamilyName", inffont.FontFamilyName);
                    // When a cached font existed for this id, lastparafont now refers to the
                    // written setting, so the store at the end replaces the cache with it;
                    // otherwise null is stored.
                    if (lastparafont != null)
                        lastparafont = inffont;
                }
            }
            else if (id == FontObjId.Legend)
            {
                var datanode = SelectSingleNode(doc, xmlpath + "/Legend");
                if (datanode != null)
                {
                    // Legend scale: 13.2 / 11 gives 1.2.
                    DoubleToChildNode(ref datanode, "./Title", "Scale", inffont.Size/11d);
                    ColorToChildNode(ref datanode, "./Title", "Color", inffont.Colour);
                    StringToChildNode(ref datanode, "./Title", "Decorations",((short) inffont.Decorations).ToString());
                    StringToChildNode(ref datanode, "./Title", "FontFamilyName", inffont.FontFamilyName);
                    if (lastparafont != null)
                        lastparafont = inffont;
                }
            }
            else if (id >= FontObjId.XLabel && id <= FontObjId.ZLabel)
            {
                var tmppath = "/XAxis";
                if (id == FontObjId.YLabel || id == FontObjId.Y2Label)
                    tmppath = "/YAxis";
                if (id == FontObjId.ZLabel)
                    tmppath = "/ZAxis";

                var datanode = SelectSingleNode(doc,xmlpath + tmppath);
                if (id == FontObjId.YLabel)
                    datanode = SelectNodes(doc, xmlpath + tmppath)[0];
                if (id == FontObjId.Y2Label)
                    datanode = SelectNodes(doc, xmlpath + tmppath)[1];
                if (datanode != null)
                {
                    var tmp = "./Axis/LabelAxis";
                    if ("ThreeDimPlot" == plottype)
                        tmp = "./Dim3Axis/Axis/LabelAxis";
                    // The label scale is Size / 9, so 10.8 becomes 1.2. Scale text below uses / 8.
                    DoubleToChildNode(ref datanode, tmp, "Scale", inffont.Size/9);
                    ColorToChildNode(ref datanode, tmp, "Color", inffont.Colour);
                    StringToChildNode(ref datanode, tmp, "Decorations", ((short) inffont.Decorations).ToString());
                    StringToChildNode(ref datanode, tmp, "FontFamilyName", inffont.FontFamilyName);
                }
                if (lastparafont != null)
                    lastparafont = inffont;
                }
            else if (id >= FontObjId.XScales && id <= FontObjId.ZScales)
            {
                var tmppath = "/XAxis";
                if (id == FontObjId.YScales || id == FontObjId.Y2Scales)
                    tmppath = "/YAxis";
                if (id == FontObjId.ZScales)
                    tmppath = "/ZAxis";

                var datanode = SelectSingleNode(doc,xmlpath + tmppath);
                if (id == FontObjId.YScales)
                    datanode = SelectNodes(doc, xmlpath + tmppath)[0];
                if (id == FontObjId.Y2Scales)
                    datanode = SelectNodes(doc, xmlpath + tmppath)[1];
                if (datanode != null)
                {
                    var tmp = "./Axis/ScaleAxis";
                    if ("ThreeDimPlot" == plottype)
                        tmp = "./Dim3Axis/Axis/ScaleAxis";
                    DoubleToChildNode(ref datanode, tmp, "Scale", inffont.Size/8);
                    ColorToChildNode(ref datanode, tmp, "Color", inffont.Colour);
                    StringToChildNode(ref datanode, tmp, "Decorations", ((short) inffont.Decorations).ToString());
                    StringToChildNode(ref datanode, tmp, "FontFamilyName", inffont.FontFamilyName);
                }
                if (lastparafont != null)
                    lastparafont = inffont;
            }
            // Stores the cache slot for this id. For an id outside every branch, the previous
            // cached value is stored back unchanged.
            tmpFontSetting.SetLastParseResultByDesc(id, lastparafont);
            return null;
        }

        /// <summary>
        ///     文本注释列表
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static object TextAnnotationList(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Reads each AnnotationItem into a TextAnnotationSetting, with Index equal to its
            // position. Defaults are: relative to axes, rotation 0, text Empty, position "0","0",
            // and font size 13.2 (Scale times 11), black, no decorations, Segoe UI. Coordinates
            // stay strings. Returns null when there are no items.
            object ret = null;
            var datalist = SelectNodes(doc, xmlpath);
            if (datalist == null || datalist.Count <= 0)
                return null;
            var tmpl = new TextAnnotationInfos();
            tmpl.AnnotationItems = new List<TextAnnotationSetting>();
            for (var i = 0; i < datalist.Count; i++)
            {
                var tmp = new TextAnnotationSetting();
                tmp.fontsetting = new FontSetting();

                var datanode = datalist[i];
                tmp.Index = i;

                // RelativeToAxes defaults to true and becomes false for any stored value other
                // than "1".
                tmp.IsRelativeToAxes = true;
                string isrelativetoaxis;
                if (AttrToString(datanode, "RelativeToAxes", out isrelativetoaxis) == ErroCode.Success)
                    tmp.IsRelativeToAxes = isrelativetoaxis == "1" ? true : false;
                tmp.Rotation = 0d;
                double rotation = 0d;
                if (AttrToDouble(datanode, "Rotation", out rotation) == ErroCode.Success)
                    tmp.Rotation = rotation;
                
                tmp.Text = "Empty";
                string text;
                if (AttrToString(datanode, "Text", out text) == ErroCode.Success)
                    tmp.Text = text;
                
                // Positions are kept as strings, copied unchanged to and from the X and Y
                // attributes.
                tmp.PointX = "0";
                string X;
                if (AttrToString(datanode, "X", out X) == ErroCode.Success)
                    tmp.PointX = X;
                
                tmp.PointY = "0";
                string Y;
                if (AttrToString(datanode, "Y", out Y) == ErroCode.Success)
                    tmp.PointY = Y;

                tmp.fontsetting.Size = 13.2;
                double size;
                if (AttrToDouble(datanode, "Scale", out size) == ErroCode.Success)
                    tmp.fontsetting.Size = size*11;
                tmp.fontsetting.Colour = Colors.Black;
                Color tmpcolor;
                if (AttrToColors(datanode, "Color", out tmpcolor) == ErroCode.Success)
                    tmp.fontsetting.Colour = tmpcolor;
                tmp.fontsetting.Decorations = FontDecorations.None;
                Int16 tmpdec;
                if (AttrToInt16(datanode, "Decorations", out tmpdec) == ErroCode.Success)
                    tmp.fontsetting.Decorations = (FontDecorations) tmpdec;
                tmp.fontsetting.FontFamilyName = "Segoe UI";
                string tmpfontfamilyname;
                if (AttrToString(datanode, "FontFamilyName", out tmpfontfamilyname) == ErroCode.Success)
                    tmp.fontsetting.FontFamilyName = tmpfontfamilyname;

                tmpl.AnnotationItems.Add(tmp);
            }
            if (datalist.Count > 0)
                ret = tmpl;
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        /// Writes the single annotation in AnnotationItems[0] onto the node at position Index, and
        /// mirrors it into the cached item with the same Index. Font size is stored as Scale = Size
        /// / 11, so 16.5 becomes 1.5.
        /// </summary>
        private static object WTextAnnotationList(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var tmpinf = DataDesc as TextAnnotationInfos;

            var datalist = SelectNodes(doc, xmlpath);
            if (datalist == null || datalist.Count <= 0)
                return null;
            // The cache slot is found by Index rather than by position.
            var tmpannolst = CurrentParseFunc.LastParseResult as TextAnnotationInfos;

            var ifound = -1;
            if (tmpannolst != null && tmpannolst.AnnotationItems != null)
            {
                for (var i = 0; i < tmpannolst.AnnotationItems.Count; i++)
                    if (tmpannolst.AnnotationItems[i].Index == tmpinf.AnnotationItems[0].Index)
                    {
                        ifound = i;
                        break;
                    }
            }


            var tmpsetting = tmpinf.AnnotationItems[0];
            // The node is chosen by position, which matches Index as long as nodes and cache are
            // numbered together, as the add and remove helpers keep them.
            for (var i = 0; i < datalist.Count; i++)
            {
                var datanode = datalist[i];
                if (i == tmpsetting.Index)
                {
                    // Each attribute is written only if present, while the cached item is updated
                    // either way.
                    StringToAttr(ref datanode, "Text", tmpsetting.Text);
                    if (ifound != -1)
                        tmpannolst.AnnotationItems[ifound].Text = tmpsetting.Text;
                    StringToAttr(ref datanode, "X", tmpsetting.PointX);
                    if (ifound != -1)
                        tmpannolst.AnnotationItems[ifound].PointX = tmpsetting.PointX;
                    StringToAttr(ref datanode, "Y", tmpsetting.PointY);
                    if (ifound != -1)
                        tmpannolst.AnnotationItems[ifound].PointY = tmpsetting.PointY;
                    StringToAttr(ref datanode, "RelativeToAxes", tmpsetting.IsRelativeToAxes ? "1" : "0");
                    if (ifound != -1)
                        tmpannolst.AnnotationItems[ifound].IsRelativeToAxes = tmpsetting.IsRelativeToAxes;
                    DoubleToAttr(ref datanode, "Rotation", tmpsetting.Rotation);
                    if (ifound != -1)
                        tmpannolst.AnnotationItems[ifound].Rotation = tmpsetting.Rotation;
                    DoubleToAttr(ref datanode, "Scale", tmpsetting.fontsetting.Size/11d);
                    if (ifound != -1)
                        tmpannolst.AnnotationItems[ifound].fontsetting.Size = tmpsetting.fontsetting.Size;
                    ColorsToAttr(ref datanode, "Color", tmpsetting.fontsetting.Colour);
                    if (ifound != -1)
                        tmpannolst.AnnotationItems[ifound].fontsetting.Colour = tmpsetting.fontsetting.Colour;
                    StringToAttr(ref datanode, "Decorations", ((short) tmpsetting.fontsetting.Decorations).ToString());
                    if (ifound != -1)
                        tmpannolst.AnnotationItems[ifound].fontsetting.Decorations = tmpsetting.fontsetting.Decorations;
                    StringToAttr(ref datanode, "FontFamilyName", tmpsetting.fontsetting.FontFamilyName);
                    if (ifound != -1)
                        tmpannolst.AnnotationItems[ifound].fontsetting.FontFamilyName =
                            tmpsetting.fontsetting.FontFamilyName;
                    break;
                }
            }


            return null;
        }

        /// <summary>
        /// Appends a new AnnotationItem, creating the TextAnnotation container under /value/plot
        /// when it is missing; without a plot node nothing is added. Every attribute the reader and
        /// writer use is created here, because later writes only update attributes that already
        /// exist. The setting joins the cached list with Index equal to the list's previous count.
        /// </summary>
        private static void AddGraphTextAnnotation(XmlDocument doc, string xmlpath, TextAnnotationSetting setting)
        {
            var datanode = SelectSingleNode(doc, "/value/plot/TextAnnotation");
            if (datanode == null)
            {
                datanode = doc.CreateElement("TextAnnotation");
                var tmp = SelectSingleNode(doc, "/value/plot");
                if (tmp == null)
                    return;
                tmp.AppendChild(datanode);
            }

            var childnode = doc.CreateElement("AnnotationItem");
            var Text = doc.CreateAttribute("Text");
            Text.InnerText = setting.Text;
            var X = doc.CreateAttribute("X");
            X.InnerText = setting.PointX;
            var Y = doc.CreateAttribute("Y");
            Y.InnerText = setting.PointY;
            var RelativeToAxes = doc.CreateAttribute("RelativeToAxes");
            RelativeToAxes.InnerText = setting.IsRelativeToAxes ? "1" : "0";
            var Rotation = doc.CreateAttribute("Rotation");
            Rotation.InnerText = setting.Rotation.ToString();
            var FontFamilyName = doc.CreateAttribute("FontFamilyName");
            FontFamilyName.InnerText = setting.fontsetting.FontFamilyName;
            var Decorations = doc.CreateAttribute("Decorations");
            Decorations.InnerText = ((short) setting.fontsetting.Decorations).ToString();
            var ColorB = doc.CreateAttribute("ColorB");
            ColorB.InnerText = setting.fontsetting.Colour.B.ToString();
            var ColorG = doc.CreateAttribute("ColorG");
            ColorG.InnerText = setting.fontsetting.Colour.G.ToString();
            var ColorR = doc.CreateAttribute("ColorR");
            ColorR.InnerText = setting.fontsetting.Colour.R.ToString();
            var Scale = doc.CreateAttribute("Scale");
            Scale.InnerText = (setting.fontsetting.Size/11d).ToString();

            childnode.Attributes.Append(Text);
            childnode.Attributes.Append(X);
            childnode.Attributes.Append(Y);
            childnode.Attributes.Append(RelativeToAxes);
            childnode.Attributes.Append(Rotation);
            childnode.Attributes.Append(FontFamilyName);
            childnode.Attributes.Append(Decorations);
            childnode.Attributes.Append(ColorB);
            childnode.Attributes.Append(ColorG);
            childnode.Attributes.Append(ColorR);
            childnode.Attributes.Append(Scale);

            datanode.AppendChild(childnode);

            // The cache is only extended when it already holds a list, so an annotation added
            // before the first read appears at the next read instead.
            var tmpannolst = CurrentParseFunc.LastParseResult as TextAnnotationInfos;
            if (tmpannolst != null && tmpannolst.AnnotationItems != null)
            {
                setting.Index = tmpannolst.AnnotationItems.Count;
                tmpannolst.AnnotationItems.Add(setting);
            }
        }

        /// <summary>
        /// Removes the AnnotationItem at position setting.Index, then drops the cached item with
        /// that Index and renumbers the rest 0 to n-1 so that Index keeps matching node positions.
        /// Removing index 1 of three leaves the former 0 and 2 as 0 and 1.
        /// </summary>
        private static void RemoveGraphTextAnnotation(XmlDocument doc, string xmlpath, TextAnnotationSetting setting)
        {
            var datalist = SelectNodes(doc, xmlpath);
            if (datalist == null || datalist.Count <= 0)
                return;

            var tmpannolst = CurrentParseFunc.LastParseResult as TextAnnotationInfos;

            var ifound = -1;
            if (tmpannolst != null && tmpannolst.AnnotationItems != null)
            {
                for (var i = 0; i < tmpannolst.AnnotationItems.Count; i++)
                    if (tmpannolst.AnnotationItems[i].Index == setting.Index)
                    {
                        ifound = i;
                        break;
                    }
            }


            for (var i = 0; i < datalist.Count; i++)
            {
                var datanode = datalist[i];
                if (i == setting.Index)
                {
                    var parentnode = SelectSingleNode(doc, "/value/plot/TextAnnotation");
                    if (parentnode != null)
                        parentnode.RemoveChild(datanode);

                    if (ifound != -1)
                    {
                        tmpannolst.AnnotationItems.RemoveAt(ifound);
                        for (var j = 0; j < tmpannolst.AnnotationItems.Count; j++)
                        {
                            tmpannolst.AnnotationItems[j].Index = j;
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the rotation axis X, Y, Z and Angle, each 0 when missing. On load, ModifyXmlData
        /// inserts 1, 0, 0 and 45 for 3D plots without a rotation node. Returns null when the node
        /// is absent.
        /// </summary>
        private static object ThreeDimGraphRoateionInfs(XmlDocument doc, string xmlpath, object DataDesc)
        {
            object tmpres = null;
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode != null)
            {
                var tmp = new ThreeDimRotationInfos();
                tmp.AngleVal = tmp.YVal = tmp.ZVal = tmp.XVal = 0d;
                double xval, yval, zval, angleval;
                xval = yval = zval = angleval = 0;
                if (AttrToDouble(datanode, "X", out xval) == ErroCode.Success)
                    tmp.XVal = xval;
                if (AttrToDouble(datanode, "Y", out yval) == ErroCode.Success)
                    tmp.YVal = yval;
                if (AttrToDouble(datanode, "Z", out zval) == ErroCode.Success)
                    tmp.ZVal = zval;
                if (AttrToDouble(datanode, "Angle", out angleval) == ErroCode.Success)
                    tmp.AngleVal = angleval;

                tmpres = tmp;
            }
             CurrentParseFunc.LastParseResult = tmpres;
            return tmpres;
        }

        /// <summary>
        /// Writes all four rotation values with invariant formatting, only onto existing
        /// attributes.
        /// </summary>
        private static object WThreeDimGraphRoateionInfs(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode != null)
            {
                if (DataDesc != null && DataDesc is ThreeDimRotationInfos)
                {
                    DoubleToAttr(ref datanode, "X", (DataDesc as ThreeDimRotationInfos).XVal);
                    DoubleToAttr(ref datanode, "Y", (DataDesc as ThreeDimRotationInfos).YVal);
                    DoubleToAttr(ref datanode, "Z", (DataDesc as ThreeDimRotationInfos).ZVal);
                    DoubleToAttr(ref datanode, "Angle", (DataDesc as ThreeDimRotationInfos).AngleVal);
                    if (CurrentParseFunc.LastParseResult != null)
                    {
                        CurrentParseFunc.LastParseResult = DataDesc;
                    }
                }
            }

            return null;
        }

        #endregion

        #region Strip chart func

        /// <summary>
        /// Fills one strip-chart series from its StripChartPlotDataConnected node and from the
        /// DataLogger. The node gives tracking, show, offset, variable type, label, line and text
        /// attributes. The logger gives the name and unit of column k+1, the time unit of column 0,
        /// and the sampling values. For k = 0 the series uses the second Column.
        /// </summary>
        private static void ParseSCDataSetting(XmlDocument doc, XmlNode datanode, ref SCDataPlotConnected tmp, int k)
        {
            tmp.SeriesData.Index = k;
            tmp.IsTraking = false;
            // Flags default to off and the offset to 1 before the attributes are read.
            tmp.IsShow = false;
            tmp.OffsetValue = 1d;
            tmp.VariableType = "";
            tmp.DisplayLabel = string.Format("ID_{0}", (k + 1));
            int tmpi;
            // Only the integer 1 counts as true for Tracking and Show.
            if (AttrToInt32(datanode, "Tracking", out tmpi) == ErroCode.Success)
                tmp.IsTraking = tmpi == 1 ? true : false;
            if (AttrToInt32(datanode, "Show", out tmpi) == ErroCode.Success)
                tmp.IsShow = tmpi == 1 ? true : false;
            double tmpd;
            if (AttrToDouble(datanode, "OffsetValue", out tmpd) == ErroCode.Success)
                tmp.OffsetValue = tmpd;
            string tmps;
            if (AttrToString(datanode, "VariableType", out tmps) == ErroCode.Success)
                tmp.VariableType = tmps;
            // An empty DisplayLabel keeps the ID_n fallback.
            string tmpss;
            if (AttrToString(datanode, "DisplayLabel", out tmpss) == ErroCode.Success)
                if (tmpss != "")
                    tmp.DisplayLabel = tmpss;

            tmp.SeriesData.LineStyle = PlotLineStyles.Solid.ToString();
            tmp.SeriesData.LineThickness = 0d;
            tmp.SeriesData.LineColour = Colors.Black;
            var node = SelectSingleNode(datanode,"./LineAttrib");
            if (node != null)
            {
                if (AttrToDouble(node, "Thickness", out tmpd) == ErroCode.Success)
                    tmp.SeriesData.LineThickness = tmpd;
                if (AttrToInt32(node, "Style", out tmpi) == ErroCode.Success)
                    tmp.SeriesData.LineStyle = MatchLineStyle(tmpi);
                Color tmpcolor;
                // The colour is read from the ColorB, ColorG and ColorR attributes of LineAttrib.
                if (AttrToColors(node, "ColorRGB", out tmpcolor) == ErroCode.Success)
                    tmp.SeriesData.LineColour = tmpcolor;
            }

            // Strip-chart series draw no markers by default.
            tmp.SeriesData.SymbolScale = 0.5;
            tmp.SeriesData.SymbolStyle = PlotPointSymbolsEnum.NoSymbol.ToString();

            // Text style, scale and colour default to Solid, 1 and black.
            tmp.TextStyle = PlotLineStyles.Solid.ToString();
            tmp.TextScale = 1d;
            tmp.TextColour = Colors.Black;

            node = SelectSingleNode(datanode, "./TextAttrib");
            if (node != null)
            {
                if (AttrToDouble(node, "Scale", out tmpd) == ErroCode.Success)
                    tmp.TextScale = tmpd;
                if (AttrToInt32(node, "Style", out tmpi) == ErroCode.Success)
                    tmp.TextStyle = MatchLineStyle(tmpi);
                Color tmpcolor;
                if (AttrToColors(node, "ColorRGB", out tmpcolor) == ErroCode.Success)
                    tmp.TextColour = tmpcolor;
            }

            // The inner series' legend label is the display label chosen above.
            tmp.SeriesData.LegendLabel = tmp.DisplayLabel;
            tmp.DataUnit = "Unit";
            tmp.TimeUnit = "Seconds";
            tmp.ObjectVariableName = string.Format("ID_{0}", (k + 1));
            var datalognode = SelectSingleNode(doc,"/value/plot/DataLogger");
            if (datalognode != null)
            {
                // Column 0 holds time, so series k reads column k+1. A list with k+1 or fewer
                // columns leaves the name and unit at ID_n and Unit.
                var columnlist = SelectNodes(datalognode,"./Columns/Column");
                if (columnlist != null && columnlist.Count > k + 1)
                {
                    string tmpstr;
                    if (AttrToString(columnlist[k + 1], "Name", out tmpstr) == ErroCode.Success)
                        if (tmpstr != "")
                            tmp.ObjectVariableName = tmpstr;
                    if (AttrToString(columnlist[k + 1], "Unit", out tmpstr) == ErroCode.Success)
                        tmp.DataUnit = tmpstr;
                }
                string tmpnstr;
                // With no columns, index 0 yields null and the read fails, keeping Seconds.
                if (columnlist!=null && AttrToString(columnlist[0], "Unit", out tmpnstr) == ErroCode.Success)
                    tmp.TimeUnit = tmpnstr;

                tmp.SeriesData.Visible = true;
                // Each series is bound to the Y axis at the same position, matching the
                // position-based IDs in ParseSCAxisSetting. These series defaults are set only
                // when a DataLogger node exists.
                tmp.SeriesData.YAxisId = k;
                tmp.SeriesData.SeriesDataSourceType = PlotDataSourceType.XY;
                tmp.SeriesData.DisplayTypes = DataSeriesDisplayTypes.LinesOnly;
                tmp.SeriesData.FillColour = Colors.Green;
                tmp.SeriesData.IsShowInLegend = false;
                tmp.SeriesData.IsCreateByLegend = false;
                // Sampling interval 20 and logger size 300 apply until the logger's own attributes
                // parse.
                tmp.SampleInterval = 20d;
                tmp.LoggerSize = 300;
                tmp.NumberofDataPoints = 0;
                tmp.StartTime = 0d;
                tmp.EndTime = 0d;

                double tmpdns;
                int tmpsize, tmplogg;
                if (AttrToDouble(datalognode, "SampleInterval", out tmpdns) == ErroCode.Success)
                    tmp.SampleInterval = tmpdns;
                if (AttrToInt32(datalognode, "MaxNumberofDataPoints", out tmpsize) == ErroCode.Success)
                    tmp.LoggerSize = tmpsize;
                if (AttrToInt32(datalognode, "NumberofDataPoints", out tmplogg) == ErroCode.Success)
                    tmp.NumberofDataPoints = tmplogg;
                double tmpstardns, tmpenddns;
                // Negative start and end times are clamped to 0.
                if (AttrToDouble(datalognode, "StartTime", out tmpstardns) == ErroCode.Success)
                    tmp.StartTime = tmpstardns < 0 ? 0 : tmpstardns;
                if (AttrToDouble(datalognode, "EndTime", out tmpenddns) == ErroCode.Success)
                    tmp.EndTime = tmpenddns < 0 ? 0 : tmpenddns;
            }
        }

        /// <summary>
        /// Builds the series' points from the logger table. NumberofDataPoints rows are read; X
        /// comes from each row's first attribute, and Y from attribute k+1, or an empty string when
        /// the row is shorter. A row with attributes t, a, b gives X t and, for k = 1, Y b. Nothing
        /// changes when the count is missing or not positive.
        /// </summary>
        private static void ParseSCDataSets(XmlDocument doc, XmlNode datanode, ref SCDataPlotConnected tmp, int k)
        {
            var datalist = SelectSingleNode(doc,"/value/plot/DataLogger");
            int numofpoints;
            if (datalist != null && AttrToInt32(datalist, "NumberofDataPoints", out numofpoints) == ErroCode.Success &&
                numofpoints > 0)
            {
                var datapoints = SelectNodes(datalist, "./DataPoints/DataPoint");
                var xdatalist = new List<string>();
                var ydatalist = new List<string>();
                for (var i = 0; i < numofpoints; i++)
                {
                    xdatalist.Add(datapoints[i].Attributes[0].InnerText); 
                    if (datapoints[i].Attributes.Count > k + 1)
                        ydatalist.Add(datapoints[i].Attributes[k + 1].InnerText);
                    else
                        ydatalist.Add("");
                } 
                // Both arrays have the row count, and Y has a single row as in the 2D layout.
                tmp.SeriesData.XData = new string[xdatalist.Count];
                tmp.SeriesData.YData = new string[1][];
                tmp.SeriesData.YData[0] = new string[xdatalist.Count];
                for (var i = 0; i < xdatalist.Count; i++)
                {
                    tmp.SeriesData.XData[i] =xdatalist[i];
                }
                for (var i = 0; i < ydatalist.Count; i++)
                {
                    tmp.SeriesData.YData[0][i] = ydatalist[i];
                }
            }
        }

        /// <summary>
        /// Strip-chart counterpart of DataSeriesList. It builds one SCDataPlotConnected per matched
        /// node, cached by position. Properties and point data are re-read only when the entry's
        /// change flags say so, and unchanged data is taken from the cached item by reference.
        /// </summary>
        private static object SCPlotData(XmlDocument doc, string xmlpath, object DataDesc)
        {
            object ret = null;
            var datalist = SelectNodes(doc, xmlpath);
            if (datalist == null || datalist.Count <= 0)
                return null;
            var curdescAsDataset = CurrentParseFunc as DataSeriesParseFunc;
            // Both flags stay true when the entry is not a DataSeriesParseFunc, so everything is
            // parsed afresh.
            var IsPropSetting = true;
            var IsDataSets = true;
            SCDataPlotConnected tmpDataSerisSettin = null;
            List<SCDataPlotConnected> tempdataseiesarrays = null;
            if (curdescAsDataset != null)
            {
                IsPropSetting = curdescAsDataset.IsPropSettingChanged;
                IsDataSets = curdescAsDataset.IsDataSetsChanged;
                tempdataseiesarrays = curdescAsDataset.LastParseResult as List<SCDataPlotConnected>;
            }

            var tmpret = new List<SCDataPlotConnected>();
            for (var i = 0; i < datalist.Count; i++)
            {
                var datanode = datalist[i];
                var tmp = new SCDataPlotConnected();
                tmp.SeriesData = new DataSeriesSetting();
                // The cached list is in node order, so slot i is reused directly.
                if (tempdataseiesarrays != null)
                {
                    if (tempdataseiesarrays.Count > i)
                    {
                        tmpDataSerisSettin = tempdataseiesarrays[i];
                    }
                }
                // Reusing the cached object means the data step below writes into that same
                // object.
                if (IsPropSetting)
                    ParseSCDataSetting(doc, datanode, ref tmp, i);
                else if (tmpDataSerisSettin != null)
                    tmp = tmpDataSerisSettin;

                if (IsDataSets)
                {
                    tmp.SeriesData.IsDataSetsChanged = true;
                    ParseSCDataSets(doc, datanode, ref tmp, i);
                }
                else if (tmpDataSerisSettin != null && tmpDataSerisSettin.SeriesData != null && tmp.SeriesData != null)
                {
                    tmp.SeriesData.XData = tmpDataSerisSettin.SeriesData.XData;
                    tmp.SeriesData.YData = tmpDataSerisSettin.SeriesData.YData;
                    tmp.SeriesData.IsDataSetsChanged = false;
                }

                tmpret.Add(tmp);
            }

            ret = tmpret;
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        ///     转换时间单位
        /// </summary>
        /// <param name="Interval"></param>
        /// <param name="Unit"></param>
        /// <returns></returns>
        private static int ConvertTimeIntervalByUnit(int Interval, string Unit)
        {
            // Converts an interval to seconds: Minutes times 60, Hours times 3600, and Seconds or
            // any other unit unchanged. Example: 5 Hours gives 18000. The multiplication is done
            // in int.
            var tmp = Interval;
            switch (Unit)
            {
                case "Minutes":
                    tmp *= 60;
                    break;
                case "Hours":
                    tmp *= 3600;
                    break;
                case "Seconds":
                    break;
                case "Formmated":
                    break;
            }
            return tmp;
        }

        /// <summary>
        /// Splits text such as "100 to 20" at the first "to". The first number goes to end and the
        /// second to start, and a part that is not an integer becomes 0. Returns Success only when
        /// end is greater than start: "100to20" succeeds, while "20to100" or text without "to"
        /// gives ParseException; null gives NodeNull.
        /// </summary>
        private static ErroCode ParseTimeInterval(string timeinterval, out int start, out int end)
        {
            end = 0;
            start = 0;
            if (timeinterval == null)
            {
                return ErroCode.NodeNull;
            }

            var delimiter = new[] {"to"};

            try
            {
                // RemoveEmptyEntries drops empty pieces, so "to20" yields one part and leaves both
                // values 0.
                var tmp = timeinterval.Split(delimiter, 2, StringSplitOptions.RemoveEmptyEntries);
                if (tmp != null && tmp.Length == 2)
                {
                    int tmpsize;
                    if (Int32.TryParse(tmp[0], out tmpsize))
                        end = tmpsize;
                    else
                        end = 0;
                    int tmpsize1;
                    if (Int32.TryParse(tmp[1], out tmpsize1))
                        start = tmpsize1;
                    else
                        start = 0;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return ErroCode.ParseException;
            }
            catch (ArgumentException)
            {
                return ErroCode.ParseException;
            }
            catch
            {
                return ErroCode.ParseException;
            }

            if (end > start)
                return ErroCode.Success;

            return ErroCode.ParseException;
        }

        /// <summary>
        /// Writes Show and the LineAttrib thickness, style code and colour for each series onto the
        /// node at its SeriesData.Index. It mirrors them into the cached item at that position.
        /// </summary>
        private static object WSCPlotData(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var datalist = doc.SelectNodes(xmlpath);
            if (datalist == null || datalist.Count <= 0)
                return null;
            var dataserices = DataDesc as List<SCDataPlotConnected>;
            if (dataserices == null || dataserices.Count <= 0)
                return null;
            List<SCDataPlotConnected> templastinf = null;
            if (CurrentParseFunc.LastParseResult != null)
            {
                templastinf = CurrentParseFunc.LastParseResult as List<SCDataPlotConnected>;
            }
            for (var i = 0; i < dataserices.Count; i++)
            {
                var tmpdata = dataserices[i];
                for (var k = 0; k < datalist.Count; k++)
                {
                    if (tmpdata.SeriesData.Index == k)
                    {
                        SCDataPlotConnected tmptmp = null;
                        if (templastinf != null && templastinf.Count > k)
                        {
                            tmptmp = templastinf[k];
                        }
                        var tmpk = datalist[k];
                        // Show is written as 1 or 0 from the inner series' Visible flag.
                        Int32ToAttr(ref tmpk, "Show", tmpdata.SeriesData.Visible ? 1 : 0);
                        if (tmptmp != null)
                        {
                            tmptmp.IsShow = tmpdata.SeriesData.Visible;
                            if (tmptmp.SeriesData != null) tmptmp.SeriesData.Visible = tmpdata.SeriesData.Visible;
                        }
                        var tmpsub = SelectSingleNode(tmpk, "./LineAttrib");
                        // Without a LineAttrib node, the series stops after Show.
                        if (tmpsub == null)
                            break;
                        DoubleToAttr(ref tmpsub, "Thickness", tmpdata.SeriesData.LineThickness);
                        PlotLineStyles linestyle;
                        if (LineStyleEnumParse(tmpdata.SeriesData.LineStyle, out linestyle))
                        {
                            Int32ToAttr(ref tmpsub, "Style", RevertMatchLineStyle(linestyle));
                        }
                        ColorsToAttr(ref tmpsub, "ColorRGB", tmpdata.SeriesData.LineColour);
                        if (tmptmp != null && tmptmp.SeriesData!= null)
                        {
                            tmptmp.SeriesData.LineColour = tmpdata.SeriesData.LineColour;
                            tmptmp.SeriesData.LineStyle = tmpdata.SeriesData.LineStyle;
                            tmptmp.SeriesData.LineThickness = tmpdata.SeriesData.LineThickness;
                        }
                        break;
                    }
                }
            }
            return null;
        }

        /// <summary>
        ///     Parse时间数轴
        /// </summary>
        /// <param name="tmp"></param>
        /// <param name="datanode"></param>
        private static void PaseTimeAxisSetting(XmlDocument doc, ref TimeAxisSetting tmp, XmlNode datanode)
        {
            // Fills the time axis properties: unit and label from UnitSelection (0 Seconds, 1
            // Minutes, 2 Hours, 3 HHH:MM:SS.S, Minutes otherwise), TimeInterval (default 1000),
            // visibility flags, show-all flag, label format and scaling. The range set here, Low
            // 0.5 and High -0.5 with auto off, is replaced in TimeAxisInf from HightTime and
            // LowTime.
            tmp.XLabelVisible = true;
            tmp.XLabel = "Minutes";
            tmp.XUnit = "Minutes";
            var tmpi = 1;
            if (AttrToInt32(datanode, "UnitSelection", out tmpi) == ErroCode.Success)
            {
                if (tmpi == 0)
                {
                    tmp.XLabel = "Seconds";
                    tmp.XUnit = "Seconds";
                }
                else if (tmpi == 1)
                {
                    tmp.XLabel = "Minutes";
                    tmp.XUnit = "Minutes";
                }
                else if (tmpi == 2)
                {
                    tmp.XLabel = "Hours";
                    tmp.XUnit = "Hours";
                }
                else if (tmpi == 3)
                {
                    tmp.XLabel = "HHH:MM:SS.S";
                    tmp.XUnit = "Formatted";
                }
            }
            tmp.TimeInterval = 1000d;
            tmp.Visible = true;
            double tmpd;
            if (AttrToDouble(datanode, "TimeInterval", out tmpd) == ErroCode.Success)
                tmp.TimeInterval = tmpd;
            string tmps;
            if (AttrToString(datanode, "Visible", out tmps) == ErroCode.Success)
                tmp.Visible = tmps == "1" ? true : false;

            //get value from plot node
            tmp.LeftYAxisVisible = true;
            // Left-Y-axis visibility defaults to true and is read from the plot's LeftYAxis node,
            // not from TimeAxis.
            var tmpnode = SelectSingleNode(doc, "/value/plot/LeftYAxis");
            if (tmpnode != null)
            if (AttrToString(tmpnode, "Visible", out tmps) == ErroCode.Success)
                    tmp.LeftYAxisVisible = tmps == "1" ? true : false;

            tmpnode = SelectSingleNode(doc, "/value/plot/StripChartValueBar");
            // StripChartValueBarVisible is only set when both the node and the attribute exist.
            if (tmpnode != null)
                if (AttrToString(tmpnode, "Visible", out tmps) == ErroCode.Success)
                    tmp.StripChartValueBarVisible = tmps == "1" ? true : false;

            // ShowAllAxis defaults to false and needs an exact "1".
            tmp.ShowAllAxis = false;
            var tmpnode1 = SelectSingleNode(doc, "/value/plot/PlotVisibility");
            if (tmpnode1 != null)
                if (AttrToString(tmpnode1, "ShowAllAxis", out tmps) == ErroCode.Success)
                    tmp.ShowAllAxis = tmps == "1" ? true : false;

            tmpnode1 = SelectSingleNode(datanode,"./Axis");
            tmp.LowVal = 0.5d;
            tmp.HighVal = -0.5d;
            tmp.IsAutoScaleMin = false;
            tmp.IsAutoScaleMax = false;

            tmp.XDataType = PlotAxisDataType.Double;

            tmpnode1 = SelectSingleNode(datanode, "./Axis");
            if (tmpnode1 != null)
            {
                FormtAxes type;
                bool iszerosign;
                int whole, dec, sig;
                ParseAxisLabelFormat(tmpnode1, out type, out iszerosign, out whole, out dec, out sig);
                tmp.FormatType = type;
                tmp.IsZeroSign = iszerosign;
                tmp.Whole = whole;
                tmp.Decimal = dec;
                tmp.Significant = sig;
            }

            tmp.XAnnotatorType = "Linear";
            tmpnode1 = SelectSingleNode(datanode, "./Axis");
            if (tmpnode1 != null)
                if (AttrToString(tmpnode1, "LogAxis", out tmps) == ErroCode.Success)
                    tmp.XAnnotatorType = MatchAnnotatorType(tmps);
        }

        /// <summary>
        /// Builds the TimeAxisSetting, reusing the cached one when IsPropSettingChanged is false.
        /// The limits come through Parse("TimeAxisHighVal") and Parse("TimeAxisLowVal") when their
        /// flags are set, and from the cache otherwise; CurrentParseFunc is restored after each
        /// call. A high below the low becomes low plus 5. Returns null when TimeAxis is missing.
        /// </summary>
        private static object TimeAxisInf(XmlDocument doc, string xmlpath, object DataDesc)
        {
            object ret = null;
            var datanode = SelectSingleNode(doc, xmlpath);

            // All three flags stay true when the entry is not an SCTimeAxisFunc.
            var curdescAsDataset = CurrentParseFunc as SCTimeAxisFunc;
            var IsPropSetting = true;
            var islowchange = true;
            var ishighchange = true;
            TimeAxisSetting tmpDataSerisSettin = null;
            if (curdescAsDataset != null)
            {
                IsPropSetting = curdescAsDataset.IsPropSettingChanged;
                islowchange = curdescAsDataset.IsLowLimitChanged;
                ishighchange = curdescAsDataset.IsHighLimitChanged;
                tmpDataSerisSettin = curdescAsDataset.LastParseResult as TimeAxisSetting;
            }
            if (datanode != null)
            {
                var tmp = new TimeAxisSetting();
                if (IsPropSetting)
                    PaseTimeAxisSetting(doc,ref tmp, datanode);
                else if (tmpDataSerisSettin != null)
                    tmp = tmpDataSerisSettin;

                if ((CurrentParseFunc as SCTimeAxisFunc).CurrentPlotWidgetParser != null)
                {
                    var tmpcurrent = CurrentParseFunc;
                    if (ishighchange)
                    {
                        var tmphighval =
                            (CurrentParseFunc as SCTimeAxisFunc).CurrentPlotWidgetParser.Parse(
                                "TimeAxisHighVal");
                        CurrentParseFunc = tmpcurrent;
                        // The high reader itself always returns a boxed double, 0.5 without
                        // HightTime. A null from the cache leaves the current value.
                        if (tmphighval != null)
                            tmp.HighVal = (double) tmphighval;
                    }
                    else if (tmpDataSerisSettin != null)
                        tmp.HighVal = tmpDataSerisSettin.HighVal;

                    if (islowchange)
                    {
                        var tmplowval =
                            (CurrentParseFunc as SCTimeAxisFunc).CurrentPlotWidgetParser.Parse(
                                "TimeAxisLowVal");
                        CurrentParseFunc = tmpcurrent;
                        if (tmplowval != null)
                            tmp.LowVal = (double) tmplowval;
                    }
                    else if (tmpDataSerisSettin != null)
                        tmp.LowVal = tmpDataSerisSettin.LowVal;
                    // With the reader defaults (high 0.5, low -0.5) no correction is needed; with
                    // high 1 and low 3, high becomes 8.
                    if (tmp.HighVal < tmp.LowVal)
                        tmp.HighVal = tmp.LowVal + 5;
                }
                ret = tmp;
            }
            // A missing TimeAxis caches null.
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        /// 开发时间，没有限定由用户设置的最大值小于最小值
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="xmlpath"></param>
        /// <param name="DataDesc"></param>
        /// <returns></returns>
        private static object WTimeAxisInf(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Writes time-axis edits: log flag, manual limits through the TimeAxisHighVal and
            // TimeAxisLowVal writers, auto flags, the unit as UnitSelection, and the number format
            // into the Axis's Format child. The cached setting is updated alongside, and its
            // limits are re-read through Parse after the flags change.
            var data = DataDesc as XAxisSetting;
            if (data == null)
                return null;
            var datanode = SelectSingleNode(doc, xmlpath);

            var xinfo = CurrentParseFunc.LastParseResult as XAxisSetting;

            if (datanode != null)
            {
                var axisnode = SelectSingleNode(datanode,"./Axis");
                if (axisnode != null)
                {
                    StringToAttr(ref axisnode, "LogAxis", RevertMatchAnnotatorType(data.XAnnotatorType).ToString());
                    if (xinfo != null)
                        xinfo.XAnnotatorType = data.XAnnotatorType;
                    if (!data.IsAutoScaleMax && !double.IsNaN(data.HighVal))
                    {
                        // Writing through the owning parser updates HightTime, the Axis HighVal
                        // and the range caches. CurrentParseFunc is restored afterwards.
                        if ((CurrentParseFunc as SCTimeAxisFunc).CurrentPlotWidgetParser != null)
                        {
                            var tmp =
                                        CurrentParseFunc;
                            (CurrentParseFunc as SCTimeAxisFunc).CurrentPlotWidgetParser.Write(
                                "TimeAxisHighVal", data.HighVal);
                            CurrentParseFunc = tmp;
                            if (xinfo != null)
                                xinfo.HighVal = data.HighVal;
                        }
                    }
                    if (!data.IsAutoScaleMin && !double.IsNaN(data.LowVal))
                    {
                            if ((CurrentParseFunc as SCTimeAxisFunc).CurrentPlotWidgetParser != null)
                            {
                                var tmp =
                                            CurrentParseFunc;
                                (CurrentParseFunc as SCTimeAxisFunc).CurrentPlotWidgetParser.Write(
                                    "TimeAxisLowVal", data.LowVal);
                                CurrentParseFunc = tmp;
                                if (xinfo != null)
                                    xinfo.LowVal = data.LowVal;
                            }
                    }


                    // The auto flags are written after the limits, as in the other axis writers.
                    StringToChildNode(ref axisnode, "./AutoScaleManager ", "doAutoScaleMax",
                        data.IsAutoScaleMax ? "1" : "0");
                    StringToChildNode(ref axisnode, "./AutoScaleManager ", "doAutoScaleMin",
                        data.IsAutoScaleMin ? "1" : "0");
                    if (xinfo != null)
                    {
                        xinfo.IsAutoScaleMax = data.IsAutoScaleMax;
                        xinfo.IsAutoScaleMin = data.IsAutoScaleMin;
                        // The cached limits are re-read from the range entries so that they match
                        // what was just written.
                        if ((CurrentParseFunc as SCTimeAxisFunc).CurrentPlotWidgetParser != null)
                        {
                            var tmp = CurrentParseFunc;
                            var resultobj =
                                (CurrentParseFunc as SCTimeAxisFunc).CurrentPlotWidgetParser.Parse(
                                    "TimeAxisHighVal");
                            CurrentParseFunc = tmp;

                            if (resultobj != null)
                                xinfo.HighVal = (double) resultobj;

                            resultobj =
                                (CurrentParseFunc as SCTimeAxisFunc).CurrentPlotWidgetParser.Parse(
                                    "TimeAxisLowVal");
                            CurrentParseFunc = tmp;

                            if (resultobj != null)
                                xinfo.LowVal = (double)resultobj;
                        }
                    }
                    // Seconds, Minutes, Hours and Formatted map to 0 to 3. Any other unit string
                    // leaves UnitSelection unchanged.
                    switch (data.XUnit)
                    {
                        case "Seconds":
                            StringToAttr(ref datanode, "UnitSelection", "0");
                            break;
                        case "Minutes":
                            StringToAttr(ref datanode, "UnitSelection", "1");
                            break;
                        case "Hours":
                            StringToAttr(ref datanode, "UnitSelection", "2");
                            break;
                        case "Formatted":
                            StringToAttr(ref datanode, "UnitSelection", "3");
                            break;
                    }
                    if (xinfo != null)
                    {
                        xinfo.XUnit = data.XUnit;
                        // The cached label mirrors the reader: Formatted shows HHH:MM:SS.S, and
                        // the other units show their own name.
                        xinfo.XLabel = data.XUnit == "Formatted" ? "HHH:MM:SS.S" : data.XUnit;
                    }


                    var formatnode = SelectSingleNode(axisnode,"./Format");
                    if (formatnode != null)
                    {
                        // The type is stored as a code: Exponential 0, FixedDecimalPoint 1,
                        // SignificantFigures 2.
                        StringToAttr(ref formatnode, "Type", RevertMatchAxesFormatType(data.FormatType).ToString());
                        if (data.FormatType == FormtAxes.FixedDecimalPoint)
                        {
                            StringToAttr(ref formatnode, "ZeroSign", data.IsZeroSign ? "1" : "0");
                            StringToAttr(ref formatnode, "Whole", data.Whole.ToString());
                            StringToAttr(ref formatnode, "Decimal", data.Decimal.ToString());
                            if (xinfo != null)
                            {
                                xinfo.FormatType = data.FormatType;
                                xinfo.IsZeroSign = data.IsZeroSign;
                                xinfo.Whole = data.Whole;
                                xinfo.Decimal = data.Decimal;
                            }
                        }
                        else
                        {
                            StringToAttr(ref formatnode, "Significant", data.Significant.ToString());
                            if (xinfo != null)
                            {
                                xinfo.FormatType = data.FormatType;
                                xinfo.Significant = data.Significant;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// High limit of the time axis, from the TimeAxis node's HightTime attribute; 0.5 when
        /// missing or unreadable. Always returns a boxed double.
        /// </summary>
        private static object TimeAxisHighVal(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var ret = 0.5d;
            var datanode = SelectSingleNode(doc, xmlpath);
            double tmp;
            if (datanode != null)
                if (AttrToDouble(datanode, "HightTime", out tmp) == ErroCode.Success)
                    ret = tmp;
             CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        /// Low limit from LowTime, -0.5 by default, also always a boxed double.
        /// </summary>
        private static object TimeAxisLowVal(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var ret = -0.5d;
            var datanode = SelectSingleNode(doc, xmlpath);
            double tmp;
            if (datanode != null)
                if (AttrToDouble(datanode, "LowTime", out tmp) == ErroCode.Success)
                    ret = tmp;
             CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        /// DataDesc must be a boxed double. Writes HightTime and the Axis child's HighVal. When
        /// this entry has a cache, it also pushes the value into the TimeAxisInf entry's cached
        /// setting.
        /// </summary>
        private static object WTimeAxisHighVal(XmlDocument doc, string xmlpath, object DataDesc)
        {

            if (DataDesc == null)
                return null;
            var tmpdata = (double)DataDesc;
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode == null)
                return null;
            if (datanode != null)
            {
                // Both places are written so that the time-axis reader and the Axis range agree.
                DoubleToAttr(ref datanode, "HightTime", tmpdata);
                DoubleToChildNode(ref datanode, "./Axis", "HighVal", tmpdata);
                if (CurrentParseFunc.LastParseResult != null)
                {
                    CurrentParseFunc.LastParseResult = tmpdata;
                    if ((CurrentParseFunc as DataRangeParseFunc).CurrentPlotWidgetParser != null)
                    {
                        var tmpplot = (CurrentParseFunc as DataRangeParseFunc).CurrentPlotWidgetParser as PlotWidgetParser;
                        ParseFunc tmpresult;
                        if (tmpplot._SCtable != null && tmpplot._SCtable.Count > 0 && tmpplot._SCtable.TryGetValue("TimeAxisInf", out tmpresult))
                            ((tmpresult as SCTimeAxisFunc).LastParseResult as XAxisSetting).HighVal = tmpdata;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Low-limit counterpart, writing LowTime and the Axis child's LowVal.
        /// </summary>
        private static object WTimeAxisLowVal(XmlDocument doc, string xmlpath, object DataDesc)
        {
            if (DataDesc == null)
                return null;
            var tmpdata = (double)DataDesc;
            var datanode = SelectSingleNode(doc, xmlpath);
            if (datanode == null)
                return null;
            if (datanode != null)
            {
                DoubleToAttr(ref datanode, "LowTime", tmpdata);
                DoubleToChildNode(ref datanode, "./Axis", "LowVal", tmpdata);
                if (CurrentParseFunc.LastParseResult != null)
                {
                    CurrentParseFunc.LastParseResult = tmpdata;
                    if ((CurrentParseFunc as DataRangeParseFunc).CurrentPlotWidgetParser != null)
                    {
                        var tmpplot = (CurrentParseFunc as DataRangeParseFunc).CurrentPlotWidgetParser as PlotWidgetParser;
                        ParseFunc tmpresult;
                        if (tmpplot._SCtable != null && tmpplot._SCtable.Count > 0 && tmpplot._SCtable.TryGetValue("TimeAxisInf", out tmpresult))
                            ((tmpresult as SCTimeAxisFunc).LastParseResult as XAxisSetting).LowVal = tmpdata;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Sets PlotVisibility's ShowAllAxis and the cached TimeAxisSetting. It relies on
        /// WriteYAxesShowAll having set CurrentParseFunc to the TimeAxisInf entry, so the cache is
        /// that entry's.
        /// </summary>
        private static void writeshowall(XmlDocument doc, string xmlpath, bool showall)
        {
            var tmpinfo = CurrentParseFunc.LastParseResult as TimeAxisSetting;
            var showAll = SelectSingleNode(doc, "/value/plot/PlotVisibility");
            if (showAll != null)
            {
                StringToAttr(ref showAll, "ShowAllAxis", showall ? "1" : "0");
                if (tmpinfo != null) tmpinfo.ShowAllAxis = showall;
            }
        }
        /// <summary>
        /// Sets the TimeAxis Visible attribute, and the cached flag when the node exists.
        /// </summary>
        private static void writevisible(XmlDocument doc, string xmlpath, bool visible)
        {
            var node = SelectSingleNode(doc, xmlpath);
            var tmpinfo = CurrentParseFunc.LastParseResult as TimeAxisSetting;
            if (node != null)
            {
                StringToAttr(ref node, "Visible", visible ? "1" : "0");
                if (tmpinfo != null) tmpinfo.Visible = visible;
            }
        }
        /// <summary>
        /// Sets TimeInterval with invariant formatting, and the cached interval when the node
        /// exists.
        /// </summary>
        private static void writeinterval(XmlDocument doc, string xmlpath, double interval)
        {
            var node = SelectSingleNode(doc, xmlpath);
            var tmpinfo = CurrentParseFunc.LastParseResult as TimeAxisSetting;
            if (node != null)
            {
                DoubleToAttr(ref node, "TimeInterval", interval);
                if (tmpinfo != null) tmpinfo.TimeInterval = interval;
            }
        }

        /// <summary>
        /// Allocates every per-axis array at the same length, so slot i describes the i-th axis in
        /// all of them. Values start at the array defaults (0, false, null) until a reader fills
        /// them.
        /// </summary>
        private static void InitYSettingStru(ref YAxisSetting tmp, int count)
        {
            tmp.YAxisId = new int[count];
            tmp.YLabel = new string[count];
            tmp.YLabelVisible = new bool[count];
            tmp.YUnit = new string[count];
            tmp.YDataType = new PlotAxisDataType[count];
            tmp.YAnnotatorType = new string[count];
            tmp.LowVal = new double[count];
            tmp.HighVal = new double[count];
            tmp.IsAutoScaleMax = new bool[count];
            tmp.IsAutoScaleMin = new bool[count];
            tmp.IsZeroSign = new bool[count];
            tmp.FormatType = new FormtAxes[count];
            tmp.Whole = new int[count];
            tmp.Decimal = new int[count];
            tmp.Significant = new int[count];
        }

        /// <summary>
        /// The YAxisSetting local lets the base overload allocate the shared arrays, because a ref
        /// argument must match the parameter type exactly. The five strip-chart arrays follow at
        /// the same length.
        /// </summary>
        public static void InitYSettingStru(ref SCYAxisSetting tmp, int count)
        {
            YAxisSetting baseSetting = tmp;
            InitYSettingStru(ref baseSetting, count);
            tmp.YAliasLabel = new string[count];
            tmp.NumOfDivision = new int[count];
            tmp.IsSelectedSCYAxis = new bool[count];
            tmp.ShowCurve = new bool[count];
            tmp.ShowLiveValue = new bool[count];
        }

        /// <summary>
        /// Z axis version, with the same rule that all arrays share one length.
        /// </summary>
        private static void InitZSettingStru(ref ZAxisSetting tmp, int count)
        {
            tmp.ZAxisId = new int[count];
            tmp.ZLabel = new string[count];
            tmp.ZLabelVisible = new bool[count];
            tmp.ZUnit = new string[count];
            tmp.ZDataType = new PlotAxisDataType[count];
            tmp.ZAnnotatorType = new string[count];
            tmp.LowVal = new double[count];
            tmp.HighVal = new double[count];
            tmp.IsAutoScaleMax = new bool[count];
            tmp.IsAutoScaleMin = new bool[count];
            tmp.IsZeroSign = new bool[count];
            tmp.FormatType = new FormtAxes[count];
            tmp.Whole = new int[count];
            tmp.Decimal = new int[count];
            tmp.Significant = new int[count];
        }

        /// <summary>
        /// Parses a printf-style AxisFormat. Leading % and +, and trailing f, e and g characters,
        /// are stripped, and the rest is split at the dot. %4.2f gives FixedDecimalPoint with Whole
        /// 4 and Decimal 2, and %+4.2f also sets IsZero. %.3e gives Exponential with Sig 3, and
        /// %.5g gives SignificantFigures with Sig 5.
        /// </summary>
        private static void ParseAxisLabelFormat(XmlNode axesNode, out FormtAxes Type, out bool IsZero, out int Whole,
           out int Dec, out int Sig)
        {
            // Without the attribute, the defaults are SignificantFigures, Whole 0, Dec 4 and Sig
            // 4. Another suffix keeps the type and Sig defaults.
            Type = FormtAxes.SignificantFigures;
            IsZero = false;
            Whole = 0;
            Dec = 4;
            Sig = 4;
            if (axesNode.Attributes.GetNamedItem("AxisFormat") == null)
                return;
            var strFormat = axesNode.Attributes.GetNamedItem("AxisFormat").Value;
            var parts =
                strFormat.TrimStart(new[] {'%'})
                    .TrimStart(new[] {'+'})
                    .TrimEnd(new[] {'f'})
                    .TrimEnd(new[] {'e'})
                    .TrimEnd(new[] {'g'})
                    .Split('.');

            var wholenum = 0;
            var decimalnum = 0;
            if (parts.Length == 1)
            {
                wholenum = 0;
                Int32.TryParse(parts[0], out decimalnum);
            }
            else if (parts.Length == 2)
            {
                Int32.TryParse(parts[0], out wholenum);
                Int32.TryParse(parts[1], out decimalnum);
            }

            // The type comes from the last character of the original string, not from the trimmed
            // parts.
            if (strFormat.EndsWith("f"))
            {
                Type = FormtAxes.FixedDecimalPoint;
                Whole = wholenum;
                Dec = decimalnum;
                // A + anywhere in the string sets IsZero for fixed formats.
                if (strFormat.Contains("+"))
                    IsZero = true;
            }
            else if (strFormat.EndsWith("e"))
            {
                Type = FormtAxes.Exponential;
                Sig = decimalnum;
            }
            else if (strFormat.EndsWith("g"))
            {
                Type = FormtAxes.SignificantFigures;
                Sig = decimalnum;
            }
        }

        /// <summary>
        /// Fills slot i of a strip-chart Y axis setting from one node. The ID is the position i and
        /// the label is YAxis{i+1}. The unit comes from DataLogger column i+1 (Unit{i+1}
        /// otherwise), and the alias from the Axis's AxisName. Selection and display options come
        /// from SelectedSCYAxis: by default not selected, 5 divisions, curve and live value shown.
        /// </summary>
        private static void ParseSCAxisSetting(XmlDocument doc, ref SCYAxisSetting tmp, XmlNode datanode, int i)
        {
            tmp.YAxisId[i] = i;
            tmp.YLabelVisible[i] = true;
            tmp.YLabel[i] = string.Format("YAxis{0}", (i + 1));
            tmp.YUnit[i] = string.Format("Unit{0}", (i + 1));
            var datalog = SelectSingleNode(doc,"/value/plot/DataLogger");
            if (datalog != null)
            {
                // Column 0 holds time, so axis i reads the unit of column i+1.
                var columnlist = SelectNodes(datalog,"./Columns/Column");
                string tmps;
                if (columnlist != null && columnlist.Count > i + 1)
                    if (AttrToString(columnlist[i + 1], "Unit", out tmps) == ErroCode.Success)
                        tmp.YUnit[i] = tmps;
            }

            var axesnode = SelectSingleNode(datanode,"./Axis");
            tmp.YAliasLabel[i] = "";
            string tmps1;
            if (axesnode != null)
                if (AttrToString(axesnode, "AxisName", out tmps1) == ErroCode.Success)
                    tmp.YAliasLabel[i] = tmps1;
           
            tmp.IsSelectedSCYAxis[i] = false;
            tmp.NumOfDivision[i] = 5;
            tmp.ShowCurve[i] = true;
            tmp.ShowLiveValue[i] = true;
            var childnode = SelectSingleNode(datanode,"./SelectedSCYAxis");
            if (childnode != null)
            {
                string tmps;
                // Once the attributes exist, only an exact "1" turns these flags on.
                if (AttrToString(childnode, "Action", out tmps) == ErroCode.Success)
                    tmp.IsSelectedSCYAxis[i] = tmps == "1" ? true : false;
                int tmpi;
                if (AttrToInt32(childnode, "NumOfDivision", out tmpi) == ErroCode.Success)
                    tmp.NumOfDivision[i] = tmpi;
                if (AttrToString(childnode,"ShowCurve",out tmps)==ErroCode.Success)
                    tmp.ShowCurve[i] = tmps == "1" ? true : false;
                if(AttrToString(childnode,"ShowLiveValue",out tmps)==ErroCode.Success)
                    tmp.ShowLiveValue[i] = tmps == "1" ? true : false;
            }
            
            // Placeholder limits that SCAxisInf replaces from the range entries.
            tmp.LowVal[i] = 0.5d;
            tmp.HighVal[i] = -0.5d;
            tmp.IsAutoScaleMin[i] = false;
            tmp.IsAutoScaleMax[i] = false;

            tmp.YDataType[i] = PlotAxisDataType.Double;

            axesnode = SelectSingleNode(datanode, "./Axis");
            if (axesnode != null)
            {
                ParseAxisLabelFormat(axesnode, out tmp.FormatType[i], out tmp.IsZeroSign[i],
                    out tmp.Whole[i], out tmp.Decimal[i], out tmp.Significant[i]);
            }

            tmp.YAnnotatorType[i] = "Linear";
            axesnode = SelectSingleNode(datanode, "./Axis");
            if (axesnode != null)
                if (AttrToString(axesnode, "LogAxis", out tmps1) == ErroCode.Success)
                    tmp.YAnnotatorType[i] = MatchAnnotatorType(tmps1);
        }

        /// <summary>
        /// Builds one SCYAxisSetting with a slot per strip-chart series node. Properties are
        /// re-read only when IsPropSettingChanged is set; otherwise the cached object is reused.
        /// Limits come from Parse("SCAxisHighVal") and Parse("SCAxisLowVal") when their flags are
        /// set, and from the cache otherwise.
        /// </summary>
        private static object SCAxisInf(XmlDocument doc, string xmlpath, object DataDesc)
        {
            object ret = null;
            var axessnodelist = SelectNodes(doc, xmlpath);
            if (axessnodelist == null || axessnodelist.Count <= 0)
                return ret;
            var data = new SCYAxisSetting();
            var count = axessnodelist.Count;
            InitYSettingStru(ref data, count);
            var curdescAsDataset = CurrentParseFunc as SCAxisFunc;
            var IsPropSetting = true;
            var islowchange = true;
            var ishighchange = true;
            SCYAxisSetting tmpDataSerisSettin = null;
            if (curdescAsDataset != null)
            {
                IsPropSetting = curdescAsDataset.IsPropSettingChanged;
                islowchange = curdescAsDataset.IsLowLimitChanged;
                ishighchange = curdescAsDataset.IsHighLimitChanged;
                tmpDataSerisSettin = curdescAsDataset.LastParseResult as SCYAxisSetting;
            }
            if (IsPropSetting)
            {
                for (var i = 0; i < axessnodelist.Count; i++)
                {
                    var datanode = axessnodelist[i];
                    ParseSCAxisSetting(doc, ref data, datanode, i);
                }
            }
            else if (tmpDataSerisSettin!= null)
                data = tmpDataSerisSettin;


            if ((CurrentParseFunc as SCAxisFunc).CurrentPlotWidgetParser != null)
            {
                var tmp = CurrentParseFunc;
                if (ishighchange)
                {
                    var tmphighval =
                        (CurrentParseFunc as SCAxisFunc).CurrentPlotWidgetParser.Parse(
                            "SCAxisHighVal");
                    CurrentParseFunc = tmp;
                    if (tmphighval != null && tmphighval is SCYAxisDataLimit)
                    {
                        // Only slots present in both arrays are copied. Extra limit entries are
                        // ignored, and missing ones keep the slot's earlier value.
                        for (var i = 0; i < data.YAxisId.Length; i++)
                        {
                            if (i < (tmphighval as SCYAxisDataLimit).YAxisId.Length)
                                data.HighVal[i] = (tmphighval as SCYAxisDataLimit).LimitVal[i];
                        }
                    }
                }
                else if (tmpDataSerisSettin != null)
                    data.HighVal = tmpDataSerisSettin.HighVal;

                if (islowchange)
                {
                    var tmplowval =
                        (CurrentParseFunc as SCAxisFunc).CurrentPlotWidgetParser.Parse(
                            "SCAxisLowVal");
                    CurrentParseFunc = tmp;
                    if (tmplowval != null && tmplowval is SCYAxisDataLimit)
                    {
                        for (var i = 0; i < data.YAxisId.Length; i++)
                        {
                            if (i < (tmplowval as SCYAxisDataLimit).YAxisId.Length)
                                data.LowVal[i] = (tmplowval as SCYAxisDataLimit).LimitVal[i];
                        }
                    }
                }
                else if (tmpDataSerisSettin != null)
                    data.LowVal = tmpDataSerisSettin.LowVal;
                // Any slot whose high lies below its low becomes low plus 5, as for the other
                // axes.
                for (var i = 0; i < data.YAxisId.Length; i++)
                {
                    if (data.HighVal[i] < data.LowVal[i])
                        data.HighVal[i] = data.LowVal[i] + 5;
                }
            }
            if (axessnodelist.Count > 0)
                ret = data;
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        /// Writes slot 0 of DataDesc onto the strip-chart node at position YAxisId[0], since
        /// strip-chart axis IDs are positions. Manual limits go through Write("SCAxisHighVal") and
        /// Write("SCAxisLowVal") as one-element SCYAxisDataLimit objects, followed by the auto
        /// flags. The cached slot with the same ID is refreshed, including limits re-read through
        /// Parse.
        /// </summary>
        private static object WSCAxisInf(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var data = DataDesc as YAxisSetting;
            if (data == null)
                return null;
            var axessnodelist = SelectNodes(doc, xmlpath);
            if (axessnodelist != null && axessnodelist.Count <= 0)
                return null;

            var yinfo = CurrentParseFunc.LastParseResult as YAxisSetting;

            var ifound = -1;
            if (yinfo !=null && yinfo.YAxisId != null && yinfo.YAxisId.Length > 0)
            {
                for (var i = 0; i < yinfo.YAxisId.Length; i++)
                    if (yinfo.YAxisId[i] == data.YAxisId[0])
                    {
                        ifound = i;
                        break;
                    }
            }

            for (var i = 0; i < axessnodelist.Count; i++)
            {
                var datanode = axessnodelist[i];
                if (i == data.YAxisId[0])
                {
                    var axisnode = SelectSingleNode(datanode,"./Axis");
                    // Stops without writing when the node has no Axis child.
                    if (axisnode == null) break;
                    var item = "LogAxis";
                    var text = RevertMatchAnnotatorType(data.YAnnotatorType[0]).ToString();
                    StringToAttr(ref axisnode, item, text);
                    if (ifound != -1)
                        yinfo.YAnnotatorType[ifound] = data.YAnnotatorType[0];

                    if (!data.IsAutoScaleMax[0] && !double.IsNaN(data.HighVal[0]))
                {
                    if ((CurrentParseFunc as SCAxisFunc).CurrentPlotWidgetParser != null)
                    {
                        var tmp =
                                    CurrentParseFunc;
                        // A one-element limit carries the value and the axis ID, which is all the
                        // range writer reads.
                        var tmpdata = new SCYAxisDataLimit();
                        tmpdata.LimitVal=new double[]{data.HighVal[0]};
                        tmpdata.YAxisId=new int[]{data.YAxisId[0]};
                        (CurrentParseFunc as SCAxisFunc).CurrentPlotWidgetParser.Write(
                            "SCAxisHighVal", tmpdata);
                        CurrentParseFunc = tmp;

                        if (ifound != -1)
                           yinfo.HighVal[ifound] = data.HighVal[0];
                    }
                    }

                    if (!data.IsAutoScaleMin[0] && !double.IsNaN(data.LowVal[0]))
                    {
                        if ((CurrentParseFunc as SCAxisFunc).CurrentPlotWidgetParser != null)
                        {
                            var tmp =
                                        CurrentParseFunc;
                            var tmpdata = new SCYAxisDataLimit();
                        tmpdata.LimitVal = new double[] { data.LowVal[0] };
                        tmpdata.YAxisId = new int[] { data.YAxisId[0] };
                        (CurrentParseFunc as SCAxisFunc).CurrentPlotWidgetParser.Write(
                                "SCAxisLowVal", tmpdata);
                            CurrentParseFunc = tmp;

                            if (ifound != -1)
                                yinfo.LowVal[ifound] = data.LowVal[0];
                        }
                    }

                    StringToChildNode(ref axisnode, "./AutoScaleManager ", "doAutoScaleMax",
                        data.IsAutoScaleMax[0] ? "1" : "0");
                    StringToChildNode(ref axisnode, "./AutoScaleManager ", "doAutoScaleMin",
                        data.IsAutoScaleMin[0] ? "1" : "0");
                    if (ifound != -1)
                    {
                        yinfo.IsAutoScaleMax[ifound] = data.IsAutoScaleMax[0];
                        yinfo.IsAutoScaleMin[ifound] = data.IsAutoScaleMin[0];

                        if ((CurrentParseFunc as SCAxisFunc).CurrentPlotWidgetParser != null)
                        {
                            var tmp =
                                        CurrentParseFunc;
                            var resultobj =
                                (CurrentParseFunc as SCAxisFunc).CurrentPlotWidgetParser.Parse(
                                    "SCAxisHighVal") as SCYAxisDataLimit;
                            CurrentParseFunc = tmp;

                            // The limit arrays are indexed by position, and ifound is the slot
                            // whose ID equals that position, so the same index addresses both.
                            if (resultobj != null)
                                yinfo.HighVal[ifound] = resultobj.LimitVal[ifound];

                            resultobj =
                                 (CurrentParseFunc as SCAxisFunc).CurrentPlotWidgetParser.Parse(
                                     "SCAxisLowVal") as SCYAxisDataLimit;
                            CurrentParseFunc = tmp;

                            if (resultobj != null)
                                yinfo.LowVal[ifound] = resultobj.LimitVal[ifound];

                        }
                    }

                    SelectSingleNode(doc, "/value/plot/DataLogger");
                   
                    // The format string is built from slot 0 and replaces AxisFormat only when it
                    // exists.
                    if (axisnode.Attributes.GetNamedItem("AxisFormat") != null)
                        axisnode.Attributes.GetNamedItem("AxisFormat").Value = GetAxisFormatStringYAxisSetting(data, 0);
                    if (ifound != -1)
                    {
                        yinfo.FormatType[ifound] = data.FormatType[0];
                        if (data.FormatType[0] == FormtAxes.FixedDecimalPoint)
                        {
                            yinfo.IsZeroSign[ifound] = data.IsZeroSign[0];
                            yinfo.Whole[ifound] = data.Whole[0];
                            yinfo.Decimal[ifound] = data.Decimal[0];
                        }
                        else
                        {
                            yinfo.Significant[ifound] = data.Significant[0];
                        }
                    }
                    break;
                }
            }

            return null;
        }

        /// <summary>
        /// 仅针对上下限
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="xmlpath"></param>
        /// <param name="DataDesc"></param>
        /// <returns></returns>
        private static object SCAxisHighVal(XmlDocument doc, string xmlpath, object DataDesc)
        {
            // Collects the HighVal attribute of each strip-chart Axis node into an
            // SCYAxisDataLimit, with YAxisId[i] = i and 0.5 for a missing or unreadable value.
            object ret = null;
            var axessnodelist = SelectNodes(doc, xmlpath);
            if (axessnodelist == null || axessnodelist.Count <= 0)
                return ret;
            var data = new SCYAxisDataLimit();
            var count = axessnodelist.Count;
            data.LimitVal = new double[count];
            data.YAxisId = new int[count];
            for (var i = 0; i < axessnodelist.Count; i++)
            {
                var datanode = axessnodelist[i];
                data.YAxisId[i] = i;
                data.LimitVal[i] = 0.5d;
                double tmpdouble;
                if (AttrToDouble(datanode, "HighVal", out tmpdouble) == ErroCode.Success)
                    data.LimitVal[i] = tmpdouble;
            }
            if (axessnodelist.Count > 0)
                ret = data;
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        }

        /// <summary>
        /// Same for LowVal. Its fallback is also 0.5, so an axis with neither value reads as 0.5 to
        /// 0.5 and is not widened by the plus-5 rule in SCAxisInf.
        /// </summary>
        private static object SCAxisLowVal(XmlDocument doc, string xmlpath, object DataDesc)
        {
            object ret = null;
            var axessnodelist = SelectNodes(doc, xmlpath);
            if (axessnodelist == null || axessnodelist.Count <= 0)
                return ret;
            var data = new SCYAxisDataLimit();
            var count = axessnodelist.Count;
            data.LimitVal = new double[count];
            data.YAxisId = new int[count];
            for (var i = 0; i < axessnodelist.Count; i++)
            {
                var datanode = axessnodelist[i];
                data.YAxisId[i] = i;
                data.LimitVal[i] = 0.5d;
                double tmpdouble;
                if (AttrToDouble(datanode, "LowVal", out tmpdouble) == ErroCode.Success)
                    data.LimitVal[i] = tmpdouble;
            }
            if (axessnodelist.Count > 0)
                ret = data;
            CurrentParseFunc.LastParseResult = ret;
            return ret;
        } 
        
        /// <summary>
        /// Writes LimitVal[0] as HighVal on the Axis node at position YAxisId[0]. If this entry has
        /// a cached slot for that ID, it then updates that slot and the SCAxisInf entry's cached
        /// HighVal at the same slot.
        /// </summary>
        private static object WSCAxisHighVal(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var data = DataDesc as SCYAxisDataLimit;
            if (data == null)
                return null;
            var axessnodelist = SelectNodes(doc, xmlpath);
            if (axessnodelist != null && axessnodelist.Count <= 0)
                return null;

            var yinfo = CurrentParseFunc.LastParseResult as SCYAxisDataLimit;

            var ifound = -1;
            if (yinfo != null && yinfo.YAxisId != null && yinfo.YAxisId.Length > 0)
            {
                for (var i = 0; i < yinfo.YAxisId.Length; i++)
                    if (yinfo.YAxisId[i] == data.YAxisId[0])
                    {
                        ifound = i;
                        break;
                    }
            }

            for (var i = 0; i < axessnodelist.Count; i++)
            {
                var datanode = axessnodelist[i];
                // Axis nodes are matched by position, which is the strip-chart axis ID.
                if (i == data.YAxisId[0])
                {
                    DoubleToAttr(ref datanode, "HighVal", data.LimitVal[0]);
                    if (ifound == -1)
                        break;
                    yinfo.LimitVal[ifound] = data.LimitVal[0];
                    if ((CurrentParseFunc as DataRangeParseFunc).CurrentPlotWidgetParser == null)
                        break;
                    var tmpplot = (CurrentParseFunc as DataRangeParseFunc).CurrentPlotWidgetParser as PlotWidgetParser;
                    ParseFunc tmpresult;
                    if (tmpplot._SCtable == null || tmpplot._SCtable.Count <= 0 ||
                        !tmpplot._SCtable.TryGetValue("SCAxisInf", out tmpresult))
                        break;
                    ((tmpresult as SCAxisFunc).LastParseResult as YAxisSetting).HighVal[ifound] = data.LimitVal[0];
                    break;
                }
            }

            return null;
        }

        /// <summary>
        /// Low-limit counterpart, writing LowVal and the matching cached slots.
        /// </summary>
        private static object WSCAxisLowVal(XmlDocument doc, string xmlpath, object DataDesc)
        {
            var data = DataDesc as SCYAxisDataLimit;
            if (data == null)
                return null;
            var axessnodelist = SelectNodes(doc, xmlpath);
            if (axessnodelist != null && axessnodelist.Count <= 0)
                return null;

             var yinfo = CurrentParseFunc.LastParseResult as SCYAxisDataLimit;

            var ifound = -1;
            if (yinfo != null && yinfo.YAxisId != null && yinfo.YAxisId.Length > 0)
            {
                for (var i = 0; i < yinfo.YAxisId.Length; i++)
                    if (yinfo.YAxisId[i] == data.YAxisId[0])
                    {
                        ifound = i;
                        break;
                    }
            }
         
            for (var i = 0; i < axessnodelist.Count; i++)
            {
                var datanode = axessnodelist[i];
                if (i == data.YAxisId[0])
                {
                    DoubleToAttr(ref datanode, "LowVal", data.LimitVal[0]);
                    if (ifound == -1)
                        break;
                    yinfo.LimitVal[ifound] = data.LimitVal[0];
                    if ((CurrentParseFunc as DataRangeParseFunc).CurrentPlotWidgetParser == null)
                        break;
                    var tmpplot = (CurrentParseFunc as DataRangeParseFunc).CurrentPlotWidgetParser as PlotWidgetParser;
                    ParseFunc tmpresult;
                    if (tmpplot._SCtable == null || tmpplot._SCtable.Count <= 0 ||
                        !tmpplot._SCtable.TryGetValue("SCAxisInf", out tmpresult))
                        break;
                    ((tmpresult as SCAxisFunc).LastParseResult as YAxisSetting).LowVal[ifound] = data.LimitVal[0];
                    break;
                }
            }

            return null;
        }

        /// <summary>
        /// Moves the selected-axis mark. SelectedSCYAxis Action becomes 0 on the node at position
        /// oldindex and 1 on the node at newindex, and the cached IsSelectedSCYAxis flags are
        /// updated to match. Nothing is written unless both IDs are in the cached SCYAxisSetting,
        /// so the axes must have been parsed first.
        /// </summary>
        private static void ExchangeYAxis(XmlDocument doc, string xmlpath, int oldindex, int newindex)
        {
            var datalist = SelectNodes(doc, xmlpath);
            if (datalist != null && datalist.Count <= 0)
                return;

            var yinfo = CurrentParseFunc.LastParseResult as SCYAxisSetting;

            var oldifound = -1;
            var newifound = -1;
            if (yinfo != null && yinfo.YAxisId != null && yinfo.YAxisId.Length > 0)
            {
                for (var i = 0; i < yinfo.YAxisId.Length; i++)
                    if (yinfo.YAxisId[i] == oldindex)
                    {
                        oldifound = i;
                        break;
                    }
                for (var i = 0; i < yinfo.YAxisId.Length; i++)
                    if (yinfo.YAxisId[i] == newindex)
                    {
                        newifound = i;
                        break;
                    }
            }
            if (oldifound == -1 || newifound == -1)
                return;
            // The old axis is cleared first, then the new one is set in a second pass.
            for (var i = 0; i < datalist.Count; i++)
            {
                var datanode = datalist[i];
                if (i == oldindex)
                {
                    var tmp1 = SelectSingleNode(datanode, "./SelectedSCYAxis");
                    if (tmp1 == null) break;
                    StringToAttr(ref tmp1, "Action", "0");
                    if (oldifound != -1)
                        yinfo.IsSelectedSCYAxis[oldifound] = false;
                    break;
                }
            }
            for (var i = 0; i < datalist.Count; i++)
            {
                var datanode = datalist[i];
                if (i == newindex)
                {
                    var tmp1 = SelectSingleNode(datanode, "./SelectedSCYAxis");
                    if (tmp1 == null) break;
                    StringToAttr(ref tmp1, "Action", "1");
                    if (oldifound != -1)
                        yinfo.IsSelectedSCYAxis[newifound] = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Inverse of ParseAxisLabelFormat for one Z slot. Exponential with Significant 3 gives
        /// %.3e; FixedDecimalPoint with Whole 4, Decimal 2 and IsZeroSign gives %+4.2f;
        /// SignificantFigures with 4 gives %.4g. Any other type gives only %.
        /// </summary>
        private static string GetAxisFormatStringZAxisSetting(ZAxisSetting tmp,int index)
        {
            var retstr = "%";
            if (tmp.FormatType[index] == FormtAxes.Exponential)
            {
                retstr = retstr + "." + tmp.Significant[index].ToString() + "e";
            }
            else if (tmp.FormatType[index] == FormtAxes.FixedDecimalPoint)
            {
                if (tmp.IsZeroSign[index])
                    retstr = retstr + "+";
                retstr = retstr + tmp.Whole[index].ToString() + "." + tmp.Decimal[index].ToString() + "f";
            }
            else if (tmp.FormatType[index] == FormtAxes.SignificantFigures)
            {
                retstr = retstr + "." + tmp.Significant[index].ToString() + "g";
            }
            return retstr;
        }   
        
        /// <summary>
        /// The same format-string builder for a Y slot.
        /// </summary>
        private static string GetAxisFormatStringYAxisSetting(YAxisSetting tmp,int index)
        {
            var retstr = "%";
            if (tmp.FormatType[index] == FormtAxes.Exponential)
            {
                retstr = retstr + "." + tmp.Significant[index].ToString() + "e";
            }
            else if (tmp.FormatType[index] == FormtAxes.FixedDecimalPoint)
            {
                if (tmp.IsZeroSign[index])
                    retstr = retstr + "+";
                retstr = retstr + tmp.Whole[index].ToString() + "." + tmp.Decimal[index].ToString() + "f";
            }
            else if (tmp.FormatType[index] == FormtAxes.SignificantFigures)
            {
                retstr = retstr + "." + tmp.Significant[index].ToString() + "g";
            }
            return retstr;
        }

        /// <summary>
        /// The same builder for the single X axis setting.
        /// </summary>
        private static string GetAxisFormatStringXAxisSetting(XAxisSetting xAxis)
        {
            var retstr = "%";
            if (xAxis.FormatType == FormtAxes.Exponential)
            {
                retstr = retstr + "." + xAxis.Significant.ToString() + "e";
            }
            else if (xAxis.FormatType == FormtAxes.FixedDecimalPoint)
            {
                if (xAxis.IsZeroSign)
                    retstr = retstr + "+";
                retstr = retstr + xAxis.Whole.ToString() + "." + xAxis.Decimal.ToString() + "f";
            }
            else if (xAxis.FormatType == FormtAxes.SignificantFigures)
            {
                retstr = retstr + "." + xAxis.Significant.ToString() + "g";
            }
            return retstr;
        }

        #endregion

        #region parse func

        /// <summary>
        /// Maps the stored format code to FormtAxes: 0 Exponential, 1 FixedDecimalPoint, 2
        /// SignificantFigures, any other code FixedDecimalPoint.
        /// </summary>
        private static FormtAxes MatchAxesFormatType(int formattype)
        {
            var tmp = FormtAxes.FixedDecimalPoint;
            switch (formattype)
            {
                case 0:
                    tmp = FormtAxes.Exponential;
                    break;
                case 1:
                    tmp = FormtAxes.FixedDecimalPoint;
                    break;
                case 2:
                    tmp = FormtAxes.SignificantFigures;
                    break;
                default:
                    tmp = FormtAxes.FixedDecimalPoint;
                    break;
            }
            return tmp;
        }

        /// <summary>
        /// Reverse mapping used when writing the Format Type. Unknown types become 1.
        /// </summary>
        private static int RevertMatchAxesFormatType(FormtAxes formattype)
        {
            var tmp = 1;
            switch (formattype)
            {
                case FormtAxes.Exponential:
                    tmp = 0;
                    break;
                case FormtAxes.FixedDecimalPoint:
                    tmp = 1;
                    break;
                case FormtAxes.SignificantFigures:
                    tmp = 2;
                    break;
                default:
                    tmp = 1;
                    break;
            }
            return tmp;
        }

        //"linear", "logarithmic"
        private static string MatchAnnotatorType(string LogAxis)
        {
            // A LogAxis value of exactly "1" means logarithmic. "0", missing or anything else is
            // linear.
            if (LogAxis == "1")
            {
                return "Logarithmic";
            }
            return "Linear";
        }

        //"linear", "logarithmic"
        private static int RevertMatchAnnotatorType(string LogAxis)
        {
            // Only the exact string Logarithmic writes 1, so a lower-case "logarithmic" writes 0.
            if (LogAxis == "Logarithmic")
            {
                return 1;
            }
            return 0;
        }


        /// <summary>
        /// Double when both strings parse through DoubleTryParseInvariant, Object otherwise.
        /// </summary>
        private static PlotAxisDataType MatchPlotAxisDataType(string hval, string lval)
        {
            double tmp;
            if (LocalizationHelper.DoubleTryParseInvariant(hval, out tmp) &&
                LocalizationHelper.DoubleTryParseInvariant(lval, out tmp))
                return PlotAxisDataType.Double;
            return PlotAxisDataType.Object;
        }

        /// <summary>
        /// Returns XY for any input.
        /// </summary>
        private static PlotDataSourceType MatchDataSourceStyle(string p)
        {
            return PlotDataSourceType.XY;
        }

        /// <summary>
        /// Maps the stored numeric symbol shape to the symbol name: 0 to 6 are open shapes, 100 to
        /// 104 solid ones and 1000 NoSymbol. Any other code falls back to Square.
        /// </summary>
        public static string MatchSymbolStyle(int symbolShape)
        {
            var tmp = PlotPointSymbolsEnum.Square;
            switch (symbolShape)
            {
                case 0:
                    tmp = PlotPointSymbolsEnum.Square;
                    break;
                case 1:
                    tmp = PlotPointSymbolsEnum.Diamond;
                    break;
                case 2:
                    tmp = PlotPointSymbolsEnum.Cross;
                    break;
                case 3:
                    tmp = PlotPointSymbolsEnum.Hexagon;
                    break;
                case 4:
                    tmp = PlotPointSymbolsEnum.Cross2;
                    break;
                case 5:
                    tmp = PlotPointSymbolsEnum.Triangle;
                    break;
                case 6:
                    tmp = PlotPointSymbolsEnum.TriangleDown;
                    break;
                case 100:
                    tmp = PlotPointSymbolsEnum.SolidSquare;
                    break;
                case 101:
                    tmp = PlotPointSymbolsEnum.SolidDiamond;
                    break;
                case 102:
                    tmp = PlotPointSymbolsEnum.SolidHexagon;
                    break;
                case 103:
                    tmp = PlotPointSymbolsEnum.SolidTriangle;
                    break;
                case 104:
                    tmp = PlotPointSymbolsEnum.SolidTriangleDown;
                    break;
                case 1000:
                    tmp = PlotPointSymbolsEnum.NoSymbol;
                    break;
                default:
                    tmp = PlotPointSymbolsEnum.Square;
                    break;
            }
            return tmp.ToString();
        }

        /// <summary>
        /// Exact inverse of MatchSymbolStyle for the listed symbols. Any other member writes 0,
        /// which reads back as Square.
        /// </summary>
        public static int RevertMatchSymbolStyle(PlotPointSymbolsEnum symbolShape)
        {
            var tmp = 0;
            switch (symbolShape)
            {
                case PlotPointSymbolsEnum.Square:
                    tmp = 0;
                    break;
                case PlotPointSymbolsEnum.Diamond:
                    tmp = 1;
                    break;
                case PlotPointSymbolsEnum.Cross:
                    tmp = 2;
                    break;
                case PlotPointSymbolsEnum.Hexagon:
                    tmp = 3;
                    break;
                case PlotPointSymbolsEnum.Cross2:
                    tmp = 4;
                    break;
                case PlotPointSymbolsEnum.Triangle:
                    tmp = 5;
                    break;
                case PlotPointSymbolsEnum.TriangleDown:
                    tmp = 6;
                    break;
                case PlotPointSymbolsEnum.SolidSquare:
                    tmp = 100;
                    break;
                case PlotPointSymbolsEnum.SolidDiamond:
                    tmp = 101;
                    break;
                case PlotPointSymbolsEnum.SolidHexagon:
                    tmp = 102;
                    break;
                case PlotPointSymbolsEnum.SolidTriangle:
                    tmp = 103;
                    break;
                case PlotPointSymbolsEnum.SolidTriangleDown:
                    tmp = 104;
                    break;
                case PlotPointSymbolsEnum.NoSymbol:
                    tmp = 1000;
                    break;
                default:
                    tmp = 0;
                    break;
            }
            return tmp;
        }

        /// <summary>
        /// Line style codes 0 to 3 map to Solid, Dotted, Dashed and Dot_Dashed; other codes map to
        /// Solid.
        /// </summary>
        public static string MatchLineStyle(int linestyle)
        {
            var tmp = PlotLineStyles.Solid;
            switch (linestyle)
            {
                case 0:
                    tmp = PlotLineStyles.Solid;
                    break;
                case 1:
                    tmp = PlotLineStyles.Dotted;
                    break;
                case 2:
                    tmp = PlotLineStyles.Dashed;
                    break;
                case 3:
                    tmp = PlotLineStyles.Dot_Dashed;
                    break;
                default:
                    tmp = PlotLineStyles.Solid;
                    break;
            }
            return tmp.ToString();
        }

        /// <summary>
        /// Inverse mapping. Unlisted styles write 0, which reads back as Solid.
        /// </summary>
        public static int RevertMatchLineStyle(PlotLineStyles linestyle)
        {
            var tmp = 0;
            switch (linestyle)
            {
                case PlotLineStyles.Solid:
                    tmp = 0;
                    break;
                case PlotLineStyles.Dotted:
                    tmp = 1;
                    break;
                case PlotLineStyles.Dashed:
                    tmp = 2;
                    break;
                case PlotLineStyles.Dot_Dashed:
                    tmp = 3;
                    break;
                default:
                    tmp = 0;
                    break;
            }
            return tmp;
        }
       

        /// <summary>
        /// Returns true for every key.
        /// </summary>
        public bool IsDataChanged(string p)
        {
            return true;
        }

        /// <summary>
        /// Returns true for every key and font id.
        /// </summary>
        public bool IsDataChanged(string p, FontObjId fontid)
        {
            return true;
        }

        /// <summary>
        /// Public entry for changing the selected strip-chart axis. CurrentParseFunc is set to the
        /// SCAxisInf entry first, so ExchangeYAxis reads and updates that entry's cache.
        /// </summary>
        public void UpdateStripChartSelectedItem(int oldindex, int newindex)
        {
            ParseFunc tmpparse;
            if (_SCtable.TryGetValue("SCAxisInf", out tmpparse))
            {
                CurrentParseFunc = tmpparse;
                if ((tmpparse as SCAxisFunc) != null && (tmpparse as SCAxisFunc).ExchangeSelectedYAxis != null)
                    (tmpparse as SCAxisFunc).ExchangeSelectedYAxis(doc, tmpparse.xmlpath,oldindex,newindex);
            }
        }

        /// <summary>
        /// 是否显示时间坐标轴
        /// </summary>
        /// <param name="TimeAxis"></param>
        public void WriteSCTimeAxisVisible(bool TimeAxis)
        {
            // Sets CurrentParseFunc to the TimeAxisInf entry before calling writevisible, so the
            // cached TimeAxisSetting it updates belongs to that entry.
            ParseFunc tmpparse;
            if (_SCtable.TryGetValue("TimeAxisInf", out tmpparse))
            {
                CurrentParseFunc = tmpparse;
                if ((tmpparse as SCTimeAxisFunc) != null &&
                    (tmpparse as SCTimeAxisFunc).WriteSCTimeAxisVisible != null)
                    (tmpparse as SCTimeAxisFunc).WriteSCTimeAxisVisible(doc, tmpparse.xmlpath, TimeAxis);
            }
        }

        /// <summary>
        /// 是否显示所有坐标轴
        /// </summary>
        /// <param name="showall"></param>
        public void WriteYAxesShowAll(bool showall)
        {
            // Same order for the show-all flag: the entry first, then writeshowall.
            ParseFunc tmpparse;
            if (_SCtable.TryGetValue("TimeAxisInf", out tmpparse))
            {
                CurrentParseFunc = tmpparse;
                if ((tmpparse as SCTimeAxisFunc) != null && (tmpparse as SCTimeAxisFunc).WriteYAxesShowAll != null)
                    (tmpparse as SCTimeAxisFunc).WriteYAxesShowAll(doc, tmpparse.xmlpath, showall);
            }
        }

        /// <summary>
        /// 写时间轴间隔
        /// </summary>
        /// <param name="Interval"></param>
        public void WriteSCTimeAxisInterval(double Interval)
        {
            // Same order for the interval: the entry first, then writeinterval.
            ParseFunc tmpparse;
            if (_SCtable.TryGetValue("TimeAxisInf", out tmpparse))
            {
                CurrentParseFunc = tmpparse;
                if ((tmpparse as SCTimeAxisFunc) != null &&
                    (tmpparse as SCTimeAxisFunc).WriteSCTimeAxisInterval != null)
                    (tmpparse as SCTimeAxisFunc).WriteSCTimeAxisInterval(doc, tmpparse.xmlpath, Interval);
            }
        }

        /// <summary>
        ///     添加一个text annotation
        /// </summary>
        /// <param name="setting"></param>
        public void AddGraphTextAnnotationItem(TextAnnotationSetting setting)
        {
            // Ignores null. Otherwise it runs AddGraphTextAnnotation with CurrentParseFunc on the
            // _table TextAnnotationList entry, whose cache receives the new item.
            if (setting == null)
                return;
            ParseFunc tmpparse;
            if (_table.TryGetValue("TextAnnotationList", out tmpparse))
            {
                CurrentParseFunc = tmpparse;
                if ((tmpparse as TextAnnotationParseFunc) != null &&
                    (tmpparse as TextAnnotationParseFunc).AddGraphTextAnnotationItem != null)
                    (tmpparse as TextAnnotationParseFunc).AddGraphTextAnnotationItem(doc, tmpparse.xmlpath, setting);
            }
        }

        /// <summary>
        /// Removal counterpart. The setting's Index selects both the node and the cached item to
        /// remove.
        /// </summary>
        public void RemoveGraphTextAnnotationItem(TextAnnotationSetting setting)
        {
            if (setting == null)
                return;
            ParseFunc tmpparse;
            if (_table.TryGetValue("TextAnnotationList", out tmpparse))
            {
                CurrentParseFunc = tmpparse;
                if ((tmpparse as TextAnnotationParseFunc) != null &&
                    (tmpparse as TextAnnotationParseFunc).RemoveGraphTextAnnotationItem != null)
                    (tmpparse as TextAnnotationParseFunc).RemoveGraphTextAnnotationItem(doc, tmpparse.xmlpath, setting);
            }
        }

        #endregion
    }

    #endregion
}
