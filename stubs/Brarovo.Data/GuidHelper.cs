// Stand-in for Brarovo.Data.GuidHelper: ids typed in by a user.
using System;

namespace Brarovo.Data
{
    public static class GuidHelper
    {
        /// <summary>Reads a GUID typed in any of the usual forms; throws <see cref="FormatException"/> otherwise.</summary>
        public static Guid CreateGuid(string value)
        {
            return Guid.Parse((value ?? string.Empty).Trim());
        }
    }
}
