/*
 * Column for one sub-index of a two-dimension field. It reuses the regular field column's cell
 * creation and only changes how the cell monikers and the header are built, passing its fixed
 * FieldSubIndex in each call.
 */
using AspenTech.Engineering.GridControls;

namespace Odf2Xaml.Matrix2
{
    public class MatrixBinaryFieldDataColumn : MatrixRegularFieldDataColumn
    {
        #region constructor

        public int FieldSubIndex { get; private set; }

        // For 2 Dimension Field
        public MatrixBinaryFieldDataColumn(MatrixWidget ownerWidget, MatrixWidgetField field, int fieldSubIndex)
            : base(ownerWidget, field)
        {
            FieldSubIndex = fieldSubIndex;
        }
        #endregion

        protected override string GetCellMonikerInternal(MatrixDataRow row)
        {
            // The sub-index goes first and the row index second, the same order the overlapped
            // column uses for two-dimension fields.
            return Field.Moniker.FillMoniker(FieldSubIndex, row.RowIndex);
        }

        protected override string GetCellUnitTypeMonikerInternal(MatrixDataRow row)
        {
            return Field.UnitTypeMoniker.FillMoniker(FieldSubIndex, row.RowIndex);
        }

        protected override string GetHeaderText()
        {
            return Field.GetLabelText(OwnerWidget, FieldSubIndex);
        }
    }
}
