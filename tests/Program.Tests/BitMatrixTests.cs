/*
 * Checks that a 4-by-3 BitMatrix lists its set cells row by row and that its shared form numbers
 * each cell as row*3+column, so (3,2) gives 11.
 */
using System.Linq;
using Velvario.MPPPCL.Support.Collections;
using Xunit;

namespace Program.Tests
{
    public class BitMatrixTests
    {
        [Fact]
        public void RowsColumnsAndCellsAreListedTopDownLeftToRight()
        {
            var m = new BitMatrix(4, 3);
            m.SetColumn(2, true);
            m.SetRow(1, true);
            m.Set(3, 0, true);
            m.Set(0, 2, false);
            // Column -1 and row 7 are out of range, and the expected list shows they set nothing.
            m.Set(2, -1, true);
            m.SetRow(7, true);

            Assert.Equal(new[] { (1, 0), (1, 1), (1, 2), (2, 2), (3, 0), (3, 2) }, m.GetSelectedCells().ToArray());
            var shared = m.GetSharedBitMatrix();
            Assert.Equal(new[] { 3, 4, 5, 8, 9, 11 }, shared.Cells);
            Assert.Equal(4, shared.Rows);
        }
    }
}
