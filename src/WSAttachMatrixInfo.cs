/*
 * Matrix info for worksheet attachment cells: it reports cell-name data, offers no popup, and
 * writes a cell's new name through its moniker.
 */
using System;
using System.Xml;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml
{
    public class WSAttachMatrixInfo : AttachMatrixInfo
    {
        public override ViewableReqType DataType
        {
            get { return ViewableReqType.OBR_CellName; }
        }

  	    public override PopupComboBox GetPopup(XmlNode cellnode)
  	    {
            return null;
	    }
        public override PopupComboBox GetPopup()
	    {
            return null;
	    }
        public void UpdateCell(string address, String data)
        {
            // The cell address fills the "[]" placeholder, and the value is written to :Name under
            // that root.
            String fullmoniker = Moniker.Replace("[]", address );
            //system base address already replaced...
            _fieldmgr.SetDataWithRoot(fullmoniker, ViewableReqType.OBR_String, ":Name", data, null, null, null, null);
        }
    }
}
