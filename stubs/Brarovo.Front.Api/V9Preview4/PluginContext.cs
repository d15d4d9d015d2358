// Stand-in for Brarovo.Front.Api.V9Preview4.PluginContext of the Front plugin SDK: the Front services, the host log and
// the shutdown request of a plugin built against API V9Preview4, set by the plugin host.
using System;

namespace Brarovo.Front.Api.V9Preview4
{
    public static class PluginContext
    {
        private static System.IServiceProvider services;
        private static Action shutdown;

        public static void Initialize(System.IServiceProvider services, Action shutdown, Ipc.ILog log)
        {
            PluginContext.services = services ?? throw new ArgumentNullException(nameof(services));
            PluginContext.shutdown = shutdown ?? throw new ArgumentNullException(nameof(shutdown));
            Log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public static IOperationService Operations => (IOperationService)services.GetService(typeof(IOperationService));

        public static Ipc.ILog Log { get; private set; }

        public static void Shutdown() => shutdown();
    }
}
