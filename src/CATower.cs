/*
 * Draws a column's stage layout in a ColumnSectioningDiagram from values read through the field
 * manager. The diagram is filled the first time the control loads and again on each UpdateView,
 * both through Update. Update reads the stage count and three flags from value/float XML, plus
 * HTML-encoded XML for sections and for feed, product and pumparound stages. It rebuilds only when
 * the joined raw text differs from _lastdata. A rebuild clears and refills each diagram
 * collection, so data replaces rather than accumulates.
 */
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.ColumnAnalysis.UserInterfaces.Controls;
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;
using System.Xml.XPath;

namespace Odf2Xaml
{
    public class CATower : OdfWidget
    {
        /// <summary>
        /// Each string property names a field-manager variable; an empty name skips that read and
        /// leaves its default of 0 stages, a false flag or no entries.
        /// </summary>
        public string TotalStages { get; set; }
        public string IsTopDownOrder { get; set; }
        public string HasReboiler { get; set; }
        public string HasCondenser { get; set; }
        public string StagePeriodSections { get; set; }
        public string FeedProductStages { get; set; }

        public CATower()
        {
            StretchHeight="true";
            _control = new ColumnSectioningDiagram();
            Loaded += new RoutedEventHandler(Control_Loaded);
        }

        /// <summary>
        /// _bLoaded makes the first fill happen once even if Loaded fires again, as WPF does when a
        /// control is re-attached to the visual tree.
        /// </summary>
        void Control_Loaded(object sender, RoutedEventArgs e)
        {
            if (_bLoaded)
            {
                return;
            }
            WidgetLoaded();
            Update();
            _bLoaded = true;
        }

        public override void UpdateView()
        {
            Update();
        }

        /// <summary>
        /// Returns without doing anything until the control is a ColumnSectioningDiagram and a
        /// field manager is set.
        /// </summary>
        public void Update()
        {
            ColumnSectioningDiagram diagram = _control as ColumnSectioningDiagram;
            if (diagram == null)
            {
                return;
            }
            if (_fieldmgr == null)
            {
                return;
            }

            int iTotalStages = 0;
            string sFinalData = null;
            // xmlDoc is reloaded for each value and ends up holding the sections document when
            // that was fetched. Feeds and products use their own document so they can still be
            // queried after all the loads.
            XmlDocument xmlDoc = new XmlDocument();
            XmlDocument xmlDocFeedsProducts = new XmlDocument();

            if (!string.IsNullOrEmpty(TotalStages))
            {
                string sValue = _fieldmgr.GetData(ViewableReqType.CxsVar, TotalStages);
                xmlDoc.LoadXml(sValue);
                XmlNode node = xmlDoc.SelectSingleNode("value/float");
                if (node != null)
                {
                    LocalizationHelper.Int32TryParseInvariant(node.InnerText, out iTotalStages);
                }
                sFinalData += (sValue + "\n");
            }
            bool bIsTopDownOrder = false;
            if (!string.IsNullOrEmpty(IsTopDownOrder))
            {
                string sValue = _fieldmgr.GetData(ViewableReqType.CxsVar, IsTopDownOrder);
                xmlDoc.LoadXml(sValue);
                XmlNode node = xmlDoc.SelectSingleNode("value/float");
                // A flag is true only for text exactly "1".
                if (node != null && node.InnerText == "1")
                {
                    bIsTopDownOrder = true;
                }
                sFinalData += (sValue + "\n");
            }
            bool bHasReboiler = false;
            if (!string.IsNullOrEmpty(HasReboiler))
            {
                string sValue = _fieldmgr.GetData(ViewableReqType.CxsVar, HasReboiler);
                xmlDoc.LoadXml(sValue);
                XmlNode node = xmlDoc.SelectSingleNode("value/float");
                if (node != null && node.InnerText == "1")
                {
                    bHasReboiler = true;
                }
                sFinalData += (sValue + "\n");
            }
            bool bHasCondenser = false;
            if (!string.IsNullOrEmpty(HasCondenser))
            {
                string sValue = _fieldmgr.GetData(ViewableReqType.CxsVar, HasCondenser);
                xmlDoc.LoadXml(sValue);
                XmlNode node = xmlDoc.SelectSingleNode("value/float");
                if (node != null && node.InnerText == "1")
                {
                    bHasCondenser = true;
                }
                sFinalData += (sValue + "\n");
            }

            if (!string.IsNullOrEmpty(StagePeriodSections))
            {
                string sValue = _fieldmgr.GetData(ViewableReqType.CxsStrVar, StagePeriodSections);
                if (!string.IsNullOrEmpty(sValue))
                {
                    // HtmlDecode undoes all HTML entities before the text is parsed as XML.
                    string sResult = WebUtility.HtmlDecode(sValue);
                    xmlDoc.LoadXml(sResult);
                    sFinalData += (sResult + "\n");
                }
            }
            if (!string.IsNullOrEmpty(FeedProductStages))
            {
                string sValue = _fieldmgr.GetData(ViewableReqType.CxsStrVar, FeedProductStages);
                if (!string.IsNullOrEmpty(sValue))
                {
                    string sResult = WebUtility.HtmlDecode(sValue);
                    xmlDocFeedsProducts.LoadXml(sResult);
                    sFinalData += sResult;
                }
            }

            // When the joined text of all inputs is unchanged since the last call, the rebuild is
            // skipped.
            if (sFinalData != _lastdata)
            {
                _lastdata = sFinalData;

                diagram.TotalStages = iTotalStages;
                diagram.HasReboiler = bHasReboiler;
                diagram.HasCondenser = bHasCondenser;
                diagram.IsTopDownOrdering = bIsTopDownOrder;

                // Collections are cleared so the rebuild replaces rather than appends; pumparounds
                // are cleared further down.
                diagram.Sections.Clear();
                diagram.FeedStages.Clear();
                diagram.ProductStages.Clear();
                diagram.FeedStageStreamsMap.Clear();
                diagram.ProductStageStreamsMap.Clear();

                // This query runs on xmlDoc, which holds the sections document only when
                // StagePeriodSections was fetched and non-empty; otherwise it runs on the last
                // flag document loaded.
                XmlNodeList nodeList = xmlDoc.SelectNodes("value/array/value/text/StagePeriod");
                if (nodeList != null)
                {
                    foreach (XmlNode node in nodeList)
                    {
                        try
                        {
                            int iStart = 0, iEnd = 0;
                            double dDiam = 0;
                            string name = "";
                            // Child elements are matched by name in any order; a missing one
                            // leaves 0 or an empty name in the section.
                            for (int i = 0; i < node.ChildNodes.Count; i++)
                            {
                                switch (node.ChildNodes.Item(i).Name)
                                {
                                    case "SectionName":
                                        name = node.ChildNodes.Item(i).InnerText;
                                        break;
                                    case "StartStage":
                                        LocalizationHelper.Int32TryParseInvariant(node.ChildNodes.Item(i).InnerText, out iStart);
                                        break;
                                    case "EndStage":
                                        LocalizationHelper.Int32TryParseInvariant(node.ChildNodes.Item(i).InnerText, out iEnd);
                                        break;
                                    case "Diameter":
                                        LocalizationHelper.DoubleTryParseInvariant(node.ChildNodes.Item(i).InnerText, out dDiam);
                                        break;
                                }
                            }
                            // An ArgumentException skips only this section; any other exception
                            // leaves the loop.
                            diagram.Sections.Add(new StagePeriod()
                            {
                                Name = name,
                                StartIndex = iStart,
                                EndIndex = iEnd,
                                Diameter = dDiam
                            });
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
                // Each FeedStage gives a stage number in its value text and a stream in its name
                // text. The first stream at a stage inserts that stage at the front of FeedStages,
                // and later streams at the same stage are appended to its list. Example: streams A
                // at 5, B at 10 and C at 5 give FeedStages [10, 5] and a map of 5 to [A, C] and 10
                // to [B].
                XmlNodeList nodeListProducts = xmlDocFeedsProducts.SelectNodes("value/text/TowerStages/FeedStage");
                if (nodeListProducts != null)
                {
                    foreach (XmlNode node in nodeListProducts)
                    {
                        try
                        {
                            int iStage = 0;
                            var nodeValue = node.SelectSingleNode("value");
                            var nodeName = node.SelectSingleNode("name");
                            // An unparsable stage number skips the entry.
                            if (LocalizationHelper.Int32TryParseInvariant(nodeValue.FirstChild.InnerText, out iStage))
                            {
                                if (diagram.FeedStageStreamsMap.ContainsKey(iStage))
                                {
                                    diagram.FeedStageStreamsMap[iStage].Add(nodeName.FirstChild.InnerText);
                                }
                                else
                                {
                                    diagram.FeedStages.Insert(0, iStage);
                                    diagram.FeedStageStreamsMap[iStage] = new List<string> { nodeName.FirstChild.InnerText };
                                }
                            }
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
                // Products follow the same rules, filling ProductStages and
                // ProductStageStreamsMap.
                nodeListProducts = xmlDocFeedsProducts.SelectNodes("value/text/TowerStages/ProductStage");
                if (nodeListProducts != null)
                {
                    foreach (XmlNode node in nodeListProducts)
                    {
                        try
                        {
                            int iStage = 0;
                            var nodeValue = node.SelectSingleNode("value");
                            var nodeName = node.SelectSingleNode("name");
                            if (LocalizationHelper.Int32TryParseInvariant(nodeValue.FirstChild.InnerText, out iStage))
                            {
                                if (diagram.ProductStageStreamsMap.ContainsKey(iStage))
                                {
                                    diagram.ProductStageStreamsMap[iStage].Add(nodeName.FirstChild.InnerText);
                                }
                                else
                                {
                                    diagram.ProductStages.Insert(0, iStage);
                                    diagram.ProductStageStreamsMap[iStage] = new List<string> { nodeName.FirstChild.InnerText };
                                }
                            }
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }

                diagram.PumparoundStages.Clear();
                // Each PumpAround supplies a name plus draw and return stages from its source and
                // dest children; a stage that fails to parse is left at the PumparoundStageInfo
                // default.
                nodeListProducts = xmlDocFeedsProducts.SelectNodes("value/text/TowerStages/PumpAround");
                if (nodeListProducts != null)
                {
                    foreach (XmlNode node in nodeListProducts)
                    {
                        try
                        {
                            int iStart = 0, iEnd = 0;
                            var nodeName = node.SelectSingleNode("name");
                            var nodeSource = node.SelectSingleNode("source");
                            var nodeDest = node.SelectSingleNode("dest");

                            var stage = new PumparoundStageInfo() { PumparoundName = nodeName.FirstChild.InnerText };
                            if (LocalizationHelper.Int32TryParseInvariant(nodeSource.FirstChild.InnerText, out iStart))
                                stage.DrawStage = iStart;

                            if (LocalizationHelper.Int32TryParseInvariant(nodeDest.FirstChild.InnerText, out iEnd))
                                stage.ReturnStage = iEnd;

                            diagram.PumparoundStages.Add(stage);
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }
            }
        }
    
   }
}
