// Stand-in for Brarovo.Framework.Common.ObjectExtensions of the maker's framework: In() tells whether a
// value equals one of the given values.
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Framework.Common
{
    public static class ObjectExtensions
    {
        public static bool In<T>(this T value, params T[] values)
        {
            return values.Contains(value, EqualityComparer<T>.Default);
        }
    }
}
