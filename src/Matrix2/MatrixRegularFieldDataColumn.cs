/*
 * Column bound to a single widget field. Initialize takes the read-only state, header, visibility
 * and width from the field. Each cell is built by filling the field's monikers with the row index,
 * fetching the value through the owner widget and letting the field create the cell. The
 * two-dimension column overrides only the moniker and header methods.
 */
using System;
using AspenTech.Engineering.GridControls;

namespace Odf2Xaml.Matrix2
{
    public class MatrixRegularFieldDataColumn : MatrixDataColumn
    {
        #region constructor

        public MatrixWidgetField Field { get; private set; }

        public MatrixRegularFieldDataColumn(MatrixWidget ownerWidget, MatrixWidgetField field) 
            : base(ownerWidget)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            Field = field;
        }

        #endregion

        #region protected overrides

        public override void Initialize()
        {
            // Matches "True" ignoring case; any other value, including null, leaves the column
            // editable.
            IsReadOnly = string.Equals(Field.ViewOnly, "True", StringComparison.InvariantCultureIgnoreCase);

            Header = GetHeaderText();

            // Fixed enum fields are collapsed, but the column stays in the table.
            if (Field is MatrixWidgetEnumField &&
                ((MatrixWidgetEnumField)Field).IsFixedEnum)
            {
                Visibility = System.Windows.Visibility.Collapsed;
            }

            // A zero or negative field width keeps the default column width.
            if (Field.Width > 0)
            {
                Width = Field.Width;
            }
        }

        /// <summary>
        /// Retrieve new Header Text(if need) when reload Widget
        /// </summary>
        public override void OnViewUpdated()
        {
            Header = GetHeaderText();

            base.OnViewUpdated();
        }

        protected override IDataCell CreateDataCellInternal(MatrixDataRow row)
        {
            // These go through the virtual moniker methods, so a subclass such as the
            // two-dimension column gets its sub-index without overriding this method.
            var cellMoniker = GetCellMonikerInternal(row);
            var cellVarTypeMoniker = GetCellVarTypeMonikerInternal(row);
            var cellUnitTypeMoniker = GetCellUnitTypeMonikerInternal(row);

            var cellValue = OwnerWidget.GetHysysData(Field, cellMoniker, 
                            cellVarTypeMoniker, cellUnitTypeMoniker);
            
            var result = Field.CreateDataCell(cellValue, row, this);
            // Only numeric fields get a tooltip, and it is built from the value moniker.
            if (Field is MatrixWidgetNumericField)
            {
                result.Tooltip = CreateTooltipForCell(cellMoniker);
            }

            result.ContentHorizontalAlignment = Field.CellTextAlignment;

            return result;
        }

        protected override string GetCellMonikerInternal(MatrixDataRow row)
        {
            return Field.Moniker.FillMoniker(row.RowIndex);
        }

        protected override string GetCellUnitTypeMonikerInternal(MatrixDataRow row)
        {
            return Field.UnitTypeMoniker.FillMoniker(row.RowIndex);
        }

        protected string GetCellVarTypeMonikerInternal(MatrixDataRow row)
        {
            return Field.VarTypeMoniker.FillMoniker(row.RowIndex);
        }

        protected virtual string GetHeaderText()
        {
            return Field.GetLabelText(OwnerWidget);
        }

        #endregion
    }
}
