/*
 * Extension helpers that tie matrix grid cells to the data layer. They resolve a cell's field,
 * moniker and two data indexes, join indexes for a selection, read and write values through the
 * widget's field manager, and fetch option, unit and current-unit information. GetField and
 * GetDataIndex1/GetDataIndex2 underpin most of the rest: GetCellUnfilledMoniker combines them into
 * the index string sent with a still-unfilled moniker. Reads and list lookups go through
 * GetExecuteViewable, which chooses the viewable from the builder's root moniker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using AspenTech.Engineering.GridControls;
using AspenTech.AspenHysys.Infrastructure;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using System.Diagnostics.CodeAnalysis;

namespace Odf2Xaml.Matrix2
{
    public static class Extensions
    {
        /// <summary>
        /// Null or empty text counts as not empty. Only text equal to the widget's empty-number
        /// text, or starting with its decimal variant, ignoring case, returns true.
        /// </summary>
        public static bool IsHysysEmpty(this string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return false;
            }

            if (String.Equals(text, MatrixWidget.DefaultEmptyNumberText, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            if (text.StartsWith(MatrixWidget.DefaultEmptyNumberTextWithDecimal, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        public static MatrixWidgetField GetField(this IDataCell dc)
        {
            return GetField(new DataCellInfo(dc.Row, dc.Column));
        }
        /// <summary>
        /// A transposed field on the row takes precedence over the column. Otherwise a regular
        /// column gives its own field and an overlapped column picks the field for this row; other
        /// column kinds give null. The row is cast with as and used directly, so it must be a
        /// MatrixDataRow.
        /// </summary>
        public static MatrixWidgetField GetField(this DataCellInfo cell)
        {
            var columnDataBase = cell.Column as MatrixDataColumn;
            var rowDataBase = cell.Row as MatrixDataRow;

            if (rowDataBase.TransposedField != null)
            {
                return rowDataBase.TransposedField;
            }

            if (columnDataBase is MatrixRegularFieldDataColumn)
            {
                return (columnDataBase as MatrixRegularFieldDataColumn).Field;
            }

            if (columnDataBase is MatrixOverlappedDataColumn)
            {
                int dataIndex = 0;
                return (columnDataBase as MatrixOverlappedDataColumn).GetField(rowDataBase, out dataIndex);
            }

            return null;
        }
        /// <summary>
        /// The column builds the moniker for this row; a null cell throws ArgumentNullException.
        /// </summary>
        public static string GetMoniker(this IDataCell dc)
        {
            if (dc == null)
            {
                throw new ArgumentNullException("dc");
            }

            var columnDataBase = dc.Column as MatrixDataColumn;
            var rowDataBase = dc.Row as MatrixDataRow;
            return columnDataBase.GetCellMoniker(rowDataBase);
          
        }
        /// <summary>
        /// Replaces the first '[' and the character after it with index1, then, when index2 is
        /// given, does the same at the next '['. Example: "A[]B[]" with 3 and 5 gives "A3B5"; with
        /// only 3 it gives "A3B[]". A null moniker returns null, and one without '[' comes back
        /// unchanged.
        /// </summary>
        public static string FillMoniker(this string moniker, int index1, int? index2 = null)
        {
            if (moniker == null)
            {
                return null;
            }

            int i = moniker.IndexOf('[');
            if (i < 0)
            {
                return moniker;
            }

            string fillMoniker = moniker.Remove(i, 2).Insert(i, index1.ToString());
            if (index2 == null)
            {
                return fillMoniker;
            }

            {
                int num = fillMoniker.IndexOf('[');
                if (num < 0)
                {
                    return fillMoniker;
                }

                return fillMoniker.Remove(num, 2).Insert(num, index2.Value.ToString());
            }
        }
        /// <summary>
        /// An empty moniker is ignored without writing anything. When a target widget is found, its
        /// referenced moniker prefixes the given one. The exception is an AttachList target, where
        /// the referenced moniker is passed as a separate root to SetDataWithRoot instead.
        /// </summary>
        public static void UpdateData(this MatrixWidget widget, string moniker, string data, ViewableReqType dataType, string unitMoniker = null, string fixedUnit = null)
        {
            if (widget == null)
            {
                throw new ArgumentNullException("widget");
            }

            if (string.IsNullOrEmpty(moniker))
            {
                return;
            }

            string targetMoniker = null;
            bool setDataWithRoot = false;

            var targetWidget = widget.FindTargetWidget();
            if (targetWidget != null)
            {
                targetMoniker = targetWidget.ReferencedMoniker;
                if (targetWidget is AttachList)
                {
                    setDataWithRoot = true;
                }
                else if (targetMoniker != null)
                {
                    // Joins with '/' when the moniker already holds a ':', else with ':', and adds
                    // nothing when the moniker starts with ':'. With target "T": "x:y" becomes
                    // "T/x:y", "x" becomes "T:x" and ":x" becomes "T:x".
                    if (!moniker.StartsWith(":"))
                    {
                        if (moniker.Contains(':'))
                        {
                            targetMoniker = targetMoniker + "/";
                        }
                        else
                        {
                            targetMoniker = targetMoniker + ":";
                        }
                    }

                    moniker = targetMoniker + moniker;
                }
            }

            if (!string.IsNullOrEmpty(data))
            {
                // Decimal commas become points for Double and Float data, so "1,5" is sent as
                // "1.5"; other data types pass unchanged.
                if (dataType == ViewableReqType.Double || dataType == ViewableReqType.Float)
                {
                    data = data.Replace(',', '.');
                }
            }

            // An AttachList target whose referenced moniker is null falls back to plain SetData
            // with the unprefixed moniker.
            if (setDataWithRoot && targetMoniker != null)
            {
                widget.FieldManager.SetDataWithRoot(targetMoniker, dataType, moniker, data, null, unitMoniker, fixedUnit, null);
            }
            else
            {
                widget.FieldManager.SetData(dataType, moniker, data, null, unitMoniker, fixedUnit, null);
            }
        }

        /// <summary>
        /// Returns null when TargetWidget is empty. Otherwise the field manager finds the nearest
        /// widget of that name relative to this widget's ID.
        /// </summary>
        public static OdfWidget FindTargetWidget(this MatrixWidget widget)
        {
            if (widget == null)
            {
                throw new ArgumentNullException("widget");
            }

            if (!String.IsNullOrEmpty(widget.TargetWidget))
            {
                return widget.FieldManager.FindNearestWidget(widget.TargetWidget, widget.ID);
            }

            return null;
        }
        /// <summary>
        /// Index 1 depends on the column kind. Label column: the row index when transposed, else
        /// -1. Binary column: its field sub-index. Regular column: the field's position in the
        /// widget's field list. Transposed column: the row index, or the row's sub-dimension for
        /// two-dimensional fields. Overlapped column: the field position for scalar and
        /// one-dimensional fields, else the data index. Non-matrix cells use the column's position
        /// in the table; empty cells give null.
        /// </summary>
        public static int? GetDataIndex1(this DataCellInfo cellInfo)
        {
            if (!cellInfo.IsEmpty)
            {
                var row = cellInfo.Row as MatrixDataRow;
                var column = cellInfo.Column as MatrixDataColumn;
                if (row != null && column != null)
                {
                    if (column is MatrixLabelDataColumn)
                    {
                        if (row.OwnerWidget.IsTransposed)
                        {
                            return row.RowIndex;
                        }
                        else
                        {
                            return -1;
                        }
                    }

                    if (column is MatrixBinaryFieldDataColumn)
                    {
                        return (column as MatrixBinaryFieldDataColumn).FieldSubIndex;
                    }

                    if (column is MatrixRegularFieldDataColumn)
                    {
                        return row.OwnerWidget.Fields.IndexOf((column as MatrixRegularFieldDataColumn).Field);
                    }

                    // A transposed column whose row has no transposed field falls through to the
                    // final null.
                    if (column is MatrixTransposedDataColumn)
                    {
                        if (row.TransposedField != null)
                        {
                            if (row.TransposedField.Dimension == MatrixWidgetFieldDimension.One)
                            {
                                return row.RowIndex;
                            }
                            if (row.TransposedField.Dimension == MatrixWidgetFieldDimension.Two)
                            {
                                return row.FieldSubDimension;
                            }

                            return row.RowIndex;
                        }
                    }
                    else if (column is MatrixOverlappedDataColumn)
                    {
                        int dataIndex = 0;
                        var field = (column as MatrixOverlappedDataColumn).GetField(cellInfo.Row as MatrixDataRow, out dataIndex);
                        if (field != null)
                        {
                            if (field.Dimension == MatrixWidgetFieldDimension.Scalar)
                            {
                                return row.OwnerWidget.Fields.IndexOf(field);
                            }
                            if (field.Dimension == MatrixWidgetFieldDimension.One)
                            {
                                return row.OwnerWidget.Fields.IndexOf(field);
                            }
                            return dataIndex;
                        }
                    }
                }
                else
                {
                    return cellInfo.Row.DataTable.Columns.IndexOf(cellInfo.Column);
                }
            }

            return null;
        }
        /// <summary>
        /// Index 2 depends on the column kind. Label column: -1 when transposed, else the row index
        /// for group 0 and the row's table position for other groups. Binary and regular columns:
        /// the row index. Transposed column: its wrapped column index for the row. Overlapped
        /// column: the row index for two-dimensional fields, else the table position. Non-matrix
        /// cells use the row's table position; empty cells give null.
        /// </summary>
        public static int? GetDataIndex2(this DataCellInfo cellInfo)
        {
            if (!cellInfo.IsEmpty)
            {
                var row = cellInfo.Row as MatrixDataRow;
                var column = cellInfo.Column as MatrixDataColumn;

                if (row != null && column != null)
                {
                    if (column is MatrixLabelDataColumn)
                    {
                        if (row.OwnerWidget.IsTransposed)
                        {
                            return -1;
                        }
                        int columnGroupCount = row.GroupIndex;
                        if (columnGroupCount == 0)
                        {
                            return row.RowIndex;
                        }
                        else
                        {
                            return row.DataTable.Rows.IndexOf(row);
                        }
                    }

                    if (column is MatrixBinaryFieldDataColumn)
                    {
                        return row.RowIndex;
                    }

                    if (column is MatrixRegularFieldDataColumn)
                    {
                        return row.RowIndex;
                    }

                    if (column is MatrixTransposedDataColumn)
                    {
                        return (column as MatrixTransposedDataColumn).ColumnIndexWithWrappingConsidered(row);
                    }
                    else if (column is MatrixOverlappedDataColumn)
                    {
                        int dataIndex = 0;
                        var field = (column as MatrixOverlappedDataColumn).GetField(row, out dataIndex);
                        if (field != null)
                        {
                            if (field.Dimension == MatrixWidgetFieldDimension.Two)
                            {
                                return row.RowIndex;
                            }
                            return row.DataTable.Rows.IndexOf(row);
                        }
                    }
                }
                else
                {
                    return cellInfo.Row.DataTable.Rows.IndexOf(cellInfo.Row);
                }
            }
            return null;
        }

        /// <summary>
        /// Joins index 1 of each selected cell in selection order with single spaces, skipping
        /// nulls, so indexes 2, null and 5 give "2 5". An empty selection gives an empty string.
        /// </summary>
        public static string GetSelectedDataIndexes1(this MatrixWidget widget)
        {
            if (widget == null)
            {
                throw new ArgumentNullException("widget");
            }

            StringBuilder builder = new StringBuilder();
            foreach (var cell in widget.GridControl.TotalOrderedSelectedCells)
            {
                var dataIndex = GetDataIndex1(cell);
                if (dataIndex.HasValue)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(' ');
                    }

                    builder.Append(dataIndex);
                }
            }

            return builder.ToString();
        }
        /// <summary>
        /// Same as GetSelectedDataIndexes1 but collects index 2.
        /// </summary>
        public static string GetSelectedDataIndexes2(this MatrixWidget widget)
        {
            if (widget == null)
            {
                throw new ArgumentNullException("widget");
            }

            StringBuilder builder = new StringBuilder();
            foreach (var cell in widget.GridControl.TotalOrderedSelectedCells)
            {
                var dataIndex = GetDataIndex2(cell);
                if (dataIndex.HasValue)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(' ');
                    }

                    builder.Append(dataIndex);
                }
            }

            return builder.ToString();
        }
        public static IHysysViewable GetExecuteViewable(this MatrixWidget widget)
        {
            if (widget == null)
            {
                throw new ArgumentNullException("widget");
            }

            // An empty root moniker selects the interface viewable; otherwise the root named by
            // that moniker is used.
            if (String.IsNullOrEmpty(widget.FieldManager.Builder.RootMoniker))
            {
                return widget.Hysys.GetInterface();
            }
            return widget.Hysys.GetRoot(widget.FieldManager.Builder.RootMoniker);
        }
        public static string GetHysysData(this MatrixWidget widget,MatrixWidgetField field, MatrixDataRow row, string moniker, string varTypeMoniker)
        {
            // The unit moniker is filled with the row's index before the read, so "U[]" on row 2
            // becomes "U2".
            string unit = field.UnitTypeMoniker.FillMoniker(row.RowIndex);
            return widget.GetHysysData(field, moniker, varTypeMoniker, unit);
        }
        /// <summary>
        /// Numeric fields use the caller's var-type and unit monikers when given, else the field's
        /// own, together with format and units. Unit fields make two reads, the value and the
        /// current unit, and return "&lt;root&gt;" + value + unit + "&lt;/root&gt;". Other fields
        /// pass only the moniker and data type.
        /// </summary>
        public static string GetHysysData(this MatrixWidget widget,MatrixWidgetField field, string moniker, string varTypemoniker = null, string unitMoniker = null)
        {
            if (widget == null)
            {
                throw new ArgumentNullException("widget");
            }

            var numericField = field as MatrixWidgetNumericField;
            if (numericField != null)
            {
                var varType = String.IsNullOrEmpty(varTypemoniker) ? field.VarTypeMoniker : varTypemoniker;
                var formatInfo = String.IsNullOrEmpty(unitMoniker) ? field.UnitTypeMoniker : unitMoniker;
                return widget.GetHysysDataForMoniker(moniker, field.DataType, varType, field.Format, formatInfo, field.Units);
            }

            var unitField = field as MatrixWidgetUnitField;
            if (unitField != null)
            {
                string result = "<root>";
                string reqUnitData = widget.GetHysysDataForMoniker(moniker, field.DataType, null, null, null,null);

                string currUnit = widget.GetHysysDataForMoniker(moniker, ViewableReqType.Unit, null, null, null,null);
                result += reqUnitData + currUnit + "</root>";
                return result;
            }

            return widget.GetHysysDataForMoniker(moniker, field.DataType, null, null, null,null);
        }
        public static string GetOptionsListXml(this IDataCell cell)
        {
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }

            return GetOptionsListXml(new DataCellInfo(cell.Row, cell.Column));
        }
        /// <summary>
        /// Returns null without a field or moniker. The moniker is sent unfilled together with a
        /// separate index string, and any exception from the lookup becomes null.
        /// </summary>
        public static string GetOptionsListXml(this DataCellInfo cell)
        {
            var field = cell.GetField();
            if (field == null)
            {
                return null;
            }
            string indices = null;
            var moniker = GetCellUnfilledMoniker(field, cell, out indices);
            if (String.IsNullOrEmpty(moniker))
            {
                return null;
            }

            var hysys = ((MatrixDataColumn)cell.Column).OwnerWidget.GetExecuteViewable();
            try
            {
                return hysys.GetOptListByMoniker(moniker, indices, field.DataType);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetUnitsListXml(this IDataCell cell)
        {
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }

            return GetUnitsListXml(new DataCellInfo(cell.Row, cell.Column));
        }
        /// <summary>
        /// Spreadsheet fields answer from their own unit list for the cell data. Others query the
        /// execute viewable with the unfilled moniker, the field's var type and the index string;
        /// exceptions here are not caught.
        /// </summary>
        public static string GetUnitsListXml(this DataCellInfo cell)
        {
            var field = cell.GetField();
            if (field == null)
            {
                return null;
            }

            if (field is MatrixWidgetSpreadSheetField)
            {
                return (field as MatrixWidgetSpreadSheetField).GetUnitsListXml(cell.Data);
            }
            string indics = null;
            var moniker = GetCellUnfilledMoniker(field, cell, out indics);
            if (string.IsNullOrEmpty(moniker))
            {
                return null;
            }

            var hysys = ((MatrixDataColumn)cell.Column).OwnerWidget.GetExecuteViewable();
            return hysys.GetUnitListByMoniker(moniker, field.VarTypeMoniker, indics, field.DataType);
        }
        /// <summary>
        /// Units already stored on the cell win. For a spreadsheet field's non-value cell, the text
        /// after the first space is returned, so "25 C" gives "C", while no space or a leading
        /// space gives null. Other fields read the Unit element from the units-list XML kept in the
        /// cell's Tag, or give null when Tag is not a string or the element is missing.
        /// </summary>
        public static string GetCurrentUnits(this IDataCell cell)
        {
            if (cell == null)
            {
                throw new ArgumentNullException("cell");
            }

            if (!String.IsNullOrEmpty(cell.CurrentUnits))
            {
                return cell.CurrentUnits;
            }

            var field = cell.GetField();
            if (field is MatrixWidgetSpreadSheetField)
            {
                if (!(field as MatrixWidgetSpreadSheetField).IsValueCell(cell))
                {
                    string varValue = cell.ValueAsString;
                    if (!string.IsNullOrEmpty(varValue))
                    {
                        int index = varValue.IndexOf(' ');
                        if (index > 0)
                        {
                            return varValue.Substring(index + 1);
                        }
                    }
                }
            }
            else
            {
                string unitsListXml = cell.Tag as string;
                if (string.IsNullOrEmpty(unitsListXml))
                {
                    return null;
                }

                var root = XDocument.Parse(unitsListXml).Root;
                var unit = root.Element("Unit");
                if (unit == null)
                {
                    return null;
                }

                return unit.Value;
            }
            return null;
        }

        /// <summary>
        /// Reads through a Double request and parses the root's first child element. A "float"
        /// element is parsed as double and truncated toward zero, so "2.7" gives 2 and "-2.7" gives
        /// -2; any other element name is parsed as int. An empty moniker, empty reply, non-element
        /// first node or unparsable text gives null.
        /// </summary>
        public static int? GetIntegerData(this FieldMgr mgr, string moniker)
        {
            if (mgr == null)
            {
                throw new ArgumentNullException("mgr");
            }

            if (!string.IsNullOrEmpty(moniker))
            {
                string xml = mgr.GetData(ViewableReqType.Double, moniker, null);
                if (!string.IsNullOrEmpty(xml))
                {
                    var doc = XDocument.Parse(xml);
                    var firstElement = doc.Root.FirstNode as XElement;
                    if (firstElement != null)
                    {
                        if (string.Equals(firstElement.Name.LocalName, "float", StringComparison.InvariantCultureIgnoreCase))
                        {
                            double value = 0;
                            if (double.TryParse(firstElement.Value, out value))
                            {
                                return (int)value;
                            }
                        }
                        else
                        {
                            int value = 0;
                            if (int.TryParse(firstElement.Value, out value))
                            {
                                return value;
                            }
                        }
                    }
                }
            }

            return null;
        }

        private static string GetCellUnfilledMoniker(MatrixWidgetField field, IDataCell cell, out string indics)
        {
            return GetCellUnfilledMoniker(field, new DataCellInfo(cell.Row, cell.Column), out indics);
        }
        /// <summary>
        /// Returns the field's moniker unchanged and reports indexes separately, chosen by the
        /// number of '[' in it. One '[' gives index 2 alone; two give "index1 index2", so "A[]B[]"
        /// with indexes 4 and 7 gives "4 7". With a missing index or any other count, the index
        /// string stays null.
        /// </summary>
        private static string GetCellUnfilledMoniker(MatrixWidgetField field, DataCellInfo cell, out string indics)
        {
            indics = null;
            if (string.IsNullOrEmpty(field.Moniker))
            {
                return field.Moniker;
            }

            int? dataIndex1 = cell.GetDataIndex1();
            int? dataIndex2 = cell.GetDataIndex2();
            int count = field.Moniker.Count(c => c == '[');
            if (count == 1 && dataIndex2.HasValue)
            {
                indics = string.Format("{0}", dataIndex2.Value);
            }
            else if (count == 2 && dataIndex1.HasValue && dataIndex2.HasValue)
            {
                indics = string.Format("{0} {1}", dataIndex1.Value, dataIndex2.Value);
            }

            return field.Moniker;
        }
    }
}
