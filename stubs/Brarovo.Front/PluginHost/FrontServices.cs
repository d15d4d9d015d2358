// Stand-in for the Front services a plugin host reaches over IPC: the service provider, the operations and the
// plugin integration service of every Front API version.
using System;
using System.Globalization;
using Brarovo.Front.Api;

namespace Brarovo.Front.StandIn.PluginHost
{
    internal sealed class FrontServices : MarshalByRefObject, System.IServiceProvider, IOperationService,
        Api.V7.IPluginIntegrationService, Api.V8.IPluginIntegrationService, Api.V9Preview3.IPluginIntegrationService,
        Api.V9Preview4.IPluginIntegrationService, Api.V9Preview5.IPluginIntegrationService, Api.V9.IPluginIntegrationService
    {
        private readonly CultureInfo culture;
        private readonly string configsDirectory;

        public FrontServices(CultureInfo culture, string configsDirectory)
        {
            this.culture = culture;
            this.configsDirectory = configsDirectory;
        }

        public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

        public TerminalSettings GetHostTerminalSettings() => new TerminalSettings(culture, culture);

        public string GetConfigsDirectoryPath() => configsDirectory;

        public override object InitializeLifetimeService() => null;
    }
}
