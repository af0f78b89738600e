/*
 * Provides a grid column for the transposed layout, where each row carries a TransposedField and
 * each column stands for one index into that field's data. The column index, adjusted for wrapping
 * into row groups, is filled into the field's moniker templates to address cell values, unit types
 * and variable types. It is also filled into the widget's label moniker for the header. Cells are
 * built from the row's field with data fetched through the owning widget, and the base column
 * behaviour applies where no moniker fits.
 */
using System.Linq;
using System.Runtime;
using System.Windows.Controls;
using System.Xml.Linq;
using AspenTech.Engineering.GridControls;
using AspenTech.AspenHysys.Infrastructure;

namespace Odf2Xaml.Matrix2
{
    public class MatrixTransposedDataColumn : MatrixDataColumn
    {
        #region constructor

        /// <summary>
        /// The unwrapped index of this column, filled into the label moniker for its header.
        /// </summary>
        public int TransposedColumnIndex { get; private set; }

        public MatrixTransposedDataColumn(MatrixWidget ownerWidget, int transposedColumnIndex) 
            : base(ownerWidget)
        {
            TransposedColumnIndex = transposedColumnIndex;
        }

        #endregion

        /// <summary>
        /// A non-positive CellWidth leaves the default width; the header is set only when labels
        /// are shown and a label moniker exists.
        /// </summary>
        public override void Initialize()
        {
            if (OwnerWidget.CellWidth > 0)
            {
                Width = OwnerWidget.CellWidth;
            }

            if (OwnerWidget.ShowLabels && !string.IsNullOrEmpty(OwnerWidget.LabelMoniker))
            {
                Header = GenerateColumnHeaderLabel(OwnerWidget.LabelMoniker);
            }
        }

        /// <summary>
        /// The header is fetched again on each view update, so label changes in the data show up.
        /// </summary>
        public override void OnViewUpdated()
        {
            if (OwnerWidget.ShowLabels && !string.IsNullOrEmpty(OwnerWidget.LabelMoniker))
            {
                Header = GenerateColumnHeaderLabel(OwnerWidget.LabelMoniker);
            }

            base.OnViewUpdated();
        }

        /// <summary>
        /// Request the header label of this column from Hysys
        /// </summary>
        /// <param name="labelMoniker">Label Moniker</param>
        /// <returns>The label text</returns>
        private string GenerateColumnHeaderLabel(string labelMoniker)
        {
            string moniker = labelMoniker.FillMoniker(TransposedColumnIndex);
            string xmlString = OwnerWidget.GetHysysDataForMoniker(moniker, ViewableReqType.DisplayData);
            // The label is the value of the first child element of the returned XML's root.
            return ((XElement)XDocument.Parse(xmlString).Root.FirstNode).Value;
        }

        /// <summary>
        /// Returns null when no cell moniker applies or the row has no transposed field, such as a
        /// column index past the field's size; otherwise builds the cell from the fetched value and
        /// styles it.
        /// </summary>
        protected override IDataCell CreateDataCellInternal(MatrixDataRow row)
        {
            var cellMoniker = GetCellMonikerInternal(row);
            if (cellMoniker != null && row.TransposedField != null)
            {
                var cellVarTypeMoniker = GetWorkBookCellVarTypeMonikerInternal(row);

                var cellValue = OwnerWidget.GetHysysData(
                        row.TransposedField,
                        cellMoniker,
                        cellVarTypeMoniker);

                var result = row.TransposedField.CreateDataCell(cellValue, row, this);
                
                if (row.IsTransposedHeaderRow)
                {
                    result.Background = MatrixWidget.HeaderCellBackground;
                }

                if (row.TransposedField is MatrixWidgetNumericField)
                {
                    result.Tooltip = this.CreateTooltipForCell(cellMoniker, cellVarTypeMoniker);
                }

                result.ContentHorizontalAlignment = row.TransposedField.CellTextAlignment;

                return result;
            }

            return null;
        }

        protected override string GetCellMonikerInternal(MatrixDataRow row)
        {
            if (row.TransposedField != null)
            {
                // Non-dimensional fields use one moniker in every column. One-dimensional fields
                // fill the wrapped column index, and two-dimensional fields fill the row's
                // sub-dimension and then that index. Indexes at or beyond the field's size fall
                // through to the base result.
                if (row.TransposedField.Dimension == MatrixWidgetFieldDimension.NonDimension)
                {
                    return row.TransposedField.Moniker;
                }
                else if (row.TransposedField.Dimension == MatrixWidgetFieldDimension.One)
                {
                    int colIndex = this.ColumnIndexWithWrappingConsidered(row);

                    if (colIndex < row.TransposedField.SizeDimensionOne)
                    {
                        return row.TransposedField.Moniker.FillMoniker(colIndex);
                    }
                }
                else
                {
                    int colIndex = this.ColumnIndexWithWrappingConsidered(row);

                    if (colIndex < row.TransposedField.SizeDimensionTwo)
                    {
                        return row.TransposedField.Moniker
                              .FillMoniker(row.FieldSubDimension, colIndex);
                    }
                }
            }

            return base.GetCellMonikerInternal(row);
        }

        /// <summary>
        /// Mirrors GetCellMonikerInternal with the unit-type moniker, so both address the same
        /// element of the field.
        /// </summary>
        protected override string GetCellUnitTypeMonikerInternal(MatrixDataRow row)
        {
            if (row.TransposedField != null)
            {
                if (row.TransposedField.Dimension == MatrixWidgetFieldDimension.NonDimension)
                {
                    return row.TransposedField.UnitTypeMoniker;
                }
                else if (row.TransposedField.Dimension == MatrixWidgetFieldDimension.One)
                {
                    int colIndex = this.ColumnIndexWithWrappingConsidered(row);

                    if (colIndex < row.TransposedField.SizeDimensionOne)
                    {
                        return row.TransposedField.UnitTypeMoniker
                              .FillMoniker(colIndex);
                    }
                }
                else
                {
                    int colIndex = this.ColumnIndexWithWrappingConsidered(row);

                    if (colIndex < row.TransposedField.SizeDimensionTwo)
                    {
                        return row.TransposedField.UnitTypeMoniker
                              .FillMoniker(row.FieldSubDimension, colIndex);
                    }
                }
            }

            return base.GetCellUnitTypeMonikerInternal(row);
        }

        /// <summary>
        /// Only worksheet widgets with one-dimensional numeric fields that declare a variable-type
        /// moniker get one; every other case returns null, which is still passed to GetHysysData.
        /// </summary>
        protected string GetWorkBookCellVarTypeMonikerInternal(MatrixDataRow row)
        {
            if (row == null || 
                row.OwnerWidget == null ||
                !row.OwnerWidget.IsWorksheet ||
                row.TransposedField == null ||
                !(row.TransposedField is MatrixWidgetNumericField) ||
                string.IsNullOrWhiteSpace(row.TransposedField.VarTypeMoniker) ||
                row.TransposedField.Dimension != MatrixWidgetFieldDimension.One)
            {
                return null;
            }

            int colIndex = this.ColumnIndexWithWrappingConsidered(row);

            if (colIndex < row.TransposedField.SizeDimensionOne)
            {
               return row.TransposedField.VarTypeMoniker.FillMoniker(colIndex);
            }
            return null;
        }

        /// <summary>
        /// Without wrapping this is the column's own index. With wrapping, each row group continues
        /// where the previous one stopped, and the label column is not counted. For example, with 4
        /// columns (3 for data), the column with index 1 in group 2 gives 2*3+1 = 7.
        /// </summary>
        public int ColumnIndexWithWrappingConsidered(MatrixDataRow row)
        {
            if (!OwnerWidget.ShouldWrap)
                return TransposedColumnIndex;

            int groupIdx = row.GroupIndex;
            int count = row.DataTable.Columns.Count - 1; //won't wrap LabelColumn

            return groupIdx * count + TransposedColumnIndex;
        }
    }
}
