// Stand-in for the JetBrains nullability annotations that the maker's framework ships in
// Brarovo.Framework.Attributes.JetBrains: markers for code analysis, no behaviour.
using System;

namespace Brarovo.Framework.Attributes.JetBrains
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
        AttributeTargets.Field | AttributeTargets.Delegate | AttributeTargets.Event | AttributeTargets.ReturnValue)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
        AttributeTargets.Field | AttributeTargets.Delegate | AttributeTargets.Event | AttributeTargets.ReturnValue)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }
}
