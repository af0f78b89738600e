/*
 * A widget that shows a tray type diagram and its tray geometry values, kept in step with two
 * fields. Update reads a numeric tray type code from the field named by TrayType and maps it to a
 * diagram tray type and a read-only flag. It then reads the geometry XML from TrayGeometryData and
 * copies the units, hole diameter and five further variables, with their option lists, into the
 * diagram. Changing a value in the diagram raises SubPropertyChanged, whose handler stores the
 * edited variable in UserInputProp and writes a GeomData element back through SetData. An
 * InputRejected flag on the next Update reloads only that variable. The two overrides at the end
 * let base-class lookups read option-list properties either as the current code or as the option's
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Forms.Integration;

using System.Windows.Forms;

using AspenTech.AspenHysys.Infrastructure;
using AspenTech.ColumnAnalysis.UserInterfaces.Controls;

namespace Odf2Xaml
{
	public class CATrayTypeDiagram : CABaseWidget
	{
        /// <summary>
        /// Name of the field that holds the numeric tray type code; if it is empty, Update returns
        /// without drawing.
        /// </summary>
        public string TrayType { get; set; }

		private AspenTech.ColumnAnalysis.UserInterfaces.Controls.TrayTypeDiagram diagram;
        /// <summary>
        /// Edited variable waiting for the field's answer; it is either a StringVariable or a
        /// LengthVariable, so it is typed as object and tested with is.
        /// </summary>
        private object UserInputProp = null;
        public CATrayTypeDiagram()
            : base()
		{
            diagram = new AspenTech.ColumnAnalysis.UserInterfaces.Controls.TrayTypeDiagram();
            EmbedDiagramInControl(diagram);
		}

        protected override void Update(string lastdata)
        {
            if (diagram == null)
                return;

            string paramString = null;
            XmlDocument xmlData = new XmlDocument();

            // Stays "-1" when TrayType is empty or there is no value/float node, and then Update
            // stops before reading geometry or changing _lastdata.
            string trayType = "-1";
            if (!String.IsNullOrEmpty(TrayType))
            {
                // Unlike the geometry text, this XML is loaded without un-escaping, and parse
                // errors here are not caught.
                string xml = _fieldmgr.GetData(ViewableReqType.SpecifiedParam, TrayType, null, null, null, null, null, null);
                xmlData.LoadXml(xml);
                XmlNode node = xmlData.SelectSingleNode("value/float");
                if (node != null)
                {
                    trayType = node.InnerText;
                }

                // The change key joins the tray type XML, a newline and the geometry XML, so a
                // change in either one triggers a refresh.
                paramString += xml + "\n";
            }

            if (trayType == "-1")
                return;

            if (!String.IsNullOrEmpty(TrayGeometryData))
            {
                string xml = _fieldmgr.GetData(ViewableReqType.EngUnitIdentifier, TrayGeometryData, null, null, null, null, null, null);

                if (xml != null)
                {
                    xml = xml.Replace("&lt;", "<");
                    xml = xml.Replace("&gt;", ">");
                    xml = xml.Replace("&quot;", "\"");

                    // Loading replaces the tray type document, so every later query reads the
                    // geometry data only.
                    xmlData.LoadXml(xml);

                    paramString += xml;

                    if (this._loadeddata == null)
                        this._loadeddata = new XmlDocument();

                    this._loadeddata.LoadXml(xml);
                }
            }

            // in some cases, data hasn't changed, avoid refreshing the widget unnecessarily
            if (paramString == _lastdata)
                return;
            
            XmlNode inputRejected = xmlData.SelectSingleNode("value/text/InputRejected");
            // Rejection handling: only the variable the user edited is reloaded, then _lastdata is
            // cleared so the next call refreshes fully.
            if (inputRejected != null && inputRejected.InnerText == "1" && UserInputProp != null)
            {
                if (UserInputProp is AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.StringVariable)
                {
                    // The node is found by the variable's Name directly under value/text, with no
                    // renaming through ParseNodeName.
                    ParseGeometryData(xmlData.SelectSingleNode("value/text/" + (UserInputProp as AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.StringVariable).Name),
                        UserInputProp as AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.StringVariable);
                }
                else if (UserInputProp is AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.LengthVariable)
                {
                    ParseGeometryData(xmlData.SelectSingleNode("value/text/" + (UserInputProp as AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.LengthVariable).Name),
                        UserInputProp as AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.LengthVariable);
                }
                UserInputProp = null;
                _lastdata = null;
                return;
            }

            _lastdata = paramString;
            
            XmlNode node2 = xmlData.SelectSingleNode("value/text");
            if (node2 != null)
            {
                // 0  - Fixed Valve
                // 1  - MVG
                // 2  - TWinSet
                // 3  - Conventional
                // 4  - SulzerSulzerSingle
                // 5  - SulzerSulzerSingleConstrainDefaults
                // 6  - CScoopSingle
                // 7  - SulzerSulzerDual
                // 8  - SulzerSulzerDualConstrainDefaults
                // 9  - SulzerSulzerBaffle
                // 10 - MDGlitschDualFlow
                // 11 - MDGlitschDualDirectionalFlow
                // 12 - MDGlitschDualDirectionalFlowConstrainDefaults
                // 13 - MDGlitschDualFullFlowSplit
                // 14 - PicketedFence
                // 15 - PicketedFenceSweptBackWeir

                bool readOnly = false;

                // Several codes share one diagram type: 4–6 and 7–9 give the same type, but 7–9
                // also set readOnly; 11–13 match 10 plus readOnly; 14 and 15 match. For example,
                // "8" gives the same type as "4" with ValveThickness read-only. Codes not listed
                // keep the previous type.
                switch (trayType)
                {
                    case "0":
                        diagram.TrayType = AspenTech.ColumnAnalysis.UserInterfaces.Controls.TrayTypes.TrayTypeEnum.FixedValve;
                        break;
                    case "1":
                        diagram.TrayType = AspenTech.ColumnAnalysis.UserInterfaces.Controls.TrayTypes.TrayTypeEnum.MVG;
                        break;
                    case "2":
                        diagram.TrayType = AspenTech.ColumnAnalysis.UserInterfaces.Controls.TrayTypes.TrayTypeEnum.TWinSet;
                        break;
                    case "3":
                        diagram.TrayType = AspenTech.ColumnAnalysis.UserInterfaces.Controls.TrayTypes.TrayTypeEnum.Conventional;
                        break;
                    case "4":
                    case "5":
                    case "6":
                        diagram.TrayType = AspenTech.ColumnAnalysis.UserInterfaces.Controls.TrayTypes.TrayTypeEnum.SulzerSulzerSingle;
                        break;
                    case "7":
                    case "8":
                    case "9":
                        diagram.TrayType = AspenTech.ColumnAnalysis.UserInterfaces.Controls.TrayTypes.TrayTypeEnum.SulzerSulzerSingle;
                        readOnly = true;
                        break;
                    case "10":
                        diagram.TrayType = AspenTech.ColumnAnalysis.UserInterfaces.Controls.TrayTypes.TrayTypeEnum.MDGlitschDualFlow;
                        break;
                    case "11":
                    case "12":
                    case "13":
                        diagram.TrayType = AspenTech.ColumnAnalysis.UserInterfaces.Controls.TrayTypes.TrayTypeEnum.MDGlitschDualFlow;
                        readOnly = true;
                        break;
                    case "14":
                    case "15":
                        diagram.TrayType = AspenTech.ColumnAnalysis.UserInterfaces.Controls.TrayTypes.TrayTypeEnum.PicketedFence;
                        break;
                }

                if (diagram.GeometryData == null)
                    diagram.GeometryData = new AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.TrayGeometryData();

                // The units are replaced only when a UnitList is present; otherwise the earlier
                // list stays.
                IList<string> units = ParseUnitList(node2.SelectSingleNode("UnitList"));
                if (units != null)
                    diagram.GeometryData.UnitsSource = units;

                // Hole diameter is read for its value only; the other five calls also return their
                // option lists, which replace the diagram's matching collections, including with
                // null when no OptList is found.
                ParseGeometryData(node2.SelectSingleNode("HoleDiameter"), diagram.GeometryData.HoleDiameter);
                diagram.GeometryData.ValveLifts = ParseGeometryData(node2.SelectSingleNode("ValveLift"), diagram.GeometryData.ValveLift);
                diagram.GeometryData.CapDiameters = ParseGeometryData(node2.SelectSingleNode("CapDiameter"), diagram.GeometryData.CapDiameter);
                diagram.GeometryData.SkirtHeights = ParseGeometryData(node2.SelectSingleNode("SkirtHeight"), diagram.GeometryData.SkirtHeight);
                diagram.GeometryData.ValveMaterials = ParseGeometryData(node2.SelectSingleNode("ValveMaterial"), diagram.GeometryData.ValveMaterial);
                diagram.GeometryData.ValveThicknesses = ParseGeometryData(node2.SelectSingleNode("ValveThickness"), diagram.GeometryData.ValveThickness);
                // The read-only flag applies only to ValveThickness and is set again on every full
                // refresh.
                diagram.GeometryData.ValveThickness.IsReadOnly = readOnly;
            }

            UserInputProp = null;
            if (diagram.GeometryData != null)
            {
                // Removing before adding keeps exactly one subscription across repeated updates.
                diagram.GeometryData.SubPropertyChanged -= TrayImageData_SubPropertyChanged;
                diagram.GeometryData.SubPropertyChanged += TrayImageData_SubPropertyChanged;
            }
        }


        /// <summary>
        /// Collects the text of each Option under OptList and sets Geom.Value to the option whose
        /// val equals OptList's current. For example, current="2" with options val 1 "X" and val 2
        /// "Y" returns [X, Y] and sets Value to Y. IsDefaultValued becomes true when state is "1".
        /// A missing node, missing OptList or empty OptList returns null; children not named Option
        /// are skipped.
        /// </summary>
        private List<string> ParseGeometryData(XmlNode node, AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.StringVariable Geom)
        {
            if (node == null)
                return null;

            XmlNode optList = node.SelectSingleNode("OptList");
            if (optList == null)
                return null;

            if (optList.ChildNodes.Count > 0)
            {
                List<string> tempvalues = new List<string>();
                foreach (XmlNode node2 in optList.ChildNodes)
                {
                    if (node2.Name == "Option")
                    {
                        tempvalues.Add(node2.InnerText);

                        if (optList.Attributes["current"] != null && node2.Attributes["val"] != null)
                        {
                            if (optList.Attributes["current"].Value == node2.Attributes["val"].Value)
                            {
                                Geom.Value = node2.InnerText;
                            }
                        }
                        // The state attribute belongs to OptList, so every Option writes the same
                        // IsDefaultValued; it is written only if there is at least one Option.
                        if (optList.Attributes["state"] != null)
                        {
                            Geom.IsDefaultValued = (optList.Attributes["state"].Value == "1");
                        }
                    }
                }

                return tempvalues;
            }
            return null;
        }

        /// <summary>
        /// Like the weir widget's handler, but the Variable element is the event's property name,
        /// only HoleDiameter can send a Unit, and there is no check for unchanged values.
        /// </summary>
        void TrayImageData_SubPropertyChanged(object sender, AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.SubPropertyChangedEventArgs e)
        {
            if (!string.Equals(e.SubPropertyName, "Value", StringComparison.InvariantCulture) &&
                !string.Equals(e.SubPropertyName, "Units", StringComparison.InvariantCulture))
                return;

            if (UserInputProp != null)
                return;

            string value = "";

            try
            {
                switch (e.PropertyName)
                {
                    case "HoleDiameter":
                        UserInputProp = diagram.GeometryData.HoleDiameter;
                        break;
                    case "ValveLift":
                        UserInputProp = diagram.GeometryData.ValveLift;
                        break;
                    case "CapDiameter":
                        UserInputProp = diagram.GeometryData.CapDiameter;
                        break;
                    case "SkirtHeight":
                        UserInputProp = diagram.GeometryData.SkirtHeight;
                        break;
                    case "ValveMaterial":
                        UserInputProp = diagram.GeometryData.ValveMaterial;
                        break;
                    case "ValveThickness":
                        UserInputProp = diagram.GeometryData.ValveThickness;
                        break;
                }

                if (UserInputProp != null)
                {
                    // A new NumberFormatInfo is culture-independent, so numbers always use "." as
                    // the decimal point.
                    System.Globalization.NumberFormatInfo info = new System.Globalization.NumberFormatInfo();
                    XElement geomElement = new XElement("GeomData", "");
                    geomElement.Add(new XElement("Variable", e.PropertyName));
                    // HoleDiameter is handled first so its unit can be sent; string variables are
                    // converted as they are, and length variables use the culture-independent
                    // format with no unit.
                    if (e.PropertyName == "HoleDiameter")
                    {
                        geomElement.Add(new XElement("Value", Convert.ToString(diagram.GeometryData.HoleDiameter.Value, info)));
                        if (string.Equals(e.SubPropertyName, "Units", StringComparison.InvariantCulture))
                            geomElement.Add(new XElement("Unit", diagram.GeometryData.HoleDiameter.Units));
                    }
                    else if (UserInputProp is AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.StringVariable)
                    {
                        geomElement.Add(new XElement("Value", Convert.ToString((UserInputProp as AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.StringVariable).Value)));
                    }
                    else if (UserInputProp is AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.LengthVariable)
                    {
                        geomElement.Add(new XElement("Value", Convert.ToString((UserInputProp as AspenTech.ColumnAnalysis.UserInterfaces.Controls.Trays.LengthVariable).Value, info)));
                    }

                    // For example, choosing a new ValveMaterial sends
                    // <GeomData><Variable>ValveMaterial</Variable><Value>…</Value></GeomData> on a
                    // single line.
                    value = geomElement.ToString(SaveOptions.DisableFormatting);
                }
            }
            catch
            {
            }

            if (!string.IsNullOrEmpty(value))
                _fieldmgr.SetData(ViewableReqType.EngUnitIdentifier, this.TrayGeometryData, value);
        }

        /// <summary>
        /// For a node with an OptList, returns the current attribute, i.e. the selected option's
        /// code, and returns false with an empty string when that attribute is missing; any other
        /// node goes to the base implementation.
        /// </summary>
        protected override bool GetPropertyValue(XmlNode propNode, out string retVal)
        {
            retVal = string.Empty;

            XmlNode optList = propNode.SelectSingleNode("OptList");
            bool success = optList != null;
            if (!success)
                return base.GetPropertyValue(propNode, out retVal);

            if (success)
                success = optList.Attributes != null;
            if (success)
                success = optList.Attributes["current"] != null;
            if (success)
                retVal = optList.Attributes["current"].Value;

            return success;
        }
        /// <summary>
        /// Returns the text of the Option whose val equals OptList's current, e.g. current="2"
        /// gives that option's text. It returns false when attributes are missing or no option
        /// matches; an empty current returns true with an empty string. Nodes without an OptList go
        /// to the base implementation.
        /// </summary>
        protected override bool GetPropertyDisplayValue(XmlNode propNode, out string retVal)
        {
            retVal = string.Empty;

            XmlNode optList = propNode.SelectSingleNode("OptList");
            bool success = optList != null;
            if (!success)
                return base.GetPropertyDisplayValue(propNode, out retVal);

            string current = string.Empty;
            if (success)
                success = optList.Attributes != null;
            if (success)
                success = optList.Attributes["current"] != null;
            if (success)
                current = optList.Attributes["current"].Value;

            if (success && !string.IsNullOrEmpty(current))
            {
                success = false;
                foreach (XmlNode node in optList.ChildNodes)
                {
                    if (node != null && node.Attributes != null && node.Attributes["val"] != null &&
                        node.Attributes["val"].Value == current)
                    {
                        retVal = node.InnerText;
                        success = true;
                        break;
                    }
                }
            }

            return success;
        }
    }
}
