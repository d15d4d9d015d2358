// Stand-in for the list extensions of Brarovo.Framework.Common: Set replaces the list's items.
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Framework.Common
{
    public static class ListExtensions
    {
        public static void Set<T>(this List<T> list, IEnumerable<T> items)
        {
            var copy = items.ToList();
            list.Clear();
            list.AddRange(copy);
        }
    }
}
