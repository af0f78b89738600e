/*
 * Drives a numeric matrix cell: it reads and writes a real-valued field through the field manager,
 * tracks the field's unit, and keeps the list of units the cell can offer. Reads, writes and
 * clipboard copies build the same combined moniker when a target widget is set, prefixing the
 * outer widget's referenced moniker with a '/' or ':' joiner. GetData loads the base XML, then
 * fills enumlist and the unit popup either from a UnitList found in that XML or from the variable
 * type's preferences. GetUnitOnly(false) records the current unit, and IsNeedExtraUpdating later
 * compares against that record to ask for an extra refresh when the unit changes.
 */
using AspenTech.AspenHysys.Localization;
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;

namespace Odf2Xaml
{
    public class NumericMatrixInfo : MatrixInfo
    {
        /// <summary>
        /// Unit last recorded by GetUnitOnly(false) or by IsNeedExtraUpdating; while it is null,
        /// IsNeedExtraUpdating never reports a change.
        /// </summary>
        private string _lastunit;

        /// <summary>
        /// Distinct unit names in the order they appear in the last UnitList read; the popup combo
        /// box is built over this same list object, and GetData takes its fallback unit from index
        /// 0.
        /// </summary>
        public ArrayList enumlist = new ArrayList();

        public NumericMatrixInfo()
        {
            EmptyText = ODFWidgetRes.Str_Empty;

            _lastunit = null;
        }

        public override bool IsControlAllowedDrag { get { return true; } }
        /// <summary>
        /// Every read and write in this class passes this scalar-real request type, so the field
        /// manager treats the cell's value as a real number.
        /// </summary>
        public override AspenTech.AspenHysys.Infrastructure.ViewableReqType DataType { get { return AspenTech.AspenHysys.Infrastructure.ViewableReqType.VIEWABLEREQ_TYPE_SCALARREAL; } }

        /// <summary>
        /// Asks the field manager for the variable-type unit of Moniker and returns the text of its
        /// value/Unit element, or null when the reply is empty or lacks that element. With bUpdate
        /// false the result is also stored in _lastunit; with true it is only read, which lets
        /// IsNeedExtraUpdating compare without first overwriting its baseline.
        /// </summary>
        public string GetUnitOnly(bool bUpdate)
        {
            string retStr = null;
            string moniker = Moniker;

            // An array moniker is pointed at element 0, e.g. 'Stream.Temp.[]' becomes
            // 'Stream.Temp.0', so the first element's unit stands for the whole array.
            if (moniker.EndsWith(".[]"))
            {
                moniker = moniker.Replace(".[]", ".0");
            }
            string htmlUnit = _fieldmgr.GetData(AspenTech.AspenHysys.Infrastructure.ViewableReqType.VIEWABLEREQ_TYPE_VARTYPEUNIT, moniker);

            if (!String.IsNullOrEmpty(htmlUnit))
            {
                // A non-empty reply must be well-formed XML; LoadXml throws otherwise and the
                // exception leaves this method.
                XmlDocument _doc = new XmlDocument();
                _doc.LoadXml(htmlUnit);

                XmlNode unitnode = _doc.SelectSingleNode("value/Unit");
                if (unitnode != null)
                {
                    retStr = unitnode.InnerText;

                    if (!bUpdate)
                    {
                        _lastunit = retStr;
                    }
                }
            }

            return retStr;
        }

        /// <summary>
        /// Reads the cell's value using TargetMoniker, falling back to Moniker, and returns null
        /// when both are null or there is no field manager. Format is sent when set, otherwise
        /// TimeFormat.
        /// </summary>
        protected override string GetHysysData()
        {
            string data = null;

            if (TargetMoniker != null || Moniker != null)
            {
                if (_fieldmgr != null)
                {
                    string useMoniker = null;
                    string targetMoniker = TargetMoniker;

                    if (targetMoniker == null)
                    {
                        targetMoniker = Moniker;
                    }

                    if (TargetWidget != null)
                    {
                        OdfWidget outerwidget = _fieldmgr.FindNearestWidget(TargetWidget, this.ID);
                        if (outerwidget != null)
                        {
                            // A null referenced moniker on the outer widget leaves targetMoniker
                            // unprefixed.
                            useMoniker = outerwidget.ReferencedMoniker;

                            if (useMoniker != null)
                            {
                                /*
                                 * Variable Navigator - the moniker coming from the outer widget could either be the full name of the variable
                                 *      or just the object to the next level.
                                 *      scenario:
                                 *      Outer widget: DRYER SPECIFICATION:CHAPTER($obj)                 --- notice no var field here
                                 *      inner widget: 60:DirectEnergyFactor:Input.InputMode            --- notice Var.:Object:Var format
                                 *      This make it hard to combine the full moniker:
                                 *      want: object:DirectEnergyFactor:Input.InputMode
                                 *      how about: DRYER SPECIFICATION:CHAPTER($obj):DirectEnergyFactor:Input.InputMode
                                 *
                                 * Odf widget - scenario two
                                 *      main widget: GasProperties     --- suppose here the user specify the target field as blank
                                 *      inner widget: viscosity
                                 * want: GasProperties:viscosity
                                 *
                                 *
                                 */

                                if (!targetMoniker.StartsWith(":"))
                                {
                                    // Joiner rule, shared with SendData and DataCopy: a colon
                                    // anywhere in the inner moniker selects '/', otherwise ':' is
                                    // used; an inner moniker that already begins with ':' is
                                    // appended with no joiner, e.g. 'Obj' plus ':Var' gives
                                    // 'Obj:Var'.
                                    if (targetMoniker.Contains(':'))
                                    {
                                        //The moniker in the inner widget contain variable name, meaning we found the variable name of the material object
                                        useMoniker += "/";
                                    }
                                    else
                                    {
                                        useMoniker += ":";
                                    }
                                }
                                targetMoniker = useMoniker + targetMoniker;
                            }
                        }
                    }

                    data = _fieldmgr.GetData(DataType, targetMoniker, VarTypeMoniker,
                        string.IsNullOrEmpty(Format) ? TimeFormat : Format, UnitTypeMoniker, Units, null, ViewOnly);
                }
            }
            return data;
        }

        /// <summary>
        /// For a moniker that is already complete: it skips the outer-widget prefixing but sends
        /// the same type, format, unit and view-only arguments as the parameterless read.
        /// </summary>
        protected override string GetHysysData(string moniker)
        {
            //the moniker is absolute path, should be fine
            if (_fieldmgr != null)
            {
                return _fieldmgr.GetData(DataType, moniker, VarTypeMoniker,
                    string.IsNullOrEmpty(Format) ? TimeFormat : Format, UnitTypeMoniker, Units, null, ViewOnly);
            }
            return null;
        }

        /// <summary>
        /// Writes data using the same moniker resolution as GetHysysData, so a value read through a
        /// combined moniker goes back to that same combined moniker; nothing is sent without a
        /// field manager or a moniker.
        /// </summary>
        protected override void SendData(string data)
        {
            if (TargetMoniker != null || Moniker != null)
            {
                if (_fieldmgr != null)
                {
                    string targetMoniker = TargetMoniker;
                    if (targetMoniker == null)
                    {
                        targetMoniker = Moniker;
                    }

                    if (TargetWidget != null)
                    {
                        OdfWidget outerwidget = _fieldmgr.FindNearestWidget(TargetWidget, this.ID);
                        if (outerwidget != null)
                        {
                            string useMoniker = outerwidget.ReferencedMoniker;

                            if (useMoniker != null)
                            {
                                if (!targetMoniker.StartsWith(":"))
                                {
                                    if (targetMoniker.Contains(':'))
                                    {
                                        //The moniker in the inner widget contain variable name, meaning we found the variable name of the material object
                                        useMoniker += "/";
                                    }
                                    else
                                    {
                                        useMoniker += ":";
                                    }
                                }
                                targetMoniker = useMoniker + targetMoniker;
                            }
                        }
                    }

                    if (targetMoniker != null)
                    {
                        _fieldmgr.SetData(DataType, targetMoniker, data, VarTypeMoniker, UnitTypeMoniker, Units);
                    }
                }
            }
        }

        /// <summary>
        /// After a baseline unit is recorded, re-reads the unit without storing it; on a difference
        /// it stores the new unit and returns true. Example: baseline 'C' and field now in 'F'
        /// returns true and makes 'F' the baseline, and later calls return false until the unit
        /// changes again. A null re-read also counts as a change and sets _lastunit to null, which
        /// ends further checks.
        /// </summary>
        protected override bool IsNeedExtraUpdating()
        {
            if (_lastunit != null)
            {
                string unit = GetUnitOnly(true);

                if (unit != _lastunit)
                {
                    _lastunit = unit;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Extends the base XML with the unit list. A UnitList anywhere in the data takes
        /// precedence; otherwise, with VarTypeMoniker set, the variable type's text names the
        /// preferences that supply the units, and _unitFromVarType is chosen from them.
        /// </summary>
        public override XmlDocument GetData()
        {
            XmlDocument data = base.GetData();

            if (data != null)
            {
                // The XPath '//UnitList/..' selects the parent of the first UnitList in document
                // order, so FillEnumList receives that parent and locates the UnitList through
                // LocateLeafValueNode.
                XmlNode sublist = data.SelectSingleNode("//UnitList/..");
                if (sublist != null)
                {
                    FillEnumList(sublist);
                }
                else if (VarTypeMoniker != null)
                {
                    XmlDocument doc = new XmlDocument();
                    // The var-type text request must return well-formed XML; LoadXml throws on
                    // anything else.
                    doc.LoadXml(_fieldmgr.GetData(AspenTech.AspenHysys.Infrastructure.ViewableReqType.VIEWABLEREQ_TYPE_VARTYPETEXT, VarTypeMoniker));

                    XmlNode node = doc.SelectSingleNode("value/text");
                    if (node != null && !string.IsNullOrEmpty(node.InnerText))
                    {
                        string hysys_data = _fieldmgr.GetData(AspenTech.AspenHysys.Infrastructure.ViewableReqType.VIEWABLEREQ_TYPE_VARTYPEPREFS, node.InnerText);

                        // The same XmlDocument is reloaded with the preferences reply, replacing
                        // the var-type text it held.
                        doc.LoadXml(hysys_data);
                        FillEnumList(doc.DocumentElement);

                        if (enumlist != null && enumlist.Count > 0)
                        {
                            XmlNode rawValUnit = data.SelectSingleNode("value/Unit");
                            // The value's own unit is kept only if it is in the list; e.g. units
                            // [C, F, K] with value/Unit 'F' give 'F', while 'R' or a blank unit
                            // gives 'C'.
                            if (rawValUnit != null && !string.IsNullOrWhiteSpace(rawValUnit.InnerText) && enumlist.Contains(rawValUnit.InnerText))
                            {
                                _unitFromVarType = rawValUnit.InnerText;
                            }
                            else
                            {
                                _unitFromVarType = (string)enumlist[0];
                            }
                        }
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// The Clear here matters because FillEnumList returns before clearing when root has no
        /// UnitList; this way the list ends up empty in that case too.
        /// </summary>
        public override void UpdateEnumList(XmlNode root)
        {
            enumlist.Clear();

            FillEnumList(root);
        }

        /// <summary>
        /// TryParse sets o to 0 when parsing fails, so text such as 'abc' comes back as "0", while
        /// parseable text such as '12.5' is returned exactly as given, not reformatted.
        /// </summary>
        public override string Validate(string data)
        {
            double o;

            if (!double.TryParse(data, out o))
            {
                return o.ToString();
            }
            else
            {
                return data;
            }
        }

        /// <summary>
        /// Takes root itself when it is a UnitList, otherwise the UnitList child of root's leaf
        /// value node, and returns without touching enumlist or the popup when none is found. A
        /// fresh popup carrying the UCT attribute is then created, and both it and enumlist are
        /// refilled with the distinct Unit texts.
        /// </summary>
        protected virtual void FillEnumList(XmlNode root)
        {
            XmlNode unitlist;

            if (root.Name == "UnitList")
            {
                unitlist = root;
            }
            else
            {
                root = LocateLeafValueNode(root);
                unitlist = root.SelectSingleNode("UnitList");
            }
            if (unitlist == null)
            {
                return;
            }

            string uct = null;
            if (unitlist.Attributes["UCT"] != null)
            {
                uct = unitlist.Attributes["UCT"].Value;
            }

            // The popup is built over enumlist before that list is cleared and refilled, and then
            // also receives each unit through Add below.
            _popup = new PopupComboBox(enumlist, this);
            _popup.UCT = uct;

            enumlist.Clear();

            XmlNodeList sublist = unitlist.SelectNodes("Unit");
            int c;

            foreach (XmlNode sub in sublist)
            {
                // Duplicates are dropped by exact string match, e.g. Unit texts C, F, C yield [C,
                // F].
                if (!enumlist.Contains(sub.InnerText))
                {
                    enumlist.Add(sub.InnerText);
                }
            }

            _popup.Clear();
            c = enumlist.Count;
            for (int i = 0; i < c; i++)
            {
                _popup.Add((string)enumlist[i]);
            }
        }

        /// <summary>
        /// With doit false nothing is put on the clipboard and CPCB_NoError is returned. Otherwise
        /// the unit comes from the cell's 'unit' attribute, the moniker is prefixed as in
        /// GetHysysData, and the clipboard helper supplies the variable type, internal value and
        /// display value; on success a number and its display text are added at (x, y) and the base
        /// copy runs with a null var-type moniker.
        /// </summary>
        public override AspenTech.AspenHysys.Infrastructure.CPCBRetVal DataCopy(XmlNode cell, int x, int y, string targetMoniker, string varTypeMoniker, bool doit)
        {
            AspenTech.AspenHysys.Infrastructure.CPCBRetVal retVal = AspenTech.AspenHysys.Infrastructure.CPCBRetVal.CPCB_NoError;

            if (doit)
            {
                double readvalue = 0.0;
                double displayvalue = 0.0;
                int currentvartype = 0;
                string units = null;
                if (cell != null)
                {
                    System.Xml.XmlNode unitnode = cell.Attributes.GetNamedItem("unit");
                    if (unitnode != null && !String.IsNullOrEmpty(unitnode.Value))
                    {
                        units = unitnode.Value;
                    }
                }

                // Unlike the read and write paths, prefixing here works on the caller's
                // targetMoniker, so that argument must be non-empty and a field manager must
                // exist.
                if (TargetWidget != null && _fieldmgr != null && !String.IsNullOrEmpty(targetMoniker))
                {
                    OdfWidget outerwidget = _fieldmgr.FindNearestWidget(TargetWidget, this.ID);
                    if (outerwidget != null)
                    {
                        string useMoniker = outerwidget.ReferencedMoniker;

                        if (useMoniker != null)
                        {
                            if (!targetMoniker.StartsWith(":"))
                            {
                                if (targetMoniker.Contains(':'))
                                {
                                    //The moniker in the inner widget contain variable name, meaning we found the variable name of the material object
                                    useMoniker += "/";
                                }
                                else
                                {
                                    useMoniker += ":";
                                }
                            }
                            targetMoniker = useMoniker + targetMoniker;
                        }
                    }
                }

                if (AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.FindVarTypeValueDisplayValue(GetViewableHandle(), targetMoniker, varTypeMoniker, units,
                    ref currentvartype, ref readvalue, ref displayvalue))
                {
                    string displaydataval = null;
                    if (currentvartype == (int)AspenTech.AspenHysys.Infrastructure.ViewableVarType.VIEWABLEVARTYPE_UNIT && string.IsNullOrEmpty(units))
                    {
                        //without units, keep original text value, including any special char
                        displaydataval = cell.InnerText;
                    }
                    else
                    {
                        //if the value is unset, copy the current field value
                        if (readvalue == -32767.0 || readvalue == -32768.0)
                        {
                            // Cell text that begins with a newline skips this branch and falls
                            // through to copying readvalue with its var type. Otherwise a number
                            // is added with the fixed paste code: the cell text parsed as a double
                            // when possible, e.g. '12.5' gives 12.5, else readvalue; the cell text
                            // itself is added as the display text.
                            if (!cell.InnerText.StartsWith(System.Environment.NewLine))
                            {
                                double tempvalue = readvalue;
                                if (double.TryParse(cell.InnerText, out tempvalue))
                                {
                                    //CPOB_PasteAlways is 65
                                    AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddNumber(tempvalue, 65.ToString(), units, x, y);
                                }
                                else
                                {
                                    AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddNumber(readvalue, 65.ToString(), units, x, y);
                                }
                                displaydataval = cell.InnerText;
                                AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddText(displaydataval, x, y);
                                return base.DataCopy(cell, x, y, targetMoniker, null, doit);
                            }
                        }

                        // ShowCellUnits must be exactly the string "True" for the unit to be
                        // appended, e.g. a display value of 25 with unit 'C' gives '25 C'.
                        AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddNumber(readvalue, currentvartype.ToString(), units, x, y);
                        //here we don't care about the port from/to vartype, we just have a pair of val and unit, the destination will do the job
                        displaydataval = displayvalue.ToString();
                        if (ShowCellUnits == "True" && !string.IsNullOrEmpty(units))
                        {
                            displaydataval = displaydataval + " " + units;
                        }

                    }
                    AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddText(displaydataval, x, y);
                    return base.DataCopy(cell, x, y, targetMoniker, null, doit);
                }
                else
                {
                    //In UQ, some of the fields are calculated results, system doesn't recorgnize them,
                    //So still need to copy the raw data regardless of what I did above
                    if (cell.InnerText != null)
                    {
                        AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddText(cell.InnerText, x, y);
                    }
                }
            }
            // retVal is assigned only once, so every path that does not return through the base
            // copy reports CPCB_NoError.
            return retVal;
        }

        /// <summary>
        /// A non-null ViewOnly, whatever its value, returns CPCB_ReadOnly without changing data.
        /// With doit false, or when the target's var type cannot be found, the result stays
        /// CPCB_WrongBase. Otherwise a clipboard number matching the var type is tried first, then
        /// one matching the display base, and the result of the last lookup is returned.
        /// </summary>
        public override AspenTech.AspenHysys.Infrastructure.CPCBRetVal DataPaste(XmlNode cell, int x, int y, string targetMoniker, bool doit)
        {
            AspenTech.AspenHysys.Infrastructure.CPCBRetVal retVal = AspenTech.AspenHysys.Infrastructure.CPCBRetVal.CPCB_WrongBase;

            if (ViewOnly != null)
            {
                retVal = AspenTech.AspenHysys.Infrastructure.CPCBRetVal.CPCB_ReadOnly;
            }
            else if (doit)
            {
                double readval = double.NaN;
                string UnitsFromClipboard = null;
                double displayVal = 0.0;
                int currentvartype = 0;

                if (AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.FindVarTypeAndValue(GetViewableHandle(), targetMoniker, ref currentvartype, ref displayVal))
                {
                    //first look for a number with a currentvartype
                    string vartype = currentvartype.ToString();
                    retVal = AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBFindNumber(ref readval, vartype, x, y);
                    if (retVal == AspenTech.AspenHysys.Infrastructure.CPCBRetVal.CPCB_NoError)
                    {
                        AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.ConvertToDisplayValue(currentvartype, ref readval);
                        // G30 keeps all significant digits, and replacing ',' with '.' gives a
                        // period decimal separator in cultures that write a comma, e.g. 1,5 is
                        // sent as '1.5'.
                        _fieldmgr.SetData(DataType, targetMoniker, readval.ToString("G30").Replace(',', '.'), null, null, null);
                    }
                    else
                    {
                        //then look for a number with a matching displayBase
                        retVal = AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBFindDisplayNumber(ref readval, Unitless, ref UnitsFromClipboard, x, y);
                        if (retVal == AspenTech.AspenHysys.Infrastructure.CPCBRetVal.CPCB_NoError)
                        {
                            // A non-null DisableVariableBoundChecking sends the value through the
                            // setter without bound checks and passes that setting along with it.
                            if (DisableVariableBoundChecking != null)
                            {
                                //this can't be minus infinity or infinity because there's no place to temporarily turn off protection
                                // **AND ** this can't be an INT for the same reason
                                _fieldmgr.SetDataWithoutBoundCheck(DataType, targetMoniker, readval.ToString("G30").Replace(',', '.'), this.DisableVariableBoundChecking, null, null, null, null);
                            }
                            else
                            {
                                // Order matters here: 'Boolean.1001' is set to 1 before the value
                                // is written and set back to 0 right after it.
                                _fieldmgr.SetData(DataType, "Boolean.1001", "1", null, null, null);
                                _fieldmgr.SetData(DataType, targetMoniker, readval.ToString("G30").Replace(',', '.'), null, null, null);
                                _fieldmgr.SetData(DataType, "Boolean.1001", "0", null, null, null);
                            }
                        }
                    }
                }
            }
            return retVal;
        }
    }
}
