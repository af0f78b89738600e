/*
 * Represents a boolean matrix field that shows host values as three-state toggle cells. Numeric
 * host text maps 0 to false, 1 to true, and anything else, unparsable text included, to the null
 * third state. Edited values are saved as "1.0" or "0.0", copied to the host clipboard as both a
 * number and text, and pasted back as a unitless number. The icon properties resolve a name to an
 * image and fall back to the default names.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Linq;
using System.Xml.XPath;
using AspenHysysUnmanagedWrapper;
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.Engineering.GridControls;

namespace Odf2Xaml.Matrix2
{
  public class MatrixWidgetBooleanField : MatrixWidgetField
  {
    /// <summary>
    /// Resource names used when no icon is given or a given name cannot be resolved to an image.
    /// </summary>
    public static string DefaultFalseIcon = "UnCheckedBox";
    public static string DefaultTrueIcon = "CheckedBox";
    public static string DefaultThirdStateIcon = "ThirdStateBox";

    private object _falseIcon;
    private object _trueIcon;
    private object _thirdStateIcon;

    private static readonly IEnumerable<bool?> BooleanValues = new List<bool?> { true, false };
    private static readonly IEnumerable<bool?> NullableBooleanValues = new List<bool?> { true, false, null };

    public override ViewableReqType DataType
    {
      get { return ViewableReqType.NaN; }
    }

    public MatrixWidgetBooleanField()
    {
      _falseIcon = GetIconImage(DefaultFalseIcon);
      _trueIcon = GetIconImage(DefaultTrueIcon);
      _thirdStateIcon = GetIconImage(DefaultThirdStateIcon);
    }

    /// <summary>
    /// Reads the root's first child element; for example "1" gives true, "0.0" gives false, and
    /// "0.5" or "abc" give null.
    /// </summary>
    protected override IDataCell CreateDataCellInternal(XDocument xdoc, MatrixDataRow row, MatrixDataColumn column)
    {
      var text = ((XElement)xdoc.Root.FirstNode).Value;

      bool? parsedValue = null;
      double number = -32767.0;

      if (double.TryParse(text, out number))
      {
        if (number == 0.0)
        {
          parsedValue = false;
        }
        else if (number == 1.0)
        {
          parsedValue = true;
        }
      }

      // Passing typeof(bool?) is expected to produce a DataCellBoolean; the cast throws if another
      // cell type comes back.
      var dataCellBoolean = (DataCellBoolean)DataRow.CreateDataCell(parsedValue, false, null, default(CellUIType), null, null, typeof(bool?));
      // Three-state mode lets a null value display as the third state instead of unchecked.
      dataCellBoolean.IsThreeState = true;

      // Transposed columns use a separate toggle template from ordinary columns.
      if (column is MatrixTransposedDataColumn)
      {
        dataCellBoolean.Template = HysysCellDataTemplates.TransposedToggleButtonTemplate;
      }
      else
      {
        dataCellBoolean.Template = HysysCellDataTemplates.ToggleButtonTemplate;
      }

      dataCellBoolean.Value = parsedValue;
      return dataCellBoolean;
    }

    /// <summary>
    /// A true value saves as "1.0" and false as "0.0"; data that is not a bool? goes to the base
    /// conversion.
    /// </summary>
    public override string ConvertDataAsSaveString(IDataCell dc, object data)
    {
      bool? bData = data as bool?;
      if (bData != null)
      {
        if (bData == true)
        {
          return "1.0";
        }
        else if (bData == false)
        {
          return "0.0";
        }
        else
        {
          return "";
        }
      }
      return base.ConvertDataAsSaveString(dc, data);
    }

    /// <summary>
    /// A dry run reports success without writing. Otherwise the cell goes onto the clipboard at x,y
    /// as a unitless number, 1 for true and 0 for false or null, together with its display text,
    /// before the base copy runs.
    /// </summary>
    internal override CPCBRetVal DoDataCopy(MatrixWidget ownerWidget, IDataCell data, int x, int y, string targetMoniker, string varTypeMoniker, bool doit)
    {
      if (!doit)
      {
        return CPCBRetVal.CPCBRetValOK;
      }

      var dataCellBoolean = data as DataCellBoolean;
      var value = dataCellBoolean.Value;
      CHysysClipboardMgrHelper.CBAddNumber((value == true) ? 1 : 0, Unitless, string.Empty, x, y);
      CHysysClipboardMgrHelper.CBAddText(dataCellBoolean.ValueAsString, x, y);
      return base.DoDataCopy(ownerWidget, data, x, y, targetMoniker, varTypeMoniker, doit);
    }

    /// <summary>
    /// Read-only cells and ViewOnly "True" fields refuse the paste. Unlike DoDataCopy, a dry run
    /// returns WrongData here. On success the clipboard number at x,y is written as text through
    /// the field manager, and any other lookup result is returned unchanged.
    /// </summary>
    internal override CPCBRetVal DoDataPaste(MatrixWidget ownerWidget, IDataCell data, int x, int y, string targetMoniker, bool doit)
    {
      if (data.IsReadOnly || ViewOnly == "True")
      {
        return CPCBRetVal.CPCBRetValReadOnly;
      }

      if (!doit)
      {
        return CPCBRetVal.CPCBRetValWrongData;
      }

      var num = double.NaN;

      var resVal = CHysysClipboardMgrHelper.CBFindNumber(ref num, Unitless, x, y);

      if (resVal == CPCBRetVal.CPCBRetValOK)
      {
        ownerWidget.FieldManager.SetData(DataType, targetMoniker, num.ToString());
      }

      return resVal;
    }

    public override bool IsControlAllowedDrag
    {
      get
      {
        return true;
      }
    }

    public object FalseIcon
    {
      get
      {
        return _falseIcon;
      }

      // A non-blank name replaces the icon; if that name resolves to null, the default icon is
      // used, while a blank value keeps the current icon.
      set
      {
        if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
        {
          _falseIcon = GetIconImage(value.ToString());
        }
        if (_falseIcon == null)
        {
          _falseIcon = GetIconImage(DefaultFalseIcon);
        }
      }
    }

    public object TrueIcon
    {
      get
      {
        return _trueIcon;
      }

      set
      {
        if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
        {
          _trueIcon = GetIconImage(value.ToString());
        }
        if (_trueIcon == null)
        {
          _trueIcon = GetIconImage(DefaultTrueIcon);
        }
      }
    }

    public object ThirdStateIcon
    {
      get
      {
        return _thirdStateIcon;
      }

      set
      {
        if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
        {
          _thirdStateIcon = GetIconImage(value.ToString());
        }
        if (_thirdStateIcon == null)
        {
          _thirdStateIcon = GetIconImage(DefaultThirdStateIcon);
        }
      }
    }

    /// <summary>
    /// Looks up a mapped image first, then converts an icon resource handle into a 16x16 bitmap;
    /// returns null when neither source knows the name.
    /// </summary>
    internal static ImageSource GetIconImage(string icon)
    {
      var returnImgWithName = OdfWidget.GetMappedImage(icon);
      if (returnImgWithName != null)
      {
        return returnImgWithName;
      }
      else
      {
        var uIConHandle = CControlsHelper.IconHandleFromResource(icon);
        if (uIConHandle != System.IntPtr.Zero)
        {
          using (var iconUncheck = System.Drawing.Icon.FromHandle(uIConHandle))
          {
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(iconUncheck.Handle,
                                                                             new System.Windows.Int32Rect(0, 0, 16, 16),
                                                                             System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(16, 16));
          }
        }
        return null;
      }

    }

  }
}
