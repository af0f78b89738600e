/*
 * Represents a numeric matrix field whose cells show host numbers, either as a double or as
 * multi-line text when values run in the same direction as the cells. A paste first asks the host
 * for the target's variable type and reads a clipboard number of that type, converting it to a
 * display value. If that read fails, it falls back to a unitless display number and sends it
 * together with the cell's unit type moniker.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using System.Xml.XPath;
using AspenHysysUnmanagedWrapper;
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.Engineering.GridControls;

namespace Odf2Xaml.Matrix2
{
  public class MatrixWidgetNumericField : MatrixWidgetField
  {
    public override ViewableReqType DataType
    {
      get { return ViewableReqType.NaN; }
    }

    public MatrixWidgetNumericField()
    {
      EmptyText = DefaultEmptyText;
    }

    /// <summary>
    /// Text that does not parse as a double under the current culture falls through to the base
    /// field's cell.
    /// </summary>
    protected override IDataCell CreateDataCellInternal(XDocument xdoc, MatrixDataRow row, MatrixDataColumn colulmn)
    {
      if (CellTextsInSameDirection && HasValuesArray(xdoc))
      {
        return DataRow.CreateDataCell(GenerateCellTextInLines(xdoc, "float"), false, null, default(CellUIType));
      }

      var odfValue = ((XElement)xdoc.Root.FirstNode).Value;
      double dValue = 0;
      if (Double.TryParse(odfValue, out dValue))
      {
        return DataRow.CreateDataCell(dValue, false, null, default(CellUIType));
      }

      return base.CreateDataCellInternal(xdoc, row, colulmn);
    }

    /// <summary>
    /// Returns null when the field has no unit type moniker or the cell's row and column are not
    /// matrix types; otherwise the column derives the moniker for that row.
    /// </summary>
    internal string GetCellUnitMoniker(IDataCell data)
    {
      if (string.IsNullOrEmpty(data.GetField().UnitTypeMoniker))
      {
        return null;
      }

      var row = data.Row as MatrixDataRow;
      var column = data.Column as MatrixDataColumn;
      if (row == null || column == null)
      {
        return null;
      }

      return column.GetCellUnitTypeMoniker(row);
    }


    internal override CPCBRetVal DoDataPaste(MatrixWidget ownerWidget, IDataCell data, int x, int y, string targetMoniker, bool doit)
    {
      // WrongData remains the result for a dry run and for a target whose variable type the host
      // cannot resolve.
      var retVal = CPCBRetVal.CPCBRetValWrongData;

      if (ViewOnly == "True")
      {
        retVal = CPCBRetVal.CPCBRetValReadOnly;
      }
      else if (doit)
      {
        var num = double.NaN;
        string text = null;
        var trDisplayedValue = 0.0;
        var trVarType = 0;

        if (CHysysClipboardMgrHelper.FindVarTypeAndValue(ownerWidget.GetViewableHandle(), targetMoniker,
                                                         ref trVarType, ref trDisplayedValue))
        {
          // host give the original and displayed value
          retVal = CHysysClipboardMgrHelper.CBFindNumber(ref num, trVarType.ToString(), x, y);
          if (retVal == CPCBRetVal.CPCBRetValOK)
          {
            CHysysClipboardMgrHelper.ConvertToDisplayValue(trVarType, ref num);
            // "G30" keeps up to 30 significant digits, and the comma swap forces a point decimal
            // separator, so 1,5 under a comma culture is sent as "1.5".
            ownerWidget.FieldManager.SetData(DataType, targetMoniker, num.ToString("G30").Replace(',', '.'));
          }
          else
          {
            retVal = CHysysClipboardMgrHelper.CBFindDisplayNumber(ref num, Unitless, ref text, x, y);

            if (retVal == CPCBRetVal.CPCBRetValOK)
            {
              var unitMoniker = GetCellUnitMoniker(data);
              ownerWidget.FieldManager.SetData(DataType, targetMoniker, num.ToString("G30").Replace(',', '.'), null, null, null, unitMoniker);
            }
          }
        }
      }

      return retVal;
    }

    public override bool IsControlAllowedDrag
    {
      get
      {
        return true;
      }
    }


  }
}
