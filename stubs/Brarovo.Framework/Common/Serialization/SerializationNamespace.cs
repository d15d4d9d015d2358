// Stand-in for the namespace Brarovo.Framework.Common.Serialization of the maker's framework: the printer
// writers of 003 import it but call nothing in it, so it only has to exist.
namespace Brarovo.Framework.Common.Serialization
{
    internal static class SerializationNamespace
    {
    }
}
