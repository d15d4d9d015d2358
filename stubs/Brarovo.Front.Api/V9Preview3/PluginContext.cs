// Stand-in for Brarovo.Front.Api.V9Preview3.PluginContext of the Front plugin SDK: the Front services, the host log and
// the shutdown request of a plugin built against API V9Preview3 (see PluginContextBase).
namespace Brarovo.Front.Api.V9Preview3
{
    public sealed class PluginContext : PluginContextBase<PluginContext>
    {
        private PluginContext()
        {
        }
    }
}
