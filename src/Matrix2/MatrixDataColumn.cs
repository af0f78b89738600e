using System;
using AspenTech.Engineering.GridControls;

namespace Odf2Xaml.Matrix2
{
  /// <summary>
  /// We don't place cellTemplateSelector unique to <see cref="MatrixDataColumn" /> here because it could be transposed.
  /// The real cells may also be created by the sub field, so we pass the constructed column to the sub fields virtual methods
  /// to allow them deciding the actual cell look.
  /// </summary>
  public abstract class MatrixDataColumn : DataColumn
  {
    public MatrixWidget OwnerWidget { get; private set; }

    /// <summary>
    /// Rejects a null owner, so OwnerWidget, set only here, is never null for members such as
    /// CreateTooltipForCell.
    /// </summary>
    protected MatrixDataColumn(MatrixWidget ownerWidget)
    {
      if (ownerWidget == null)
      {
        throw new ArgumentNullException("ownerWidget");
      }

      OwnerWidget = ownerWidget;
    }

    /// <summary>
    /// Initializes this instance.
    /// Once assigned to table to display, the 'OwnerWidget' of it should be fully loaded.
    /// </summary>
    public abstract void Initialize();

    /// <summary>
    /// This null check means CreateDataCellInternal overrides never see a null row. GetCellMoniker
    /// and GetCellUnitTypeMoniker check the same way.
    /// </summary>
    public IDataCell CreateDataCell(MatrixDataRow row)
    {
      if (row == null)
      {
        throw new ArgumentNullException("row");
      }

      return CreateDataCellInternal(row);
    }

    protected abstract IDataCell CreateDataCellInternal(MatrixDataRow row);

    public string GetCellMoniker(MatrixDataRow row)
    {
      if (row == null)
      {
        throw new ArgumentNullException("row");
      }

      return GetCellMonikerInternal(row);
    }

    public string GetCellUnitTypeMoniker(MatrixDataRow row)
    {
      if (row == null)
      {
        throw new ArgumentNullException("row");
      }

      return GetCellUnitTypeMonikerInternal(row);
    }

    /// <summary>
    /// Null means the column supplies no moniker unless a subclass overrides this.
    /// </summary>
    protected virtual string GetCellMonikerInternal(MatrixDataRow row)
    {
      return null;
    }

    protected virtual string GetCellUnitTypeMonikerInternal(MatrixDataRow row)
    {
      return null;
    }

    protected string CreateTooltipForCell(string cellMoniker, string cellVarTypeMoniker = null)
    {
      var toolTip = OwnerWidget.Hysys.GetFlyByDescription(cellMoniker, cellVarTypeMoniker);
      // An empty description is turned into null, so callers test for one value only.
      if (!string.IsNullOrEmpty(toolTip))
      {
        return toolTip;
      }
      return null;
    }

    public virtual void OnViewUpdated()
    {
    }
  }
}
