using System.Collections;
using System.Collections.Generic;
using CollaborationService.Shared.Models;

namespace Velvario.MPPPCL.Support.Collections
{
    /// <summary>
    /// A rows x columns matrix of flags: the grid's selected cells, with the task rows first and
    /// the empty rows after them.
    /// </summary>
    public class BitMatrix
    {
        readonly BitArray bits;

        public int Rows { get; }
        public int Columns { get; }

        public BitMatrix(int rows, int columns)
        {
            Rows = rows;
            Columns = columns;
            bits = new BitArray(rows * columns);
        }

        public bool Get(int row, int column) { return bits[row * Columns + column]; }

        /// <summary>
        /// Sets one cell; a row or column outside the matrix (as -1 for a column that was not
        /// found) changes nothing.
        /// </summary>
        public void Set(int row, int column, bool value)
        {
            if (row >= 0 && row < Rows && column >= 0 && column < Columns)
                bits[row * Columns + column] = value;
        }

        public void SetRow(int row, bool value)
        {
            for (int c = 0; c < Columns; c++)
                Set(row, c, value);
        }

        public void SetColumn(int column, bool value)
        {
            for (int r = 0; r < Rows; r++)
                Set(r, column, value);
        }

        /// <summary>
        /// The set cells, row by row from the top, left to right in each row.
        /// </summary>
        public IEnumerable<(int row, int col)> GetSelectedCells()
        {
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Columns; c++)
                    if (bits[r * Columns + c])
                        yield return (r, c);
        }

        public SharedBitMatrix GetSharedBitMatrix()
        {
            var shared = new SharedBitMatrix { Rows = Rows, Columns = Columns };
            foreach (var cell in GetSelectedCells())
                shared.Cells.Add(cell.row * Columns + cell.col);
            return shared;
        }
    }
}
