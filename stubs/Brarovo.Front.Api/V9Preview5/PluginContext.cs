// Stand-in for Brarovo.Front.Api.V9Preview5.PluginContext of the Front plugin SDK: the Front services, the host log and
// the shutdown request of a plugin built against API V9Preview5 (see PluginContextBase).
namespace Brarovo.Front.Api.V9Preview5
{
    public sealed class PluginContext : PluginContextBase<PluginContext>
    {
        private PluginContext()
        {
        }
    }
}
