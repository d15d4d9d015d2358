// Stand-in for Front plugins: one short plugin per case the plugin host tells apart (Front API version, licence
// module id, stop asked by the Front or by the plugin itself) and one class that is no plugin.
using System.Globalization;
using Brarovo.Front.Api.Attributes;

namespace Brarovo.Front.SamplePlugins
{
    // Runs until the Front asks the host to stop; formats a number and a date in the terminal's culture.
    [PluginLicenseModuleId(21016)]
    public sealed class V9Plugin : Api.V9.IFrontPlugin
    {
        public V9Plugin() => Api.V9.PluginContext.Log.Info(
            $"V9Plugin started, culture={CultureInfo.CurrentCulture.Name}, {1234.5:N1}, {new System.DateTime(2024, 3, 1):d}.");

        public void Dispose() => Api.V9.PluginContext.Log.Info("V9Plugin disposed.");
    }

    // Asks its host to stop as soon as it starts.
    public sealed class V7Plugin : Api.V7.IFrontPlugin
    {
        public V7Plugin()
        {
            Api.V7.PluginContext.Log.Info("V7Plugin started, asks the host to stop.");
            Api.V7.PluginContext.Shutdown();
        }

        public void Dispose() => Api.V7.PluginContext.Log.Info("V7Plugin disposed.");
    }

    public sealed class V8Plugin : Api.V8.IFrontPlugin
    {
        public V8Plugin() => Api.V8.PluginContext.Shutdown();

        public void Dispose() { }
    }

    public sealed class V9Preview3Plugin : Api.V9Preview3.IFrontPlugin
    {
        public V9Preview3Plugin() => Api.V9Preview3.PluginContext.Shutdown();

        public void Dispose() { }
    }

    public sealed class V9Preview4Plugin : Api.V9Preview4.IFrontPlugin
    {
        public V9Preview4Plugin() => Api.V9Preview4.PluginContext.Shutdown();

        public void Dispose() { }
    }

    public sealed class V9Preview5Plugin : Api.V9Preview5.IFrontPlugin
    {
        public V9Preview5Plugin() => Api.V9Preview5.PluginContext.Shutdown();

        public void Dispose() { }
    }

    public sealed class NotAPlugin
    {
    }
}
