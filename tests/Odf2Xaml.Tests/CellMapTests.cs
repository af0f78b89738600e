using System.Collections;
using Odf2Xaml;
using Xunit;

namespace Odf2Xaml.Tests
{
    public class CellMapTests
    {
        [Fact]
        public void CellsSortByColumnThenRow()
        {
            ArrayList cells = new ArrayList();
            cells.Add(new CellMap { ColIndex = 1, RowIndex = 0 });
            cells.Add(new CellMap { ColIndex = 0, RowIndex = 2 });
            cells.Add(new CellMap { ColIndex = 0, RowIndex = 1 });
            cells.Sort();
            Assert.Equal(new[] { "0,1", "0,2", "1,0" },
                new[] { Key(cells[0]), Key(cells[1]), Key(cells[2]) });
        }

        private static string Key(object o)
        {
            CellMap c = (CellMap)o;
            return c.ColIndex + "," + c.RowIndex;
        }
    }
}
