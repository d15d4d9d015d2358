// Stand-in for Brarovo.Framework.Properties.Resources of the maker's framework: callers only use the type
// to find the Brarovo.Framework assembly (its file version).
namespace Brarovo.Framework.Properties
{
    public class Resources
    {
    }
}
