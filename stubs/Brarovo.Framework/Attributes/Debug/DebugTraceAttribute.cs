// Stand-in for the maker's Brarovo.Framework.Attributes.Debug namespace: callers import it only.
using System;

namespace Brarovo.Framework.Attributes.Debug
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class DebugTraceAttribute : Attribute
    {
    }
}
