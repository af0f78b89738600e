using System.Windows.Controls;
using System.Xml;

namespace Odf2Xaml
{
    public partial class Matrix : MatrixBase
    {
        /// <summary>
        /// Sends the browse message of the text info of a cell (the "..." button of OdfDataGridTextWithBrowseColumn).
        /// </summary>
        public void BrowseButton(DataGridCell cell)
        {
            // The "a" attribute holds "infoindex rowindex colindex", so parts[1] is the row and
            // parts[2] the column, passed to FillIndex column first.
            XmlNode cellnode = GetCellNode(cell);
            TextMatrixInfo info = GetCellInfo(cellnode) as TextMatrixInfo;
            if (info == null || info.BrowseButtonMessage == null)
                return;
            string[] parts = cellnode.Attributes["a"].Value.Split(' ');
            string message = FillIndex(info.BrowseButtonMessage, parts[2], parts[1]);
            // A leading ":" is removed before sending, so ":X" and "X" send the same message.
            if (message.StartsWith(":"))
                message = message.Substring(1);
            _fieldmgr.SendMessage(message);
        }
    }
}
