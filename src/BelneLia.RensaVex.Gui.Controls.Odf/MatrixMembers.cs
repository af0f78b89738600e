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
            XmlNode row = cell.DataContext as XmlNode;
            XmlNode cellnode = row == null ? null : row.SelectSingleNode(cell.Column.SortMemberPath);
            if (cellnode == null || cellnode.Attributes["a"] == null)
                return;
            string[] parts = cellnode.Attributes["a"].Value.Split(' ');
            int index;
            int.TryParse(parts[0], out index);
            TextMatrixInfo info = index < _content.Length ? _content[index] as TextMatrixInfo : null;
            if (info == null || info.BrowseButtonMessage == null)
                return;
            string message = FillIndex(info.BrowseButtonMessage, parts[2], parts[1]);
            if (message.StartsWith(":"))
                message = message.Substring(1);
            _fieldmgr.SendMessage(message);
        }
    }
}
