/*
 * Serves matrix cells that hold units: it reads the cells' data, renders each cell's text, and
 * fills a drop-down with the unit choices for one cell. GetData fetches the moniker's string form
 * when no VarTypeMoniker is set and returns the base class's document. That document is patched
 * with those strings only in the enum-value data type. GetPopup builds a per-cell moniker and
 * hands the fetched unit list to FillEnumList, which refills the popup. UpdateData switches back
 * to string data before passing a selection to the matrix.
 */
using AspenTech.AspenHysys.Infrastructure;
using System;
using System.Xml;

namespace Odf2Xaml
{
    public class UnitMatrixInfo : EnumMatrixInfo
    {
        /// <summary>
        /// Holds the UCT attribute of the last unit list filled, or empty.
        /// </summary>
        private string _uct;

        /// <summary>
        /// Holds the raw text of the cell whose popup was opened last.
        /// </summary>
        string _curunit = null;
        ViewableReqType _datatype = ViewableReqType.OBR_String;

        public UnitMatrixInfo()
        {
            _ontheflymode = true;
        }

        public override ViewableReqType DataType
        {
            get { return _datatype; }
        }

        public override XmlDocument GetData()
        {
            XmlDocument doc = new XmlDocument();
            XmlNodeList nodeList = null;
            XmlNodeList nodeList2 = null;
            if (VarTypeMoniker == null)
            {
                string data = _fieldmgr.GetData(ViewableReqType.OBR_String, Moniker, null, null, null, null, null, null);
                if (data != null)
                    doc.LoadXml(data);
                XmlNode root = doc.SelectSingleNode("value/array/value");
                if (root == null)
                    root = doc.SelectSingleNode("value");

                nodeList = doc.SelectNodes("value/array/value");
                if (nodeList == null)
                    nodeList = doc.SelectNodes("value");

                if (root != null)
                {
                    _ = root.FirstChild.InnerText;
                }
                this._datatype = ViewableReqType.OBR_String;
            }

            XmlDocument doc1 = base.GetData();

            // The strings are paired with the base document's nodes by position: the i-th
            // non-empty string replaces the text of the i-th node's Unit child.
            if (this._datatype == ViewableReqType.OBR_EnumValue && doc != null)
            {
                nodeList2 = doc1.SelectNodes("value/array/value");
                if (nodeList2 == null)
                    nodeList2 = doc1.SelectNodes("value");

                if (nodeList != null && nodeList2 != null)
                {
                    for (int i = 0; i < nodeList.Count; i++)
                    {
                        string val = "";
                        XmlNode node = nodeList[i];
                        if (node != null)
                        {
                            val = node.FirstChild.InnerText;
                        }
                        if (!string.IsNullOrEmpty(val))
                        {
                            XmlNode unitNode = nodeList2[i].SelectSingleNode("Unit");
                            if(unitNode!= null)
                                unitNode.InnerText = val;
                        }
                    }
                }
            }

            return doc1;
        }
        public override string GetCellText(XmlNode node)
        {
            if (!IsReady(node))
                return string.Empty;

            string val = "";
            // In enum-value mode the text comes from the Unit child. Otherwise it comes from the
            // first child, or from that child's first child when it is an array; for example, an
            // array whose first entry holds kPa yields kPa.
            if (_datatype == ViewableReqType.OBR_EnumValue)
            {
                XmlNode n = node.SelectSingleNode("Unit");
                if (n != null)
                {
                    val = n.InnerText;
                }
            }
            else
            {
                if (node.FirstChild.Name == "array")
                    val = node.FirstChild.FirstChild.InnerText;
                else
                    val = node.FirstChild.InnerText;
            }
            return val;
        }

        public override PopupComboBox GetPopup(XmlNode cellnode)
        {
            _curunit = cellnode.InnerText;
            // The address is space-separated, and its second token is the index that replaces "[]"
            // in the moniker; for example, "0 2" fetches the unit list at index 2.
            String addr = cellnode.Attributes["a"].Value;
            String[] parts = addr.Split(' ');
            int i = 0;
            if (int.TryParse(parts[1], out i))
            {
                string uctmoniker = Moniker.Replace("[]", i.ToString());
                string data = _fieldmgr.GetData(ViewableReqType.OBR_Array, uctmoniker, null, null, null, null, null, null);
                if (!string.IsNullOrEmpty(data))
                {
                    XmlDocument unit = new XmlDocument();
                    unit.LoadXml(data);
                    FillEnumList(unit.DocumentElement);
                }
            }
            // If the index does not parse or no data comes back, the popup keeps its previous
            // entries.
            return _popup;
        }

        protected override void FillEnumList(XmlNode node)
        {
            _uct = "";

            node = LocateLeafValueNode(node);
            
            XmlNode uctnode = node.SelectSingleNode("UnitList/@UCT");
            if (uctnode != null)
                _uct = uctnode.InnerText;

            XmlNodeList nodeList = node.SelectNodes("UnitList/Unit");
            // Both lists are rebuilt together, holding the same distinct texts in document order.
            enumlist.Clear();
            notSortedlist.Clear();
            int max =0;
            foreach (XmlNode child in nodeList)
            {
                // we need to remove multple entries with the same value, otherwise the combobox selectedItem did not work properly.
                // The same problem occurs if there are two empty value string
                if (!enumlist.Contains(child.InnerText))
                {
                    enumlist.Add(child.InnerText);
                    notSortedlist.Add(child.InnerText);
                }
            }

            _popup.Clear();
            max = enumlist.Count;
            for (int i = 0; i < max; i++)
            {
                string str = (string)enumlist[i];
                _popup.Add(str);
            }
        }

        public void UpdateData(string address, string selection)
        {
            // This is reset first, so cells are read as plain strings after a selection changes.
            _datatype = ViewableReqType.OBR_String;
            this.Matrix.CellDataChanged(address, selection);

        }

        public override bool IsControlAllowedDrag
        {
            get { return true; }
        }
    }
}
