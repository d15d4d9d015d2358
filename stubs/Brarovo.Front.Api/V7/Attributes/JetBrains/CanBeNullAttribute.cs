// Stand-in for Brarovo.Front.Api.V7.Attributes.JetBrains.CanBeNullAttribute: the SDK's nullability annotation.
using System;

namespace Brarovo.Front.Api.V7.Attributes.JetBrains
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.ReturnValue)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }
}
