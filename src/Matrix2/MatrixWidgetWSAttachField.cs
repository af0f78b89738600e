/*
 * Pastes clipboard text as the name of an attached object. The text is written to the resolved
 * object itself when the host can find it, and otherwise is sent as TextAttach data through the
 * field manager.
 */
using AspenHysysUnmanagedWrapper;
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.Engineering.GridControls;

namespace Odf2Xaml.Matrix2
{
  public class MatrixWidgetWSAttachField : MatrixWidgetAttachField
  {
    public override ViewableReqType DataType
    {
      get { return ViewableReqType.TextAttach; }
    }

    /// <summary>
    /// ViewOnly fields refuse the paste, and a failed clipboard lookup is returned as is. A dry run
    /// returns OK once text is found, without changing anything.
    /// </summary>
    internal override CPCBRetVal DoDataPaste(MatrixWidget ownerWidget, IDataCell data, int x, int y, string targetMoniker, bool doit)
    {
      if (ViewOnly == "True")
      {
        return CPCBRetVal.CPCBRetValReadOnly;
      }

      string text = null;

      var retVal = CHysysClipboardMgrHelper.CBFindText(ref text, x, y);
      if (retVal == CPCBRetVal.CPCBRetValOK)
      {
        if (!doit)
          return retVal;

        var targetVariable = ownerWidget.FieldManager.Hysys.GetInterface();
        targetVariable = targetVariable?.GetAttachedObject(targetMoniker, true);

        // A resolved object with a nonzero viewable handle is renamed directly, and the field
        // manager write is skipped.
        if (targetVariable != null && targetVariable.ViewableHandle() != 0)
        {
          targetVariable.SetTextValue(":Name", text);
          return retVal;
        }

        ownerWidget.FieldManager.SetData(DataType, targetMoniker, text);
      }

      return retVal;
    }


  }
}
