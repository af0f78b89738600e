using System.Xml;
using System.Windows.Controls;

namespace Odf2Xaml
{
    public class TextMatrixInfo : MatrixInfo
    {
        public override AspenTech.AspenHysys.Infrastructure.ViewableReqType DataType
        {
            get
            {
                // DataType and IsControlAllowedDrag both depend on BGColourMoniker and must stay
                // in step.
                if (string.IsNullOrEmpty(BGColourMoniker))
                {
                    return AspenTech.AspenHysys.Infrastructure.ViewableReqType.VIEWTYPE_TEXT;
                }
                else  
                {
                    return AspenTech.AspenHysys.Infrastructure.ViewableReqType.VIEWTYPE_BOTH_CELL;
                }
            }
        }
        public string BrowseButtonMessage { get; set; }
        public string BrowseButtonIcon { get; set; }

        /// <summary>
        /// Flag if the widget can be dragged from the GUI.
        /// When a BG moniker is specified, we cannot do DataCopy successfully,
        /// we have to change the ViewableReqType to datacopyhelper later.
        /// So don't allow it now.
        /// </summary>
        public override bool IsControlAllowedDrag
        {
            get
            {
                if (!string.IsNullOrEmpty(this.BGColourMoniker))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Should copy the text in the cell to the clipboard
        /// <param name="cell">Contains a reference to the matrix XML structure from the GUI</param>
        /// <param name="x">Column</param>
        /// <param name="y">Row</param>
        /// <param name="targetMoniker">The target moniker</param>
        /// <param name="doit">True to actually do the copy, false to see if it's allowed</param>
        /// </summary>
        public override AspenTech.AspenHysys.Infrastructure.CPCBRetVal DataCopy(XmlNode cell, int x, int y, string targetMoniker,string varTypeMoniker, bool doit)
        {
            if (doit)
            {
                // The clipboard is only written when doit is true. The base result is returned in
                // both cases, and varTypeMoniker is always passed on as null.
                AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBAddText(cell.InnerText, x, y);
            }
            return base.DataCopy(cell, x, y, targetMoniker, null, doit);
        }

        /// <summary>
        /// Pastes into a matrix cell text from the clipboard
        /// <param name="cell">Contains a reference to the matrix XML structure from the GUI</param>
        /// <param name="x">Column</param>
        /// <param name="y">Row</param>
        /// <param name="targetMoniker">The target moniker</param>
        /// <param name="doit">True to actually do the paste, false to see if it's allowed</param>
        /// </summary>
        public override AspenTech.AspenHysys.Infrastructure.CPCBRetVal DataPaste(XmlNode cell, int x, int y, string targetMoniker, bool doit)
        {
            // Both branches below overwrite this value, so it is never returned as is.
            AspenTech.AspenHysys.Infrastructure.CPCBRetVal status = AspenTech.AspenHysys.Infrastructure.CPCBRetVal.CPCB_NULL_CLIP;
            
            // Exact, case-sensitive match on "True"; any other value allows pasting.
            if (this.ViewOnly == "True")
            {
                status = AspenTech.AspenHysys.Infrastructure.CPCBRetVal.CPCB_NOT_ALLOWED;
            }
            else
            {
                string text = null;
                // The lookup also runs when doit is false, so the caller can test whether a paste
                // is possible. Data is written only when the status is OK and doit is true, using
                // the current DataType.
                status = AspenHysysUnmanagedWrapper.CHysysClipboardMgrHelper.CBFindText(ref text, x, y);
                if (status == AspenTech.AspenHysys.Infrastructure.CPCBRetVal.CPCB_OK && doit)
                {
                    _fieldmgr.SetData(this.DataType, targetMoniker, text);
                }
            }

            return status;
        }
    }
}
