using System.Collections.Generic;

namespace Velvario.MPPPCL.Support.Collections
{
    /// <summary>
    /// The model's list of items of mixed types.
    /// </summary>
    public class ArrayList : List<object>
    {
        public ArrayList() { }

        public ArrayList(IEnumerable<object> items) : base(items) { }

        /// <summary>
        /// A shallow copy: a new list holding the same items.
        /// </summary>
        public ArrayList Clone() { return new ArrayList(this); }
    }
}
