/*
 * Handles grid fields that store option keys but show the matching option texts.
 * GenerateOptionListFrom reads an options XML into a key-to-text dictionary. Cell creation uses
 * that dictionary to fill a combo, and saving uses it in reverse to turn a chosen text back into
 * its key. A lazily cached copy of the field's own options backs IsFixedEnum and IsAddedRecord,
 * which detect a two-option "Added ?" column. Copy puts the cell text on the clipboard, and paste
 * reads a number and writes it to the target moniker.
 */
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.Engineering.GridControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Windows;
using AspenHysysUnmanagedWrapper;

namespace Odf2Xaml.Matrix2
{
    /// <summary>
    /// Encapsulates data field that contains enumeration values.
    /// </summary>
    public class MatrixWidgetEnumField : MatrixWidgetField
    {
        /// <summary>
        /// Backing cache for KeyValueOptionsDict; it stays null until an options list has been
        /// loaded.
        /// </summary>
        private Dictionary<string, string> _keyValueOptionsDict;
        
        public override ViewableReqType DataType
        {
            get { return ViewableReqType.Enum; }
        }

        /// <summary>
        /// True only when the field's options have exactly two entries and its label equals "Added
        /// ?", ignoring case. The label comes from the description XML of LabelMoniker when that
        /// gives non-empty text, and from Label otherwise. A non-empty description label therefore
        /// wins even when Label differs.
        /// </summary>
        public bool IsFixedEnum
        {
            get
            {
                string label = null;
                if (!string.IsNullOrEmpty(LabelMoniker))
                {
                    string labelData = this._fieldmgr.GetData(ViewableReqType.Description, LabelMoniker);
                    if (labelData != null)
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(labelData);
                        if (doc != null)
                        {
                            label = doc.SelectSingleNode("value/text").InnerText;
                        }
                    }
                }

                if (!String.IsNullOrEmpty(label))
                    return (KeyValueOptionsDict != null && KeyValueOptionsDict.Count == 2 &&
                            string.Equals(label, "Added ?", StringComparison.InvariantCultureIgnoreCase));
                return (KeyValueOptionsDict != null && KeyValueOptionsDict.Count == 2 &&
                        string.Equals(this.Label, "Added ?", StringComparison.InvariantCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Loaded once from the field manager and then reused, so later changes to the option list
        /// are not seen. With no field manager or an empty list, the cache stays null and the load
        /// is tried again on the next access.
        /// </summary>
        protected Dictionary<string, string> KeyValueOptionsDict
        {
            get
            {
                if (_keyValueOptionsDict == null && this._fieldmgr != null)
                {
                    string optionsListString = this._fieldmgr.GetOptListByMoniker(this.Moniker, null, this.DataType);
                    if (!string.IsNullOrEmpty(optionsListString))
                    {
                        _keyValueOptionsDict = GenerateOptionListFrom(XDocument.Parse(optionsListString).Root);
                    }
                }
                return _keyValueOptionsDict;
            }
        }

        /// <summary>
        /// Reads the enum key stored for the record at recordIndex and returns true when that key's
        /// option text is "Added", ignoring case. For options {"0": "No", "1": "Added"}, a stored
        /// "1" gives true and "0" gives false. An unknown key, empty data or a non-fixed enum gives
        /// false.
        /// </summary>
        public bool IsAddedRecord(int recordIndex)
        {
            bool isAddedRecord = false;
            if (IsFixedEnum)
            {
                string moniker = this.Moniker.FillMoniker(recordIndex);
                string enumData = this._fieldmgr.GetData(DataType, moniker);
                if (!string.IsNullOrEmpty(enumData))
                {
                    XElement valueElement = XDocument.Parse(enumData).Root.Element("enum");
                    if (valueElement != null)
                    {
                        string value = valueElement.Value;
                        if (!string.IsNullOrEmpty(value) &&
                            KeyValueOptionsDict != null && KeyValueOptionsDict.ContainsKey(value))
                        {
                            return string.Equals(KeyValueOptionsDict[value], "Added", StringComparison.CurrentCultureIgnoreCase);
                        }
                    }
                }
            }
            return isAddedRecord;
        }

        protected override IDataCell CreateDataCellInternal(XDocument xdoc, MatrixDataRow row, MatrixDataColumn colulmn)
        {
            XElement valueElement = xdoc.Root.Element("enum");
            if (valueElement != null)
            {
                string optionsXml = null;
                // If fetching the options list throws, the error is swallowed and the cell falls
                // back to the base field's handling.
                try
                {
                    optionsXml = new DataCellInfo(row, colulmn).GetOptionsListXml();
                }
                catch (Exception)
                {
                    //can't get from HYSYS
                }

                if (!string.IsNullOrEmpty(optionsXml))
                {
                    Dictionary<string, string> options = GenerateOptionListFrom(XDocument.Parse(optionsXml).Root);
                    // The combo keeps the parsed option order unless Sort is exactly "Ascending"
                    // or "Descending".
                    List<string> optionsText = options.Values.ToList<string>();
                    if (this.Sort == "Ascending")
                        optionsText.Sort();
                    if (this.Sort == "Descending")
                        optionsText = optionsText.OrderByDescending(x => x).ToList<string>();

                    if (options != null)
                    {
                        string keyAsString = valueElement.Value;
                        string enumText = null;
                        // A stored key with no matching option leaves the shown text null, while
                        // the combo still offers every option.
                        if (options.ContainsKey(keyAsString))
                        {
                            enumText = options[keyAsString];
                        }
                        return DataRow.CreateDataCell(enumText, false,
                            optionsText);
                    }
                }
            }
            return base.CreateDataCellInternal(xdoc, row, colulmn);
        }

        /// <summary>
        /// Finds the first key whose option text equals the chosen text exactly, case-sensitive,
        /// and saves that key. Non-string data, or text with no match, goes to the base conversion.
        /// </summary>
        public override string ConvertDataAsSaveString(IDataCell dc, object data)
        {
            string valueName = data as string;
            if (valueName != null)
            {
                string optionsXml = dc.GetOptionsListXml();
                if (!string.IsNullOrEmpty(optionsXml))
                {
                    Dictionary<string, string> options = GenerateOptionListFrom(XDocument.Parse(optionsXml).Root);
                    if (options != null)
                    {
                        foreach (string key in options.Keys)
                        {
                            if (string.Equals(options[key], valueName))
                            {
                                return key;
                            }
                        }
                    }
                }
            }
            return base.ConvertDataAsSaveString(dc, data);
        }

        /// <summary>
        /// A null element gives an empty map. Elements with a missing or empty value attribute are
        /// skipped. A key that appears twice makes Dictionary.Add throw.
        /// </summary>
        static Dictionary<string, string> GenerateOptionListFrom(XElement xml)
        {
            Dictionary<string, string> options = new Dictionary<string,string>();
            if (xml != null)
            {
                foreach (XElement choice in xml.Elements())
                {
                    // An "Empty" element, matched in any case, is kept even without a value
                    // attribute, under the default empty number key.
                    if (string.Equals(choice.Name.LocalName, "Empty", StringComparison.InvariantCultureIgnoreCase))
                    {
                        //Default "Empty" value of "-32767".
                        //Only use value if explicitly specified.
                        string key = MatrixWidget.DefaultEmptyNumberText;
                        XAttribute valueAttribute = choice.Attribute("value");
                        if (valueAttribute != null)
                        {
                            key = valueAttribute.Value;
                        }
                        if (!string.IsNullOrEmpty(key))
                        {
                            options.Add(key, choice.Value);
                        }
                        continue;
                    }
                    XAttribute attribute = choice.Attribute("value");
                    if (attribute != null)
                    {
                        string key = attribute.Value;
                        string value = choice.Value; //Value is the enum text.
                        if (!string.IsNullOrEmpty(key))
                        {
                            options.Add(key, value);
                        }
                    }
                }
            }
            return options;
        }

        /// <summary>
        /// With doit false this returns E_OK at once and skips the base call.
        /// </summary>
        internal override CPCBRetVal DoDataCopy(MatrixWidget ownerWidget, IDataCell data, int x, int y, 
                                                string targetMoniker, string varTypeMoniker, bool doit)
        {
            if(!doit) return CPCBRetVal.E_OK;

            string tmpString = data.ValueAsString;
            CHysysClipboardMgrHelper.CBAddText(tmpString, x, y);
            return base.DoDataCopy(ownerWidget, data, x, y, targetMoniker, varTypeMoniker, doit);
        }

        /// <summary>
        /// A ViewOnly value of exactly "True" blocks the paste. The clipboard is read as a number
        /// and written as its text, not mapped through the option list. With doit false, nothing is
        /// written and only the clipboard result is returned.
        /// </summary>
        internal override CPCBRetVal DoDataPaste(MatrixWidget ownerWidget, IDataCell data, int x, int y,
                                                string targetMoniker, bool doit)
        {
            if (this.ViewOnly == "True")
            {
                return CPCBRetVal.E_READONLY;
            }

            double copiedValue = 0.0;
            CPCBRetVal cbVal;

            cbVal = CHysysClipboardMgrHelper.CBFindNumber(ref copiedValue, Unitless, x, y);

            if (cbVal == CPCBRetVal.E_OK && doit)
            {
                ownerWidget.FieldManager.SetData(this.DataType, targetMoniker, copiedValue.ToString());
            }

            return cbVal;
        }

        public override bool IsControlAllowedDrag
        {
            get
            {
                return true;
            }
        }
    }


}
