/*
 * Handles drag and drop, unit conversion and on-demand value loading for a matrix widget whose
 * cells live in an XML document (_baseDoc) shown through a WPF DataGrid. Each cell's "a" attribute
 * holds a "block row column" address that ties it to an entry of _content, and
 * GetMatrixInfoMoniker turns that address into the moniker carried by drag packages. Dragging
 * builds a DragDropPackage from the selected cells. Drag-over checks the source process and EO
 * rules and auto-scrolls, and a drop is tried as a spreadsheet drop, then as an EO drop, then
 * routed by owner type or ID. Scroll events load visible values into a lazily cloned document and
 * keep partner matrices scrolled in step.
 */
#pragma warning disable CS1591

namespace Odf2Xaml
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using AspenHysysUnmanagedWrapper;
    using System.Diagnostics;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Xml;
    using AspenTech.AspenHysys.Localization;
    using System.Windows.Data;
    using AspenTech.AspenHysys.Infrastructure;

    public partial class MatrixBase : OdfWidget
    {
        /// <summary>
        /// Builds a cell element named "col" + (id + 1), so id 2 gives "col3", copying only those
        /// formatting, enable and unit attributes that templateCell actually has, then appends it
        /// to newRow; GetDimInfo later reads the number back after the three-letter prefix.
        /// </summary>
        private void AppendNewCellInRow(int id, XmlElement newRow, XmlNode templateCell)
        {
            XmlElement element = _baseDoc.CreateElement("col" + (id + 1));
            if (templateCell.Attributes.GetNamedItem("color") != null)
            {
                element.SetAttribute("color", templateCell.Attributes["color"].Value);
            }
            if (templateCell.Attributes.GetNamedItem("fontStyle") != null)
            {
                element.SetAttribute("fontStyle", templateCell.Attributes["fontStyle"].Value);
            }
            if (templateCell.Attributes.GetNamedItem("fontWeight") != null)
            {
                element.SetAttribute("fontWeight", templateCell.Attributes["fontWeight"].Value);
            }
            if (templateCell.Attributes.GetNamedItem("isEnable") != null)
            {
                element.SetAttribute("isEnable", templateCell.Attributes["isEnable"].Value);
            }
            if (templateCell.Attributes.GetNamedItem("showUnit") != null)
            {
                element.SetAttribute("showUnit", templateCell.Attributes["showUnit"].Value);
            }
            // The address is written only when the row carries a "row" attribute; for id 2 and row
            // "5" it becomes "2 5 0", with the third part fixed at 0.
            if (newRow.Attributes.GetNamedItem("row") != null)
            {
                element.SetAttribute("a", id + " " + newRow.Attributes["row"].Value + " 0");
            }
            // "info" keeps the block index as plain text, separate from the three-part address.
            element.SetAttribute("info", id.ToString());
            if (templateCell.Attributes.GetNamedItem("unit") != null)
            {
                element.SetAttribute("unit", templateCell.Attributes["unit"].Value);
            }
            // New cells start with the resource's empty-value text rather than a parsed number.
            element.InnerText = ODFWidgetRes.Str_Empty;
            newRow.AppendChild(element);
        }

        /// <summary>
        /// Returns a moniker based on the specified data grid cell position for use in drag and drop operations.
        /// </summary>
        /// <param name="cellInfo">The datagrid cell for which to obtain a moniker.</param>
        /// <returns>The matrix info moniker.</returns>
        public virtual string GetMatrixInfoMoniker(DataGridCellInfo cellInfo)
        {
            // No moniker can be built before the grid and the block list exist, so callers get
            // null and skip the cell.
            if (_grid == null || _content == null)
                return null;
            XmlNode selectedRow = cellInfo.Item as XmlNode; // Of type 'row'.
            if (selectedRow == null)
                return null;
            // The column's SortMemberPath names the cell's child element inside the row (such as
            // "col3"), which is how the grid column maps back to the XML cell.
            XmlNode selectedCell = selectedRow.SelectSingleNode(cellInfo.Column.SortMemberPath);
            if (selectedCell != null && selectedCell.Attributes["a"] != null)
            {
                // The address is expected to have three parts: block index, row, and an absolute
                // column that is rebased on the next line.
                string[] celladdr = selectedCell.Attributes["a"].Value.Split(' ');
                int id = 0;
                // Rewrites celladdr[2] in place so the column becomes relative to its own block
                // before FillDataMoniker sees it.
                GetCorrectCountColumn(ref celladdr);
                // The bounds check guards the _content lookup; an unparsable first part leaves id
                // 0 but fails TryParse, so the method returns null.
                if (int.TryParse(celladdr[0], out id) && id >= 0 && id < _content.Length)
                {
                    MatrixInfo mi = _content[id];
                    if (mi.IsControlAllowedDrag)
                    {
                        // Only blocks that allow dragging yield a moniker; the flag passed on is
                        // true only when the block's RunDirection is exactly "Same".
                        return FillDataMoniker(celladdr, mi.Moniker, mi.RunDirection == "Same");
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Converts an absolute column in arr[2] into a column inside block arr[0] by subtracting
        /// the TotalColumn of every earlier block. For example, with blocks of 2 and 3 columns and
        /// arr "2 5 7", col becomes 5 and arr[2] becomes "2". The array must have at least three
        /// parts and arr[0] must not exceed _content's length; an unparsable arr[0] means nothing
        /// is subtracted.
        /// </summary>
        public void GetCorrectCountColumn(ref string[] arr)
        {
            MatrixInfo[] content = _content;
            int id = 0;
            int col = 0;
            int addcol = 0;
            int.TryParse(arr[0], out id);
            int.TryParse(arr[2], out addcol);
            for (int i = 0; i < id; i++)
            {
                col += content[i].TotalColumn;
            }
            addcol -= col;
            arr[2] = addcol.ToString();
        }

        /// <summary>
        /// Finds the first numeric block whose UnitTypeMoniker equals moniker, locates its cell in
        /// the row and column taken from address, converts the cell's number through the host's
        /// ConvertUnit, reformats it, writes it back and reports the change. It stops after that
        /// first matching block, so at most one cell changes per call.
        /// </summary>
        public void ConvertUnit(string moniker, string address, string uct, string oldunit, string newunit)
        {
            // Only parts [1] and [2] of the address are used; the block index is replaced by the
            // position of the matching block.
            string[] add = address.Split(' ');

            int i = 0;
            foreach (MatrixInfo m in _content)
            {
                if (m is NumericMatrixInfo)
                {
                    NumericMatrixInfo nc = (NumericMatrixInfo)m;

                    if (nc.UnitTypeMoniker != null &&
                        nc.UnitTypeMoniker == moniker)
                    {
                        // okay, this is the right column.
                        string quickloc = i.ToString() + " " + add[1].ToString() + " " + add[2].ToString();
                        // Matches any child of any /Data/row whose "a" attribute equals quickloc
                        // exactly, such as "1 4 0", so the address string must match the stored
                        // format character for character.
                        XmlNode realcell = _baseDoc.SelectSingleNode("/Data/row/*[@a='" + quickloc + "']");
                        double val;
                        // A cell whose text is not a number, such as an empty cell, ends the
                        // search without changing anything.
                        if (!double.TryParse(realcell.InnerText, out val))
                        {
                            break;
                        }

                        // The unit type, the value and both unit names go to the host conversion,
                        // and "G30" keeps up to 30 significant digits before any column format is
                        // applied.
                        string nval = _fieldmgr.Hysys.ConvertUnit(uct, val, newunit, oldunit).ToString("G30");
                        if (m.Format != null)
                        {
                            nval = ConvertStringToFormat(nval, m.Format);
                        }
                        realcell.InnerText = nval;

                        // The change is reported only when the cell has an "isEnable" attribute
                        // that is not "false"; cells without the attribute are updated in the
                        // document but not reported.
                        if (realcell.Attributes["isEnable"] != null &&
                            realcell.Attributes["isEnable"].Value != "false")
                        {
                            CellDataChanged(quickloc, nval);
                        }
                        break;
                    }
                }
                // The index counts every block, numeric or not, so it matches the block position
                // used as the first part of the "a" address.
                i++;
            }
        }

        /// <summary>
        /// Extended mode clears both selected cells and items, Single mode clears only cells, and
        /// any other mode leaves the selection alone; exceptions are logged and shown instead of
        /// being thrown to the caller.
        /// </summary>
        internal void ClearSelections()
        {
            try
            {
                if (this._grid.SelectionMode == DataGridSelectionMode.Extended)
                {
                    this._grid.SelectedCells.Clear();
                    this._grid.SelectedItems.Clear();
                }
                else if (this._grid.SelectionMode == DataGridSelectionMode.Single)
                {
                    _grid.SelectedCells.Clear();
                }
            }
            catch (Exception exception)
            {
                ExceptionHelper.Log(exception, Hysys.GetContainer(), SystemEnvironment.ApplicationName, "MatrixBase.ClearSelections", showExceptionMessage: true);
            }
        }

        #region Drag and Drop
        /// <summary>
        /// Returns the cached flag set by InitializeDragAndDropCapabilities, so it stays false
        /// until that method has run.
        /// </summary>
        public override bool IsControlAllowedDrag
        {
            get
            {
                return _isControlAllowedDrag;
            }
        }

        public override bool IsControlAllowedDrop
        {
            get
            {
                return _isControlAllowedDrop;
            }
        }

        /// <summary>
        /// The grid is the element the base class uses to host drag and drop events for this
        /// widget.
        /// </summary>
        protected override UIElement DragDropControl
        {
            get
            {
                return _grid;
            }
        }

        /// <summary>
        /// Drag is enabled when at least one block allows dragging, and drop simply mirrors
        /// IsDropAllowed; both flags are reset to false first so the method can be rerun after the
        /// content changes.
        /// </summary>
        private void InitializeDragAndDropCapabilities()
        {
            _isControlAllowedDrag = false;
            if (this.Content != null)
            {
                foreach (var matrixInfo in this.Content)
                {
                    if (matrixInfo.IsControlAllowedDrag)
                    {
                        _isControlAllowedDrag = true;
                        break;
                    }
                }
            }

            _isControlAllowedDrop = false;
            if (this.IsDropAllowed)
            {
                _isControlAllowedDrop = true;
            }
        }

        /// <summary>
        /// Returns null, meaning no drag starts, when dragging is off, in copy-only mode, when the
        /// event source is not a DataGrid, or while a cell is being edited.
        /// </summary>
        protected override DragDropPackage CreateDragDropPackage(MouseEventArgs e)
        {
            if (!IsControlAllowedDrag)
                return null;

            if (CopyValueOnly)
                return null;
            
            var grid = e.Source as DataGrid;
            if (grid == null)
                return null;
            // While the edit text box is active, mouse movement belongs to text selection, so no
            // package is built.
            if (this._textBoxEdit != null && this._editing)
            {
                return null;
            }

            // Set data object based on selected 'cells'.
            DragDropPackage pkg = null;
            // A drag starts only when the press began inside a DataGridCell, so headers and scroll
            // bars never start one.
            if (grid != null && FindAncestor<DataGridCell>(e.OriginalSource, grid) != null)
            {
                pkg = AssembleDragDropPackage(grid);
            }

            return pkg;
        }

        /// <summary>
        /// Returns null when nothing is selected. In the normal mode each selected cell that has a
        /// moniker is added with its position relative to the top-left of the selection. In
        /// component-list mode each selected row becomes a connected variable identified by its row
        /// number and the text of its first child, and that text is collected into
        /// OriginalMonikers.
        /// </summary>
        public DragDropPackage AssembleDragDropPackage(DataGrid grid)
        {
            DragDropPackage pkg = null;

            if (grid.SelectedCells.Count > 0)
            {
                pkg = new DragDropPackage(DragDropPackage.DataFormatEnum.WpfHysysDragDropFormat, null);
                pkg.SourceID = ID;
                pkg.SourceHandle = GetViewableHandle();

                if (!IsComponetListDragDrop)
                {
                    int xShift, yShift;
                    xShift = yShift = 0; // in case no cells is selected.
                    if (grid.SelectedCells.Count > 0)
                    {
                        // Item1 is the row and Item2 the column, so cells at (3,2) and (5,4) give
                        // shifts 3 and 2, and the cells are then packed as (0,0) and (2,2).
                        xShift = grid.SelectedCells.Min(minXGrid => GetDimInfo(minXGrid, 0, 0).Item1);
                        yShift = grid.SelectedCells.Min(minYGrid => GetDimInfo(minYGrid, 0, 0).Item2);
                    }
                    foreach (DataGridCellInfo cellInfo in grid.SelectedCells)
                    {
                        string mi = GetMatrixInfoMoniker(cellInfo);
                        if (mi != null)
                        {
                            CreateDragDropPackage(mi, GetDimInfo(cellInfo, xShift, yShift), pkg);
                        }
                    }
                }
                else
                {
                    // Counts only variables the package accepted, so accepted rows get consecutive
                    // positions 0, 1, 2.
                    int index = 0;
                    foreach (DataGridCellInfo cellInfo in grid.SelectedCells)
                    {
                        XmlNode selectedRow = cellInfo.Item as XmlNode; // Of type 'row'.
                        if (selectedRow == null)
                            continue;

                        int selectedRowIndex = 0;
                        string varDesc = null;
                        // A row with no "row" attribute keeps index 0, while a row whose attribute
                        // is not a number is skipped entirely.
                        if (selectedRow.Attributes["row"] != null
                            && !int.TryParse(selectedRow.Attributes["row"].Value, out selectedRowIndex))
                        {
                            continue;
                        }

                        // The row's first child holds the variable description; without it varDesc
                        // stays null.
                        if (selectedRow.FirstChild != null)
                        {
                            varDesc = selectedRow.FirstChild.InnerText;
                        }

                        if (pkg.CanAddVariable(selectedRowIndex, varDesc))
                        {
                            pkg.AddConnectedVariable(selectedRowIndex, varDesc, index, 0);
                            index++;
                        }

                        // The Contains check adds each description only once, even when several
                        // cells of the same row are selected.
                        if (!pkg.OriginalMonikers.Contains(selectedRow.FirstChild.InnerText))
                        {
                            pkg.OriginalMonikers.Add(selectedRow.FirstChild.InnerText);
                        }
                    }
                }
            }

            return pkg;
        }

        /// <summary>
        /// Reads the row from the row's "row" attribute and the column from the digits after the
        /// three-letter prefix of SortMemberPath, so "col12" gives 12; missing or unparsable values
        /// count as 0. For row 5, "col4" and shifts 3 and 2 the result is (2,2).
        /// </summary>
        private Tuple<int, int> GetDimInfo(DataGridCellInfo cellInfo, int xShift = 0, int yShift = 0)
        {
            int row = 0;
            int column = 0;
            XmlNode selectedRow = cellInfo.Item as XmlNode; // Of type 'row'.
            if (selectedRow != null && selectedRow.Attributes["row"] != null)
            {
                int.TryParse(selectedRow.Attributes["row"].Value, out row);
                int.TryParse(cellInfo.Column.SortMemberPath.Substring(3), out column);
            }

            return new Tuple<int, int>(row - xShift, column - yShift);
        }

        /// <summary>
        /// Accepts a copy only for packages created in this same process, in either the native or
        /// the string-based format, and sets None otherwise. EO matrices also require every item to
        /// pass CanDropToEO. When the drop is still allowed, the grid scrolls one line when the
        /// pointer is over the first visible row or the last row of the viewport. The base handler
        /// runs in every case.
        /// </summary>
        protected override void OnControlDragOver(DragEventArgs e)
        {
            object obj = null;
            DragDropPackage.DataFormatEnum dataFormat = DragDropPackage.GetDataFormatAndObject(e, out obj);
            if (obj != null)
            {
                e.Effects = DragDropEffects.Copy; // Start out assuming it's ok.
                e.Handled = true;

                DragDropPackage pkg = null;
                if (dataFormat == DragDropPackage.DataFormatEnum.WpfHysysDragDropFormat)
                {
                    pkg = obj as DragDropPackage;
                }
                else if (dataFormat == DragDropPackage.DataFormatEnum.WpfAFAMDragDropFormat)
                {
                    pkg = new DragDropPackage(dataFormat, obj as string);
                }

                // Comparing ProcessID with the current process rejects packages dragged in from
                // another running instance, whose handles would not be valid here.
                if (pkg != null && pkg.ProcessID == System.Diagnostics.Process.GetCurrentProcess().Id)
                {
                    // Check drop to EO first.
                    if (AllowDropToEO())
                    {
                        long sourceHandle = pkg.SourceHandle;
                        long viewableHandle = this.GetViewableHandle();
                        for (int i = 0; i < pkg.OriginalMonikers.Count(); i++)
                        {
                            string originalMonikers = pkg.OriginalMonikers[i];
                            // With no source handle, the per-item handle and description come from
                            // ViewableHandles and VarDescs at the same index as OriginalMonikers,
                            // so those lists must be at least as long.
                            if (pkg.SourceHandle == 0)
                            {
                                // Has to use ViewableHandle
                                sourceHandle = pkg.ViewableHandles.ElementAt(i);
                                originalMonikers = pkg.VarDescs.ElementAt(i);
                            }

                            // One rejected item marks the whole drag as not droppable.
                            if (!CDragDropHelper.CanDropToEO(viewableHandle, sourceHandle, originalMonikers))
                            {
                                e.Effects = DragDropEffects.None;
                                break;
                            }
                        }
                    }

                    if (e.Effects != DragDropEffects.None)
                    {
                        // Drag scroll
                        DataGrid dataGrid = this._grid;
                        if (dataGrid != null)
                        {
                            Point point = e.GetPosition(dataGrid);

                            // The header height is taken from the header of column _curcol when it
                            // is a visible EmptyHeader, and is 0 otherwise; a pointer over the
                            // header causes no scrolling.
                            EmptyHeader emptyHeader = dataGrid.Columns[_curcol].Header as EmptyHeader;
                            double height = emptyHeader?.IsVisible == true
                                ? (emptyHeader.Parent as DataGridColumnHeader).ActualHeight : 0;
                            if (height >= point.Y)
                            {
                                return;
                            }

                            bool needScrollUp = false;
                            bool needScrollDown = false;

                            ScrollViewer scrollViewer
                                = dataGrid.Template.FindName(DataGridScrollViewer, dataGrid)as ScrollViewer;
                            if (scrollViewer?.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                            {
                                // With CanContentScroll true, offsets are counted in items, so
                                // VerticalOffset is used as the index of the first visible row.
                                if (scrollViewer?.CanContentScroll == true)
                                {
                                    double minIndex = scrollViewer.VerticalOffset;
                                    // At offset 0 there is nothing above to scroll to.
                                    if (minIndex > 0.0)
                                    {
                                        DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator
                                            .ContainerFromIndex((int)minIndex);
                                        if (height + row.ActualHeight >= point.Y)
                                        {
                                            needScrollUp = true;
                                        }
                                    }

                                    if (!needScrollUp)
                                    {
                                        // ViewportHeight also counts items here, and row heights
                                        // are added from the bottom of the header to find the row
                                        // under the pointer. With offset 20 and a viewport of 10,
                                        // rows 20 to 29 are checked, and only a pointer over row
                                        // 29 (i = 9) scrolls down.
                                        for (int i = 0; i < (int)scrollViewer.ViewportHeight; i++)
                                        {
                                            int index = i + (int)minIndex;
                                            // Stops before the final item, so a pointer over the
                                            // last item does not request a further scroll.
                                            if (index >= dataGrid.Items.Count - 1)
                                            {
                                                break;
                                            }                    
                                            DataGridRow row = (DataGridRow)dataGrid
                                                .ItemContainerGenerator.ContainerFromIndex(index);
                                            // Rows outside the generated containers have no
                                            // DataGridRow, which ends the walk.
                                            if (row == null)
                                            {
                                                break;
                                            }
                                            
                                            double rowHeight = row.ActualHeight;
                                            if (height <= point.Y && point.Y <= height + rowHeight)
                                            {
                                                if (i != (int)scrollViewer.ViewportHeight - 1)
                                                {
                                                    break;
                                                }
                                                needScrollDown = true;
                                                break;
                                            }
                                            height = height + rowHeight;
                                        }
                                    }

                                    if (needScrollUp)
                                    {
                                        // Queuing at Input priority runs the scroll after the
                                        // current event, one line per drag-over event, so holding
                                        // the pointer at the edge keeps scrolling as events
                                        // repeat.
                                        this.Dispatcher.BeginInvoke(new Action(() => scrollViewer.LineUp()),
                                            DispatcherPriority.Input);
                                    }
                                    else if (needScrollDown)
                                    {
                                        this.Dispatcher
                                            .BeginInvoke(new Action(() => scrollViewer.LineDown()),
                                                DispatcherPriority.Input);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            base.OnControlDragOver(e);
        }

        /// <summary>
        /// When true, HandleTheSpreadSheetCase hands the whole package to SpreadsheetDropHelper
        /// instead of placing items cell by cell.
        /// </summary>
        public bool IsDropToSpreadSheet
        {
            get;
            set;
        }

        /// <summary>
        /// True for the two databank owner types; it switches dragging to row-based packages and
        /// dropping to the component-list branches of OnControlDrop.
        /// </summary>
        public bool IsComponetListDragDrop
        {
            get
            {
                string ownerType = OwnerObjType();
                return ownerType == "HYSYS Databanks" || ownerType == "Aspen Properties Databanks";
            }
        }

        /// <summary>
        /// Only matrices accepted by AllowDropToEO take part. Each item is dropped at row rowNo +
        /// i, so consecutive items land on consecutive rows, while rowNo -1 is passed unchanged for
        /// every item. Returns true when the drop was consumed and false otherwise, so
        /// OnControlDrop can continue.
        /// </summary>
        public bool HandleTheEOCase(DragDropPackage packIn, DragEventArgs e, int rowNo, int colNo)
        {
            if (packIn != null)
            {
                // EO Case
                if (AllowDropToEO())
                {
                    long sourceHandle = packIn.SourceHandle;
                    long viewableHandle = this.GetViewableHandle();

                    for (int i = 0; i < packIn.OriginalMonikers.Count(); i++)
                    {
                        string originalMonikers = packIn.OriginalMonikers[i];
                        if (packIn.SourceHandle == 0)
                        {
                            // Has to use ViewableHandle
                            sourceHandle = packIn.ViewableHandles.ElementAt(i);
                            originalMonikers = packIn.VarDescs.ElementAt(i);
                        }

                        CDragDropHelper.DropToEO(viewableHandle, sourceHandle, originalMonikers, 
                            ID, rowNo == -1 ? rowNo : rowNo + i, colNo);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when the spreadsheet path does not apply, letting OnControlDrop continue.
        /// Otherwise it finds the column and row under the pointer and either hands the package to
        /// the spreadsheet helper or places items into cells. A drop over the header is passed to
        /// the base handler and counts as handled.
        /// </summary>
        public bool HandleTheSpreadSheetCase(DragDropPackage packIn, DragEventArgs e)
        {
            if (packIn != null)
            {
                if (!AllowDropToSpreadsheet())
                {
                    return false;
                }
                int countCol = 0;
                int countRow = 0;
                long sourceHandle = packIn.SourceHandle;
                long viewableHandle = this.GetViewableHandle();
                // SpreadShtSize fills the column and row counts, and its result decides whether
                // items are placed cell by cell when IsDropToSpreadSheet is false.
                bool spreadSheetIsEmpty = CDragDropHelper.SpreadShtSize(sourceHandle, ref countCol, ref countRow);

                DataGrid dataGrid = this._grid;
                if (dataGrid != null)
                {
                    int currentCol = 0;
                    int currentRow = 0;

                    Point point = e.GetPosition(dataGrid);

                    // look up current column;

                    double currentTotalWidth = 0;

                    EmptyHeader emptyHeader = dataGrid.Columns[_curcol].Header as EmptyHeader;
                    double rowHeight = emptyHeader?.IsVisible == true
                        ? (emptyHeader.Parent as DataGridColumnHeader).ActualHeight : 0;
                    if (rowHeight >= point.Y)
                    {
                        base.OnControlDrop(e);
                        return true;
                    }

                    ScrollViewer scrollViewer = dataGrid.Template.FindName(DataGridScrollViewer, dataGrid) as ScrollViewer;
                    for (int i = 0; i < dataGrid.Columns.Count; i++)
                    {
                        currentTotalWidth += dataGrid.Columns[i].ActualWidth;
                        // Widths are summed in Columns order and compared with the pointer X plus
                        // the horizontal offset, so scrolled-out columns still count. With widths
                        // 100, 80, 120 and X 150 at offset 0, column 1 is chosen.
                        if (currentTotalWidth >= point.X + scrollViewer.HorizontalOffset)
                        {
                            currentCol = i;
                            break;
                        }
                    }
                    // The row search starts at VerticalOffset, taken as the first visible item,
                    // and rowHeight already includes the header height.
                    for (int i = (int)scrollViewer.VerticalOffset; i < dataGrid.Items.Count; i++)
                    {
                        DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(i);
                        rowHeight += row.ActualHeight;
                        if (rowHeight >= point.Y)
                        {
                            currentRow = i;
                            break;
                        }
                    }

                    if (this.IsDropToSpreadSheet)
                    {
                        // The helper receives the column index minus one together with the row
                        // found under the pointer.
                        SpreadsheetDropHelper.DropPackageToSpreadSheet(viewableHandle, packIn, (currentCol) - 1, currentRow);
                        return true;
                    }
                    else
                    {
                        if (spreadSheetIsEmpty)
                        {
                            // Items fill cells downward from the target cell, wrapping to row 0 of
                            // the next column and stopping when columns run out. With 10 rows, a
                            // start at row 9 of column 1 and 3 items, the cells are (9,1), (0,2)
                            // and (1,2).
                            for (int i = 0, totalValue = packIn.OriginalMonikers.Count; i < totalValue; i++)
                            {
                                DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(currentRow);
                                if (row != null)
                                {
                                    FrameworkElement elem = dataGrid.Columns[currentCol].GetCellContent(row);
                                    if (elem != null)
                                    {
                                        DataGridCell cell = elem.Parent as DataGridCell;
                                        DataGridCellInfo info = new DataGridCellInfo(cell);
                                        string moniker = GetMatrixInfoMoniker(info);
                                        if (moniker != null)
                                        {
                                            long variableHandle = 0;
                                            string actualVariableMsg = null;
                                            // The target cell's moniker is resolved to a variable
                                            // handle and message, which DropToSpreadSheet then
                                            // uses with the source moniker at the same index.
                                            CDragDropHelper.FindActualVariableMsg(viewableHandle, moniker,
                                                ref variableHandle, ref actualVariableMsg);
                                            string originMonikers = packIn.OriginalMonikers[i];
                                            CDragDropHelper.DropToSpreadSheet(sourceHandle, originMonikers,
                                                variableHandle, actualVariableMsg);
                                        }
                                    }
                                }

                                currentRow++;

                                if (currentRow >= dataGrid.Items.Count)
                                {
                                    // next column
                                    currentCol++;
                                    currentRow = 0;
                                }
                                if (currentCol >= dataGrid.Columns.Count)
                                {
                                    break;
                                }
                            }
                            // Reports the drop as handled even if some target cells had no
                            // container or no moniker.
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Check if drop to not spreadsheet cases, such as case study, data recon, data logger or process data table.
        /// </summary>
        /// <returns></returns>
        private bool AllowDropToSpreadsheet()
        {
            // EO matrices are checked first, so they never take the spreadsheet path.
            if (AllowDropToEO())
            {
                return false;
            }

            string[] arrayMatrixNota = { "Case Study", "Data Recon", "Data Logger", "Process Data Table" };
            string ownerType = OwnerObjType();
            foreach (var type in arrayMatrixNota)
            {

                if (ownerType == type)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares ID against each listed prefix ignoring case, so "EOPortMatrix2" matches while
        /// an ID that only contains a prefix later on does not.
        /// </summary>
        private bool AllowDropToEO()
        {
            // Specific matrix which drop is allowed.
            string[] arrayMatrixAllowDrop = { "EOInputsDontShow", "EOInputsDoShow", "LTermMatrix", 
                "SSTermMatrix", "SpecGrpMatrix", "MeasConnMatrix", "AliasMatrix", "IndepVariableMatrix",
                "DepVariableMatrix", "EOConnectionMatrix", "EOPortMatrix" };
            foreach (var type in arrayMatrixAllowDrop)
            {
                if (ID.StartsWith(type, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Tries the spreadsheet case first, then works out the target row and column, then tries
        /// the EO case, then routes the package by owner type or ID. The base handler runs only
        /// when none of the early returns is taken.
        /// </summary>
        protected override void OnControlDrop(DragEventArgs e)
        {
            Object dataObj = null;
            DragDropPackage.DataFormatEnum dataFormat = DragDropPackage.GetDataFormatAndObject(e, out dataObj);
            if (dataObj != null)
            {
                e.Effects = DragDropEffects.Copy; // Start out assuming it's ok.
                e.Handled = true;

                DragDropPackage pkg = null;
                if (dataFormat == DragDropPackage.DataFormatEnum.WpfHysysDragDropFormat)
                {
                    pkg = dataObj as DragDropPackage;
                }
                else if (dataFormat == DragDropPackage.DataFormatEnum.WpfAFAMDragDropFormat)
                {
                    pkg = new DragDropPackage(dataFormat, dataObj as string);
                }

                if (pkg != null && pkg.ProcessID == System.Diagnostics.Process.GetCurrentProcess().Id)
                {
                    if (this.HandleTheSpreadSheetCase(pkg, e))
                    {
                        return;
                    }

                    DataGrid grid = this._grid;

                    // drop annotation
                    int rowNo = -1;
                    int colNo = -1;
                    Point point = e.GetPosition(grid);
                    EmptyHeader emptyHeader = grid.Columns[_curcol].Header as EmptyHeader;
                    double rowHeight = emptyHeader?.IsVisible == true
                        ? (emptyHeader.Parent as DataGridColumnHeader).ActualHeight : 0;
                    
                    // Sets rowNo to 0 above the bottom of the header, to Items.Count below the
                    // grid so the drop appends, or to the row under the pointer; it stays -1 when
                    // no row is found.
                    if (rowHeight > point.Y)
                    {
                        rowNo = 0;
                    }
                    else if (point.Y > grid.ActualHeight)
                    {
                        rowNo = grid.Items.Count;
                    }
                    else
                    {
                        ScrollViewer scrollViewer = grid.Template.FindName(DataGridScrollViewer, grid) as ScrollViewer;
                        for (int i = (int)scrollViewer.VerticalOffset; i < grid.Items.Count; i++)
                        {
                            DataGridRow row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(i);
                            rowHeight += row.ActualHeight;
                            if (rowHeight >= point.Y)
                            {
                                rowNo = i;
                                break;
                            }
                        }
                        double columnWidth = 0;
                        // Sorting by DisplayIndex follows the order the user sees after reordering
                        // columns, and colNo becomes the Index of the block whose Label equals the
                        // column header text, or stays -1.
                        IEnumerable<DataGridColumn> sortedColumns = grid.Columns
                           .OrderBy(col => col.DisplayIndex);
                        foreach (var column in sortedColumns)
                        {
                            columnWidth += column.ActualWidth;
                            if (columnWidth >= point.X + scrollViewer.HorizontalOffset)
                            {
                                string columnHeader = (column.Header as ColumnHeader)?.Header;
                                if (columnHeader == null)
                                {
                                    break;
                                }
                                foreach (MatrixInfo matrixInfo in _content)
                                {
                                    if (matrixInfo.Label == columnHeader)
                                    {
                                        colNo = matrixInfo.Index;
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }
                    if (this.HandleTheEOCase(pkg, e, rowNo, colNo))
                    {
                        return;
                    }
                   
                    // This should never ever use 'IsInProcViewableObj()' because this widget doesn't make 
                    // HYSYS operate on its own content, it merely displays to the user some interpretation 
                    // of data or converts between representations of the data.
                    long viewableHandle = this.GetViewableHandle(); // What we want to operate on.
                    if (IsComponetListDragDrop)
                    {
                        // When the source is this same list, the descriptions are joined with
                        // spaces, so "A" and "B" become "A B", and dropped at rowNo.
                        if (ID == pkg.SourceID)
                        {
                            string variableDesc = null;
                            foreach (string desc in pkg.VarDescs)
                            {
                                if (variableDesc == null)
                                {
                                    variableDesc = desc;
                                }
                                else
                                {
                                    variableDesc = variableDesc + " " + desc;
                                }
                            }
                            CDragDropHelper.DropToComponentListIthPosition(viewableHandle, pkg.SourceHandle, variableDesc, rowNo);
                        }
                        else
                        {
                            string handleStr = null;
                            foreach (long handle in pkg.ViewableHandles)
                            {
                                // Each handle is cast to int before being joined into the
                                // space-separated string.
                                int h = (int)handle;
                                if (handleStr == null)
                                {
                                    handleStr = h.ToString();
                                }
                                else
                                {
                                    handleStr = handleStr + " " + h.ToString();
                                }
                            }

                            // Only this ID accepts drops from other lists, and only from the
                            // listed source IDs; any other combination does nothing.
                            if (ID == "mtrxCurrentAtt")
                            {
                                if (pkg.SourceID == "mtxAvailCompsList")
                                {
                                    CDragDropHelper.DropToComponentListFromPure(viewableHandle, pkg.SourceHandle, handleStr, rowNo);
                                }
                                else if (pkg.SourceID == "HypoProps" || pkg.SourceID == "SolidProps")
                                {
                                    CDragDropHelper.DropToComponentListFromHypos(viewableHandle, pkg.SourceHandle, handleStr, rowNo);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Skips drops where both the ID and the viewable handle match the source,
                        // that is, a matrix dropping onto itself.
                        if ((ID != pkg.SourceID) ||
                            (viewableHandle != pkg.SourceHandle))
                        {
                            // ViewableHandles and VarDescs are read at the same index, and prefix
                            // checks on ID come before the exact matches; any ID not listed falls
                            // through to DropToCaseStudy.
                            for (int i = 0; i < pkg.ViewableHandles.Count(); i++)
                            {
                                long sourceHandle = pkg.ViewableHandles.ElementAt(i);
                                string originalMonikers = pkg.VarDescs.ElementAt(i);
                                if (ID.StartsWith("DataFitSetUpMatrix", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    CDragDropHelper.DropToDataFit(viewableHandle, sourceHandle, originalMonikers);
                                }
                                else if (ID.StartsWith("FitParamWSM", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    CDragDropHelper.DropToDataFitParam(viewableHandle, sourceHandle, originalMonikers);
                                }
                                else if (ID == "SummaryIndVarMatrix")
                                {
                                    // The last argument is 0 for the independent-variable summary
                                    // and 1 for the dependent one; the planning branches below use
                                    // the same values together with rowNo.
                                    CDragDropHelper.DropToUtilityPIMSSprt(viewableHandle, sourceHandle, originalMonikers, 0);
                                }
                                else if (ID == "SummaryDepVarMatrix")
                                {
                                    CDragDropHelper.DropToUtilityPIMSSprt(viewableHandle, sourceHandle, originalMonikers, 1);
                                }
                                else if (ID == "WorkSheetMatrixRTiVars")
                                {
                                    CDragDropHelper.DropToOnlineConnectivity(viewableHandle, sourceHandle, originalMonikers);
                                }
                                else if (ID == "HYPlanUtilInds")
                                {
                                    CDragDropHelper.DropToHYPlanUtil(viewableHandle, sourceHandle, originalMonikers, rowNo, 0);
                                }
                                else if (ID == "HYPlanUtilDeps")
                                {
                                    CDragDropHelper.DropToHYPlanUtil(viewableHandle, sourceHandle, originalMonikers, rowNo, 1);
                                }
                                else
                                {
                                    CDragDropHelper.DropToCaseStudy(viewableHandle, sourceHandle, originalMonikers);
                                }
                            }
                        }
                    }
                }
            }

            base.OnControlDrop(e);
        }
	#endregion // #region Drag and Drop

        /// <summary>
        /// Runs its setup once per grid, tracked in _scrollBarInitializedGrids. It stores the grid
        /// in the scroll viewer's Tag so the scroll handler can find it again, wires the scroll and
        /// load events, and loads the initially visible values.
        /// </summary>
        internal protected virtual void OnDataGridTemplateApplied(DataGrid grid)
        {
            if (this._scrollBarInitializedGrids.Contains(grid))
            {
                return;
            }
            this._scrollBarInitializedGrids.Add(grid);

            ScrollViewer scrollViewer
                = grid.Template.FindName(DataGridScrollViewer, grid) as ScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.Tag = grid;
                scrollViewer.ScrollChanged += DataGrid_ScrollViewer_ScrollChanged;
                scrollViewer.Loaded += scrollViewer_Loaded;
                LoadVisibleValues(grid);
            }
        }

        /// <summary>
        /// On load, copies a partner matrix's horizontal or vertical offset when that offset is
        /// non-zero, so a new view opens at the same scroll position as the matrix it follows.
        /// </summary>
        void scrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.SynchronizeXOriginMatrix != null)
            {
                MatrixBase dataGrt = (MatrixBase)this._fieldmgr.FindNearestWidget(this.SynchronizeXOriginMatrix, this.ID);
                if (dataGrt != null)
                {
                    double offset = dataGrt.GetScrollViewerOffset(vertical: false);
                    if (offset != 0)
                        ((ScrollViewer)sender).ScrollToHorizontalOffset(offset);
                }
            }
            if (this.SynchronizeYOriginMatrix != null)
            {
                MatrixBase dataGrt = (MatrixBase)this._fieldmgr.FindNearestWidget(this.SynchronizeYOriginMatrix, this.ID);
                if (dataGrt != null)
                {
                    double offset = dataGrt.GetScrollViewerOffset(vertical: true);
                    if (offset != 0)
                        ((ScrollViewer)sender).ScrollToVerticalOffset(offset);
                }
            }
        }

        void DataGrid_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // While the flag is set, the first event with a non-zero offset change only clears it
            // and returns, which skips loading, partner scrolling and size handling for that
            // event.
            if (_bSyncScrolled)
            {
                //If the scrolling comes from os function instead of user control,just clear the flag
                //so that we can continue do the syn scroll logic
                if (e.HorizontalChange != 0 || e.VerticalChange != 0)
                {
                    _bSyncScrolled = false;
                    return;
                }
            }

            //only do the sync for the datagrid scroll changed itself,not its child,like the TabItem container selection
            if (e.OriginalSource != sender)
                return;

            // Viewport size changes also trigger loading, because resizing can bring new rows or
            // columns into view.
            if (e.HorizontalChange != 0.0 || e.VerticalChange != 0.0 || e.ViewportHeightChange != 0.0 || e.ViewportWidthChange != 0.0)
            {
                DataGrid grid = (sender as ScrollViewer).Tag as DataGrid;
                LoadVisibleValues(grid);

                if (this.SynchronizeYOriginMatrix != null && e.VerticalChange != 0.0)
                {
                    MatrixBase dataGrt = (MatrixBase)this._fieldmgr.FindNearestWidget(this.SynchronizeYOriginMatrix, this.ID);
                    // Only the vertical offset is sent to the partner, with -1 in the horizontal
                    // slot; the horizontal case below does the reverse.
                    if (dataGrt != null)
                        dataGrt.ScrollToOffset(-1, ((ScrollViewer)sender).VerticalOffset);
                }
                if (this.SynchronizeXOriginMatrix != null && e.HorizontalChange != 0.0)
                {
                    MatrixBase dataGrt = (MatrixBase)this._fieldmgr.FindNearestWidget(this.SynchronizeXOriginMatrix, this.ID);
                    if (dataGrt != null)
                        dataGrt.ScrollToOffset(((ScrollViewer)sender).HorizontalOffset, -1);
                }

            }

            // The size handler runs on every event that gets this far, even when nothing moved.
            this._grid_SizeChanged((sender as ScrollViewer).Tag, null);
        }

        /// <summary>
        /// For each text-with-browse column, rebinds the first TextBlock inside the cell's Grid to
        /// a copy of the column's XPath binding whose source is the row's item, so the text comes
        /// straight from that row's XML node.
        /// </summary>
        private void LoadVisibleValues(DataGrid grid, DataGridRow row)
        {
            var columns = grid.Columns;
            foreach (var column in columns)
            {
                if (column is OdfDataGridTextWithBrowseColumn)
                {
                    FrameworkElement cell = column.GetCellContent(row);
                    if (cell != null)
                    {
                        Grid grd = cell as Grid;
                        if (grd != null)
                        {
                            TextBlock inputCell = grd.Children[0] as TextBlock;
                            Binding bindCopy = new Binding();
                            Binding bind = (column as OdfDataGridTextWithBrowseColumn).Binding as Binding;
                            if (bind != null)
                            {
                                bindCopy.XPath = bind.XPath;
                                bindCopy.Source = row.Item;
                                inputCell.SetBinding(TextBlock.TextProperty, bindCopy);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This method updates all of the visible cells so they don't need to be looked up
        /// when updated value is returned.
        /// </summary>
        private void LoadVisibleValues(DataGrid grid)
        {
            // Only grids bound to an XmlDocument are loaded; any other data context is left alone.
            if (grid.DataContext == null)
            {
                return;
            }
            if (grid.DataContext as XmlDocument == null)
            {
                return;
            }

            // Each BeingTimingBlock call is paired with an EndTimingBlock, and the blocks nest, so
            // the outer timing covers the whole method.
            TimingDebugger.BeingTimingBlock(this.GetType().Name + ".LoadVisibleValues(DataGrid grid)");

            TimingDebugger.BeingTimingBlock(this.GetType().Name + ".GetVisibleRowItems(DataGrid grid)");
            var rows = GetVisibleRowItems(grid);
            TimingDebugger.EndTimingBlock();

            TimingDebugger.BeingTimingBlock(this.GetType().Name + ".GetVisibleColumns(DataGrid grid)");
            var columns = GetVisibleColumns(grid);
            TimingDebugger.EndTimingBlock();

            XmlDocument dataContext = grid.DataContext as XmlDocument;
            XmlDocument clonedXml = null;

            // The clone is made only when EnsureLoadData first asks for it, so a pass where no
            // cell needs loading copies nothing.
            var clonedXmlLazy = new Func<XmlDocument>(() =>
            {
                if (clonedXml == null)
                {
                    TimingDebugger.BeingTimingBlock("(grid.DataContext as XmlDocument).Clone() as XmlDocument");
                    clonedXml = (grid.DataContext as XmlDocument).Clone() as XmlDocument;
                    TimingDebugger.EndTimingBlock();
                }
                return clonedXml;
            });

            bool loadedDataFromHysys = false;

            // Visits each cell at the crossing of a visible row and a visible column.
            foreach (XmlNode cellNode in EnumerateCellNodes(rows, columns))
            {
                TimingDebugger.BeingTimingBlock(this.GetType().Name + ".EnsureLoadData(XmlNode cellNode)");

                bool estimateValueReturnedFromHysys = EnsureLoadData(cellNode, clonedXmlLazy);
                if (estimateValueReturnedFromHysys)
                {
                    loadedDataFromHysys = true;
                }

                TimingDebugger.EndTimingBlock();
            }

            TimingDebugger.BeingTimingBlock("grid.DataContext = clonedXml");
            // if we've changed any of the attributes in the clone we can now copy that back to the grid
            if (loadedDataFromHysys)
            {
                // Every grid of the container is switched to the clone, and _baseDoc is replaced
                // as well, so later XPath lookups such as those in ConvertUnit see the loaded
                // values.
                foreach (var dataGrid in ((MatrixContainer)_control).DataGrids)
                {
                    dataGrid.DataContext = clonedXml;
                }
                // update the _baseDoc baseline document
                _baseDoc = clonedXml;
            }
            TimingDebugger.EndTimingBlock();

            TimingDebugger.EndTimingBlock();
        }


    }
}
