/*
 * Copies and pastes format field cells as plain text through the clipboard helper. A paste writes
 * the found text unchanged to the target moniker through the owner widget's field manager.
 */
using AspenHysysUnmanagedWrapper;
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.Engineering.GridControls;

namespace Odf2Xaml.Matrix2
{
    public class MatrixWidgetFormatField : MatrixWidgetField
    {
        public string DefaultFormatMoniker { get; set; }

        /// <summary>
        /// Unlike the enum field, this calls base.DoDataCopy even when doit is false, and adds text
        /// to the clipboard only when doit is true.
        /// </summary>
        internal override CPCBRetVal DoDataCopy(MatrixWidget ownerWidget, IDataCell data, int x, int y,
                                       string targetMoniker, string varTypeMoniker, bool doit)
        {
            if (doit)
            {
                string tmpString = data.ValueAsString;
                CHysysClipboardMgrHelper.CBAddText(tmpString, x, y);
            }
            return base.DoDataCopy(ownerWidget, data, x, y, targetMoniker, varTypeMoniker, doit);
        }

        internal override CPCBRetVal DoDataPaste(MatrixWidget ownerWidget, IDataCell data, int x, int y,
                                        string targetMoniker, bool doit)
        {
            // E_NA is always replaced. Read-only fields give E_READONLY, and other fields give the
            // clipboard search result, which is returned whether or not doit allowed the write.
            CPCBRetVal cbVal = CPCBRetVal.E_NA;

            if (this.ViewOnly == "True")
            {
                cbVal = CPCBRetVal.E_READONLY;
            }
            else
            {
                string copiedValue = null;
                cbVal = CHysysClipboardMgrHelper.CBFindText(ref copiedValue, x, y);

                if (cbVal == CPCBRetVal.E_OK && doit)
                {
                    ownerWidget.FieldManager.SetData(this.DataType, targetMoniker, copiedValue);
                }
            }

            return cbVal;
        }
    }
}
