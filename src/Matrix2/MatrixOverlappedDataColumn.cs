/*
 * Column for overlapped layouts: instead of owning one field, it works out for each row which
 * widget field, and which sub-index of a two-dimension field, falls at its position. GetField maps
 * the column position plus the row's group offset onto the widget's field list. The cell-creation,
 * moniker and unit-type moniker methods all start from that lookup. A position past every field
 * yields null, so placeholders get no cell and no moniker.
 */
using System;
using System.Linq;
using AspenTech.Engineering.GridControls;

namespace Odf2Xaml.Matrix2
{
    public class MatrixOverlappedDataColumn : MatrixDataColumn
    {
        #region constructor

        public MatrixOverlappedDataColumn(MatrixWidget ownerWidget) 
            : base(ownerWidget)
        {
        }

        #endregion

        #region protected overrides

        /// <summary>
        /// Nothing is set up here because the field changes from row to row and is resolved when
        /// cells are created.
        /// </summary>
        public override void Initialize()
        {
        }

        protected override IDataCell CreateDataCellInternal(MatrixDataRow row)
        {
            int subFieldIndex = 0;
            var field = GetField(row, out subFieldIndex);

            if (field != null)
            {
                var cellMoniker = GetCellMonikerAt(row, field, subFieldIndex);

                // Unlike the regular field column, only the value moniker is passed, with no
                // variable-type or unit-type moniker.
                var cellValue = OwnerWidget.GetHysysData(field, cellMoniker);
                var result = field.CreateDataCell(cellValue, row, this);
                if (field is MatrixWidgetNumericField)
                {
                    result.Tooltip = CreateTooltipForCell(cellMoniker);
                }

                result.ContentHorizontalAlignment = field.CellTextAlignment;
                return result;
            }

            return null;
        }

        protected override string GetCellMonikerInternal(MatrixDataRow row)
        {
            int subFieldIndex = 0;
            var field = GetField(row, out subFieldIndex);

            if (field != null)
            {
                return this.GetCellMonikerAt(row, field, subFieldIndex);
            }

            return null;
        }

        protected override string GetCellUnitTypeMonikerInternal(MatrixDataRow row)
        {
            int subFieldIndex = 0;
            var field = GetField(row, out subFieldIndex);

            if (field != null)
            {
                return this.GetCellUnitTypeMonikerAt(row, field, subFieldIndex);
            }

            return null;
        }

        /// <summary>
        /// A non-dimension field uses its moniker as is, a one-dimension field adds only the row
        /// index, and a two-dimension field adds the sub-index before the row index.
        /// </summary>
        private string GetCellMonikerAt(
            MatrixDataRow row, MatrixWidgetField field,
            int subFieldIndex)
        {
            if (field.Dimension == MatrixWidgetFieldDimension.NonDimension)
            {
                return field.Moniker;
            }

            if (field.Dimension == MatrixWidgetFieldDimension.One)
            {
                return field.Moniker.FillMoniker(row.RowIndex);
            }

            return field.Moniker.FillMoniker(subFieldIndex, row.RowIndex);
        }

        /// <summary>
        /// Same three-way split by dimension as GetCellMonikerAt, applied to the unit-type moniker.
        /// </summary>
        private string GetCellUnitTypeMonikerAt(
            MatrixDataRow row, MatrixWidgetField field,
            int subFieldIndex)
        {
            if (field.Dimension == MatrixWidgetFieldDimension.NonDimension)
            {
                return field.UnitTypeMoniker;
            }

            if (field.Dimension == MatrixWidgetFieldDimension.One)
            {
                return field.UnitTypeMoniker.FillMoniker(row.RowIndex);
            }

            return field.UnitTypeMoniker.FillMoniker(subFieldIndex, row.RowIndex);
        }
        #endregion

        /// <summary>
        /// Retrieve the Field of this Row
        /// </summary>
        /// <param name="row">current Row</param>
        /// <param name="subFieldIndex">If Overlapped widget with 2 Dimension Field,
        /// one Row might have more than 1 Field</param>
        /// <returns></returns>
        public MatrixWidgetField GetField(MatrixDataRow row, out int subFieldIndex)
        {
            // The column's own position in the table drives the lookup, so reordering columns
            // changes which field a cell shows.
            int colIndex = row.DataTable.Columns.IndexOf(this);
            if (row.DataTable.Columns.FirstOrDefault() is MatrixLabelDataColumn)
            {
                colIndex -= 1; //skip the label column
            }

            // Each group spans the wrap count of positions. For example, with a wrap of 4, group 2
            // and column 1, the index is 9.
            int index = this.OwnerWidget.GetRegularFieldsWrapAfter(false) * row.GroupIndex + colIndex;

            int dummy = 0;
            // Counts slots field by field: a two-dimension field takes SizeDimensionOne slots and
            // any other field takes one. Example with index 2: field A (one slot) is passed and
            // the count becomes 1; field B (two-dimension, size 3) covers slots 1 to 3, so B is
            // returned with sub-index 1.
            foreach (var field in OwnerWidget.Fields)
            {
                if (field.Dimension == MatrixWidgetFieldDimension.Two)
                {
                    if (dummy + field.SizeDimensionOne > index)
                    {
                        subFieldIndex = index - dummy;
                        return field;
                    }
                    dummy = dummy + field.SizeDimensionOne;
                }
                else
                {
                    if (dummy >= index)
                    {
                        subFieldIndex = -1; // this field has no sub index

                        return field;
                    }
                    dummy = dummy + 1;
                }
            }

            subFieldIndex = -1; // there is no such a field with index, it is placeholder
            
            return null;
        }
    }
}
