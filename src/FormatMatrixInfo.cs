/*
 * A matrix column for display formats: cell text that starts with "%" is shown as readable text
 * through PFormatUtils. EditFormat lets the user pick a format, falling back to a default moniker
 * when the pick is empty, and writes the result back only if it changed. Copy puts the cell text
 * on the HYSYS clipboard. Paste is refused while ViewOnly is "True", which the constructor sets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Xml;
using System.Windows.Media;
using AspenHysysUnmanagedWrapper;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    public class FormatMatrixInfo : MatrixInfo
    {
        public string DefaultFormatMoniker { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormatMatrixInfo"/> class.
        /// </summary>
        public FormatMatrixInfo()
        {
            // As a result, DataPaste reports hidden unless ViewOnly is changed after construction.
            ViewOnly = "True";
        }

        public override string GetCellText(XmlNode node)
        {
            string text = base.GetCellText(node).Trim();
            // Only text that starts with "%" is converted; other text is returned trimmed.
            if (string.IsNullOrEmpty(text) == false && text.Substring(0, 1) == "%")
            {
                return PFormatUtils.GetDisplayText(text);
            }
            return text;
        }

        public void EditFormat(XmlNode node)
        {
            // A cell without a format attribute cannot be edited.
            if (node.Attributes["format"] == null)
            {
                return;
            }

            string format = node.Attributes["format"].Value;
            string userpformat = PFormatUtils.GetUserPFormat(format);
            // The "a" attribute is split on spaces, and its third and second items are used as the
            // two index values for FillIndex.
            string[] subids = node.Attributes["a"].Value.Split(' ');

            // If the pformat is empty and default moniter is not empty
            // Then use the default moniter as the pformat moniter
            if (string.IsNullOrEmpty(userpformat) && string.IsNullOrEmpty(DefaultFormatMoniker) == false)
            {
                // The default moniker is filled with this cell's indexes, so each cell reads its
                // own default.
                string pformatMon = this.Matrix.FillIndex(this.DefaultFormatMoniker, subids[2], subids[1]);
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(_fieldmgr.GetData(ViewableReqType.String, pformatMon, null, null, null, null, null, null));
                    // If the reply cannot be parsed as XML, the format is left empty instead of
                    // failing.
                    userpformat = doc.SelectSingleNode("value/text").InnerText;
                }
                catch (XmlException) // The default moniker is not readable by viewable
                {
                    userpformat = string.Empty;
                }
            }

            // An unchanged format is not written back, which avoids a needless SetData.
            if (userpformat != format)
            {
                string moniker = this.Matrix.FillIndex(this.Moniker, subids[2], subids[1]);
                _fieldmgr.SetData(ViewableReqType.String, moniker, userpformat, null, null, null, null);
            }
        }

        public override CPCBRetVal DataCopy(XmlNode cell, int x, int y, string targetMoniker, string varTypeMoniker, bool doit)
        {
            CPCBRetVal retVal = CPCBRetVal.CPCBEOK;
            // Copy always reports OK; the text is only placed on the clipboard when doit is true.
            if (doit)
            {
                CHysysClipboardMgrHelper.CBAddText(cell.InnerText, x, y);
            }
            return retVal;
        }

        public override CPCBRetVal DataPaste(XmlNode cell, int x, int y, string targetMoniker, bool doit)
        {
            CPCBRetVal retVal = CPCBRetVal.CPCBEFAILED;
            if (ViewOnly == "True")
            {
                retVal = CPCBRetVal.CPCBEHIDDEN;
            }
            else
            {
                string pasteData = null;
                retVal = CHysysClipboardMgrHelper.CBFindText(ref pasteData, x, y);

                // Without doit, a successful lookup only reports that a paste is possible.
                if (retVal == CPCBRetVal.CPCBEOK && doit)
                {
                    _fieldmgr.SetData(this.DataType, targetMoniker, pasteData, null, null, null, null);
                }
            }
            return retVal;
        }
    }
}
