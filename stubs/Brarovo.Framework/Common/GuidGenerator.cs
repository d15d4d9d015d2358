// Stand-in for Brarovo.Framework.Common.GuidGenerator: new ids.
using System;

namespace Brarovo.Framework.Common
{
    public static class GuidGenerator
    {
        public static Guid Next()
        {
            return Guid.NewGuid();
        }
    }
}
