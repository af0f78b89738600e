/*
 * A widget that shows a swept-back weir diagram and keeps its geometry values in step with a field
 * in both directions. Update reads XML from the field named by TrayGeometryData, un-escapes and
 * loads it, then copies the unit list, weir view type and seven length values into the diagram's
 * GeometryData. It skips this work when the text equals _lastdata. Changing a value or unit in the
 * diagram raises SubPropertyChanged, whose handler records the edited variable in triggerByProp
 * and sends a GeomData element back through SetData. If the next Update finds InputRejected set to
 * 1, only that variable is reloaded from the returned data, and _lastdata is cleared so the
 * following update runs in full.
 */
using System.Xml;
using System.Xml.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;

using System.Windows;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    public class CASweptBackWeir : CABaseWidget
    {
        private AspenTech.ColumnAnalysis.UserInterfaces.Controls.SweptBackWeirDiagram diagram;
        /// <summary>
        /// Variable whose edit was last sent; while set, further edits are not sent, and it picks
        /// which variable to reload when the field rejects the input.
        /// </summary>
        private AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.LengthVariable triggerByProp;
        public CASweptBackWeir()
            : base()
        {
            this.diagram = new AspenTech.ColumnAnalysis.UserInterfaces.Controls.SweptBackWeirDiagram();
            EmbedDiagramInControl(diagram);
        }

        protected override void Update(string lastdata)
        {
            // Both the diagram and the field manager are needed to read data and draw.
            if (this.diagram == null || this._fieldmgr == null)
                return;

            
            string paramString = null;
            XmlDocument xmlData = new XmlDocument();

            // Without TrayGeometryData, paramString stays null and the document stays empty.
            if (!String.IsNullOrEmpty(this.TrayGeometryData))
            {
                string xml = this._fieldmgr.GetData(ViewableReqType.EngUnitIdentifier, this.TrayGeometryData, null, null, null, null, null, null);

                if (xml != null)
                {
                    // The field returns escaped markup; these replacements turn it back into XML
                    // before parsing.
                    xml = xml.Replace("&lt;", "<");
                    xml = xml.Replace("&gt;", ">");
                    xml = xml.Replace("&quot;", "\"");
                }

                if (xml != null)
                try
                {
                    xmlData.LoadXml(xml);

                    // Concatenating onto null gives just the XML text, which serves as the change
                    // key compared with _lastdata.
                    paramString += xml;

                    if (this._loadeddata == null)
                        this._loadeddata = new XmlDocument();

                    this._loadeddata.LoadXml(xml);
                }
                catch (System.Xml.XmlException )
                {
                    // On a parse error a message is shown and Update continues with the empty
                    // document and a null paramString.
                    System.Windows.MessageBox.Show("CASwptBackDiagram failed to parse XML.");
                }
            }

            // in some cases, data hasn't changed, avoid refreshing the widget unnecessarily
            if (paramString == _lastdata)
                return;

           
            // Checked before _lastdata is stored, so rejected data is never remembered as the last
            // state.
            XmlNode inputRejected = xmlData.SelectSingleNode("value/text/InputRejected");
            if (inputRejected != null && inputRejected.InnerText == "1" && this.triggerByProp != null)
            {
                // The edited variable's Name is mapped through ParseNodeName to find its node
                // under value/text, and only that variable is reloaded.
                ParseGeometryData(xmlData.SelectSingleNode("value/text/" + ParseNodeName(this.triggerByProp.Name)),
                        this.triggerByProp);
                this.triggerByProp = null;
                // Clearing _lastdata makes the next Update refresh in full even if the text is
                // unchanged.
                _lastdata = null;
                return;
            }

            _lastdata = paramString;
            
            XmlNode node2 = xmlData.SelectSingleNode("value/text");
            if (node2 != null)
            {
                // Created once and then reused, so the event subscription below stays attached to
                // the same object.
                if (diagram.GeometryData == null)
                    diagram.GeometryData = new AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.TrayGeometryData();

                System.Collections.Generic.IList<string> units = ParseUnitList(node2.SelectSingleNode("UnitList"));
                diagram.GeometryData.UnitsSource = units;

                // 0 - SULCOL
                // 1 - KG-TOWER
                // 2 - Fri
                XmlNode node3 = node2.SelectSingleNode("SweptBackWeirType");
                // Matched on the element's text; any text not listed leaves the current view type
                // unchanged.
                if (node3 != null)
                {
                    switch (node3.InnerText)
                    {
                        case "SULCOL":
                            diagram.SweptBackWeirViewType = AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.PicketedFenceSweptBackWeir.SweptBackWeirViewTypeEnum.Sulcol;
                            break;
                        case "KG-TOWER":
                            diagram.SweptBackWeirViewType = AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.PicketedFenceSweptBackWeir.SweptBackWeirViewTypeEnum.KG_Tower;
                            break;
                        case "FRI":
                            diagram.SweptBackWeirViewType = AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.PicketedFenceSweptBackWeir.SweptBackWeirViewTypeEnum.Fri;
                            break;
                    }
                }

                // S and SweptBackWeir map to the same node, as do B and ParallelChordSegment, so
                // each of those pairs gets the same data.
                ParseGeometryData(node2.SelectSingleNode(ParseNodeName("A")), this.diagram.GeometryData.A);
                ParseGeometryData(node2.SelectSingleNode(ParseNodeName("S")), this.diagram.GeometryData.S);
                ParseGeometryData(node2.SelectSingleNode(ParseNodeName("B")), this.diagram.GeometryData.B);
                ParseGeometryData(node2.SelectSingleNode(ParseNodeName("SweptBackWeir")), this.diagram.GeometryData.SweptBackWeir);
                ParseGeometryData(node2.SelectSingleNode(ParseNodeName("ParallelChordSegment")), this.diagram.GeometryData.ParallelChordSegment);
                ParseGeometryData(node2.SelectSingleNode(ParseNodeName("SweptBackWeirChord")), this.diagram.GeometryData.SweptBackWeirChord);
                ParseGeometryData(node2.SelectSingleNode(ParseNodeName("AngledChordSegment")), this.diagram.GeometryData.AngledChordSegment);
            }

            // Cleared after a full refresh so the next edit in the diagram can be sent.
            triggerByProp = null;
            if (this.diagram.GeometryData != null)
            {
                // Removing before adding keeps exactly one subscription, however many times Update
                // runs.
                this.diagram.GeometryData.SubPropertyChanged -= this.GeometryData_SubPropertyChanged;
                this.diagram.GeometryData.SubPropertyChanged += this.GeometryData_SubPropertyChanged;
            }
        }

        /// <summary>
        /// Maps a geometry property name to its XML element name; names not listed give null.
        /// </summary>
        protected override string ParseNodeName(string propName)
        {
            string retVal = null;
            switch (propName)
            {
                case "A":
                    retVal = "SweptBackWeirDimensionA";
                    break;
                case "S":
                case "SweptBackWeir":
                    retVal = "SweptBackWeirDimensionS";
                    break;
                case "B":
                case "ParallelChordSegment":
                    retVal = "SweptBackWeirDimensionB";
                    break;
                case "AngledChordSegment":
                    retVal = "SweptBackWeirDimensionSF";
                    break;
                case "SweptBackWeirChord":
                    retVal = "SweptBackWeirDimensionWF";
                    break;
            }
            return retVal;
        }

        void GeometryData_SubPropertyChanged(object sender, AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.SubPropertyChangedEventArgs e)
        {
            // Only changes to a variable's value or units are sent back; other sub-property
            // changes are ignored.
            if (!string.Equals(e.SubPropertyName, "Value", StringComparison.InvariantCulture) &&
                !string.Equals(e.SubPropertyName, "Units", StringComparison.InvariantCulture))
                return;

            // While an earlier edit is still pending, new edits are not sent.
            if (triggerByProp != null)
                return;

            string value = "";

            try
            {
                switch (e.PropertyName)
                {
                    case "A":
                        this.triggerByProp = diagram.GeometryData.A;
                        break;
                    case "S":
                        this.triggerByProp = diagram.GeometryData.S;
                        break;
                    case "B":
                        this.triggerByProp = diagram.GeometryData.B;
                        break;
                    case "SweptBackWeir":
                        this.triggerByProp = diagram.GeometryData.SweptBackWeir;
                        break;
                    case "AngledChordSegment":
                        this.triggerByProp = diagram.GeometryData.AngledChordSegment;
                        break;
                    case "SweptBackWeirChord":
                        this.triggerByProp = diagram.GeometryData.SweptBackWeirChord;
                        break;
                    case "ParallelChordSegment":
                        this.triggerByProp = diagram.GeometryData.ParallelChordSegment;
                        break;
                }

                if (triggerByProp != null)
                {
                    // No change to value or unit sets.  do nothing here
                    if (triggerByProp.Value == this.dValue && triggerByProp.Units == this.sUnit)
                        return;

                    // A new NumberFormatInfo formats numbers culture-independently, so 0.5 is
                    // written as "0.5" on any system locale.
                    System.Globalization.NumberFormatInfo info = new System.Globalization.NumberFormatInfo();
                    // Builds, for example,
                    // <GeomData><Variable>A</Variable><Value>0.5</Value></GeomData>, with a Unit
                    // element added only when the units changed.
                    XElement geomElement = new XElement("GeomData", "");
                    geomElement.Add(new XElement("Variable", triggerByProp.Name));
                    geomElement.Add(new XElement("Value", Convert.ToString(triggerByProp.Value, info)));
                    if (string.Equals(e.SubPropertyName, "Units", StringComparison.InvariantCulture))
                        geomElement.Add(new XElement("Unit", Convert.ToString(triggerByProp.Units, info)));

                    // DisableFormatting writes the element on a single line with no indentation.
                    value = geomElement.ToString(SaveOptions.DisableFormatting);
                }
            }
            catch
            {
            }

            // If anything above threw, value stays empty and nothing is sent.
            if (!string.IsNullOrEmpty(value))
                _fieldmgr.SetData(ViewableReqType.EngUnitIdentifier, this.TrayGeometryData, value);
	    }
    }
}
