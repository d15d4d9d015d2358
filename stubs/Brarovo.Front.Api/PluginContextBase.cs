// Stand-in for what the Front plugin SDK's per-version PluginContext classes have in common: each version's
// PluginContext derives from it with its own type argument, so each version keeps its own services, log and
// shutdown request, set by the plugin host.
using System;

namespace Brarovo.Front.Api
{
    public abstract class PluginContextBase<TContext>
        where TContext : PluginContextBase<TContext>
    {
        private static System.IServiceProvider services;
        private static Action shutdown;

        public static void Initialize(System.IServiceProvider services, Action shutdown, Ipc.ILog log)
        {
            PluginContextBase<TContext>.services = services ?? throw new ArgumentNullException(nameof(services));
            PluginContextBase<TContext>.shutdown = shutdown ?? throw new ArgumentNullException(nameof(shutdown));
            Log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public static IOperationService Operations => (IOperationService)services.GetService(typeof(IOperationService));

        public static Ipc.ILog Log { get; private set; }

        public static void Shutdown() => shutdown();
    }
}
