// Stand-in for Brarovo.Front.Api.V8.IPluginIntegrationService of the Front plugin SDK: where the plugin's configs are.
namespace Brarovo.Front.Api.V8
{
    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
    }
}
