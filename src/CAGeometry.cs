/*
 * Shows a tray diagram whose geometry comes from the field manager, and sends the user's edits
 * back. Update reads the pass count, the swept-back-weir and MD-tray flags, and an XML geometry
 * string. It skips all work when the joined text matches the last one seen; otherwise it fills the
 * diagram's TrayGeometryData and decides which paired dimensions are read-only.
 * GeometryData_SubPropertyChanged turns one edited dimension into a GeomData XML string and writes
 * it to the same geometry variable. The shared triggerByProp field links the two: it marks a sent
 * edit until the next Update re-reads that value on rejection or clears it after a full refresh.
 */
using AspenTech.ColumnAnalysis.UserInterfaces.Controls;
using AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    public class CAGeometry : CABaseWidget
    {
        /// <summary>
        /// Name of the field-manager variable whose value/float text is parsed as the number of
        /// passes; an empty name skips the read and leaves the count at 0.
        /// </summary>
        public string PassesCount { get; set; }
        /// <summary>
        /// Names of flag variables; a flag is true only when its value/float text is exactly "1",
        /// so "1.0" or a missing node reads as false.
        /// </summary>
        public string IsWeirSweptBack { get; set; }
        public string IsMDTray { get; set; }
        private TrayDiagram diagram;
        /// <summary>
        /// The dimension whose edit was last sent and not yet answered by an Update; while it is
        /// set, further edits are not sent.
        /// </summary>
        private LengthVariable triggerByProp;

        public CAGeometry()
        {
            diagram = new TrayDiagram();
            EmbedDiagramInControl(diagram);
        }

        /// <summary>
        /// Rebuilds the diagram from the field manager's current data, but only when the joined
        /// text of every fetched string differs from _lastdata.
        /// </summary>
        protected override void Update(string lastdata)
        {
            if (diagram == null)
            {
                return;
            }
            if (_fieldmgr == null)
            {
                return;
            }

            // Appending to a null string in C# treats it as empty, so this stays null only when no
            // variable name is configured.
            string sFinalData = null;
            // One XmlDocument is reloaded for each fetch. Each value/float query must therefore
            // run right after its own LoadXml, and the later value/text queries see only the
            // document loaded last, which is the geometry string when it was fetched.
            XmlDocument xmlDoc = new XmlDocument();


            int iPassesCount = 0;
            if (!string.IsNullOrEmpty(PassesCount))
            {
                string sValue = _fieldmgr.GetData(ViewableReqType.CxsVar,PassesCount);
                xmlDoc.LoadXml(sValue);
                XmlNode node = xmlDoc.SelectSingleNode("value/float");
                if (node != null)
                {
                    LocalizationHelper.Int32TryParseInvariant(node.InnerText, out iPassesCount);
                }
                // Each raw string plus a newline goes into sFinalData, so a change in any input,
                // not only the geometry, causes a redraw.
                sFinalData += (sValue + "\n");
            }
            bool bIsWeirSweptBack = false;
            if (!string.IsNullOrEmpty(IsWeirSweptBack))
            {
                string sValue = _fieldmgr.GetData(ViewableReqType.CxsVar, IsWeirSweptBack);
                xmlDoc.LoadXml(sValue);
                XmlNode node = xmlDoc.SelectSingleNode("value/float");
                if (node != null && node.InnerText=="1")
                {
                    bIsWeirSweptBack = true;
                }
                sFinalData += (sValue + "\n");
            }
            bool bIsMDTray = false;
            if (!string.IsNullOrEmpty(IsMDTray))
            {
                string sValue = _fieldmgr.GetData(ViewableReqType.CxsVar, IsMDTray);
                xmlDoc.LoadXml(sValue);
                XmlNode node = xmlDoc.SelectSingleNode("value/float");
                if (node != null && node.InnerText == "1")
                {
                    bIsMDTray = true;
                }
                sFinalData += (sValue + "\n");
            }
            if (!string.IsNullOrEmpty(TrayGeometryData))
            {
                string sValue = _fieldmgr.GetData(ViewableReqType.CxsStrVar, TrayGeometryData);
                if (sValue != null)
                {
                    // Only the &lt;, &gt; and &quot; escapes are undone before parsing; other
                    // entities such as &amp; stay escaped in the XML text.
                    sValue = sValue.Replace("&lt;", "<");
                    sValue = sValue.Replace("&gt;", ">");
                    sValue = sValue.Replace("&quot;", "\"");
                    xmlDoc.LoadXml(sValue);
                    sFinalData += sValue;
                    // _loadeddata gets its own parse of the same geometry string, separate from
                    // xmlDoc, which is reused below.
                    if (_loadeddata == null)
                    {
                        _loadeddata = new XmlDocument();
                    }
                    _loadeddata.LoadXml(sValue);
                }
            }
            if (sFinalData != _lastdata)
            {
                // InputRejected equal to "1" with an edit pending means the last SetData was not
                // accepted. Only the edited dimension is re-read from the returned data, the
                // pending edit is dropped, and the method returns without saving _lastdata, so the
                // next call with the same data does a full refresh. Because triggerByProp is still
                // set during that re-read, the handler ignores any SubPropertyChanged the re-read
                // raises.
                XmlNode inputRejectedNode = xmlDoc.SelectSingleNode("value/text/InputRejected");
                if (inputRejectedNode != null && inputRejectedNode.InnerText == "1" && triggerByProp != null)
                {
                    ParseGeometryData(xmlDoc.SelectSingleNode("value/text/" + triggerByProp.Name), triggerByProp);
                    triggerByProp = null;
                    return;
                }
                _lastdata = sFinalData;

                {
                    // Scalar settings are applied before parsing because the pass-count and
                    // MD-tray checks below read them back from the diagram.
                    diagram.PassesCount = iPassesCount;
                    diagram.IsWeirSweptBack = bIsWeirSweptBack;
                    diagram.IsMDTray = bIsMDTray;

                    XmlNode node = xmlDoc.SelectSingleNode("value/text");
                    if (node != null)
                    {
                        if (diagram.GeometryData == null)
                        {
                            diagram.GeometryData = new TrayGeometryData();
                        }

                        // The previous units list is kept when this returns null.
                        IList<string> valueUnits = ParseUnitList(node.SelectSingleNode("UnitList"));
                        if (valueUnits != null)
                        {
                            diagram.GeometryData.UnitsSource = valueUnits;
                        }

                        ParseGeometryData(node.SelectSingleNode(@"Diameter"), diagram.GeometryData.Diameter);
                        ParseGeometryData(node.SelectSingleNode(@"TraySpacing"), diagram.GeometryData.TraySpacing);
                        ParseGeometryData(node.SelectSingleNode(@"SideDowncomerTopWidth"), diagram.GeometryData.SideDowncomerTopWidth);
                        ParseGeometryData(node.SelectSingleNode(@"SideDowncomerBottomWidth"), diagram.GeometryData.SideDowncomerBottomWidth);
                        // The pass count chooses which downcomer groups are read. With 1 pass
                        // neither block is read, with 2 the center block, with 3 the off-center
                        // block and with 4 both. Values in a skipped group keep what they held
                        // before.
                        if (diagram.PassesCount == 2 || diagram.PassesCount == 4)
                        {
                            ParseGeometryData(node.SelectSingleNode(@"CenterDowncomerTopWidth"), diagram.GeometryData.CenterDowncomerTopWidth);
                            ParseGeometryData(node.SelectSingleNode(@"CenterDowncomerBottomWidth"), diagram.GeometryData.CenterDowncomerBottomWidth);
                            ParseGeometryData(node.SelectSingleNode(@"CenterWeirLength"), diagram.GeometryData.CenterWeirLength);
                        }
                        if (diagram.PassesCount == 3 || diagram.PassesCount == 4)
                        {
                            ParseGeometryData(node.SelectSingleNode(@"OffCenterDowncomerTopWidth"), diagram.GeometryData.OffCenterDowncomerTopWidth);
                            ParseGeometryData(node.SelectSingleNode(@"OffCenterDowncomerBottomWidth"), diagram.GeometryData.OffCenterDowncomerBottomWidth);
                            ParseGeometryData(node.SelectSingleNode(@"OffCenterInsideWeirLength"), diagram.GeometryData.OffCenterInsideWeirLength);
                            ParseGeometryData(node.SelectSingleNode(@"OffCenterOutsideWeirLength"), diagram.GeometryData.OffCenterOutsideWeirLength);
                            ParseGeometryData(node.SelectSingleNode(@"OffCenterDowncomerLocation"), diagram.GeometryData.OffCenterDowncomerLocation);
                        }
                        ParseGeometryData(node.SelectSingleNode(@"SideWeirLength"), diagram.GeometryData.SideWeirLength);
                        ParseGeometryData(node.SelectSingleNode(@"SideWeirHeight"), diagram.GeometryData.SideWeirHeight);
                        ParseGeometryData(node.SelectSingleNode(@"SideDowncomerClearance"), diagram.GeometryData.SideDowncomerClearance);
                        ParseGeometryData(node.SelectSingleNode(@"SweptBackWeirDepth"), diagram.GeometryData.SweptBackWeirDepth);
                        ParseGeometryData(node.SelectSingleNode(@"SweptBackWeirLength"), diagram.GeometryData.SweptBackWeirLength);

                        // MD-tray dimensions are read only when the flag fetched above was true.
                        if (diagram.IsMDTray)
                        {
                            ParseGeometryData(node.SelectSingleNode(@"DowncomerEndGap"), diagram.GeometryData.DowncomerEndGap);
                            ParseGeometryData(node.SelectSingleNode(@"DowncomerWidth"), diagram.GeometryData.DowncomerWidth);
                            ParseGeometryData(node.SelectSingleNode(@"ExitDowncomerArea"), diagram.GeometryData.ExitDowncomerArea);
                            ParseGeometryData(node.SelectSingleNode(@"TotalDowncomerHeight"), diagram.GeometryData.TotalDowncomerHeight);
                            ParseGeometryData(node.SelectSingleNode(@"DowncomerSpacing"), diagram.GeometryData.DowncomerSpacing);
                            diagram.GeometryData.DowncomerCount = iPassesCount;// Here we use Passes as DowncomerCount
                        }
                        
                    }
                    // Side weir length and side downcomer top width form a pair. For a swept-back
                    // weir whose side weir length is defaulted, that length is locked and the top
                    // width is editable. Otherwise, once a diameter exists and exactly one of the
                    // pair is user-specified, the defaulted one is locked. For example, an entered
                    // top width and a defaulted weir length make the weir length read-only and the
                    // top width editable. In every other case both stay editable.
                    if (bIsWeirSweptBack && diagram.GeometryData.SideWeirLength.IsDefaultValued)
                    {
                        diagram.GeometryData.SideWeirLength.IsReadOnly = true;
                        diagram.GeometryData.SideDowncomerTopWidth.IsReadOnly = false;
                    }
                    else if (diagram.GeometryData.Diameter.Value != null &&
                        diagram.GeometryData.SideDowncomerTopWidth.IsDefaultValued != diagram.GeometryData.SideWeirLength.IsDefaultValued)
                    {
                        diagram.GeometryData.SideDowncomerTopWidth.IsReadOnly = diagram.GeometryData.SideDowncomerTopWidth.IsDefaultValued;
                        diagram.GeometryData.SideWeirLength.IsReadOnly = diagram.GeometryData.SideWeirLength.IsDefaultValued;
                    }
                    else
                    {
                        diagram.GeometryData.SideDowncomerTopWidth.IsReadOnly = false;
                        diagram.GeometryData.SideWeirLength.IsReadOnly = false;
                    }

                    // The center pair follows the same one-of-two rule, with no swept-back case.
                    if (diagram.GeometryData.Diameter.Value != null &&
                        diagram.GeometryData.CenterDowncomerTopWidth.IsDefaultValued != diagram.GeometryData.CenterWeirLength.IsDefaultValued)
                    {
                        diagram.GeometryData.CenterDowncomerTopWidth.IsReadOnly = diagram.GeometryData.CenterDowncomerTopWidth.IsDefaultValued;
                        diagram.GeometryData.CenterWeirLength.IsReadOnly = diagram.GeometryData.CenterWeirLength.IsDefaultValued;
                    }
                    else
                    {
                        diagram.GeometryData.CenterDowncomerTopWidth.IsReadOnly = false;
                        diagram.GeometryData.CenterWeirLength.IsReadOnly = false;
                    }


                    // The four off-center values are treated as a set: when a diameter exists and
                    // at least two are user-specified, the defaulted ones are locked. Example:
                    // entering the inside weir length and the downcomer location gives refCount 2,
                    // so the outside weir length and the top width become read-only. With only one
                    // entered, all four stay editable.
                    if (diagram.GeometryData.Diameter.Value != null)
                    {
                        int refCount = 0;
                        if (!diagram.GeometryData.OffCenterInsideWeirLength.IsDefaultValued)
                            refCount++;

                        if (!diagram.GeometryData.OffCenterOutsideWeirLength.IsDefaultValued)
                            refCount++;

                        if (!diagram.GeometryData.OffCenterDowncomerLocation.IsDefaultValued)
                            refCount++;

                        if (!diagram.GeometryData.OffCenterDowncomerTopWidth.IsDefaultValued)
                            refCount++;

                        if (refCount >= 2)
                        {
                            diagram.GeometryData.OffCenterInsideWeirLength.IsReadOnly = diagram.GeometryData.OffCenterInsideWeirLength.IsDefaultValued;
                            diagram.GeometryData.OffCenterOutsideWeirLength.IsReadOnly = diagram.GeometryData.OffCenterOutsideWeirLength.IsDefaultValued;
                            diagram.GeometryData.OffCenterDowncomerLocation.IsReadOnly = diagram.GeometryData.OffCenterDowncomerLocation.IsDefaultValued;
                            diagram.GeometryData.OffCenterDowncomerTopWidth.IsReadOnly = diagram.GeometryData.OffCenterDowncomerTopWidth.IsDefaultValued;
                        }
                        else
                        {
                            diagram.GeometryData.OffCenterInsideWeirLength.IsReadOnly = false;
                            diagram.GeometryData.OffCenterOutsideWeirLength.IsReadOnly = false;
                            diagram.GeometryData.OffCenterDowncomerLocation.IsReadOnly = false;
                            diagram.GeometryData.OffCenterDowncomerTopWidth.IsReadOnly = false;
                        }
                    }
                    else
                    {
                        diagram.GeometryData.OffCenterInsideWeirLength.IsReadOnly = false;
                        diagram.GeometryData.OffCenterOutsideWeirLength.IsReadOnly = false;
                        diagram.GeometryData.OffCenterDowncomerLocation.IsReadOnly = false;
                        diagram.GeometryData.OffCenterDowncomerTopWidth.IsReadOnly = false;
                    }

                    // This refresh answers any pending edit, so sending edits is enabled again.
                    triggerByProp = null;
                    if (diagram.GeometryData != null)
                    {
                        // Removing before adding keeps a single subscription across repeated
                        // Updates, and it also covers a GeometryData created during this call.
                        diagram.GeometryData.SubPropertyChanged -= GeometryData_SubPropertyChanged;
                        diagram.GeometryData.SubPropertyChanged += GeometryData_SubPropertyChanged;
                    }
                }
            }
        }



        /// <summary>
        /// Sends one edited dimension back to the field manager as XML, and only for changes to a
        /// dimension's Value or Units.
        /// </summary>
        private void GeometryData_SubPropertyChanged(object sender, SubPropertyChangedEventArgs e)
        {
            if (!string.Equals(e.SubPropertyName, "Value", StringComparison.InvariantCulture) &&
                !string.Equals(e.SubPropertyName, "Units", StringComparison.InvariantCulture))
            {
                return;
            }

            // An edit already sent waits for Update to clear triggerByProp, so changes made in the
            // meantime are not sent.
            if (triggerByProp != null)
            {
                return;
            }

            string newValue = "";
            try
            {
                // Maps the changed property name to its LengthVariable; a name not listed leaves
                // triggerByProp null and nothing is sent.
                switch (e.PropertyName)
                {
                    case "Diameter":
                        triggerByProp = diagram.GeometryData.Diameter;
                        break;
                    case "TraySpacing":
                        triggerByProp = diagram.GeometryData.TraySpacing;
                        break;
                    case "CenterDowncomerTopWidth":
                        triggerByProp = diagram.GeometryData.CenterDowncomerTopWidth;
                        break;
                    case "CenterDowncomerBottomWidth":
                        triggerByProp = diagram.GeometryData.CenterDowncomerBottomWidth;
                        break;
                    case "OffCenterDowncomerTopWidth":
                        triggerByProp = diagram.GeometryData.OffCenterDowncomerTopWidth;
                        break;
                    case "OffCenterDowncomerBottomWidth":
                        triggerByProp = diagram.GeometryData.OffCenterDowncomerBottomWidth;
                        break;
                    case "SideDowncomerTopWidth":
                        triggerByProp = diagram.GeometryData.SideDowncomerTopWidth;
                        break;
                    case "SideDowncomerBottomWidth":
                        triggerByProp = diagram.GeometryData.SideDowncomerBottomWidth;
                        break;
                    case "SideWeirLength":
                        triggerByProp = diagram.GeometryData.SideWeirLength;
                        break;
                    case "CenterWeirLength":
                        triggerByProp = diagram.GeometryData.CenterWeirLength;
                        break;
                    case "OffCenterInsideWeirLength":
                        triggerByProp = diagram.GeometryData.OffCenterInsideWeirLength;
                        break;
                    case "OffCenterOutsideWeirLength":
                        triggerByProp = diagram.GeometryData.OffCenterOutsideWeirLength;
                        break;
                    case "SideWeirHeight":
                        triggerByProp = diagram.GeometryData.SideWeirHeight;
                        break;
                    case "SideDowncomerClearance":
                        triggerByProp = diagram.GeometryData.SideDowncomerClearance;
                        break;
                    case "OffCenterDowncomerLocation":
                        triggerByProp = diagram.GeometryData.OffCenterDowncomerLocation;
                        break;
                    case "SweptBackWeirDepth":
                        triggerByProp = diagram.GeometryData.SweptBackWeirDepth;
                        break;
                    case "SweptBackWeirLength":
                        triggerByProp = diagram.GeometryData.SweptBackWeirLength;
                        break;
                    case "DowncomerEndGap":
                        triggerByProp = diagram.GeometryData.DowncomerEndGap;
                        break;
                    case "DowncomerWidth":
                        triggerByProp = diagram.GeometryData.DowncomerWidth;
                        break;
                    case "ExitDowncomerArea":
                        triggerByProp = diagram.GeometryData.ExitDowncomerArea;
                        break;
                    case "TotalDowncomerHeight":
                        triggerByProp = diagram.GeometryData.TotalDowncomerHeight;
                        break;
                    case "DowncomerSpacing":
                        triggerByProp = diagram.GeometryData.DowncomerSpacing;
                        break;
                }

                if (triggerByProp != null)
                {
                    if (triggerByProp.Value == dValue && triggerByProp.Units == sUnit) // No change
                    {
                        return;
                    }

                    // A new NumberFormatInfo uses invariant settings, so a value is written with a
                    // period as the decimal separator whatever the user's culture.
                    var ni = new System.Globalization.NumberFormatInfo();
                    // Produces, for example,
                    // <GeomData><Variable>name</Variable><Value>1.5</Value></GeomData>; a Unit
                    // element is added only when the units were what changed.
                    var geomData = new XElement("GeomData", "");
                    geomData.Add(new XElement("Variable", triggerByProp.Name));
                    geomData.Add(new XElement("Value", Convert.ToString(triggerByProp.Value, ni)));
                    if (string.Equals(e.SubPropertyName, "Units", StringComparison.InvariantCulture))
                    {
                        geomData.Add(new XElement("Unit", Convert.ToString(triggerByProp.Units, ni)));
                    }
                    
                    // DisableFormatting yields one line with no indentation or line breaks.
                    newValue = geomData.ToString(SaveOptions.DisableFormatting);
                }
                
            }
            catch { }
            // Any exception thrown while building the XML is swallowed and leaves newValue empty,
            // so nothing is written.
            if (!string.IsNullOrEmpty(newValue))
            {
                // The edit goes to the same geometry string variable that Update reads with
                // CxsStrVar.
                _fieldmgr.SetData(ViewableReqType.CxsStrVar, TrayGeometryData, newValue);
            }

        }
    }
}
