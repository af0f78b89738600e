/*
 * Builds drag payloads from a matrix grid's selected cells and routes drops onto a grid to native
 * drop handlers. On drag, DoDataDragging calls AssembleDragDropPackage. For ordinary grids that
 * records each cell's moniker with a position relative to the selection's top-left corner. For
 * component-list grids it records row indexes paired with first-column text. On drop, DoDataDrop
 * reads the package back from the event, wraps the string-based format into a package, and
 * DropHYSYSPackage picks a native call by grid kind and widget ID. IsHysysPackage runs during
 * drag-over to set the allowed effect; both it and the drop path accept only packages stamped with
 * the current process ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Xml;
using AspenTech.Engineering.GridControls;
using AspenTech.Engineering.GridControls.Internal;
using AspenHysysUnmanagedWrapper;

namespace Odf2Xaml.Matrix2
{
    internal static class DragAndDropHelper
    {
        #region Drag

        /// <summary>
        /// Puts the package on the data object under the registered format name. When no selected
        /// cell has data nothing is set, so a drop target finds no package.
        /// </summary>
        public static void DoDataDragging(MatrixGridControl gc, System.Windows.IDataObject data)
        {
            var dragDropPackage = AssembleDragDropPackage(gc ,false);
            if (dragDropPackage != null)
            {
                data.SetData(DataFormats.GetDataFormat("WpfHysysDragDropFormat").Name, dragDropPackage, true);
            }
        }

        /// <summary>
        /// Returns null when no selected cell has data. For ordinary grids, each cell with a
        /// moniker is added through the owner widget with a (row, column) offset. For
        /// component-list grids, row indexes and first-column texts are added as connected
        /// variables instead. Source ID and source handle are stored so the drop side can recognise
        /// a drop back onto the same widget.
        /// </summary>
        public static DragDropPackage AssembleDragDropPackage(MatrixGridControl gc,bool skipFirstcolumn = false)
        {
            List<DataCellInfo> allCells = gc.TotalSelectedCells.ToList();
            // Removing data-less cells first keeps Min below from seeing a null Data, and lets an
            // all-empty selection return null.
            allCells.RemoveAll(item => item.Data == null);
            if (allCells.Count > 0)
            {
                DragDropPackage dragDropPackage = null;
                dragDropPackage = new DragDropPackage(DragDropPackage.DataFormatEnum.WpfHysysDragDropFormat, null);
                dragDropPackage.SourceID = gc.OwnerWidget.ID;
                dragDropPackage.SourceHandle = gc.OwnerWidget.GetExecuteViewable().ViewableHandle();

                if (!DragAndDropHelper.IsComponetListDragDrop(gc))
                {
                    //Check coordinates offset 
                    int shiftX = 0;
                    int shiftY = 0;
                    // Both minimums are taken over all remaining cells, so the top-left cell maps
                    // to (0, 0). Example: cells at rows 3 and 4 with display indexes 2 and 5 give
                    // shiftX 3 and shiftY 2, so the cell at row 4, display index 5 is sent as (1,
                    // 3).
                    shiftX = allCells.Min(minXCell => GetDimInfo(minXCell.Data).Item1);
                    shiftY = allCells.Min(minYCell => GetDimInfo(minYCell.Data).Item2);

                    // Raising the column shift by one lowers every column offset by one. In the
                    // example above that cell is sent as (1, 2), and cells of the leftmost
                    // selected column get -1.
                    if(skipFirstcolumn == true)
                    {
                        shiftY = shiftY + 1;
                    }

                    foreach (var cell in allCells)
                    {
                        if (allCells != null)
                        {
                            var itemData = cell.Data;
                            // Cells whose index helpers report -1, such as a label column in a
                            // non-transposed grid, add nothing to the package.
                            if (itemData != null && cell.GetDataIndex2() != -1 && cell.GetDataIndex1() != -1)
                            {
                                var moniker = itemData.GetMoniker();
                                if (moniker != null)
                                {
                                    gc.OwnerWidget.CreateDragDropPackage(itemData.GetMoniker(), GetDimInfo(itemData,shiftX,shiftY), dragDropPackage);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Only added entries advance the counter, so connection indexes run 0, 1, 2 …
                    // with no gaps for skipped duplicates.
                    int newConnectionIndex = 0;
                    foreach (var cell in allCells)
                    {
                        var itemData = cell.Data;

                        int rowInd = itemData.Row.DataTable.Rows.IndexOf(itemData.Row);
                        // The row's table position serves as the handle. An entry is added only if
                        // neither that position nor its first-column text is already present, so
                        // several selected cells of one row add that row once.
                        if (!dragDropPackage.ViewableHandles.Contains(rowInd) &&
                            !dragDropPackage.VarDescs.Contains(cell.Row[0].ValueAsString))
                        {
                            dragDropPackage.AddConnectedVariable(rowInd, cell.Row[0].ValueAsString, newConnectionIndex, 0);
                            newConnectionIndex = newConnectionIndex + 1;
                        }
                        if (!dragDropPackage.OriginalMonikers.Contains(cell.Row[0].ValueAsString))
                            dragDropPackage.OriginalMonikers.Add(cell.Row[0].ValueAsString);
                    }
                }

                return dragDropPackage;
            }
            return null;
        }

        /// <summary>
        /// Item1 is the row's position in its data table and Item2 the column's display index, each
        /// minus its shift; with the default shifts the result is the absolute position.
        /// </summary>
        private static Tuple<int,int> GetDimInfo(IDataCell cellData, int shiftX = 0, int shiftY = 0)
        {
            int rowIndex = cellData.Row.DataTable.Rows.IndexOf(cellData.Row);
            int columnIndex = cellData.Column.DisplayIndex;

            return new Tuple<int, int>(rowIndex - shiftX, columnIndex - shiftY);
        }

        #endregion Drag

        #region Drop

        /// <summary>
        /// Returns false only when the owner widget forbids drops. An unrecognised format or a
        /// package from another process still returns true even though nothing is dropped.
        /// </summary>
        public static bool DoDataDrop(MatrixGridControl gc, DragEventArgs e)
        {
            if (!gc.OwnerWidget.IsDropAllowed)
            {
                return false;
            }

            object originalData;
            DragDropPackage.DataFormatEnum format = DragDropPackage.GetDataFormatAndObject(e, out originalData);
            if (format == DragDropPackage.DataFormatEnum.WpfHysysDragDropFormat)
            {
                DropHYSYSPackage(gc, e, originalData as DragDropPackage);
            }
            else if (format == DragDropPackage.DataFormatEnum.WpfAFAMDragDropFormat)
            {
                var package = GenerateAFAMDragDropPackage(originalData as string);
                DropHYSYSPackage(gc, e, package);
            }

            return true;
        }

        /// <summary>
        /// Does nothing for a null package or one stamped with another process ID. The target row
        /// is the row under the pointer, else the last row, else 0 for an empty grid. Exactly one
        /// branch then handles the drop: spreadsheet, component list, or per-item routing by widget
        /// ID.
        /// </summary>
        private static void DropHYSYSPackage(MatrixGridControl gc, DragEventArgs e, DragDropPackage package)
        {
            if (package!=null && package.ProcessID == Process.GetCurrentProcess().Id)
            {
                int rowIndex = 0;
                IDataCell dataCell = null;
                bool isDropToSpreadSheet = DragAndDropHelper.IsDropToSpreadSheet(gc);
                bool isComponetListDragDrop = DragAndDropHelper.IsComponetListDragDrop(gc);
                // Walks up from the element that raised the event to its grid cell; a drop on
                // empty grid area finds none.
                var gridControlCell = GridControlHelper.GetAncestor<GridControlCell>(e.OriginalSource as DependencyObject, gc);
                if (gridControlCell != null)
                {
                    dataCell = gridControlCell.Cell;
                    rowIndex = dataCell.Row.DataTable.Rows.IndexOf(dataCell.Row);
                }
                else if (gc.DataSource != null && gc.DataSource.Rows.Count > 0)
                {
                    rowIndex = gc.DataSource.Rows.Count - 1;
                }

                long targetViewableHandle = gc.OwnerWidget.GetExecuteViewable().ViewableHandle();

                if (isDropToSpreadSheet)
                {
                    int insertColumnIndex = 0;
                    if (dataCell != null)
                    {
                        // A drop on display column 1 inserts at 0; without a target cell the
                        // insert column is also 0.
                        insertColumnIndex = dataCell.Column.DisplayIndex - 1;
                    }

                    SpreadsheetDropHelper.DropPackageToSpreadSheet(targetViewableHandle, package, insertColumnIndex, rowIndex);
                }
                else if (isComponetListDragDrop)
                {
                    // A drop back onto the source widget sends the descriptions joined by spaces,
                    // so texts "A" and "B" become "A B".
                    if (gc.OwnerWidget.ID == package.SourceID)

                    {
                        string tempMoniker = null;
                        foreach (string ss in package.VarDescs)
                        {
                            if (tempMoniker == null)
                            {
                                tempMoniker = ss;
                            }
                            else
                            {
                                tempMoniker = tempMoniker + " " + ss;
                            }
                        }

                        CDragDropHelper.DropToComponentListIthPosition(targetViewableHandle, package.SourceHandle, tempMoniker, rowIndex);
                    }
                    else
                    {
                        string tempMoniker = null;
                        // Each handle is truncated to int before joining, so handles 4 and 9 give
                        // "4 9". Only the "mtrxCurrentAtt" target acts on this, and only for the
                        // listed source IDs; any other combination does nothing.
                        foreach (long ss in package.ViewableHandles)
                        {
                            int rr = (int)ss;
                            if (tempMoniker == null)
                            {
                                tempMoniker = rr.ToString();
                            }
                            else
                            {
                                tempMoniker = tempMoniker + " " + rr.ToString();
                            }
                        }

                        if (gc.OwnerWidget.ID == "mtrxCurrentAtt")
                        {
                            if (package.SourceID == "mtxAvailCompsList")
                            {
                                CDragDropHelper.DropToComponentListFromPure(targetViewableHandle, package.SourceHandle, tempMoniker, rowIndex);
                                return;
                            }
                            if (package.SourceID == "HypoProps" || package.SourceID == "SolidProps")
                            {
                                CDragDropHelper.DropToComponentListFromHypos(targetViewableHandle, package.SourceHandle, tempMoniker, rowIndex);
                            }
                        }
                    }
                }
                else if (gc.OwnerWidget.ID != package.SourceID || targetViewableHandle != package.SourceHandle)
                {
                    for (int num = 0; num < package.ViewableHandles.Count(); num++)
                    {
                        long iTarObjectHandle = package.ViewableHandles.ElementAt(num);
                        string moniker = package.VarDescs.ElementAt(num);
                        // ID tests run in order and the first match wins. Prefix tests ignore
                        // case, while the two summary IDs must match exactly. Any widget ID not
                        // matched goes to the case-study drop.
                        if (gc.OwnerWidget.ID.StartsWith("DataFitSetUpMatrix", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CDragDropHelper.DropToDataFit(targetViewableHandle, iTarObjectHandle, moniker);
                        }
                        else if (gc.OwnerWidget.ID.StartsWith("FitParamWSM", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CDragDropHelper.DropToDataFitParam(targetViewableHandle, iTarObjectHandle, moniker);
                        }
                        else if (gc.OwnerWidget.ID == "SummaryIndVarMatrix")
                        {
                            // The trailing 0 here and 1 in the next branch are what tell
                            // SummaryIndVarMatrix and SummaryDepVarMatrix apart in the call.
                            CDragDropHelper.DropToUtilityPIMSSprt(targetViewableHandle, iTarObjectHandle, moniker, 0);
                        }
                        else if (gc.OwnerWidget.ID == "SummaryDepVarMatrix")
                        {
                            CDragDropHelper.DropToUtilityPIMSSprt(targetViewableHandle, iTarObjectHandle, moniker, 1);
                        }
                        else if (gc.OwnerWidget.ID.StartsWith("WorkSheetMatrixRTiVars", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CDragDropHelper.DropToOnlineConnectivity(targetViewableHandle, iTarObjectHandle, moniker);
                        }
                        else if (gc.OwnerWidget.ID.StartsWith("EOInputsDontShow", StringComparison.InvariantCultureIgnoreCase)
                            || gc.OwnerWidget.ID.StartsWith("EOInputsDoShow", StringComparison.InvariantCultureIgnoreCase)
                            || gc.OwnerWidget.ID.StartsWith("LTermMatrix", StringComparison.InvariantCultureIgnoreCase)
                            || gc.OwnerWidget.ID.StartsWith("SSTermMatrix", StringComparison.InvariantCultureIgnoreCase)
                            || gc.OwnerWidget.ID.StartsWith("SpecGrpMatrix", StringComparison.InvariantCultureIgnoreCase)
                            || gc.OwnerWidget.ID.StartsWith("MeasConnMatrix", StringComparison.InvariantCultureIgnoreCase)
                            || gc.OwnerWidget.ID.StartsWith("AliasMatrix", StringComparison.InvariantCultureIgnoreCase)
                            || gc.OwnerWidget.ID.StartsWith("IndepVariableMatrix", StringComparison.InvariantCultureIgnoreCase)
                            || gc.OwnerWidget.ID.StartsWith("DepVariableMatrix", StringComparison.InvariantCultureIgnoreCase)
                            || gc.OwnerWidget.ID.StartsWith("EOConnectionMatrix", StringComparison.InvariantCultureIgnoreCase)
                            || gc.OwnerWidget.ID.StartsWith("EOPortMatrix", StringComparison.InvariantCultureIgnoreCase))
                        {
                            CDragDropHelper.DropToEO(targetViewableHandle, iTarObjectHandle, moniker, gc.OwnerWidget.ID, -1, -1);
                        }
                        else
                        {
                            CDragDropHelper.DropToCaseStudy(targetViewableHandle, iTarObjectHandle, moniker);
                        }
                    }
                }
            }
        }

        #endregion

        public static DragDropPackage GenerateAFAMDragDropPackage(string xmlFromAFAM)
        {
            return new DragDropPackage(DragDropPackage.DataFormatEnum.WpfAFAMDragDropFormat, xmlFromAFAM);
        }

        /// <summary>
        /// True as soon as any field of the owner widget is a spreadsheet field, which sends the
        /// whole drop down the spreadsheet path. A null field list gives false.
        /// </summary>
        private static bool IsDropToSpreadSheet(MatrixGridControl gc)
        {
            var fields = gc.OwnerWidget.Fields;
            if (fields != null)
            {
                foreach (MatrixWidgetField field in fields)
                {
                    if (field is MatrixWidgetSpreadSheetField)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True only for the two databank owner types named below. Without a field manager the
        /// owner name stays null and the result is false. Both drag assembly and drop routing
        /// branch on this.
        /// </summary>
        public static bool IsComponetListDragDrop(MatrixGridControl gc)
        {
            String ownerName = null;
            if (gc.OwnerWidget.FieldManager != null)
                ownerName = gc.OwnerWidget.FieldManager.GetOwnerObjType();

            return ownerName == "HYSYS Databanks" || ownerName == "Aspen Properties Databanks";
        }

        /// <summary>
        /// Returns nothing and only sets e.Effects and e.Handled. Effects start at None and become
        /// Copy for a package from this process, or for a string payload whose identifier resolves
        /// to a nonzero assay stream handle.
        /// </summary>
        public static void IsHysysPackage(DragEventArgs e, MatrixGridControl gc)
        {
            //Initially
            e.Effects = DragDropEffects.None;

            object originalData;

            DragDropPackage.DataFormatEnum format = DragDropPackage.GetDataFormatAndObject(e, out originalData);
            if (format == DragDropPackage.DataFormatEnum.WpfHysysDragDropFormat)
            {
                var package = originalData as DragDropPackage;
                if (package != null && package.ProcessID == Process.GetCurrentProcess().Id)
                {
                    e.Effects = DragDropEffects.Copy;
                    e.Handled = true;

                    // For these ID prefixes every item must pass CanDropToEO. The first refusal
                    // resets Effects to None and stops checking, while e.Handled stays true.
                    if (gc.OwnerWidget.ID.StartsWith("EOInputsDontShow", StringComparison.InvariantCultureIgnoreCase)
                        || gc.OwnerWidget.ID.StartsWith("EOInputsDoShow", StringComparison.InvariantCultureIgnoreCase)
                        || gc.OwnerWidget.ID.StartsWith("LTermMatrix", StringComparison.InvariantCultureIgnoreCase)
                        || gc.OwnerWidget.ID.StartsWith("SSTermMatrix", StringComparison.InvariantCultureIgnoreCase)
                        || gc.OwnerWidget.ID.StartsWith("SpecGrpMatrix", StringComparison.InvariantCultureIgnoreCase)
                        || gc.OwnerWidget.ID.StartsWith("MeasConnMatrix", StringComparison.InvariantCultureIgnoreCase)
                        || gc.OwnerWidget.ID.StartsWith("AliasMatrix", StringComparison.InvariantCultureIgnoreCase)
                        || gc.OwnerWidget.ID.StartsWith("IndepVariableMatrix", StringComparison.InvariantCultureIgnoreCase)
                        || gc.OwnerWidget.ID.StartsWith("DepVariableMatrix", StringComparison.InvariantCultureIgnoreCase)
                        || gc.OwnerWidget.ID.StartsWith("EOConnectionMatrix", StringComparison.InvariantCultureIgnoreCase))
                    {
                        long targetViewableHandle = gc.OwnerWidget.GetExecuteViewable().ViewableHandle();
                        for(int num = 0; num < package.ViewableHandles.Count(); ++num)
                        {
                            long iTarObjectHandle = package.ViewableHandles.ElementAt(num);
                            string strDesc = package.VarDescs.ElementAt(num);

                            if (!CDragDropHelper.CanDropToEO(targetViewableHandle, iTarObjectHandle, strDesc))
                            {
                                e.Effects = DragDropEffects.None;
                                break;
                            }
                        } 

                    }
                }
            }

            if (format == DragDropPackage.DataFormatEnum.WpfAFAMDragDropFormat)
            {
                XmlDocument xmlDocument = new XmlDocument();
                // A null or empty string skips parsing and leaves Effects at None. LoadXml throws
                // on malformed text, and nothing here catches it.
                if (string.IsNullOrEmpty(originalData as string) == false)
                {
                    xmlDocument.LoadXml(originalData as string);
                    var xPackage = xmlDocument.SelectSingleNode(@"//DragDropPackage");
                    if (xPackage != null && xPackage.Attributes["ProcessID"] != null)
                    {
                        int packageProcessID = 0;
                        if (int.TryParse(xPackage.Attributes["ProcessID"].Value, out packageProcessID) && packageProcessID == System.Diagnostics.Process.GetCurrentProcess().Id)
                        {
                            // The XPath begins with //, so it searches the whole document rather
                            // than only under the package node, and takes the first Guid element
                            // found.
                            var xAFAMElement = xPackage.SelectSingleNode(@"//Guid");
                            if (xAFAMElement != null && xAFAMElement.Attributes["value"] != null)
                            {
                                var refsys = new CRefsysAssayMgr();
                                long assayStreamHandle = refsys.AFAMAssayStreamHandle(xAFAMElement.Attributes["value"].Value);
                                // A zero handle leaves Effects at None, so an identifier the assay
                                // manager cannot resolve is refused.
                                if (assayStreamHandle != 0)
                                {
                                    e.Effects = DragDropEffects.Copy;
                                    e.Handled = true;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
