/*
 * Checks the matrix sort comparers and the FillMoniker extension. Rows are built as XML row
 * elements like the matrix cell document, and MatrixSortComparer orders them by the text of a
 * named column: numbers by value, then text ignoring case, with the empty-cell text last.
 * MyStringComparer orders plain strings by a leading number and puts empty strings last.
 * FillMoniker fills the "[]" slots of a moniker, left to right, with the numbers given.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using AspenTech.AspenHysys.Localization;
using Odf2Xaml;
using Odf2Xaml.Matrix2;
using Xunit;

namespace Odf2Xaml.Tests
{
    public class MatrixTests
    {
        // Rows of a matrix cell document: /Data/row/colN
        private static ArrayList Rows(params string[] texts)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Data></Data>");
            ArrayList rows = new ArrayList();
            foreach (string text in texts)
            {
                XmlElement row = doc.CreateElement("row");
                XmlElement label = doc.CreateElement("col1");
                label.InnerText = "x";
                XmlElement cell = doc.CreateElement("col2");
                cell.InnerText = text;
                row.AppendChild(label);
                row.AppendChild(cell);
                doc.DocumentElement.AppendChild(row);
                rows.Add(row);
            }
            return rows;
        }

        private static string[] Texts(ArrayList rows)
        {
            List<string> texts = new List<string>();
            foreach (XmlElement row in rows)
                texts.Add(row.SelectSingleNode("col2").InnerText);
            return texts.ToArray();
        }

        [Fact]
        public void SortComparerOrdersRowsByTheSortedColumn()
        {
            ArrayList rows = Rows("10", "9.5", "Beta", "alpha", "-1");
            rows.Sort(new MatrixSortComparer(ListSortDirection.Ascending, "col2"));
            // Traced: -1, 9.5 and 10 go by value, not as text, where "10" would come before "9.5";
            // numbers come before text, and "alpha" comes before "Beta" because case is ignored,
            // while an ordinal comparison would put "B" first.
            Assert.Equal(new[] { "-1", "9.5", "10", "alpha", "Beta" }, Texts(rows));
        }

        [Fact]
        public void SortComparerReversesDescending()
        {
            ArrayList rows = Rows("2", "3", "1");
            rows.Sort(new MatrixSortComparer(ListSortDirection.Descending, "col2"));
            Assert.Equal(new[] { "3", "2", "1" }, Texts(rows));
        }

        [Fact]
        public void SortComparerPutsEmptyCellsLast()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement empty = doc.CreateElement("row");
            // Str_Empty is the localized text of a blank cell; with a null column the comparer
            // reads the row element's own text, since these rows have no columns.
            empty.InnerText = ODFWidgetRes.Str_Empty;
            XmlElement full = doc.CreateElement("row");
            full.InnerText = "1";
            MatrixSortComparer comparer = new MatrixSortComparer(ListSortDirection.Ascending, null);
            // In ascending order a blank cell sorts after a filled one from either side, and two
            // blanks compare equal.
            Assert.Equal(1, comparer.Compare(empty, full));
            Assert.Equal(-1, comparer.Compare(full, empty));
            XmlElement otherEmpty = doc.CreateElement("row");
            otherEmpty.InnerText = ODFWidgetRes.Str_Empty;
            Assert.Equal(0, comparer.Compare(empty, otherEmpty));
        }

        [Fact]
        public void SortComparerIgnoresNonElements()
        {
            MatrixSortComparer comparer = new MatrixSortComparer(ListSortDirection.Ascending, "col2");
            // Arguments that are not XML elements compare as equal, giving 0 whatever their text.
            Assert.Equal(0, comparer.Compare("a", "b"));
        }

        [Fact]
        public void StringComparerOrdersLeadingNumbersByValue()
        {
            List<string> items = new List<string> { "stage 10", "b", "", "12 Tray", "2 Tray", "a" };
            items.Sort(new MyStringComparer());
            // Traced: "2 Tray" comes before "12 Tray" because 2 is less than 12; strings with a
            // leading number come before plain text; and "" comes last, after "stage 10", whose
            // number is not leading.
            Assert.Equal(new[] { "2 Tray", "12 Tray", "a", "b", "stage 10", "" }, items.ToArray());
            // Only the leading number counts, not every digit in the text.
            Assert.True(new MyStringComparer().Compare("3 Stage", "2 Stage 5") > 0);
        }

        [Fact]
        public void StringComparerTreatsTwoEmptiesAsEqual()
        {
            MyStringComparer comparer = new MyStringComparer();
            // A null and an empty string both count as empty and tie.
            Assert.Equal(0, comparer.Compare(null, ""));
        }

        // The Matrix2 columns build each cell's moniker by filling the "[]" slots of the field's moniker.
        [Fact]
        public void FillMonikerFillsTheSlotsInOrder()
        {
            // 2 fills the first slot and 7 the second.
            Assert.Equal("Comp.2.Flow.7", "Comp.[].Flow.[]".FillMoniker(2, 7));
            // With fewer numbers than slots, the remaining slots stay as "[]".
            Assert.Equal("Comp.2.Flow.[]", "Comp.[].Flow.[]".FillMoniker(2));
        }

        [Fact]
        public void FillMonikerLeavesMonikersWithoutSlots()
        {
            // A null moniker gives null back instead of throwing.
            Assert.Null(((string)null).FillMoniker(0));
            Assert.Equal("Pressure.0", "Pressure.0".FillMoniker(3, 4));
            // A moniker with no slots comes back unchanged, and numbers beyond the last slot are
            // ignored.
            Assert.Equal("Flow.3", "Flow.[]".FillMoniker(3, 4));
        }
    }
}
