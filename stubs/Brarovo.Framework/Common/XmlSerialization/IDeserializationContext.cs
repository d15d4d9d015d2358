// Stand-in for Brarovo.Framework.Common.XmlSerialization.DeserializationContexts: resolves entities met while reading RMS data.
using System;

namespace Brarovo.Framework.Common.XmlSerialization.DeserializationContexts
{
    public interface IDeserializationContext
    {
        object Resolve(Type type, Guid id);
    }
}
