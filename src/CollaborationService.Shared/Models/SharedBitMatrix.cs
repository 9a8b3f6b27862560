using System.Collections.Generic;

namespace CollaborationService.Shared.Models
{
    /// <summary>
    /// A selection as it travels to the server: its size and the set cells, each as
    /// row * Columns + column.
    /// </summary>
    public class SharedBitMatrix
    {
        public int Rows { get; set; }
        public int Columns { get; set; }
        public List<int> Cells { get; set; } = new List<int>();
    }
}
