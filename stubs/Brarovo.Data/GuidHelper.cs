// Stand-in for Brarovo.Data.GuidHelper: ids typed in by a user.
using System;

namespace Brarovo.Data
{
    public static class GuidHelper
    {
        public static Guid CreateGuid(string value)
        {
            return Guid.Parse((value ?? string.Empty).Trim());
        }
    }
}
