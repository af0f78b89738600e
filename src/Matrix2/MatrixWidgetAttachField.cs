/*
 * Turns attach-type field XML into grid cells and save strings. If the field holds an array of
 * values and cell texts run in the same direction, the non-empty attach texts are joined into one
 * text cell. A single attach value that has an options list becomes an editable combo cell.
 * Anything else goes to the enum field's cell handling.
 */
using AspenTech.Engineering.GridControls;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Linq;
using AspenTech.AspenHysys.Infrastructure;
using System.Text;
using System.Windows;

namespace Odf2Xaml.Matrix2
{
    public class MatrixWidgetAttachField : MatrixWidgetEnumField
    {
        public override ViewableReqType DataType
        {
            get { return ViewableReqType.Attach; }
        }

        public MatrixWidgetAttachField()
        {
            this.EmptyText = DefaultEmptyText;
        }

        protected override IDataCell CreateDataCellInternal(XDocument xdoc, MatrixDataRow row, MatrixDataColumn colulmn)
        {
            if (CellTextsInSameDirection && HasValuesArray(xdoc))
            {
                StringBuilder sb = new StringBuilder();
                // A transposed widget joins values with ", "; otherwise each value goes on its own
                // line. For example, values "A", "" and "B" become "A, B", or "A" and "B" on two
                // lines.
                bool transposed = colulmn.OwnerWidget.IsTransposed;
                foreach (XElement element in xdoc.Root.XPathSelectElements("array/value"))
                {
                    XElement child = element.Element("attach");
                    if (child != null && !string.IsNullOrEmpty(child.Value))
                    {
                        // The separator is added only after something has been written, so the
                        // text never starts with one and skipped empty values leave no gaps.
                        if (sb.Length > 0)
                        {
                            if (transposed) sb.Append(", ");
                            else sb.AppendLine();
                        }
                        sb.Append(child.Value);
                    }
                }
                return DataRow.CreateDataCell(sb.ToString());
            }
            XElement valueElement = xdoc.Root.Element("attach");
            if (valueElement != null)
            {
                string optionsXml = new DataCellInfo(row, colulmn).GetOptionsListXml();
                if (!string.IsNullOrEmpty(optionsXml))
                {
                    // An empty attach value is shown as EmptyText, which the constructor sets to
                    // DefaultEmptyText.
                    string valueText = (string.IsNullOrEmpty(valueElement.Value))
                                           ? this.EmptyText
                                           : valueElement.Value;
                    // The option texts are offered directly, sorted by text, and their value
                    // attributes are ignored, so no key is mapped to a text here.
                    var options = XDocument.Parse(optionsXml).Root.Elements()
                                           .OrderBy(ele => ele.Value)
                                           .Select(ele => ele.Value);
                    if (options != null)
                    {
                        var cell = DataRow.CreateDataCell(valueText, false, options);
                        cell.IsComboEditable = true;
                        return cell;
                    }
                }
            }
            return base.CreateDataCellInternal(xdoc, row, colulmn);
        }

        public override string ConvertDataAsSaveString(IDataCell dc, object data)
        {
            // Null data is saved as MatrixWidget.DefaultEmptyNumberText; any other value is saved
            // as its ToString text, with no option key lookup.
            if (data != null) return data.ToString();
            return MatrixWidget.DefaultEmptyNumberText;
        }
    }
}
