/*
 * Adapts a grid control to a matrix widget. The constructor fixes the grid's behaviour, and most
 * overridden hooks pass work such as copying, pasting, selection changes, messaging and context
 * menus to the owning MatrixWidget. Keyboard handling adds Delete preprocessing, Ctrl+Shift+C copy
 * with labels, Esc and F2 edit toggling, and an Enter move that goes down or right according to
 * the widget's EnterMotion and wraps at the grid edges. On Delete, each eligible selected cell is
 * cleared according to its field type, and then any per-field delete messages are sent with row
 * and column placeholders filled from the selection.
 */
namespace Odf2Xaml.Matrix2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using AspenTech.Engineering.GridControls;
    using AspenTech.Engineering.GridControls.EventArgs;
    using AspenTech.Engineering.GridControls.Internal;

    /// <summary>
    /// Grid used by a MatrixWidget; it holds the widget for its whole lifetime and calls back into
    /// it from its event overrides.
    /// </summary>
    public class MatrixGridControl : GridControl
    {
        private readonly ContextMenuHelper _contextMenuHelper;

        /// <summary>
        /// The owner is required because nearly every override below dereferences OwnerWidget
        /// without checking it.
        /// </summary>
        public MatrixGridControl(MatrixWidget ownerWidget)
        {
            if (ownerWidget == null)
            {
                throw new ArgumentNullException("ownerWidget");
            }

            OwnerWidget = ownerWidget;
            AllowRecordFiltering = false;
            AllowRowReorder = false;
            HeadersVisibility = DataGridHeadersVisibility.Column;
            VerticalScrollUpdateLayout = true;
            // The helper is given this grid and builds the default context menu each time it
            // opens.
            _contextMenuHelper = new ContextMenuHelper(this);
        }

        public MatrixWidget OwnerWidget { get; private set; }

        #region Event Handers

        protected override void OnCurrentCellChanged(DataCellInfo oldValue, DataCellInfo newValue)
        {
            base.OnCurrentCellChanged(oldValue, newValue);
            OwnerWidget.OnCurrentCellChanged(oldValue, newValue);
        }

        protected override void OnSelectionChanged()
        {
            base.OnSelectionChanged();
            OwnerWidget.OnSelectionChanged();
        }

        /// <summary>
        /// The widget is notified before the base handler runs, unlike the current-cell and
        /// selection hooks, which notify it after.
        /// </summary>
        protected override void OnFirstTimeGridLoaded()
        {
            OwnerWidget.OnFirstTimeGridLoaded();
            base.OnFirstTimeGridLoaded();
        }

        protected override void OnCellPopupOpening(GridControlCellPopupEventArgs e)
        {
            // Units are filled before the base handler so the popup that is about to open can
            // already show the unit list.
            TryFillUnitsSource(e.GridControlCell.Cell);

            base.OnCellPopupOpening(e);
        }

        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            // The cell under the mouse is resolved first; a double-click outside a cell, or on a
            // cell without data, sends nothing.
            var cell = GridControlHelper.GetCellControl(e, this);
            if (cell != null && cell.Cell != null)
            {
                TrySendMessage(cell.Cell);
            }

            base.OnPreviewMouseDoubleClick(e);
        }

        /// <summary>
        /// Sends the current cell's message only when its field has a non-empty Message and the
        /// cell's first data index is 4; in every other case it returns without doing anything.
        /// </summary>
        public void OnPorcessHotKeyCtrlK()
        {
            var currentCell = CurrentCell;
            var cell = GridControlHelper.GetCellData(DataGrid.CurrentCell);
            if (cell == null)
            {
                return;
            }

            var field = cell.GetField();
            if(field == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(field.Message))
            {
                return;
            }

            if(new DataCellInfo(cell.Row, cell.Column).GetDataIndex1() != 4)
            {
                return;
            }

            TrySendMessage(cell);
        }


        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // The key is marked handled only when the delete preprocessing did the clearing,
                // which keeps the base grid from running its own Delete as well.
                if (TryPreprocessDeleteKey())
                {
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.C && Keyboard.Modifiers.HasFlag((ModifierKeys.Control | ModifierKeys.Shift)))
            {
                if (CopyWithLabel())
                {
                    e.Handled = true;
                }
            }

            // The current cell is captured before base key handling runs, and the Enter navigation
            // below works from this position taken before the key was processed.
            DataCellInfo debugInfo = CurrentCell;
            // Stop cell editing if Esc keydown.
            if (e.Key == Key.Escape)
            {
                GridControlCell gridControlCell = GridControlHelper.GetAncestor<GridControlCell>(e.OriginalSource as DependencyObject, this);

                if (gridControlCell != null && gridControlCell.IsInEditMode)
                {
                    gridControlCell.EndEditModeIfPossible(false);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.F2)
            {
                GridControlCell gridControlCell = GridControlHelper.GetAncestor<GridControlCell>(e.OriginalSource as DependencyObject, this);

                if (gridControlCell != null && !gridControlCell.IsInEditMode)
                {
                    gridControlCell.BeginEditModeIfPossible(true);
                    e.Handled = true;
                }
            }

            base.OnPreviewKeyDown(e);

            // Enter navigation runs after the base handler, so it overrides wherever the base grid
            // moved the selection.
            if (e.Key == Key.Return)
            {
                bool enterOperated = false;
                Int32 colId = debugInfo.Column.DisplayIndex;
                Int32 rowId = debugInfo.Row.DataTable.Rows.IndexOf(debugInfo.Row);

                // Down motion example: with 3 rows and 4 columns at row 2, column 1, rowId becomes
                // 3, which equals Items.Count, so the move goes to column 2, row 0. From row 2 of
                // column 3 the column would reach 4, so it wraps to 0,0.
                if (String.Compare(OwnerWidget.EnterMotion, "down", true) == 0)
                {
                    rowId += 1;
                    if (rowId == DataGrid.Items.Count)
                    {
                        colId = colId + 1;
                        if (colId != DataGrid.Columns.Count)
                        {
                            rowId = 0;
                        }
                        else
                        {
                            rowId = 0;
                            colId = 0;
                        }
                    }
                }
                else if (String.Compare(OwnerWidget.EnterMotion, "right", true) == 0)
                {
                    // Right motion mirrors down: moving past the last column goes to column 0 of
                    // the next row, and past the last row as well it goes back to 0,0.
                    colId = colId + 1;
                    if (colId == DataGrid.Columns.Count)
                    {
                        rowId = rowId + 1;
                        if (rowId != DataGrid.Items.Count)
                        {
                            colId = 0;
                        }
                        else
                        {
                            rowId = 0;
                            colId = 0;
                        }
                    }
                }
                else
                {
                    // Any other EnterMotion value, including null, leaves the selection where it
                    // is.
                    enterOperated = true;
                }

                if (enterOperated == false)
                {
                    // When labels are shown and the grid has more than two columns, a move that
                    // lands on column 0 is shifted to column 1, so Enter never stops in the first
                    // column.
                    if (((OwnerWidget.ShowLabels && (OwnerWidget.LabelMoniker != null)) || OwnerWidget.ShowLeftLabels) && colId == 0 && DataGrid.Columns.Count > 2)
                    { colId = colId + 1; }
                    SelectedCell(colId, rowId);
                }

                // InitPos is recorded on every Return, including when no move was made.
                InitPos = new Point(colId, rowId);
            }
        }
        #endregion Event Handers

        public Point? InitPos { get; set; }

        /// <summary>
        /// The column is a display index and the row is a position among the bound rows. A null
        /// data source or an out-of-range index is ignored without any error.
        /// </summary>
        public void SelectedCell(int ColId, int RowId)
        {
            if (DataSource == null)
            {
                return;
            }

            if (DataSource.Rows.Count > RowId && DataSource.Columns.Count > ColId)
            {
                // Skip counts positions, so RowId selects the bound row at that order and not a
                // row with a matching key.
                var destRow = BoundRows.Skip(RowId).FirstOrDefault();
                var destCol = ColumnFromDisplayIndex(ColId);
                SelectCell(new DataCellInfo(destRow, destCol), true, true);
            }
        }

        protected override void OnDefaultContextMenuOpening(DefaultContextMenuEventArgs e)
        {
            _contextMenuHelper.BuildUpContextMenu(e);
            base.OnDefaultContextMenuOpening(e);
        }

        protected override void OnDataDragging(IDataObject dataObject)
        {
            DragAndDropHelper.DoDataDragging(this, dataObject);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            if (DragAndDropHelper.DoDataDrop(this,e))
            {
                e.Handled = true;
            }
            
            base.OnDrop(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            // The helper inspects the drag before the base grid processes it.
            DragAndDropHelper.IsHysysPackage(e, this);
            base.OnDragOver(e);
        }

        /// <summary>
        /// Pasting is always allowed here; the real handling and any refusal happen in the widget's
        /// OnDataPasting.
        /// </summary>
        protected override bool CanPasteData()
        {
            return true;
        }

        /// <summary>
        /// Returns true only when something was copied, so Ctrl+Shift+C with no selection falls
        /// through to normal key handling.
        /// </summary>
        private bool CopyWithLabel()
        {
            if (HasSelection == true)
            {
                OwnerWidget.InternalCopyWithLabel();
                return true;
            }
            return false;
        }
        
        protected override void OnDataCopying(GridControlCopyEventArgs e)
        {
            // A copy whose only clipboard entry is an empty string is left entirely to the base
            // grid. Otherwise the widget performs the copy and the grid's own entries are cleared
            // so the base handler does not add them.
            if (e.ClipboardContents.Count == 1 && (string)e.ClipboardContents.ElementAt(0).Value == "")
            {
                return;
            }
            OwnerWidget.InternalCopy();
            e.ClipboardContents.Clear();
            base.OnDataCopying(e);
        }

        protected override void OnDataPasting(GridControlPastingEventArgs e)
        {
            // The session's editing flag is raised only while the widget applies the paste and is
            // lowered before the base handler runs.
            AspenHysysUnmanagedWrapper.CHysysAppSession.EdittingValue(true);
            OwnerWidget.OnDataPasting(e);
            AspenHysysUnmanagedWrapper.CHysysAppSession.EdittingValue(false);
            base.OnDataPasting(e);
        }

        protected override void OnDataClearAfterCopyForCut()
        {
            base.OnDataClearAfterCopyForCut();
        }

        /// <summary>
        /// Cutting is refused if any selected cell fails a check: the column or cell is read-only,
        /// the cell is boolean, or it offers a list of choices that cannot be edited.
        /// </summary>
        protected override bool CanCutData()
        {
            if (!HasSelection)
            {
                return false;
            }

            // For PropColTable, the DataSource is null as KEYWORD is assigned to widget.
            if (DataSource == null)
            {
                return false;
            }

            // For case column is readonly, but row is not readonly
            if (!DataSource.Columns.Any(x => !x.IsReadOnly)) // This will never happen, but just in case
            {
                return false;
            }

            foreach (DataCellInfo dataCellInfo in TotalSelectedCells)
            {
                if (dataCellInfo.Column.IsReadOnly)
                    return false;
				
                IDataCell dataCell = dataCellInfo.Data;
                if (dataCell.IsReadOnly)
                    return false;
                
                // We need to prevent cutting for cell types boolean, combo or enum
                if (dataCell.ValueType == DataRow.BooleanType)
                    return false;
                // A cell with an ItemsSource that is not combo-editable only takes values from its
                // list, so clearing it by cutting is blocked.
                if (dataCell.ItemsSource != null && !dataCell.IsComboEditable)
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Fills a cell's unit choices once and only on demand. Read-only cells, cells that already
        /// have units, fields other than numeric or spreadsheet, and an empty units XML all leave
        /// the cell unchanged.
        /// </summary>
        internal void TryFillUnitsSource(IDataCell cell)
        {
            if (cell == null)
            {
                return;
            }

            if (cell.IsReadOnly)
            {
                return;
            }

            if (cell.UnitsSource != null)
            {
                return;
            }

            MatrixWidgetField field = cell.GetField();
            if (!(field is MatrixWidgetNumericField) && !(field is MatrixWidgetSpreadSheetField))
            {
                return;
            }

            string unitsListXml = cell.GetUnitsListXml();
            if (string.IsNullOrEmpty(unitsListXml))
            {
                return;
            }

            // Each direct Unit child of the root supplies one choice; for example, a root holding
            // Unit elements "m" and "ft" gives the list m, ft.
            var root = System.Xml.Linq.XDocument.Parse(unitsListXml).Root;
            cell.UnitsSource = root.Elements("Unit").Select(child => child.Value);
            cell.CurrentUnits = cell.GetCurrentUnits();
        }


        /// <summary>
        /// Returns false when the field has no message. A label-column cell sends one message for
        /// every non-label cell in its row, while any other cell sends only its own.
        /// </summary>
        private bool TrySendMessage(IDataCell dc)
        {
            MatrixWidgetField field = dc.GetField();

            if (field == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(field.Message))
            {
                return false;
            }

            if (dc.Column is MatrixLabelDataColumn)
            {
                foreach (DataColumn c in DataSource.Columns)
                {
                    if (!(c is MatrixLabelDataColumn))
                    {
                        IDataCell currentDc = dc.Row[c];
                        OwnerWidget.SendMessage(currentDc);
                    }
                }
            }
            else
            {
                OwnerWidget.SendMessage(dc);
            }

            return true;
        }

        /// <summary>
        /// Copies the cells that have data into a new list and keeps their order.
        /// </summary>
        private IEnumerable<DataCellInfo> FilterOutNullDataCells(IEnumerable<DataCellInfo> origList)
        {
            List<DataCellInfo> ret = new List<DataCellInfo>();
            foreach (DataCellInfo dci in origList)
            {
                if (dci.Data != null)
                {
                    ret.Add(dci);
                }
            }
            return ret;
        }
        /// <summary>
        /// Keeps the cells whose data belongs to the given field instance, compared by reference.
        /// </summary>
        private IEnumerable<DataCellInfo> SelectedCellsInMatrixInfo(IEnumerable<DataCellInfo> origList, MatrixWidgetField field)
        {
            List<DataCellInfo> ret = new List<DataCellInfo>();
            foreach (DataCellInfo dci in origList)
            {
                if (dci.Data.GetField() == field)
                {
                    ret.Add(dci);
                }
            }
            return ret;
        }
        /// <summary>
        /// The second data index is treated as the column number and the first as the row number.
        /// </summary>
        private Int32? GetCellColumn(DataCellInfo cell)
        {
            return cell.GetDataIndex2();
        }
        private Int32? GetCellRow(DataCellInfo cell)
        {
            return cell.GetDataIndex1();
        }
        /// <summary>
        /// Joins the numbers with single spaces; for example, 1, 3, 5 gives "1 3 5", and an empty
        /// input gives "".
        /// </summary>
        private String ConvertToString(IEnumerable<Int32> integerList)
        {
            String ret = "";
            foreach (Int32 i in integerList)
            {
                if (ret != "")
                {
                    ret += " ";
                }
                ret += i.ToString();
            }
            return ret;
        }
        /// <summary>
        /// Builds a distinct, ascending list of column indexes. Cells without an index are dropped
        /// through the -1 sentinel; for example, 3, 1, 3 and null give "1 3".
        /// </summary>
        private String SelectedColumns(IEnumerable<DataCellInfo> dataCells)
        {
            List<Int32> columnList = new List<Int32>();
            foreach (DataCellInfo dci in dataCells)
            {
                Int32 col = GetCellColumn(dci) ?? -1;
                if (col != -1)
                {
                    if (columnList.IndexOf(col) == -1)
                    {
                        columnList.Add(col);
                    }
                }
            }
            columnList.Sort();
            return ConvertToString(columnList);
        }

        private String SelectedRows(IEnumerable<DataCellInfo> dataCells)
        {
            List<Int32> rowList = new List<Int32>();
            foreach (DataCellInfo dci in dataCells)
            {
                Int32 row = GetCellRow(dci) ?? -1;
                if (row != -1)
                {
                    if (rowList.IndexOf(row) == -1)
                    {
                        rowList.Add(row);
                    }
                }
            }
            rowList.Sort();
            return ConvertToString(rowList);
        }

        /// <summary>
        /// Collects each distinct field that has a DeleteMessage, in the order it is first seen.
        /// </summary>
        private IEnumerable<MatrixWidgetField> SelectedFieldsWithDeleteMessages(IEnumerable<DataCellInfo> dataCells)
        {
            List<MatrixWidgetField> fields = new List<MatrixWidgetField>();

            foreach (DataCellInfo dci in dataCells)
            {
                IDataCell dc = dci.Data;
                if (dc != null)
                {
                    MatrixWidgetField field = dc.GetField();
                    if (field != null && !string.IsNullOrEmpty(field.DeleteMessage))
                    {
                        if (fields.IndexOf(field) == -1)
                            fields.Add(field);
                    }
                }

            }
            return fields;
        }

        /// <summary>
        /// The "%x..." form is checked before "%x" so its dots are replaced as well. Only one form
        /// is replaced per letter; for example, "Del %x..." with rows 2 and 0 becomes "Del 0 2".
        /// </summary>
        private String FormatMessage(String origMsg, IEnumerable<DataCellInfo> dataCells)
        {
            String retMsg = origMsg;

            if (retMsg.Contains("%x..."))
            {
                retMsg = retMsg.Replace("%x...", SelectedRows(dataCells));
            }
            else if (retMsg.Contains("%x"))
            {
                retMsg = retMsg.Replace("%x", SelectedRows(dataCells));
            }

            if (retMsg.Contains("%y..."))
            {
                retMsg = retMsg.Replace("%y...", SelectedColumns(dataCells));
            }
            else if (retMsg.Contains("%y"))
            {
                retMsg = retMsg.Replace("%y", SelectedColumns(dataCells));
            }
            return retMsg;
        }

        /// <summary>
        /// A DeleteMessage can hold several commands separated by ';'. Each one is formatted
        /// against the whole selection and sent separately, and empty pieces, such as the one after
        /// a trailing ';', are sent too.
        /// </summary>
        private void ProcessDeleteMessages(IEnumerable<DataCellInfo> dataCells)
        {
            foreach (MatrixWidgetField field in SelectedFieldsWithDeleteMessages(dataCells))
            {
                char[] separator = { ';' };
                String[] messages = field.DeleteMessage.Split(separator);
                for (int i = 0; i < messages.Length; i++)
                {
                    String formattedMsg = FormatMessage(messages[i], dataCells);
                    OwnerWidget.FieldManager.SendMessage(formattedMsg);
                }
            }
        }
        /// <summary>
        /// Returns false, so the grid handles Delete normally, when nothing is selected or when a
        /// single selected cell has no data or sits in a read-only editor that is in edit mode.
        /// Otherwise it clears the cells itself and returns true.
        /// </summary>
        private Boolean TryPreprocessDeleteKey()
        {
            // The ordered selection is reversed, so cells are processed from last to first.
            List<DataCellInfo> selection = TotalOrderedSelectedCells.Reverse().ToList();
            
            if (selection.Count == 0)
                return false;
            if(selection.Count == 1)
            {
                if(selection[0].Data == null)
                {
                    return false;
                }
                if (selection[0].Data != null)
                {
                    if(selection[0].Data.HostControl != null)
                    {
                        if(selection[0].Data.HostControl.IsInEditMode
                            && selection[0].Data.HostControl.IsReadOnly)
                        {
                            return false;
                        }
                    }
                }
            }

            IEnumerable<DataCellInfo> dataCells = FilterOutNullDataCells(selection);
            // The first cell with data decides whether the whole selection is treated as a
            // spreadsheet.
            IDataCell firstData = dataCells.Select(d => d.Data).FirstOrDefault();
            Boolean isSpreadSheet = firstData != null && firstData.GetField() is MatrixWidgetSpreadSheetField;
            foreach (DataCellInfo dci in dataCells)
            {
                IDataCell dc = dci.Data;

                // Read-only cells are skipped unless the selection is a spreadsheet.
                if (dc.IsReadOnly && !isSpreadSheet)
                    continue;

                MatrixWidgetField field = dc.GetField();

                // Cells whose field has a DeleteMessage are not cleared here;
                // ProcessDeleteMessages handles them after the loop.
                if (field == null || !string.IsNullOrEmpty(field.DeleteMessage))
                {
                    continue;
                }
                // Worksheet attachments are deleted by sending "Delete" to the cell's moniker with
                // one leading colon removed. Double cells are set to the fixed value -32767
                // instead of being cleared.
                if (field is MatrixWidgetWSAttachField)
                {
                    String moniker = dc.GetMoniker();
                    if (moniker.StartsWith(":"))
                        moniker = moniker.Substring(1);
                    OwnerWidget.Hysys.GetInterface().SendMessage(moniker, "Delete");
                }
                else if (dc.ValueType == DataRow.DoubleType)
                    dc.Value = -32767d;
                else
                {
                    // Enum fields, other than attach and unit fields, are cleared only when
                    // SpecEmpty is "true" in any letter case; otherwise their value is left as it
                    // is.
                    Boolean isEmpty = true;
                    // Because the Delete of BidPropertyProgramming is removed from the SpecProgramming call
                    // now we need to make sure that the Delete of enum tx (unit ops) is empty
                    if (field is MatrixWidgetEnumField && !(field is MatrixWidgetAttachField) && !(field is MatrixWidgetUnitField))
                    {
                        if (field.SpecEmpty == null || !(string.Equals(field.SpecEmpty, "true", StringComparison.InvariantCultureIgnoreCase)))
                        {
                            isEmpty = false;
                        }
                    }
                    if (isEmpty)
                    {
                        // A non-null value is cleared to "" for string cells and to null for
                        // others. A value that is already null is refreshed, with itself as both
                        // the old and new value, only for spreadsheet cells with a tracked
                        // formula.
                        if (dc.Value != null)
                        {
                            if (dc.ValueType == DataRow.StringType)
                            {
                                dc.Value = "";
                            }
                            else
                            {
                                dc.Value = null;
                            }
                        }
                        else
                        {
                            if (isSpreadSheet)
                            {
                                var sprase = field as MatrixWidgetSpreadSheetField;
                                if(sprase.IsTrackedCellFormula())
                                {
                                    sprase.UpdateCellData(dc, dc.Value, dc.Value);
                                }
                            }
                        }
                    }
                }
            }

            // Delete messages are sent after the values are cleared. A spreadsheet selection then
            // finishes with one MultipleDelete call and a single data update.
            ProcessDeleteMessages(dataCells);
            if (isSpreadSheet)
            {
                (firstData.GetField() as MatrixWidgetSpreadSheetField).MultipleDelete(false);
                OwnerWidget.FieldManager.SetData(AspenTech.AspenHysys.Infrastructure.ViewableReqType.Value, "Boolean.600", "1");
            }
            return true;
        }
    }
}
