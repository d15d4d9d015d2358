// Stand-in for Brarovo.Front.Api.V9Preview3.IPluginIntegrationService of the Front plugin SDK: where the plugin's configs are.
namespace Brarovo.Front.Api.V9Preview3
{
    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
    }
}
