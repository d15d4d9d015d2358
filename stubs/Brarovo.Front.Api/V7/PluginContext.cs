// Stand-in for Brarovo.Front.Api.V7.PluginContext of the Front plugin SDK: the Front services, the host log and
// the shutdown request of a plugin built against API V7 (see PluginContextBase).
namespace Brarovo.Front.Api.V7
{
    public sealed class PluginContext : PluginContextBase<PluginContext>
    {
        private PluginContext()
        {
        }
    }
}
