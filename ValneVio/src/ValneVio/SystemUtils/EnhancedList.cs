using System.Collections.Generic;

namespace ValneVio.SystemUtils
{
    /// <summary>
    /// A List with direct access to its last item.
    /// </summary>
    public class EnhancedList<T> : List<T>
    {
        public T LastItem
        {
            get { return this[Count - 1]; }
            set { this[Count - 1] = value; }
        }
    }
}
