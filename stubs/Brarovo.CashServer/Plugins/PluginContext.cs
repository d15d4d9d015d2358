// Stand-in for Brarovo.CashServer.Plugins: the contract of a Cash Server plugin and what the host tells it about itself.
namespace Brarovo.CashServer.Plugins
{
    public interface ICashServerPluginContext
    {
        void InitContext(PluginEnvironment pluginEnvironment);

        void AfterServerStarted();
    }

    public sealed class PluginEnvironment
    {
        private readonly bool cashServerExists;
        private readonly bool mainControllerExists;

        public PluginEnvironment(bool cashServerExists, bool mainControllerExists)
        {
            this.cashServerExists = cashServerExists;
            this.mainControllerExists = mainControllerExists;
        }

        public bool IsCashServerExists()
        {
            return cashServerExists;
        }

        public bool IsMainControllerExists()
        {
            return mainControllerExists;
        }
    }
}
