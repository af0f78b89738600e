/*
 * Represents a unit choice field whose cell shows the current unit text with a list of selectable
 * units. It expects the root to hold exactly two "value" elements: the first carries a "text"
 * child, and the second a "UnitList". Any other shape is handled by the enum field base.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using AspenTech.AspenHysys.Infrastructure;
using AspenTech.Engineering.GridControls;

namespace Odf2Xaml.Matrix2
{
  public class MatrixWidgetUnitField : MatrixWidgetEnumField
  {
    public override ViewableReqType DataType
    {
      get { return ViewableReqType.Text; }
    }
    
    protected override IDataCell CreateDataCellInternal(XDocument xdoc, MatrixDataRow row, MatrixDataColumn colulmn)
    {
      var values = xdoc.Root.Elements("value");
      // Exactly two value elements are required; one or three fall back to the base cell.
      if (values != null && values.Count() == 2)
      {
        var textValue = values.ElementAt(0).Element("text");
        var uniListValues = values.ElementAt(1).Element("UnitList");
        if (textValue != null)
        {
          List<string> valueList = new List<string>();
          if (uniListValues != null)
          {
            // Every descendant of UnitList, nested ones included, adds its value as one choice.
            foreach (var uniList in uniListValues.Descendants())
            {
              valueList.Add(uniList.Value);
            }
          }
          return DataRow.CreateDataCell(textValue.Value, false, valueList, default(CellUIType));
        }
      }

      return base.CreateDataCellInternal(xdoc, row, colulmn);
    }


  }
}
