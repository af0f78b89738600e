using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using AspenHysysUnmanagedWrapper;
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.Engineering.GridControls;
using AspenTech.Engineering.GridControls.EventArgs;
using System.Windows.Controls;
using System.Collections;
using Odf2Xaml.Matrix2;

namespace Odf2Xaml.Matrix2
{
    /// <summary>
    /// Shared static state for all matrix widgets: a copy sets ObjectCopyPackage and
    /// IncludesLabelToCopy is read during a copy, so both carry over from one widget to the next.
    /// </summary>
    internal static class ClipboardHelper
    {
        #region Fields

        /// <summary>
        /// A label containing this character is wrapped in quotes, so its line break stays inside
        /// one clipboard cell instead of starting a new row.
        /// </summary>
        private const char _LF = '\n';

        #endregion

        #region Properties

        public static bool IncludesLabelToCopy { get; set; }

        /// <summary>
        /// Object copy package. This drag package is always assembled before copy operation starts.
        /// Put it here to try to avoid the wrong assemble in some scenarios, e.g. a custom MatrixWidget paste action
        /// get fired in the value changed event of a combobox cell from the "paste" command in the edit menu.
        /// It is wrong here because after the "paste" command in the edit menu is executed, the cell selection is 
        /// updated to the combo cell in the "copy"/"paste" matrix. When this is "previewMouseDown" of this combo cell,
        /// the cell gets focused first and received the mouse event. The focusing leads to a datacellinfo update
        /// in the grid selection. Then this "previewMouseDown" is passed to another rounded cornered matrix widget,
        /// and assembles the drag package, which is wrong data.
        /// </summary>
        public static DragDropPackage ObjectCopyPackage { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Calculates the set of column indexes for a copy operation.
        /// </summary>
        /// <param name="widget">The widget upon which we are offering copy.</param>
        /// <param name="cellInfos">The set of cells on which to perform the operation,</param>
        /// <param name="skipFirstColumn">If true, the first column of the set of cells provided will be skipped.</param>
        public static List<int> GetColumnIndexsForCopy(MatrixWidget widget, List<DataCellInfo> cellInfos, bool skipFirstColumn, int minColId)
        {
            // Several selected cells in one column map to a single index, and the sorted list
            // turns positions into dense clipboard columns. Display indexes 3, 5, 5 with minColId
            // 3 give [0, 2], so IndexOf(2) is 1 and the gap closes.
            HashSet<int> indexes = new HashSet<int>();
            foreach (DataCellInfo cell in cellInfos)
            {
                // skip the first column, if first column was copied with only 1 row selected.
                if (cell.Column.DisplayIndex == 0 && skipFirstColumn) continue;

                if (cell.Data == null) continue;

                int normalColId = 0;
                if (cell.Column is MatrixLabelDataColumn)
                {
                    // if transposed the first column is a label column we append "empty" text
                    if (widget.IsTransposed && minColId == 0)
                    {
                        // When transposed and the selection starts at display 0, ids shift down
                        // one so the label column lands on -1 and sorts first. Selected display
                        // indexes 0..2 give [-1, 0, 1].
                        normalColId = cell.Column.DisplayIndex - 1 - minColId;
                    }
                    else
                    {
                        normalColId = cell.Column.DisplayIndex - minColId;
                    }
                }
                else
                {
                    // the user has selected the first data column and transposed mode => add "empty" label column
                    if (widget.IsTransposed && cell.Column.DisplayIndex == 0)
                    {
                        // Display 0 being selected forces minColId to 0, so this is always -1, the
                        // same slot the label column takes.
                        normalColId = cell.Column.DisplayIndex - 1 - minColId;
                    }
                    else
                    {
                        // if transposed the first column is a label column we append "empty" text
                        if (widget.IsTransposed && minColId == 0)
                        {
                            normalColId = cell.Column.DisplayIndex - 1 - minColId;
                        }
                        else
                        {
                            normalColId = cell.Column.DisplayIndex - minColId;
                        }

                        if (skipFirstColumn)
                        {
                            // These branches must stay in step with the dispIndex computation in
                            // InternalDoCopy; otherwise IndexOf there returns -1.
                            normalColId--;
                        }
                    }
                }
                if (!indexes.Contains(normalColId)) indexes.Add(normalColId);
            }

            var orderedIndexes = indexes.ToList();
            orderedIndexes.Sort();
            return orderedIndexes;
        }

        /// <summary>
        /// Calculates the set of row indexes for a copy operation.
        /// </summary>
        /// <param name="widget">The widget upon which we are offering copy.</param>
        /// <param name="cellInfos">The set of cells on which to perform the operation,</param>
        /// <param name="skipFirstColumn">If true, the first column of the set of cells provided will be skipped.</param>
        public static List<int> GetRowIndexsForCopy(MatrixWidget widget, List<DataCellInfo> cellInfos, bool skipFirstColumn, int minRowId)
        {
            HashSet<int> indexes = new HashSet<int>();
            foreach (DataCellInfo cell in cellInfos)
            {
                // skip the first column, if first column was copied with only 1 row selected.
                if (cell.Column.DisplayIndex == 0 && skipFirstColumn) continue;

                if (cell.Data == null) continue;

                // This is the position in DataTable.Rows, so hidden rows still count.
                int rowId = cell.Row.DataTable.Rows.IndexOf(cell.Row);

                if (!indexes.Contains(rowId - minRowId)) indexes.Add(rowId - minRowId);
            }

            var orderedIndexes = indexes.ToList();
            orderedIndexes.Sort();
            return orderedIndexes;
        }

        /// <summary>
        /// Copy the current matrix contents.
        /// </summary>
        /// <param name="widget">The widget performing the Copy.</param>
        /// <returns>CPCBRetVal.ReturnOk on success, otherwise the result of the failing copy step.</returns>
        public static CPCBRetVal InternalDoCopy(MatrixWidget widget, bool doit)
        {
            // With doit false, neither the clipboard nor ObjectCopyPackage is touched and ReturnOk
            // is reported.
            if (!doit) return CPCBRetVal.ReturnOk;

            CPCBRetVal retVal = CPCBRetVal.ReturnOk;

            try
            {
                List<DataCellInfo> cellInfos = widget.GridControl.TotalSelectedCells.ToList();

                int minRowId = 0;
                int minColId = 0;
                // For an empty selection both minimums stay int.MaxValue. skipFirstColumn is then
                // false and the loops below do nothing.
                GetMinIndexes(cellInfos, out minRowId, out minColId);

                // The first column is left out only when the selection starts at display 0, the
                // first field is a spreadsheet field, and left labels are shown.
                bool skipFirstColumn = minColId == 0 && widget.Fields.FirstOrDefault() is MatrixWidgetSpreadSheetField && widget.ShowLeftLabels;

                if (widget.IsControlAllowedDrag) //V8.0 Variable lists are no longer multi-select, but they need the object move piece to be active.
                {
                    // PasteObject later uses this package only while the clipboard text still
                    // equals the widget's copied text.
                    ObjectCopyPackage = DragAndDropHelper.AssembleDragDropPackage(widget.GridControl, skipFirstColumn);
                }
                else
                {
                    // Cleared so a package from an earlier copy on a drag-enabled widget cannot be
                    // pasted here.
                    ObjectCopyPackage = null;
                }

                // Once a label column cell is written, later data cells no longer emit header
                // labels; this depends on label cells coming first in the selection order.
                bool labelCopied = false;

                var indexesForCopyingCols = GetColumnIndexsForCopy(widget, cellInfos, skipFirstColumn, minColId);
                var indexesForCopyingRows = GetRowIndexsForCopy(widget, cellInfos, skipFirstColumn, minRowId);

                // write out data into clipboard
                foreach (DataCellInfo cellInfo in cellInfos)
                {
                    // skip the first column, if first column was copied with only 1 row selected.
                    if (cellInfo.Column.DisplayIndex == 0 && skipFirstColumn) continue;

                    IDataCell cell = cellInfo.Data;
                    if (cell == null) continue;

                    // Get the actual, normalized indexes (i.e., for the previously copied data, this column was at the 3rd position)
                    int rowId = cellInfo.Row.DataTable.Rows.IndexOf(cellInfo.Row);
                    // Converts to the position among distinct selected rows: rows 4 and 7 with
                    // minRowId 4 give [0, 3], so row 7 becomes 1.
                    rowId = indexesForCopyingRows.IndexOf(rowId - minRowId);

                    if (cellInfo.Column is MatrixLabelDataColumn)
                    {
                        string copyString = cell.ValueAsString;
                        if (!string.IsNullOrEmpty(copyString) && copyString.Contains(_LF))
                        {
                            copyString = $"\"{copyString}\"";
                        }
                        // if transposed the first column is a label column we append "empty" text
                        if (widget.IsTransposed && minColId == 0)
                        {
                            // Same column mapping as GetColumnIndexsForCopy, so IndexOf finds the
                            // slot.
                            CHysysClipboardMgrHelper.CBAddText(copyString, indexesForCopyingCols.IndexOf(cellInfo.Column.DisplayIndex - 1 - minColId), rowId);
                        }
                        else
                        {
                            CHysysClipboardMgrHelper.CBAddText(copyString, indexesForCopyingCols.IndexOf(cellInfo.Column.DisplayIndex - minColId), rowId);
                        }
                        labelCopied = true;
                    }
                    else
                    {
                        MatrixWidgetField field = cellInfo.GetField();
                        string typeMoniker = cell.GetMoniker();
                        string labelMoniker = string.Empty;
                        string typeLabelMoniker = string.Empty;
                        GetFieldMonikers(field, cellInfo, out typeLabelMoniker, out labelMoniker);

                        if (widget.IsTransposed && cellInfo.Column.DisplayIndex == 0)
                        {
                            // A transposed data cell at display 0 goes out as plain text into slot
                            // -1, which is clipboard column 0.
                            CHysysClipboardMgrHelper.CBAddText(cell.ValueAsString, indexesForCopyingCols.IndexOf(cellInfo.Column.DisplayIndex - 1 - minColId), rowId);
                        }
                        else
                        {
                            int dispIndex = 0;
                            if (widget.IsTransposed && minColId == 0)
                            {
                                dispIndex = cellInfo.Column.DisplayIndex - 1 - minColId;
                            }
                            else
                            {
                                dispIndex = cellInfo.Column.DisplayIndex - minColId;
                            }

                            if (skipFirstColumn)
                            {
                                dispIndex--;
                            }

                            // Header labels use row -1, which no data row uses because data rows
                            // start at 0.
                            if (IncludesLabelToCopy && !labelCopied)
                            {
                                string label = cellInfo.Column.Header;
                                MatrixLabelDataColumn matrixLabelDataColumn = cellInfo.Row.DataTable.Columns.FirstOrDefault() as MatrixLabelDataColumn;
                                if (widget.IsTransposed && matrixLabelDataColumn != null)
                                {
                                    if (label != null)
                                    {
                                        CHysysClipboardMgrHelper.CBAddText(label, indexesForCopyingCols.IndexOf(dispIndex), -1);
                                    }
                                    // In transposed mode the row's label cell, when non-empty,
                                    // replaces the header as the label passed to DoDataCopyLabels;
                                    // the header itself is still written at row -1.
                                    IDataCell matrixLabelCell = cellInfo.Row[matrixLabelDataColumn];
                                    if (matrixLabelCell != null && !string.IsNullOrEmpty(matrixLabelCell.ValueAsString))
                                    {
                                        label = matrixLabelCell.ValueAsString;
                                    }
                                }

                                retVal = field.DoDataCopyLabels(widget, cell, indexesForCopyingCols.IndexOf(dispIndex),
                                    rowId, labelMoniker, label, true);
                                // The first failing step stops the whole copy and its result is
                                // returned.
                                if (retVal != CPCBRetVal.ReturnOk) break;
                            }
                            retVal = field.DoDataCopy(widget, cell, indexesForCopyingCols.IndexOf(dispIndex), rowId,
                                typeMoniker, typeLabelMoniker, true);
                            if (retVal != CPCBRetVal.ReturnOk) break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        /// <summary>
        /// Paste the clipboard contents into the current matrix
        /// </summary>
        /// <param name="widget">The widget performing the Paste operation.</param>
        /// <param name="e">The event args containing information about the paste event.</param>
        /// <returns>True if the paste operation is successful, otherwise false.</returns>
        public static bool InternalDoPaste(MatrixWidget widget, GridControlPastingEventArgs e)
        {
            #region Paste Object

            // If the object package drops anything, the text paste is skipped entirely.
            if (ObjectCopyPackage != null && PasteObject(widget, ObjectCopyPackage))
            {
                return true;
            }

            #endregion

            // Allow rows to be added before pasting...
            if (widget.AutoExpandMatrix && InternalExpandRowsForPasting(widget, e.PastingData.Count))
            {
                // Rows are only requested here. Delaying lets the grid retry the paste once they
                // exist, so this pass returns false.
                e.ShouldDelayPasting = true;

                widget.UpdateView();
                return false;
            }

            DataTable table = widget.GridControl.DataSource;
            if (table == null || table.Rows.Count == 0 || table.Columns.Count == 0)
            {
                return false;
            }

            DataRow rowSelected = null;
            DataColumn columnSelected = null;
            var currentCell = widget.GridControl.TotalOrderedSelectedCells.FirstOrDefault();
            // With no selection, pasting starts at the first row and the column at display 0.
            if (!currentCell.IsEmpty)
            {
                rowSelected = currentCell.Row;
                columnSelected = currentCell.Column;
            }
            else
            {
                rowSelected = table.Rows.FirstOrDefault();
                columnSelected = table.GridControl.ColumnFromDisplayIndex(0);
            }

            int colId = -1;
            int rowId = -1;

            bool attemptedPaste = false;
            bool outOfBound = false;
            bool canPaste = false;
            bool showError = false;

            // colId and rowId start at -1 and are advanced by reference; each pair is used as an
            // offset from the start cell.
            while (CHysysClipboardMgrHelper.FindNextXY(ref colId, ref rowId, false))
            {
                var row = GetNextRow(table, rowSelected, rowId);
                var column = GetNextColumn(table, columnSelected, colId);
                if (row == null || column == null)
                {
                    outOfBound = true;
                    // Cells beyond the table are skipped, so the part that fits is still pasted,
                    // and a single message follows the loop.
                    continue;
                }

                IDataCell cell = row[column];

                // Read-only cells are skipped without counting as an attempt.
                if (cell == null || cell.IsReadOnly) continue;

                attemptedPaste = true;
                MatrixWidgetField field = cell.GetField();
                CPCBRetVal retVal = field.DoDataPaste(widget, cell, colId, rowId, cell.GetMoniker(), true);
                // CheckForMore counts as success.
                if (retVal == CPCBRetVal.ReturnOk || retVal == CPCBRetVal.CheckForMore)
                {
                    canPaste = true;
                }
                else if (retVal == CPCBRetVal.ReturnOkCloseMatrix)
                {
                    // ReturnOkCloseMatrix counts as a successful paste but also raises the dialog
                    // after the loop.
                    showError = true;
                    canPaste = true;
                }
            }

            // Only one message is shown; the out-of-bounds message takes precedence.
            if (outOfBound)
            {
                widget.FieldManager.SendErrorMsg("ClipboardLargerThanDestination");
            }
            else if (showError)
            {
                CHysysClipboardMgrHelper.ErrorDialog(CPCBRetVal.ReturnOkCloseMatrix);
            }

            // When every target was read-only, out of bounds or null, nothing was attempted and
            // the result is true.
            if (attemptedPaste)
            {
                return canPaste;
            }

            return true;
        }

        /// <summary>
        /// Clean up the widget after the copy operation.
        /// </summary>
        /// <param name="widget">The widget performing the Copy.</param>
        public static void InternalClearAfterCopyForCut(MatrixWidget widget)
        {
        }

        /// <summary>
        /// Get next visible row in table
        /// </summary>
        /// <param name="table">The table that contains the row and column</param>
        /// <param name="startingRow">The starting row</param>
        /// <param name="visibleSteps">The number of visible rows ahead of the starting row</param>
        /// <returns>The DataRow indicated or null if there is no such row</returns>
        private static DataRow GetNextRow(DataTable table, DataRow startingRow, int visibleSteps)
        {
            // Validate input
            if (visibleSteps < 0) throw new ArgumentOutOfRangeException(nameof(visibleSteps));

            // Quick outs
            if (visibleSteps == 0) return startingRow;

            // Steps are counted from the starting row's position, and the loop skips hidden rows.
            int currentIndex = table.Rows.IndexOf(startingRow);

            // This uses the raw row count, hidden rows included. Start index 8 with 10 rows and 2
            // steps returns null at once.
            if (currentIndex + visibleSteps >= table.Rows.Count) return null;

            int count = 0;
            // Go through each row after current index until we get what we need
            for (int i = currentIndex + 1; i < table.Rows.Count; i++)
            {
                DataRow row = table.Rows[i];
                // Only count visible rows
                if (row.Visibility == Visibility.Visible)
                {
                    count++;
                    // Starting at index 2 with row 3 hidden and row 4 visible, 1 step returns row
                    // 4.
                    if (count >= visibleSteps) return row;
                }
            }

            // No rows found.
            return null;
        }

        /// <summary>
        /// Get next visible column in table
        /// </summary>
        /// <param name="table">The table that contains the row and column</param>
        /// <param name="startingColumn">The starting row</param>
        /// <param name="visibleSteps">The number of visible rows ahead of the starting row</param>
        /// <returns>The DataRow indicated or null if there is no such row</returns>
        private static DataColumn GetNextColumn(DataTable table, DataColumn startingColumn, int visibleSteps)
        {
            // Validate input
            if (visibleSteps < 0) throw new ArgumentOutOfRangeException(nameof(visibleSteps));

            // Quick outs
            if (visibleSteps == 0) return startingColumn;

            // Columns are stepped by display index with no visibility check: display 2 plus 3
            // steps is display 5.
            int targetIndex = startingColumn.DisplayIndex + visibleSteps;

            if (targetIndex >= table.Columns.Count) return null;

            var gridControl = table.GridControl;
            DataColumn column = null;
            if (gridControl != null)
            {
                // Stays null when the table is not attached to a grid.
                column = gridControl.ColumnFromDisplayIndex(targetIndex);
            }

            return column;
        }

        /// <summary>
        /// Appends enough empty rows to the table or datatable to support the pasting of the specified number of rows
        /// </summary>
        /// The widget with the pasting data
        /// The number of pasting rows
        /// Wether rows have been added or not
        private static bool InternalExpandRowsForPasting(MatrixWidget widget, int pastingRowsCount)
        {
            var cell0 = widget.GridControl.TotalOrderedSelectedCells.FirstOrDefault();
            if (cell0.IsEmpty) return false;
            // Selected row index 8, 5 pasted rows and 10 existing rows give 3 extra rows.
            int extra = cell0.Row.DataTable.Rows.IndexOf(cell0.Row) + pastingRowsCount - cell0.Row.DataTable.Rows.Count;
            if (extra > 0)
            {
                // The request is expressed in cells, not rows: 3 rows times the column count.
                int cellCount = extra * cell0.Row.DataTable.Columns.Count;
                widget.FieldManager.SendMessage($"ExpandMatrix {cellCount}");
                return true;
            }
            return false;
        }

        #region Paste Object Related Functions

        private static bool PasteObject(MatrixWidget widget, DragDropPackage package)
        {
            if (package == null)
            {
                return false;
            }

            // We check the clipboard content; paste, if no change.
            if(!string.Equals(Clipboard.GetText(), widget.GetCopiedClipboardText()))
            {
                return false;
            }

            bool isAnyVarDropped = false;
            long viewableHandle = widget.GetViewableHandle();

            // The presence of any spreadsheet field sends the package to the spreadsheet at the
            // current cell.
            if(widget.Fields.FirstOrDefault(x => x is MatrixWidgetSpreadSheetField) != null)
            {
                // Matrix contains only SpreadSheet, this is "Import Labels"
                DataCellInfo cell = widget.GridControl.CurrentCell;
                if(!cell.IsEmpty)
                {
                    // The label column and display index 1 both map to column 0.
                    int colId = cell.Column is MatrixLabelDataColumn ? 0 : cell.Column.DisplayIndex - 1;
                    int rowId = cell.Row.DataTable.Rows.IndexOf(cell.Row);
                    isAnyVarDropped = SpreadsheetDropHelper.DropPackageToSpreadSheet(viewableHandle, package, colId, rowId);
                }
            }
            else if(!DragAndDropHelper.IsComponetListDragDrop(widget.GridControl))
            {
                // Copy Type variables buttom on Material Streams in Simulation Basis Manager matrix
                // throws a Copy Variable Drag and Drop package cxsv2 object.
                foreach(var tuple in package.ViewableHandles.Zip(package.VarDescs, (h, d) => new { Handle = h, Desc = d }))
                {
                    // Widget IDs not listed drop nothing, so the method returns false and the text
                    // paste follows.
                    switch(widget.ID)
                    {
                        case "FitParamWSM":
                            CDragDropHelper.DropToDataFitParam(viewableHandle, tuple.Handle, tuple.Desc);
                            isAnyVarDropped = true;
                            break;
                        case "DataFitSetUpMatrix":
                            CDragDropHelper.DropToDataFit(viewableHandle, tuple.Handle, tuple.Desc);
                            isAnyVarDropped = true;
                            break;
                        case "SummaryIndVarMatrix":
                            CDragDropHelper.DropToUtilityPIMSSprt(viewableHandle, tuple.Handle, tuple.Desc, 0);
                            isAnyVarDropped = true;
                            break;
                        case "SummaryDepVarMatrix":
                            CDragDropHelper.DropToUtilityPIMSSprt(viewableHandle, tuple.Handle, tuple.Desc, 1);
                            isAnyVarDropped = true;
                            break;
                        case "IndepVarsDataGrid":
                        case "DepVarsDataGrid":
                        case "ProcessDataTable":
                            CDragDropHelper.DropToCaseStudy(viewableHandle, tuple.Handle, tuple.Desc);
                            isAnyVarDropped = true;
                            break;
                        case "WorkSheetMatrixRTiVars":
                            CDragDropHelper.DropToOnlineConnectivity(viewableHandle, tuple.Handle, tuple.Desc);
                            isAnyVarDropped = true;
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
                            CDragDropHelper.DropToEO(viewableHandle, tuple.Handle, tuple.Desc, widget.ID, -1, -1);
                            isAnyVarDropped = true;
                            break;
                    }
                }
            }

            return isAnyVarDropped;
        }

        /// <summary>
        /// Each minimum is taken on its own, so the two may come from different cells. For an empty
        /// input both stay int.MaxValue.
        /// </summary>
        private static void GetMinIndexes(IEnumerable<DataCellInfo> cells, out int minRow, out int minColumn)
        {
            minRow = int.MaxValue;
            minColumn = int.MaxValue;

            foreach (var cell in cells)
            {
                var row = cell.Row.DataTable.Rows.IndexOf(cell.Row);
                var col = cell.Column.DisplayIndex;

                minRow = Math.Min(minRow, row);
                minColumn = Math.Min(minColumn, col);
            }
        }

        /// <summary>
        /// The monikers are returned unfilled when dataIndex2 is null, or when a two-dimension
        /// field has no dataIndex1. A one-dimension field is filled from dataIndex2 alone.
        /// </summary>
        private static void GetFieldMonikers(MatrixWidgetField field, DataCellInfo cellInfo, out string typeMoniker,
            out string labelMoniker)
        {
            var dataIndex1 = cellInfo.GetDataIndex1();
            var dataIndex2 = cellInfo.GetDataIndex2();

            typeMoniker = field.VarTypeMoniker;
            labelMoniker = field.LabelMoniker;

            if (dataIndex2 != null)
            {
                if (field.Dimension == MatrixWidgetFieldDimension.One)
                {
                    typeMoniker = typeMoniker.FillMoniker(dataIndex2.Value, null);
                    labelMoniker = labelMoniker.FillMoniker(dataIndex2.Value, null);
                }
                else if (field.Dimension == MatrixWidgetFieldDimension.Two && dataIndex1 != null)
                {
                    typeMoniker = typeMoniker.FillMoniker(dataIndex1.Value, dataIndex2.Value);
                    labelMoniker = labelMoniker.FillMoniker(dataIndex1.Value, dataIndex2.Value);
                }
            }
        }

        #endregion

        #endregion
    }
}
