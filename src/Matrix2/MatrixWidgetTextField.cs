/*
 * Represents a text matrix field, showing the "text" values as multi-line cell text when they run
 * in the cell direction and otherwise deferring to the base cell. Copying puts the cell's display
 * text on the host clipboard, and pasting writes clipboard text to the target moniker.
 */
using System.Xml.Linq;
using AspenHysysUnmanagedWrapper;
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.Engineering.GridControls;

namespace Odf2Xaml.Matrix2
{
  public class MatrixWidgetTextField : MatrixWidgetField
  {
    protected override IDataCell CreateDataCellInternal(XDocument xdoc, MatrixDataRow row, MatrixDataColumn colulmn)
    {
      if (CellTextsInSameDirection && HasValuesArray(xdoc))
      {
        return DataRow.CreateDataCell(GenerateCellTextInLines(xdoc, "text"), false, null, default(CellUIType));
      }
      
      return base.CreateDataCellInternal(xdoc, row, colulmn);
    }

    internal override CPCBRetVal DoDataCopy(MatrixWidget ownerWidget, IDataCell data, int x, int y, string targetMoniker, string varTypeMoniker, bool doit)
    {
      if (!doit)
      {
        return CPCBRetVal.CPCBRetValOK;
      }

      CHysysClipboardMgrHelper.CBAddText(data.ValueAsString, x, y);
      return base.DoDataCopy(ownerWidget, data, x, y, targetMoniker, varTypeMoniker, doit);
    }


    /// <summary>
    /// The clipboard is read even on a dry run, so the result reports whether text is available;
    /// the value is only written when doit is set.
    /// </summary>
    internal override CPCBRetVal DoDataPaste(MatrixWidget ownerWidget, IDataCell data, int x, int y, string targetMoniker, bool doit)
    {
      var retVal = CPCBRetVal.CPCBRetValWrongData;

      if (ViewOnly == "True")
      {
        retVal = CPCBRetVal.CPCBRetValReadOnly;
      }
      else
      {
        string text = null;

        retVal = CHysysClipboardMgrHelper.CBFindText(ref text, x, y);

        if (retVal == CPCBRetVal.CPCBRetValOK && doit)
        {
          ownerWidget.FieldManager.SetData(DataType, targetMoniker, text);
        }
      }
        return retVal;
    }
  }
}
