using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Odf2Xaml
{
    /// <summary>
    /// MatrixInfo of a spreadsheet: cells hold values with units or texts; the units of a value cell
    /// are chosen in a popup; a multiple delete sends its emptied cells together at the end.
    /// </summary>
    public class SpreadSheetMatrixInfo : MatrixInfo
    {
        private bool _multicelldelete;
        private readonly List<string> _monikersToRemove = new List<string>();

        public SpreadSheetMatrixInfo()
        {
            ShowCellUnits = "True";
        }

        /// <summary>
        /// Looks up the column first, then the row (XPath is 1-based); if that fails, a flat list
        /// is indexed by row alone. Unparsable indexes count as 0.
        /// </summary>
        private XmlNode GetValueNode(string row, string col)
        {
            if (_loadeddata == null)
                return null;
            int r, c;
            int.TryParse(row, out r);
            int.TryParse(col, out c);
            XmlNode node = _loadeddata.SelectSingleNode("value/array/value[" + (c + 1) + "]/array/value[" + (r + 1) + "]");
            if (node == null)
                node = _loadeddata.SelectSingleNode("value/array/value[" + (r + 1) + "]");
            return node;
        }

        /// <summary>
        /// True when the cell at the address ("info row col") holds a number.
        /// </summary>
        public bool IsValueCell(string address)
        {
            // The address must have at least three space-separated parts; the first is ignored.
            string[] parts = address.Split(' ');
            XmlNode node = GetValueNode(parts[1], parts[2]);
            if (node == null || node.FirstChild == null)
                return false;
            double value;
            return double.TryParse(node.FirstChild.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Sends the text of a cell to the spreadsheet; empty texts of a multiple delete wait for its end.
        /// </summary>
        public void UpdateCell(string row, string col, string text)
        {
            string moniker = Matrix.FillIndex(Moniker, col, row);
            // During a multiple delete, cleared cells are queued and sent together when
            // MultipleDelete(false) ends it; non-empty texts still go out at once.
            if (_multicelldelete && string.IsNullOrEmpty(text))
            {
                _monikersToRemove.Add(moniker);
                return;
            }
            UpdateData(col, row, text);
            _fieldmgr.SetData(DataType, moniker, text, null, null, Matrix.SendUnit(this));
        }

        public void MultipleDelete(bool bStart)
        {
            if (bStart)
            {
                _multicelldelete = true;
                // Starting a delete drops any queue left from an earlier one.
                _monikersToRemove.Clear();
            }
            else
            {
                _multicelldelete = false;
                foreach (string moniker in _monikersToRemove)
                    _fieldmgr.SetData(DataType, moniker, string.Empty, null, null, Units);
                _monikersToRemove.Clear();
            }
        }

        /// <summary>
        /// The unit choices of a value cell (its UnitList), or null for a cell without units.
        /// </summary>
        public PopupComboBox GetUnitPopup(XmlNode cellnode, ref string unit)
        {
            // The "a" attribute holds the cell address in the same "x row col" form that
            // IsValueCell uses.
            if (cellnode.Attributes["a"] == null)
                return null;
            string[] parts = cellnode.Attributes["a"].Value.Split(' ');
            XmlNode node = GetValueNode(parts[1], parts[2]);
            XmlNodeList units = node == null ? null : node.SelectNodes("UnitList/Unit");
            if (units == null || units.Count == 0)
                return null;
            // One popup is reused for all cells and refilled on each call.
            if (_popup == null)
                _popup = new PopupComboBox(new ArrayList(), this);
            _popup.Clear();
            foreach (XmlNode u in units)
                _popup.Add(u.InnerText);
            XmlNode uct = node.SelectSingleNode("UnitList/@UCT");
            _popup.UCT = uct == null ? null : uct.InnerText;
            // unit changes only when the cell carries a unit attribute; otherwise the caller's
            // value stays.
            if (cellnode.Attributes["unit"] != null)
                unit = cellnode.Attributes["unit"].Value;
            return _popup;
        }
    }
}
