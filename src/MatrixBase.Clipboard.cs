/*
 * Manages column visibility and sizing through a header context menu and a filter dialog, and
 * implements clipboard copy, clear and paste for the matrix's data grids. A hidden column is
 * simply one whose width is 0, and its previous width is kept on its EmptyHeader so it can be
 * restored. Copy finds the top-left selected cell and turns each selected cell's grid position
 * into a compact clipboard row and column. It then sends either plain text or a per-info copy call
 * to the clipboard helper. Paste reads clipboard cell coordinates back through FindNextXY, can
 * grow the matrix first, and writes each cell through its MatrixInfo. Cells whose XML node carries
 * an "a" attribute are engine-bound: the attribute gives an index into _content plus address parts
 * that fill the "[]" placeholders in that info's monikers.
 */
using AspenHysysUnmanagedWrapper;
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.AspenHysys.Localization;
using Odf2Xaml.Matrix2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml;

namespace Odf2Xaml
{
    public partial class MatrixBase : OdfWidget
    {
        /// <summary>
        /// Resets every visible column to auto width. Columns with width 0 are skipped because
        /// width 0 marks a hidden column, and auto-sizing one would make it reappear.
        /// </summary>
        void sizeallitem_Click(object sender, RoutedEventArgs e)
        {
            foreach (DataGridColumn col in _grid.Columns)
            {
                if (col.Width != 0.0)
                {
                    col.Width = new DataGridLength(0, DataGridLengthUnitType.Auto);
                }
            }
        }

        /// <summary>
        /// Syncs the check marks of the column menu items with current visibility. It relies on the
        /// items having been added in the same order as the grid's labelled columns, starting at
        /// _filteritemtop, so the n-th labelled column maps to the n-th item from that anchor.
        /// </summary>
        void _filtermenu_Loaded(object sender, RoutedEventArgs e)
        {
            if (_filteritemtop == null)
            {
                return;
            }

            // Position of the first column item; each labelled column steps one item further.
            int index = _filtermenu.Items.IndexOf(_filteritemtop);

            foreach (DataGridColumn col in _grid.Columns)
            {
                EmptyHeader eh = (EmptyHeader)col.Header;
                if (eh != null && eh.Header != null)
                {
                    // Bounds check so that labelled columns beyond the end of the menu cannot
                    // index past the item list.
                    if (index >= _filtermenu.Items.Count)
                    {
                        return;
                    }
                    MenuItem menuItem = _filtermenu.Items[index++] as MenuItem;
                    if (menuItem != null)
                    {
                        // Checked means visible, which here means any non-zero width.
                        menuItem.IsChecked = col.Width != 0.0;
                    }
                }
            }
        }

        /// <summary>
        /// Appends a separator, one checkable item per labelled column among the first 10 grid
        /// columns, and a final item that opens the filter dialog. The first column item is stored
        /// in _filteritemtop, the anchor that _filtermenu_Loaded and RefreshColumnsInContextMenu
        /// use to find this block.
        /// </summary>
        private void AddColumnsToContextMenu()
        {
            Separator separator = new Separator();

            _filtermenu.Items.Add(separator);

            int nEntryNum = 0;

            foreach (DataGridColumn col in _grid.Columns)
            {
                // nEntryNum counts every column, labelled or not. If the first column has no
                // header, at most 9 items are produced.
                if (++nEntryNum > 10)
                {
                    break;
                }
                EmptyHeader eh = (EmptyHeader)col.Header;
                if (eh != null && eh.Header != null)
                {
                    MenuItem menuItem = new MenuItem();
                    menuItem.Header = eh.Header;
                    menuItem.StaysOpenOnClick = false;
                    menuItem.IsCheckable = true;
                    // Starts checked; _filtermenu_Loaded corrects the state from the real widths
                    // when the menu loads.
                    menuItem.IsChecked = true;
                    menuItem.Click += new RoutedEventHandler(item_Click);
                    _filtermenu.Items.Add(menuItem);

                    // Set only once, so the anchor stays on the first column item of the block.
                    if (_filteritemtop == null)
                    {
                        _filteritemtop = menuItem;
                    }
                }
            }

            MenuItem filterMenuItem = new MenuItem();
            filterMenuItem.Header = ODFWidgetRes.Menu_More_Column_Filter;
            filterMenuItem.Click += new RoutedEventHandler(filteritem_Click);

            _filtermenu.Items.Add(filterMenuItem);
        }

        /// <summary>
        /// Same block as the overload above, but inserted at startIndex instead of appended.
        /// trackIndex advances after each insert so the separator, the column items and the filter
        /// item stay in order.
        /// </summary>
        private void AddColumnsToContextMenu(int startIndex)
        {
            int trackIndex = startIndex;

            Separator separator = new Separator();

            _filtermenu.Items.Insert(trackIndex++, separator);

            int nEntryNum = 0;

            foreach (DataGridColumn col in _grid.Columns)
            {
                if (++nEntryNum > 10)
                {
                    break;
                }
                EmptyHeader eh = (EmptyHeader)col.Header;
                if (eh != null && eh.Header != null)
                {
                    MenuItem menuItem = new MenuItem();
                    menuItem.Header = eh.Header;
                    menuItem.StaysOpenOnClick = false;
                    menuItem.IsCheckable = true;
                    menuItem.IsChecked = true;
                    menuItem.Click += new RoutedEventHandler(item_Click);
                    _filtermenu.Items.Insert(trackIndex++, menuItem);

                    if (_filteritemtop == null)
                    {
                        _filteritemtop = menuItem;
                    }
                }
            }

            MenuItem filterMenuItem = new MenuItem();
            filterMenuItem.Header = ODFWidgetRes.Menu_More_Column_Filter;
            filterMenuItem.Click += new RoutedEventHandler(filteritem_Click);
            _filtermenu.Items.Insert(trackIndex, filterMenuItem);
        }

        /// <summary>
        /// Rebuilds the column block after the grid's columns change. It removes everything from
        /// _filteritemtop through the filter item, plus the separator before it, then inserts a
        /// fresh block at the separator's old position and re-syncs the checks. Example: separator
        /// at 3, column items at 4..7, filter item at 8 gives start=4 and end=8. Five RemoveAt(4)
        /// calls drop items 4..8, the separator at 3 is removed, and the new block is inserted
        /// starting at 3.
        /// </summary>
        private void RefreshColumnsInContextMenu()
        {
            ContextMenu contextmenu = _filtermenu;
            if (contextmenu == null || contextmenu.Items.Count == 0)
            {
                return;
            }
            if (_filteritemtop == null)
            {
                return;
            }
            //Get the range of previous column headers
            int start = contextmenu.Items.IndexOf(_filteritemtop);
            if (start < 0)
            {
                return;
            }
            int end = -1;
            for(int i=start+1; i<contextmenu.Items.Count; ++i)
            {
                MenuItem menuItem = contextmenu.Items[i] as MenuItem;
                // The filter item is found by its header text because it is the last entry of the
                // block.
                if(menuItem!= null && (menuItem.Header as string) == ODFWidgetRes.Menu_More_Column_Filter )
                {
                    end = i;
                    break;
                }

            }

            //Delete the previous column headers
            if(end >start)
            {
                // Runs end-start+1 times, removing the column items and the filter item; each
                // removal shifts the next item into position start.
                for(int delId = 0; delId<=end-start;delId++)
                {
                    contextmenu.Items.RemoveAt(start);
                }
            }
            //Remove previous separator
            if (contextmenu.Items[start-1] is Separator)
            {
                contextmenu.Items.RemoveAt(start-1);
            }
            // Cleared so that the insert overload records the first new item as the anchor.
            _filteritemtop = null;

            //Add new columns to context menu
            AddColumnsToContextMenu(start-1);

            // The handler does not use its sender or args, so null is passed for both.
            _filtermenu_Loaded(null, null);
        }

        /// <summary>
        /// Matches the clicked item to columns by header text. Because the item is checkable,
        /// IsChecked has already toggled and gives the new visibility. Every column with the same
        /// header text is affected.
        /// </summary>
        void item_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;

            foreach (DataGridColumn col in _grid.Columns)
            {
                EmptyHeader eh = ((EmptyHeader)col.Header);
                if (eh != null && eh.Header != null && item.Header.ToString() == eh.Header)
                {
                    ShowHideColumn(eh, col, item.IsChecked);
                }
            }
        }

        /// <summary>
        /// Auto-sizes only the column whose header opened the context menu.
        /// </summary>
        void sizeitem_Click(object sender, RoutedEventArgs e)
        {
            if (_contextMenuOpenedFromColumnHeader != null && _contextMenuOpenedFromColumnHeader.Column != null)
            {
                _contextMenuOpenedFromColumnHeader.Column.Width = new DataGridLength(0, DataGridLengthUnitType.Auto);
            }
        }

        /// <summary>
        /// Widens a column to the largest of its header content width and its realized cells. Cells
        /// are measured by ActualWidth plus a 10-unit tolerance. Stretched TextBlocks, whose
        /// ActualWidth follows the column, are instead estimated as font size × character count ×
        /// 0.55; for example, a 12-size font and 20 characters gives 132. The result never drops
        /// below header.ContentWidth.
        /// </summary>
        void SizeToFit(EmptyHeader header)
        {
            if (header == null)
                return;
            DataGridColumn dataGridColumn = ((DataGridColumnHeader)header.Parent).Column;
            double width = header.ContentWidth;

            const double tolerance = 10;

            double inputwidth;
            // The row count comes from the XML rows. Rows without a generated container, such as
            // rows not realized under virtualization, return null and are skipped.
            int num = _baseDoc.SelectNodes("/Data/row").Count;
            for (int row = 0; row < num; row++)
            {
                var dataGridRow = (DataGridRow)_grid.ItemContainerGenerator.ContainerFromIndex(row);
                if (dataGridRow != null)
                {
                    var dataGridCell = (FrameworkElement)dataGridColumn.GetCellContent(dataGridRow);
                    inputwidth = (dataGridCell).ActualWidth + tolerance;
                    if (((DataGridCell)(dataGridCell.Parent)).HorizontalAlignment == System.Windows.HorizontalAlignment.Stretch
                     && (dataGridCell) is TextBlock)
                    {
                        TextBlock textBlock = (TextBlock)dataGridCell;
                        inputwidth = textBlock.FontSize * textBlock.Text.Length * 0.55;

                    }
                    // Keeps the running maximum, so the column ends at the widest measured cell or
                    // the header width.
                    if (inputwidth > width)
                        width = inputwidth;
                }
            }


            dataGridColumn.Width = width;
        }

        /// <summary>
        /// Opens FilterDialog with each column's label and a state code: -1 for an unlabelled
        /// column (shown as "Label"), 0 for hidden and 1 for visible. If the dialog returns true,
        /// the list is either filled from the dialog's result (when GetOK is true) or reset so
        /// every labelled column is visible. The list is then applied to the columns by position.
        /// </summary>
        void filteritem_Click(object sender, RoutedEventArgs e)
        {
            ArrayList strlist = new ArrayList();
            ArrayList ilist = new ArrayList();
            foreach (DataGridColumn col in _grid.Columns)
            {
                EmptyHeader eh = ((EmptyHeader)col.Header);
                // A placeholder keeps the label list aligned one-to-one with the columns, and so
                // with ilist.
                string s = "Label";
                if (eh != null && eh.Header != null)
                {
                    s = eh.Header;
                }

                strlist.Add(s);

                if (eh == null || eh.Header == null)
                {
                    ilist.Add(-1);
                }
                else if (col.Width == 0.0)
                {
                    ilist.Add(0);
                }
                else
                {
                    ilist.Add(1);
                }
            }

            FilterDialog dlg = new FilterDialog(strlist, ilist);
            if (dlg.ShowDialog() == true)
            {
                if (dlg.GetOK())
                {
                    dlg.GetResult(ilist);
                }
                else
                {
                    // Only labelled entries are reset to 1; the -1 entries keep their value.
                    for (int k = 0; k < ilist.Count; k++)
                    {
                        if ((int)ilist[k] >= 0)
                        {
                            ilist[k] = 1;
                        }
                    }
                }

                // num advances for every column, headed or not, so each column reads its own entry
                // from ilist.
                int num = 0;
                foreach (DataGridColumn col in _grid.Columns)
                {
                    EmptyHeader eh = ((EmptyHeader)col.Header);
                    if (eh != null)
                    {
                        // Any non-zero code, including -1, shows the column.
                        ShowHideColumn(eh, col, (int)ilist[num] != 0 ? true : false);
                    }
                    num++;
                }
            }

        }

        /// <summary>
        /// Hides the column whose header was right-clicked; its EmptyHeader comes from that
        /// header's DataContext.
        /// </summary>
        void hideitem_Click(object sender, RoutedEventArgs e)
        {
            if (_contextMenuOpenedFromColumnHeader != null && _contextMenuOpenedFromColumnHeader.Column != null)
            {
                EmptyHeader hd = _contextMenuOpenedFromColumnHeader.DataContext as EmptyHeader;
                if (hd != null)
                    ShowHideColumn(hd, _contextMenuOpenedFromColumnHeader.Column, false);
            }
        }

        /// <summary>
        /// Shows every column currently at width 0, restoring its saved width through
        /// ShowHideColumn.
        /// </summary>
        void showitem_Click(object sender, RoutedEventArgs e)
        {
            foreach (DataGridColumn col in _grid.Columns)
            {
                if (col.Width == 0.0)
                {
                    EmptyHeader eh = (EmptyHeader)(col.Header);
                    if (eh != null)
                    {
                        ShowHideColumn(eh, col, true);
                    }
                }
            }
        }

        /// <summary>
        /// Matches the header by reference and hides the column that owns this exact header object.
        /// </summary>
        public void HideColumn(EmptyHeader header)
        {
            foreach (DataGridColumn col in _grid.Columns)
            {
                if (col.Header == header)
                {
                    ShowHideColumn(header, col, false);
                }
            }
        }

        /// <summary>
        /// When hiding, the width is saved only if ActualWidth is positive, so hiding an already
        /// hidden column does not overwrite the saved width with 0. MinWidth is set to 0 so that it
        /// cannot keep the column from collapsing. When showing, the saved width is restored only
        /// for a column currently at width 0, so visible columns keep their width. MinWidth is not
        /// restored.
        /// </summary>
        void ShowHideColumn(EmptyHeader header, DataGridColumn column, bool bShow)
        {
            if (!bShow)
            {
                if (column.ActualWidth > 0.0)
                {
                    header.SavedWidth = column.ActualWidth;
                }

                column.MinWidth = 0.0;
                column.Width = 0.0;
                return;
            }

            else if (column.Width == 0.0)
            {
                column.Width = header.SavedWidth;
            }
        }

        /// <summary>
        /// Creates the extra grids for stacks 1 to _nstacks-1 and stores stack i in _subgrids[i-1];
        /// the main grid is stack 0. Each grid is set up through SetupGrid, registered in the
        /// parent MatrixContainer's DataGrids and given drag and drop. For HMatrix, headers are
        /// hidden on every grid. The work is wrapped in a timing block.
        /// </summary>
        protected void CreateSiblings()
        {
            TimingDebugger.BeingTimingBlock(this.GetType().Name + ".CreateSiblings");
            if (this is HMatrix)
            {
                _grid.HeadersVisibility = DataGridHeadersVisibility.None;
            }

            // When _nstacks is 1, this array is empty and the loop creates no grids.
            _subgrids = new OdfDataGrid[_nstacks - 1];

            MatrixContainer parent = _control as MatrixContainer;
            for (int i = 1; i < _nstacks; i++)
            {
                OdfDataGrid g = new OdfDataGrid(this, i);
                if (this is HMatrix)
                {
                    g.HeadersVisibility = DataGridHeadersVisibility.None;
                }
                g.AutoGenerateColumns = false;
                SetupGrid(g);
                parent.DataGrids.Add(g);
                _subgrids[i - 1] = g;
                InitializeDragAndDrop(g);
            }
            TimingDebugger.EndTimingBlock();
        }

        /// <summary>
        /// Sets the flag that DataCopy reads so each bound cell also copies its labels. The finally
        /// block clears the flag even if DoCopy throws, so later plain copies are unaffected.
        /// </summary>
        private void DoCopyWithLabel()
        {
            _isSpecialCopy = true;
            try
            {
                DoCopy();
            }
            finally
            {
                _isSpecialCopy = false;
            }
        }
        /// <summary>
        /// Get column indexs for copy operators.
        /// <param name="skipFirstColumn">Whether the selected first column will be skipped to add to the result collection.</param>
        /// <param name="minColId">The start column index. General is 0 or 1(when first column is a special column to show Index).</param>
        /// </summary>
        protected List<int> GetAllColumnIndexsForCopy(OdfDataGrid grid, bool skipFirstColumn, int minColId)
        {
            // Turns each selected cell that has a data node into a zero-based clipboard column by
            // subtracting minColId from its DisplayIndex. HMatrix with minColId 0 subtracts one
            // more for its leading column, and bound cells shift left once more when the first
            // column is skipped. These branches mirror DataCopy, which looks the same values up
            // with IndexOf; changing one without the other misplaces cells.
            List<int> columns = new List<int>();
            foreach (var cell in grid.SelectedCells)
            {
                XmlNode cellnode = ((XmlNode)cell.Item).SelectSingleNode(cell.Column.SortMemberPath);
                if (cellnode != null)
                {
                    if (cell.Column.DisplayIndex == 0 && skipFirstColumn)
                        continue;
                    int colId = 0;
                    if (cellnode.Attributes["a"] == null)
                    {
                        if (this is HMatrix && minColId == 0)
                            colId = cell.Column.DisplayIndex - 1 - minColId;
                        else
                            colId = cell.Column.DisplayIndex - minColId;

                    }
                    else
                    {
                        // An HMatrix bound cell at display index 0 yields -1 - minColId, the same
                        // value DataCopy looks up for that case.
                        if (this is HMatrix && cell.Column.DisplayIndex == 0)
                            colId = cell.Column.DisplayIndex - 1 - minColId;
                        else
                        {
                            if (this is HMatrix && minColId == 0)
                                colId = cell.Column.DisplayIndex - 1 - minColId;
                            else
                                colId = cell.Column.DisplayIndex - minColId;
                            if (skipFirstColumn)
                                colId--;
                        }
                    }
                    // Duplicates are dropped and the list is sorted, so IndexOf collapses gaps.
                    // For example, display columns 2 and 4 with minColId 2 give [0, 2], which
                    // DataCopy maps to clipboard columns 0 and 1.
                    if (!columns.Contains(colId))
                        columns.Add(colId);
                }

            }
            columns.Sort();
            return columns;
        }
        /// <summary>
        /// Get row indexs for copy operators.
        /// <param name="skipFirstColumn">Whether the first column selected will be skipped to check if contain the selection row.</param>
        /// <param name="minRowId">The start row index.</param>
        /// </summary>
        protected List<int> GetAllRowIndexsForCopy(OdfDataGrid grid, bool skipFirstColumn, int minRowId)
        {
            // Uses each cell's position in grid.Items minus minRowId, deduplicated and sorted. For
            // example, rows 5 and 7 with minRowId 5 give [0, 2], and DataCopy's IndexOf turns
            // these into clipboard rows 0 and 1.
            List<int> rows = new List<int>();
            foreach (var cell in grid.SelectedCells)
            {
                XmlNode cellnode = ((XmlNode)cell.Item).SelectSingleNode(cell.Column.SortMemberPath);
                if (cellnode != null)
                {
                    if (cell.Column.DisplayIndex == 0 && skipFirstColumn)
                        continue;

                    int rowId = grid.Items.IndexOf(cell.Item);
                    if (!rows.Contains(rowId - minRowId))
                        rows.Add(rowId - minRowId);

                }

            }
            rows.Sort();
            return rows;
        }

        /// <summary>
        /// With doit false, this only checks that the source grid exists. With doit true, it may
        /// store a drag-drop package for PasteObject, then computes the top-left cell and the
        /// compact row and column lists. Each selected cell is then written to the clipboard:
        /// unbound cells as text, bound cells through their info's DataCopy. Any exception turns
        /// the result into Err_BadField.
        /// </summary>
        public override CPCBRetVal DataCopy(bool doit)
        {
            OdfDataGrid grid = ClipboardSource as OdfDataGrid;
            CPCBRetVal ret = CPCBRetVal.OK;

            if (grid == null || (grid.Items == null))
            {
                return CPCBRetVal.Err_BadField;
            }

            if (doit)
            {
                try
                {
                    if (CopyValueOnly == false)
                    {
                        // The package is read back by PasteObject, which uses it when the
                        // clipboard text still matches _OSClipboardContent.
                        ClipboardHelper.ObjectCopyPackage = AssembleDragDropPackage(grid);
                    }

                    int minRowId = int.MaxValue;
                    int minColId = int.MaxValue;
                    GetMinRowColId(grid, ref minRowId, ref minColId);

                    // The first column is excluded when the selection starts at column 0, the
                    // first content is a spreadsheet info and left labels are shown.
                    bool skipFirstColumn = minColId == 0 && _content[0].GetType() == typeof(SpreadSheetMatrixInfo) && ShowLeftLabels;

                    var colIds = GetAllColumnIndexsForCopy(grid, skipFirstColumn, minColId);
                    var rowIds = GetAllRowIndexsForCopy(grid, skipFirstColumn, minRowId);

                    foreach (var cell in grid.SelectedCells)
                    {
                        XmlNode rownode = (XmlNode)cell.Item;
                        XmlNode cellnode = rownode.SelectSingleNode(cell.Column.SortMemberPath);
                        if (cellnode != null)
                        {
                            if (cell.Column.DisplayIndex == 0 && skipFirstColumn)
                                continue;

                            int index = grid.Items.IndexOf(cell.Item);
                            // Converts the grid row into its compact clipboard row.
                            index = rowIds.IndexOf(index - minRowId);

                            if (cellnode.Attributes["a"] == null)
                            {
                                string text = cellnode.InnerText;
                                // Text containing a newline is wrapped in quotes so the multi-line
                                // value stays one clipboard cell.
                                if (text.Contains("\n"))
                                {
                                    text = "\"" + text + "\"";
                                }
                                if (this is HMatrix && minColId == 0)
                                    CHysysClipboardMgrHelper.CBAddText(text, colIds.IndexOf(cell.Column.DisplayIndex - 1 - minColId), index);
                                else
                                    CHysysClipboardMgrHelper.CBAddText(text, colIds.IndexOf(cell.Column.DisplayIndex - minColId), index);
                            }
                            else
                            {
                                MatrixInfo info;
                                string moniker;
                                string vartypemoniker;
                                string labelMoniker;
                                GetMonikerAndInfo(cellnode, out info, out moniker, out vartypemoniker, out labelMoniker);
                                if (info != null)
                                {
                                    if (this is HMatrix && cell.Column.DisplayIndex == 0)
                                        CHysysClipboardMgrHelper.CBAddText(cellnode.InnerText, colIds.IndexOf(cell.Column.DisplayIndex - 1 - minColId), index);
                                    else
                                    {
                                        int columndispIndex = 0;
                                        if (this is HMatrix && minColId == 0)
                                            columndispIndex = cell.Column.DisplayIndex - 1 - minColId;
                                        else
                                            columndispIndex = cell.Column.DisplayIndex - minColId;

                                        if (skipFirstColumn)
                                            columndispIndex--;

                                        // When copying with labels, the row's col1 node and the
                                        // column header go to DataCopyLabels first. If that fails,
                                        // the value copy for this cell is skipped.
                                        if (_isSpecialCopy)
                                        {
                                            //If copy with labels, then get labels first
                                            XmlNode node = rownode.SelectSingleNode("col1");
                                            string header = null;
                                            ColumnHeader colHead = cell.Column.Header as ColumnHeader;
                                            if (colHead != null)
                                            {
                                                header = colHead.Header;
                                            }
                                            ret = info.DataCopyLabels(node, colIds.IndexOf(columndispIndex), index, labelMoniker, header, true);
                                            if (ret != CPCBRetVal.OK)
                                            {
                                                continue;
                                            }
                                        }

                                        // ret is overwritten by each bound cell, so the returned
                                        // value reflects the last one processed.
                                        ret = info.DataCopy(cellnode, colIds.IndexOf(columndispIndex), index, moniker, vartypemoniker, true);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    ret = CPCBRetVal.Err_BadField;
                }
            }
            return ret;
        }

        /// <summary>
        /// Lowers the caller's values to the smallest DisplayIndex and item index among the
        /// selected cells. The two minimums are independent: selecting (row 3, col 5) and (row 4,
        /// col 2) gives (3, 2) even though that cell is not selected. With no selection, both stay
        /// at the caller's int.MaxValue.
        /// </summary>
        private void GetMinRowColId(OdfDataGrid grid, ref int minRowId, ref int minColId)
        {
            foreach (var cell in grid.SelectedCells)
            {
                if (cell.Column.DisplayIndex < minColId)
                    minColId = cell.Column.DisplayIndex;

                int index = grid.Items.IndexOf(cell.Item);
                if (index < minRowId)
                    minRowId = index;
            }
        }

        /// <summary>
        /// Works like a cut: the selection is copied to the clipboard first, and nothing is cleared
        /// unless the copy reports OK. Then each bound cell's info clears its value, while unbound
        /// text cells are left unchanged.
        /// </summary>
        public override void DataClear()
        {
            // fill clipboard with element values
            if (DataCopy(true) != CPCBRetVal.OK)
            {
                return;
            }
            OdfDataGrid grid = ClipboardSource as OdfDataGrid;
            foreach (var cell in grid.SelectedCells)
            {
                XmlNode cellnode = ((XmlNode)cell.Item).SelectSingleNode(cell.Column.SortMemberPath);
                if (cellnode != null && cellnode.Attributes["a"] != null)
                {

                    grid.Items.IndexOf(cell.Item);
                    MatrixInfo info = null;
                    string moniker = string.Empty;
                    string vartypemoniker = string.Empty;
                    GetMonikerAndInfo(cellnode, out info, out moniker, out vartypemoniker);
                    if (info != null)
                    {
                        info.DataClear(cellnode, moniker);
                    }
                }
            }
        }

        /// <summary>
        /// Get info about certain data cell.
        /// </summary>
        /// <param name="cellnode">The cell node which stands in XML source file.</param>
        /// <param name="info">Returns Info object which stands XML structure for this cell.</param>
        /// <param name="moniker">Returns moniker path for this cell.</param>
        private void GetMonikerAndInfo(XmlNode cellnode, out MatrixInfo info, out string moniker, out string varTypeMoniker)
        {
            // Overload for callers that do not need the label moniker.
            string labelMoniker;
            GetMonikerAndInfo(cellnode, out info, out moniker, out varTypeMoniker, out labelMoniker);
        }

        /// <summary>
        /// Expects the node to carry an "a" attribute, whose space-separated parts are the _content
        /// index followed by address parts. GetCorrectCountColumn may adjust these parts before
        /// use, and a non-numeric first part selects index 0. The value, variable-type and label
        /// monikers are filled with the same address, and the info's run direction "Same" decides
        /// the placeholder order.
        /// </summary>
        private void GetMonikerAndInfo(XmlNode cellnode, out MatrixInfo info, out string moniker, out string varTypeMoniker, out string labelMoniker)
        {
            string attr = cellnode.Attributes["a"].Value;
            var addrElems = attr.Split(' ');
            GetCorrectCountColumn(ref addrElems);

            int index = 0;
            int.TryParse(addrElems[0], out index);
            info = _content[index];

            moniker = FillMoniker(addrElems, info.Moniker, info.RunDirection == "Same");
            varTypeMoniker = FillMoniker(addrElems, info.VarTypeMoniker, info.RunDirection == "Same");
            labelMoniker = FillMoniker(addrElems, info.LabelMoniker, info.RunDirection == "Same");
        }

        /// <summary>
        /// Replaces the "[]" placeholders with address parts; a leading ":" is removed first and
        /// put back at the end. A null moniker returns null. Exactly one colon, on HMatrix or
        /// Matrix, uses the two-part rules; any other colon count uses the single-part rules at the
        /// else branch. Example: "A[]:B[]" with address {"0","3","5"} becomes "A3:B5" when runSame
        /// is true and "A5:B3" otherwise. Replace changes every occurrence of "[]" in a part.
        /// </summary>
        private string FillMoniker(string[] addr, string moniker, bool runSame = false)
        {
            if (moniker == null)
            {
                return null;
            }

            bool isStreamStar = false;
            if (moniker.StartsWith(":"))
            {
                moniker = moniker.Substring(1);
                isStreamStar = true;
            }

            string[] monikparts = moniker.Split(':');
            if (monikparts.Length == 2)
            {
                if (this is HMatrix)
                {
                    if (moniker.Contains("[].[]"))
                    {
                        // For "[].[]", addr[2] comes first, then addr[1].
                        moniker = moniker.Replace("[].[]", addr[2].ToString() + "." + addr[1].ToString());
                    }
                    else
                    {
                        if ((monikparts[0].Contains("[]") && monikparts[1].Contains("[]")) == true)
                        {
                            if (runSame == true)
                            {
                                monikparts[0] = monikparts[0].Replace("[]", addr[1]);
                                monikparts[1] = monikparts[1].Replace("[]", addr[2]);
                            }
                            else
                            {
                                monikparts[0] = monikparts[0].Replace("[]", addr[2]);
                                monikparts[1] = monikparts[1].Replace("[]", addr[1]);
                            }
                        }
                        else if ((monikparts[0].Contains("[]")) == true)
                        {
                            monikparts[0] = monikparts[0].Replace("[]", addr[1]);
                        }
                        else if ((monikparts[1].Contains("[]")) == true)
                        {
                            monikparts[1] = monikparts[1].Replace("[]", addr[1]);
                        }

                        moniker = monikparts[0] + ":" + monikparts[1];
                    }
                }
                else if (this is Matrix)
                {
                    if (moniker.Contains("[].[]"))
                    {
                        moniker = moniker.Replace("[].[]", addr[2].ToString() + "." + addr[1].ToString());
                    }
                    else
                    {
                        if ((monikparts[0].Contains("[]") && monikparts[1].Contains("[]")) == true)
                        {
                            if (runSame == true)
                            {
                                monikparts[0] = monikparts[0].Replace("[]", addr[1]);
                                monikparts[1] = monikparts[1].Replace("[]", addr[2]);
                            }
                            else
                            {
                                monikparts[0] = monikparts[0].Replace("[]", addr[2]);
                                monikparts[1] = monikparts[1].Replace("[]", addr[1]);
                            }
                        }
                        else if ((monikparts[0].Contains("[]")) == true)
                        {
                            monikparts[0] = monikparts[0].Replace("[]", addr[1]);
                        }
                        else if ((monikparts[1].Contains("[]")) == true)
                        {
                            monikparts[1] = monikparts[1].Replace("[]", addr[1]);
                        }

                        moniker = monikparts[0] + ":" + monikparts[1];
                    }
                }
            }
            else
            {
                if (moniker.Contains("[].[]"))
                {
                    moniker = moniker.Replace("[].[]", addr[2].ToString() + "." + addr[1].ToString());
                }
                else
                {
                    int addr1 = 0;
                    if (int.TryParse(addr[1], out addr1) && addr1 < 0 && moniker.Contains("[]"))
                    {
                        // A negative numeric row address with a placeholder yields a null moniker;
                        // DataPaste skips null or empty monikers.
                        moniker = null;
                    }
                    else
                    {
                        moniker = moniker.Replace("[]", addr[1]);
                    }
                }
            }

            if (isStreamStar)
            {
                moniker = ":" + moniker;
            }

            return moniker;
        }

        /// <summary>
        /// Fills the moniker, then prefixes it with the nearest target widget's referenced moniker.
        /// The join is "/" when the filled moniker already contains a colon, ":" when it contains
        /// none, and nothing when it starts with ":". For example, prefix "P" gives "P/X:Y" for
        /// "X:Y", "P:Z" for "Z" and "P:Z" for ":Z". DataPaste repeats the same joining inline.
        /// </summary>
        private string FillDataMoniker(string[] addr, string moniker, bool runSame)
        {
            string output = FillMoniker(addr, moniker, runSame);

            if (TargetWidget != null)
            {
                OdfWidget control = _fieldmgr.FindNearestWidget(TargetWidget, ID);
                if (control != null)
                {
                    string cbMoniker = control.ReferencedMoniker;
                    if (cbMoniker != null)
                    {
                        if (output.StartsWith(":") == false)
                        {
                            if (output.Contains(':'))
                            {
                                cbMoniker += "/";
                            }
                            else
                            {
                                cbMoniker += ":";
                            }
                        }
                        output = cbMoniker + output;
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Queries the engine's dimension info for each content info's moniker, prefixed with the
        /// root moniker when one exists. It returns the largest numeric "High" attribute of
        /// /Data/Dim; missing or non-numeric values are ignored, and with none it returns 0.
        /// ExpandRowsForPaste treats the result as the engine row count, and XML parse errors reach
        /// its catch.
        /// </summary>
        private int GetEngineRowCount()
        {
            int max = 0;

            for (int i = 0; i < _content.Length; i++)
            {
                MatrixInfo info = _content[i];

                string rootMoniker = _fieldmgr?.GetRootMoniker();
                string finalMoniker = string.IsNullOrEmpty(rootMoniker) ? info.Moniker : FormBuilder.ConcatenateMonikers(rootMoniker, info.Moniker);

                string queryOut = info.Hysys.GetInterface().GetDimInfo(finalMoniker, info.DataType);
                XmlDocument dataDoc = new XmlDocument();
                dataDoc.LoadXml(queryOut);
                string val = dataDoc.SelectSingleNode("/Data/Dim")?.Attributes["High"]?.Value;
                int res;
                if (!string.IsNullOrEmpty(val) && int.TryParse(val, out res))
                {
                    if (res > max)
                    {
                        max = res;
                    }
                }
            }

            return max;
        }

        /// <summary>
        /// With doit false, this only checks the target grid. Otherwise DelayLargeUpdates is set to
        /// "1" for the paste and back to "0" in finally. A package paste is tried first. If it is
        /// not handled, a first FindNextXY pass counts clipboard cells and rows, rows may be
        /// expanded, and a second pass writes each clipboard cell at its offset from the top-left
        /// selected cell. Exceptions are swallowed and ret is returned as it stands.
        /// </summary>
        public override CPCBRetVal DataPaste(bool doit)
        {
            OdfDataGrid grid = ClipboardDist as OdfDataGrid;

            if (grid == null || (grid.Items == null))
            {
                return CPCBRetVal.Err_BadField;
            }

            CPCBRetVal ret = CPCBRetVal.OK;

            if (doit)
            {
                if (!string.IsNullOrEmpty(DelayLargeUpdates))
                {
                    _fieldmgr.SetData(ViewableReqType.VarBool, DelayLargeUpdates, "1", null, null, null, null);
                }

                try
                {
                    if (PasteObject(grid, ClipboardHelper.ObjectCopyPackage))
                    {
                        return ret;
                    }

                    int minRowId = int.MaxValue;
                    int minColId = int.MaxValue;
                    GetMinRowColId(grid, ref minRowId, ref minColId);

                    int targetIndex = -1;
                    int destCol = -1;
                    int maxRow = 0;
                    int clipboardCellCount = 0;
                    // The first pass only counts. destCol is used as the row offset, so maxRow + 1
                    // is the clipboard row count; for example, a highest destCol of 2 means 3
                    // rows.
                    while (CHysysClipboardMgrHelper.FindNextXY(ref targetIndex, ref destCol, false))
                    {
                        ++clipboardCellCount;
                        if (destCol > maxRow)
                            maxRow = destCol;
                    }
                    int clipboardRowCount = maxRow + 1;


                    // An empty clipboard or no content infos means nothing to paste, and this
                    // counts as success.
                    if (clipboardCellCount <= 0
                        || _content.Length == 0
                        || (grid.Items == null))
                    {
                        return CPCBRetVal.OK;
                    }

                    if (AutoExpandMatrix)
                    {
                        ExpandRowsForPaste(minRowId, clipboardRowCount);
                    }

                    // Reset to -1 so the second pass starts from the first clipboard cell again,
                    // like the first pass.
                    targetIndex = -1;
                    destCol = -1;
                    while (CHysysClipboardMgrHelper.FindNextXY(ref targetIndex, ref destCol, false))
                    {
                        int srcRowIndex = -1;
                        int srcColIndex = -1;
                        // Both branches use the same mapping. For example, a top-left cell of (row
                        // 4, col 1) and a clipboard cell with targetIndex 2 and destCol 1 land at
                        // row 5, column 3.
                        if (this is HMatrix)
                        {
                            srcRowIndex = minRowId + destCol;
                            srcColIndex = minColId + targetIndex; // The data from clip board might structure in another orientation, we take the other way around to guess the source index
                        }
                        else if (this is Matrix)
                        {
                            srcRowIndex = minRowId + destCol; // The data from clip board might structure in another orientation, we take the other way around to guess the source index
                            srcColIndex = minColId + targetIndex;
                        }

                        // Breaks rather than continues, so no further clipboard cells are pasted
                        // once one falls outside the grid.
                        if (grid.Items.Count <= srcRowIndex ||
                            grid.Columns.Count <= srcColIndex)
                        {
                            ret = CPCBRetVal.Warn_DifferenceInSize;
                            break;
                        }

                        XmlNode destnode = ((XmlNode)grid.Items[srcRowIndex]).SelectSingleNode(grid.Columns[srcColIndex].SortMemberPath);
                        if (destnode != null && destnode.Attributes["a"] != null)
                        {
                            // Only bound cells are written, and cells explicitly marked
                            // isEnable="false" are skipped.
                            if (destnode.Attributes["isEnable"] != null && destnode.Attributes["isEnable"].Value == "false")
                            {
                                continue; // the cell is disabled. we don't put the value in the clipboard into this cell.
                            }

                            MatrixInfo info = null;
                            string moniker = string.Empty;
                            string vartypemoniker = string.Empty;
                            GetMonikerAndInfo(destnode, out info, out moniker, out vartypemoniker);
                            if (info != null)
                            {
                                // If the cell belongs to a column block, need to handle it if the column block is linked.

                                string prefix = null;
                                if (TargetWidget != null)
                                {
                                    OdfWidget control = _fieldmgr.FindNearestWidget(TargetWidget, ID);
                                    if (control != null)
                                    {
                                        prefix = control.ReferencedMoniker;
                                        if (prefix != null)
                                        {
                                            // A moniker starting with ":" is appended to the
                                            // prefix without a separator; otherwise "/" or ":" is
                                            // chosen by whether it already contains a colon, as in
                                            // FillDataMoniker.
                                            if (moniker.StartsWith(":") == false)
                                            {
                                                if (moniker.Contains(':'))
                                                {
                                                    prefix += "/";
                                                }
                                                else
                                                {
                                                    prefix += ":";
                                                }
                                            }
                                            moniker = prefix + moniker;
                                        }
                                    }
                                }

                                // Null or empty monikers, such as those from a negative row
                                // address, are skipped.
                                if (!string.IsNullOrEmpty(moniker))
                                {
                                    // The info gets the clipboard coordinates so it can fetch the
                                    // matching clipboard value, plus the full moniker of the
                                    // destination cell.
                                    var _ret = info.DataPaste(destnode, targetIndex, destCol, moniker, true);
                                    // Only the first non-OK result is kept, so a later success
                                    // does not hide an earlier failure.
                                    if (_ret != CPCBRetVal.OK && ret == CPCBRetVal.OK)
                                    {
                                        ret = _ret;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (!string.IsNullOrEmpty(DelayLargeUpdates))
                    {
                        _fieldmgr.SetData(ViewableReqType.VarBool, DelayLargeUpdates, "0", null, null, null, null);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Pastes a dragged object package instead of text, but only when a package exists and the
        /// OS clipboard text still equals _OSClipboardContent. Spreadsheet targets take the whole
        /// package at the current cell. Otherwise, unless this is a component-list drag-drop and
        /// only when the target differs from the source widget or viewable handle, each packaged
        /// handle and variable description is dropped through a helper chosen by this widget's ID.
        /// Returns true only if a drop was performed, so unknown IDs fall back to cell paste.
        /// </summary>
        private bool PasteObject(OdfDataGrid grid, DragDropPackage package)
        {
            string copyData = System.Windows.Clipboard.GetText();
            if (package == null || !string.Equals(copyData, _OSClipboardContent))
            {
                return false;
            }

            bool dropDone = false;
            long destHandle = GetViewableHandle();
            if (IsDropToSpreadSheet)
            {
                SpreadsheetDropHelper.DropPackageToSpreadSheet(destHandle, package, _curcol, _currow);
                dropDone = true;
            }
            else if (!IsComponetListDragDrop)
            {
                if (ID != package.SourceID || destHandle != package.SourceHandle)
                {
                    // ViewableHandles and VarDescs are read by the same position i, so they are
                    // expected to have matching lengths.
                    for (int i = 0; i < package.ViewableHandles.Count(); i++)
                    {
                        long destination = package.ViewableHandles.ElementAt(i);
                        string varDesc = package.VarDescs.ElementAt(i);
                        switch (ID)
                        {
                            case "FitParamWSM":
                                CDragDropHelper.DropToDataFitParam(destHandle, destination, varDesc);
                                dropDone = true;
                                break;
                            case "DataFitSetUpMatrix":
                                CDragDropHelper.DropToDataFit(destHandle, destination, varDesc);
                                dropDone = true;
                                break;
                            case "SummaryIndVarMatrix":
                                CDragDropHelper.DropToUtilityPIMSSprt(destHandle, destination, varDesc, 0);
                                dropDone = true;
                                break;
                            case "SummaryDepVarMatrix":
                                CDragDropHelper.DropToUtilityPIMSSprt(destHandle, destination, varDesc, 1);
                                dropDone = true;
                                break;
                            case "CSVarMatrix":
                            case "ProcessDataTable":
                            case "MatrixWidget1":
                                CDragDropHelper.DropToCaseStudy(destHandle, destination, varDesc);
                                dropDone = true;
                                break;
                            case "WorkSheetMatrixRTiVars":
                                CDragDropHelper.DropToOnlineConnectivity(destHandle, destination, varDesc);
                                dropDone = true;
                                break;
                            case "EOInputsDontShow":
                            case "EOInputsDoShow":
                            case "LTermMatrix":
                            case "SSTermMatrix":
                            case "SpecGrpMatrix":
                            case "MeasConnMatrix":
                            case "AliasMatrix":
                            case "IndepVariableMatrix":
                            case "DepVariableMatrix":
                            case "EOConnectionMatrix":
                            case "EOPortMatrix":
                                // For these widgets, a non-zero package SourceHandle and the
                                // original monikers replace the per-item handle and description.
                                // Items go to rows _currow + i, so they fill consecutive rows.
                                if (package.SourceHandle != 0)
                                {
                                    destination = package.SourceHandle;
                                    varDesc = package.OriginalMonikers[i];
                                }
                                if (CDragDropHelper.HasDragDropSourceViewableObject(destination))
                                {
                                    CDragDropHelper.DropToEO(destHandle, destination, varDesc, ID, (_currow + i), -1);
                                    dropDone = true;
                                }
                                else
                                {
                                    // If the source object is not valid, the recorded clipboard
                                    // content is cleared. Later pastes then no longer match the
                                    // package and take the text path.
                                    _OSClipboardContent = null;
                                }
                                break;
                            default: break;
                        }
                    }
                }
            }
            return dropDone;
        }


        /// <summary>
        /// Grows the engine matrix so the pasted rows fit. Rows needed equal minRowId +
        /// clipboardRowCount - the engine count; for example, pasting 5 rows at row 8 with an
        /// engine count of 10 needs 3 more. The engine is asked for rows × column count cells
        /// through an "ExpandMatrix" message. XML rows are then appended until the UI row count
        /// matches. Failures are swallowed, so the paste continues at the current size.
        /// </summary>
        private void ExpandRowsForPaste(int minRowId, int clipboardRowCount)
        {
            try
            {
                int engineRowCount = GetEngineRowCount();
                int rowsToAdd = minRowId + clipboardRowCount - engineRowCount;

                if (rowsToAdd > 0)
                {
                    int cellCount = rowsToAdd * _grid.Columns.Count;
                    _fieldmgr.SendMessage(string.Format("ExpandMatrix {0}", cellCount));

                    engineRowCount += rowsToAdd;

                    // The grid's item count can differ from the engine count, so the UI catch-up
                    // is measured separately.
                    int uiRowCount = _grid.Items.Count;

                    int missingRows = engineRowCount - uiRowCount;
                    // SelectSingleNode returns the first matching row, and that row serves as the
                    // template for the new cells.
                    XmlNode lastRow = _baseDoc.SelectSingleNode("Data/row") as XmlNode;
                    for (int i = 0; i < missingRows; i++)
                    {
                        AppendNewRowInSource(uiRowCount, i, lastRow);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a row element numbered UIRowCount + id and marked filter="in". It holds one cell
        /// per grid column, built from the template's matching colN node (col1 for column 0), and
        /// the row is appended at the end of Data.
        /// </summary>
        private void AppendNewRowInSource(int UIRowCount, int id, XmlNode templateRow)
        {
            XmlNode rootNode = _baseDoc.SelectSingleNode("Data");
            XmlElement newRow = _baseDoc.CreateElement("row");
            newRow.SetAttribute("row", (id + UIRowCount).ToString());
            newRow.SetAttribute("filter", "in");
            for (int j = 0; j < _grid.Columns.Count; j++)
            {
                AppendNewCellInRow(j, newRow, templateRow.SelectSingleNode("col" + (j + 1).ToString()));
            }
            rootNode.AppendChild(newRow);
        }
    }
}
