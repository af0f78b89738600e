/*
 * Backs a matrix grid with a table whose rows are MatrixDataRow objects and whose cells each
 * MatrixDataColumn builds on demand. InitializeRows fills the rows before cells are queried.
 * Display text is then rewritten per field to show empty, hidden or unit-suffixed text. Edits flow
 * back out: changed values become save strings pushed to the owning MatrixWidget or a spreadsheet
 * field, and unit changes convert the numeric value through the widget's Hysys unit converter.
 * FromUpdateView is shared state that stops spreadsheet write-back while it is true.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using AspenTech.Engineering.GridControls;
using AspenTech.AspenHysys.Infrastructure;
using System.Collections;
using System.Windows.Controls;
namespace Odf2Xaml.Matrix2
{
    public class MatrixDataTable : DataTable
    {
        #region constructor

        /// <summary>
        /// Set once in the constructor and never null afterwards; every data write and unit
        /// conversion in this table goes through it.
        /// </summary>
        public MatrixWidget OwnerWidget { get; private set; }

        public MatrixDataTable(
            MatrixWidget ownerWidget,
            IEnumerable<MatrixDataColumn> columns)
            : base(columns)
        {
            // Columns are already handed to the base table by this point; only the widget is
            // checked here.
            if (ownerWidget == null)
            {
                throw new ArgumentNullException("ownerWidget");
            }

            OwnerWidget = ownerWidget;
        }

        #endregion

        /// <summary>
        /// While true, changes to spreadsheet-field cells are not written back through the field,
        /// so values loaded by a view refresh are not echoed as user edits.
        /// </summary>
        public bool FromUpdateView { get; set; }
        #region protected overrides

        /// <summary>
        /// Replaces the table's rows with rowsCount new MatrixDataRow objects indexed 0 to
        /// rowsCount-1, each capturing the current base.Columns, so columns must already be in
        /// place; a count of zero gives an empty table.
        /// </summary>
        public void InitializeRows(int rowsCount)
        {
            List<DataRow> rows = new List<DataRow>();
            for (int rowIdx = 0; rowIdx < rowsCount; rowIdx++)
            {
                var row = new MatrixDataRow(this, base.Columns, rowIdx);
                rows.Add(row);
            }

            base.UpdateRows(rows);
        }

        /// <summary>
        /// Cell contents are not stored in the table; each query asks the column to build the cell
        /// for this row, inside a timing block labelled with the row index and display index.
        /// </summary>
        protected override IDataCell OnCellValueQueried(DataRow row, DataColumn column)
        {
            var displayedRow = row as MatrixDataRow;
            var displayedColumn = column as MatrixDataColumn;
            // Both casts assume the table holds only MatrixDataRow rows and MatrixDataColumn
            // columns, as InitializeRows and the constructor supply.
            TimingDebugger.BeingTimingBlock(string.Format("MatrixDataTable.OnCellValueQueried({0},{1})", displayedRow.RowIndex, displayedColumn.DisplayIndex));

            var result = displayedColumn.CreateDataCell(displayedRow);

            // Must stay paired with the BeingTimingBlock call above.
            TimingDebugger.EndTimingBlock();

            return result;
        }

        /// <summary>
        /// Wash out recycle information.
        /// Unit column will be loaded after workbook cell data. In such case, unit was not loaded and DropDown (unit combo box) style was not enabled.
        /// This causes the shrink of width PropertyField occupied.
        /// </summary>
        /// <param name="targetCellValue"></param>
        /// <param name="feedCellValue"></param>
        /// <param name="reuseOriginalCellValue"></param>
        protected override void OnCellValueReloaded(IDataCell targetCellValue, IDataCell feedCellValue, bool reuseOriginalCellValue)
        {
            // The units source is refilled only when the old cell is reused and its host control
            // shows a popup, so the unit drop-down keeps its style and width.
            if (reuseOriginalCellValue && targetCellValue.HostControl != null && targetCellValue.HostControl.HasPopup)
            {
                ((MatrixGridControl)this.GridControl).TryFillUnitsSource(targetCellValue);
            }

            base.OnCellValueReloaded(targetCellValue, feedCellValue, reuseOriginalCellValue);
        }

        /// <summary>
        /// Empty text becomes the field's EmptyText, an empty string for enum and spreadsheet
        /// fields, or the default empty text for fields whose cell texts run in the same direction.
        /// Non-empty text is checked for empty-number and hidden markers, then either gets units
        /// appended or, for numeric fields, may be swapped for the raw data string.
        /// </summary>
        protected override string FixCellDisplayText(IDataCell cell, string text)
        {
            // Without a row and a column there is no field to consult, so the base formatting
            // applies.
            if (cell.Row != null && cell.Column != null)
            {
                var field = cell.GetField();
                if (field != null)
                {
                    if (String.IsNullOrEmpty(text))
                    {
                        // A field's own EmptyText takes precedence over every type-based default
                        // below.
                        if (field.EmptyText != null)
                        {
                            return field.EmptyText;
                        }

                        if (field is MatrixWidgetEnumField)
                        {
                            return string.Empty;
                        }
                        if (field is MatrixWidgetSpreadSheetField)
                        {
                            return string.Empty;
                        }
                        
                        if (field.CellTextsInSameDirection)
                        {
                            return MatrixWidgetField.DefaultEmptyText;
                        }
                    }
                    else
                    {
                        // A numeric cell holding MatrixWidget.DefaultEmptyNumber shows EmptyText
                        // even though the grid has formatted a number for it.
                        if (cell.ValueType == DataRow.NullableDoubleType)
                        {
                            double? iDouble = (double?)cell.Value;
                            if (iDouble == MatrixWidget.DefaultEmptyNumber)
                            {
                                return field.EmptyText;
                            }
                        }

                        if (cell.ValueType == DataRow.NullableIntType)
                        {
                            int? iInt = (int?)cell.Value;
                            if (iInt == MatrixWidget.DefaultEmptyNumber)
                            {
                                return field.EmptyText;
                            }
                        }

                        if (text.IsHysysEmpty())
                        {
                            return field.EmptyText;
                        }

                        // Text equal to this literal shows the field's HiddenText, or "xxx" when
                        // the field has none.
                        if (String.Equals(text, "-32768", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return field.HiddenText ?? "xxx";
                        }

                        // Text that already ends in a unit listed in the cell's units source is
                        // returned unchanged. Otherwise the current units are appended unless the
                        // text already ends with them; for example, "25" with current units "C"
                        // becomes "25 C", while "25 C" stays as it is.
                        if (field.ShouldDisplayUnitsInCell)
                        {
                            string selectedUnitToAppendToText = null;

                            var unitsSource = cell.UnitsSource;
                            if (unitsSource != null)
                            {
                                // The last word after a space is the candidate unit, so "3.5 kPa"
                                // gives "kPa"; text with no space, or whose only space comes
                                // first, skips the check.
                                int index = text.LastIndexOf(' ');

                                if (index > 0)
                                {
                                    string currCellUnits = text.Substring(index).Trim();
                                    if (unitsSource.Contains(currCellUnits))
                                    {
                                        selectedUnitToAppendToText = currCellUnits;
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(selectedUnitToAppendToText))
                            {
                                return text;
                            }

                            string currentUnits = cell.GetCurrentUnits();

                            if (!string.IsNullOrEmpty(currentUnits) &&
                                !text.EndsWith(currentUnits, StringComparison.InvariantCultureIgnoreCase))
                            {
                                return string.Format("{0} {1}", text, currentUnits);
                            }
                        }

                            //SPS-1096: Fix display data
                            //-32768_x000d_
                            else if (cell.ValueType == DataRow.NullableDoubleType && field is MatrixWidgetNumericField)
                        {
                            // For double-valued numeric fields that don't display units, the raw
                            // data held as XML text in the cell Tag is consulted; Tag must hold
                            // parseable XML here.
                            var numericField = field as MatrixWidgetNumericField;

                            var dataXDoc = XDocument.Parse(cell.Tag as string);

                            // The raw first-child value is used only when the field's texts don't
                            // run in the same direction or the data has no values array.
                            if (!numericField.CellTextsInSameDirection || !MatrixWidgetField.HasValuesArray(dataXDoc))
                            {
                                var dataString = ((XElement)dataXDoc.Root.FirstNode).Value;

                                if (!string.IsNullOrEmpty(dataString))
                                {
                                    double valueDouble;
                                    // valueDouble keeps the parsed raw value for the comparison
                                    // further down; if parsing fails it is 0.
                                    if (double.TryParse(dataString, out valueDouble)
                                        && valueDouble == MatrixWidget.DefaultEmptyNumber)
                                    {
                                        return field.EmptyText;
                                    }

                                    if (dataString.IsHysysEmpty())
                                    {
                                        return field.EmptyText;
                                    }

                                    if (String.Equals(dataString, "-32768", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        return field.HiddenText ?? "xxx";
                                    }
                                    // The raw string is returned when the grid text is not a
                                    // number or equals the same number, which keeps the source's
                                    // own formatting. For example, raw "1.50" against shown "1.5"
                                    // returns "1.50", while a shown "2" returns "2".
                                    double displayedValueDouble;
                                    if (!double.TryParse(text, out displayedValueDouble))
                                    {
                                        return dataString;
                                    }

                                    if (valueDouble == displayedValueDouble)
                                    {
                                        return dataString;
                                    }
                                    else
                                    {
                                        return text;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Every case not decided above, including empty text that matches no rule, falls back
            // to the base formatting.
            return base.FixCellDisplayText(cell, text);
        }


        /// <summary>
        /// Each field turns the new value into a save string, which is then routed by field type.
        /// Workspace-attach fields write full data or only the name, depending on IsExpanding.
        /// Spreadsheet fields update themselves unless FromUpdateView is set. All other fields
        /// update workbook data with a unit-type moniker and the cell's current units.
        /// </summary>
        protected override void OnCellValueChanged(IDataCell cell, object oldValue, object newValue)
        {
            // Any exception in the write-back is discarded, so the base change handling below
            // still runs.
            try
            {
                string cellMoniker = cell.GetMoniker();
                var field = cell.GetField();
                if (field != null)
                {
                    //hysys was going to valiate the decimal point, but they are not sure about what regex is suitable for all cases
                    //so we did valiation in frontend.
                    //Example: if a filed with default value '2.3', they do not allow user input '3'. PSE_MATRIX_BATCH_UPDATE_MULTIPLE_CELLS_02
                    string valueStr = field.ConvertDataAsSaveString(cell, newValue);
                    if (field is MatrixWidgetWSAttachField)
                    {
                        var attachField = field as MatrixWidgetWSAttachField;
                        // On the last slot of an always-expanding field the full data is written;
                        // elsewhere only the value under the ":Name" root is set.
                        if (IsExpanding(cell, attachField))
                        {
                            OwnerWidget.UpdateData(cellMoniker, valueStr, field.DataType);
                        }
                        else
                        {
                            OwnerWidget.FieldManager.SetDataWithRoot(cellMoniker, ViewableReqType.DisplayData, ":Name", valueStr);
                        }

                    }
                    else if(field is MatrixWidgetSpreadSheetField)
                    {
                        if (!FromUpdateView)
                        {
                            (field as MatrixWidgetSpreadSheetField).UpdateCellData(cell, oldValue, newValue);
                        }
                    }
                    else
                    {

                        /* update workbook data need 4 parameters:
                         * moniker 
                         * valstr
                         * XType of cell
                         * unitTypeMoniker - used to find UCOD for units
                         For normal and row case, we find the unitTypeMoniker and UCOD in code. 
                         * But for transposed case we can't find it because we don't have row information.
                         * But it can be calculated in datatable.onCellValueChanged
                         */
                        string unitsTypeMoniker = null;

                        // The unit-type moniker is resolved per cell from its column and row, and
                        // only when the field declares one; otherwise null is passed on.
                        if (!string.IsNullOrEmpty(field.UnitTypeMoniker))
                        {
                            var row = cell.Row as MatrixDataRow;
                            var column = cell.Column as MatrixDataColumn;
                            if (row != null && column != null)
                            {
                                unitsTypeMoniker = column.GetCellUnitTypeMoniker(row);
                            }
                        }

                        OwnerWidget.UpdateData(cellMoniker, valueStr, field.DataType, unitsTypeMoniker, cell.CurrentUnits);
                    }
                }
            }
            catch (Exception)
            {
            }

            base.OnCellValueChanged(cell, oldValue, newValue);
        }

        /// <summary>
        /// Converts the cell's value from the old units to the new ones. When either unit string is
        /// null or empty, the method returns at once and even the base call is skipped.
        /// </summary>
        protected override void OnCellUnitsChanged(IDataCell cell, string oldUnits, string newUnits)
        {
            if (string.IsNullOrEmpty(oldUnits))
            {
                return;
            }

            if (string.IsNullOrEmpty(newUnits))
            {
                return;
            }

            try
            {
                // The unit key set is read from the UCT attribute of the cell's unit list XML and
                // passed to the Hysys converter.
                var unitsListXml = cell.GetUnitsListXml();
                var unitKeyset = XDocument.Parse(unitsListXml).Root.Attribute("UCT").Value;

                bool endsWithUnit = false;
                double? oldValue = GetCellValueInDouble(cell, oldUnits, out endsWithUnit);
                // A null result means the cell could not be read as a number, and its value is
                // left unchanged.
                if (oldValue != null)
                {
                    var converted = OwnerWidget.Hysys.ConvertUnit(
                        unitKeyset, oldValue.Value, oldUnits, newUnits);

                    // Text cells that carried their unit keep that form, so "5 kg" changed to lb
                    // becomes the converted number followed by " lb"; numeric cells get the bare
                    // converted number.
                    if (endsWithUnit)
                    {
                        cell.Value = string.Format("{0} {1}", converted, newUnits);
                    }
                    else
                    {
                        cell.Value = converted;
                    }
                }
            }
            catch (Exception)
            {

            }

            base.OnCellUnitsChanged(cell, oldUnits, newUnits);
        }

        /// <summary>
        /// Nullable double and int cells are returned directly, so a null value gives null.
        /// Otherwise the string form is parsed; if that fails and it ends with oldUnits, the
        /// trailing unit characters are trimmed and the string is parsed again, with endsWithUnits
        /// reporting that path.
        /// </summary>
        private static double? GetCellValueInDouble(IDataCell cell, string oldUnits, out bool endsWithUnits)
        {
            endsWithUnits = false;

            if (cell.ValueType == DataRow.NullableDoubleType)
            {
                return (double?)cell.Value;
            }
            else if (cell.ValueType == DataRow.NullableIntType)
            {
                int? intVal = (int?)cell.Value;
                return intVal == null ? null : (double?)intVal.Value;
            }

            var oldValueString = cell.ValueAsString;
            double converted = 0;
            if (double.TryParse(oldValueString, out converted))
            {
                return converted;
            }

            if (!oldValueString.EndsWith(oldUnits))
            {
                return null;
            }

            endsWithUnits = true;

            // TrimEnd strips any trailing characters found in oldUnits; "5 kg" with "kg" leaves "5
            // ", which parses as 5.
            if (double.TryParse(oldValueString.TrimEnd(oldUnits.ToCharArray()), out converted))
            {
                return converted;
            }

            return null;
        }
        #endregion

        /// <summary>
        /// True only for always-expanding fields whose cell sits at the last slot of dimension one;
        /// for example, SizeDimensionOne 4 matches data index 3.
        /// </summary>
        private bool IsExpanding(IDataCell cell, MatrixWidgetWSAttachField field)
        {
            if (field.ExpandType != FieldExpandType.Always)
            {
                return false;
            }
            var dataIndex2 = new DataCellInfo(cell.Row, cell.Column).GetDataIndex2();
            return (dataIndex2 != null && dataIndex2 == field.SizeDimensionOne - 1);
        }
    }
}
