/*
 * Grid row for the matrix widget, holding the row index and the optional group index,
 * sub-dimension and transposed field that columns read when they build cells. Which constructor is
 * used decides which of these are set, and unset ones keep their defaults of 0 or null. When a
 * transposed field is view-only, every cell set on the row is marked read-only before it reaches
 * the base class.
 */
using System;
using System.Collections.ObjectModel;
using AspenTech.Engineering.GridControls;

namespace Odf2Xaml.Matrix2
{
    public class MatrixDataRow : DataRow
    {
        #region constructor

        public int RowIndex { get; private set; }

        public int GroupIndex { get; private set; }

        public int FieldSubDimension { get; private set; }

        public MatrixWidgetField TransposedField { get; private set; }

        public bool IsTransposedHeaderRow { get; internal set; }

        /// <summary>
        /// The constructors accept only a MatrixDataTable, so this cast matches the table passed
        /// in.
        /// </summary>
        public MatrixWidget OwnerWidget { get { return ((MatrixDataTable)DataTable).OwnerWidget; } }

        public MatrixDataRow(
            MatrixDataTable table, ReadOnlyCollection<DataColumn> columns, 
            int rowIndex) 
            : base(table, columns)
        {
            RowIndex = rowIndex;
        }

        public MatrixDataRow(
            MatrixDataTable table, ReadOnlyCollection<DataColumn> columns, 
            int groupIndex, int rowIndex) 
            : base(table, columns)
        {
            GroupIndex = groupIndex;
            RowIndex = rowIndex;
        }

        public MatrixDataRow(
            MatrixDataTable table, MatrixWidgetField transposedField, ReadOnlyCollection<DataColumn> columns,
            int rowIndex, int groupIndex = 0, int fieldSubDimension = 0)
            :base(table, columns)
        {
            // A null field is rejected here. The other constructors leave TransposedField null,
            // which InternalSetData treats as not view-only.
            if (transposedField == null)
            {
                throw new ArgumentNullException("transposedField");
            }

            TransposedField = transposedField;
            RowIndex = rowIndex;
            GroupIndex = groupIndex;
            FieldSubDimension = fieldSubDimension;
        }
        #endregion

        /// <summary>
        /// Make sure the text is readonly
        /// </summary>
        /// <param name="column"></param>
        /// <param name="dataCell"></param>
        protected override void InternalSetData(DataColumn column, IDataCell dataCell)
        {
            // The comparison ignores case, so "true" or "TRUE" also lock the cell. The flag is set
            // before the cell is handed to the base implementation.
            if (TransposedField != null &&
                string.Equals(TransposedField.ViewOnly, "True", StringComparison.InvariantCultureIgnoreCase))
            {
                dataCell.IsReadOnly = true;
            }

            base.InternalSetData(column, dataCell);
        }
    }
}
