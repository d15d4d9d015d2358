#define ENABLE_SINGLE_ROOT_INIT

using Brarovo.Front.Api.Host.Logging;
using Brarovo.Front.Api.Ipc;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Threading;

namespace Brarovo.Front.Api.Host
{
	internal static class VersionSpecificOperations
	{
		private static readonly bool RegisteredV7 = RegisterVersion<V7SpecificOperations>();
		private static readonly bool RegisteredV8 = RegisterVersion<V8SpecificOperations>();
		private static readonly bool RegisteredV9Preview3 = RegisterVersion<V9Preview3SpecificOperations>();
		private static readonly bool RegisteredV9Preview4 = RegisterVersion<V9Preview4SpecificOperations>();
		private static readonly bool RegisteredV9Preview5 = RegisterVersion<V9Preview5SpecificOperations>();
		private static readonly bool RegisteredV9 = RegisterVersion<V9SpecificOperations>();

		private static List<IVersionSpecificImplementation> versions;
		private static IVersionSpecificImplementation targetApiVersion;

		private static bool RegisterVersion<T>()
			where T : IVersionSpecificImplementation, new()
		{
			if (versions == null)
				versions = new List<IVersionSpecificImplementation>();
			versions.Add(new T());

			return true;
		}

		public static void InitializePluginContextsAndCurrentVersion(IServiceProvider services, IShutdownSignal shutdownSignal, SerializableLog log)
		{
			if (services == null)
				throw new ArgumentNullException(nameof(services));
			if (shutdownSignal == null)
				throw new ArgumentNullException(nameof(shutdownSignal));
			if (log == null)
				throw new ArgumentNullException(nameof(log));

			versions.ForEach(i => i.InitializePluginContext(services, shutdownSignal, log));
		}

		public static void InitializePluginCulture()
		{
			targetApiVersion?.InitializeCulture();
		}

		public static int? TryGetModuleId(Type pluginType)
		{
			if (pluginType == null)
				throw new ArgumentNullException(nameof(pluginType));

			var versionTmp = targetApiVersion; // do not reorder lines

			//This solution (methods) is based on REST-153380, so we can prevent Host from crashing in case of absence of null-reference check
			return versionTmp?.TryGetModuleId(pluginType);
		}

		public static string InitializeApiVersionAndGetName(Type pluginType)
		{
			if (pluginType == null)
				throw new ArgumentNullException(nameof(pluginType));

			var match = versions
				.Select(version => (version: version, name: version.TryGetApiVersionName(pluginType)))
				.SingleOrDefault(x => x.name != null);
			targetApiVersion = match.version;
			return match.name;
		}

		public static string TryGetConfigurationDirectory(IServiceProvider services)
		{
			if (services == null)
				throw new ArgumentNullException(nameof(services));

			var versionTmp = targetApiVersion; // do not reorder lines

			//This solution (methods) is based on REST-153380, so we can prevent Host from crashing in case of absence of null - reference check
			return versionTmp?.TryGetConfigurationDirectory(services);
		}

		private static int? TryGetModuleIdFromAttribute<TAttribute>(Type pluginType, Func<TAttribute, int> getModuleId)
			where TAttribute : Attribute
		{
			var attribute = pluginType.GetCustomAttributes<TAttribute>(false)
				.SingleOrDefault();
			if (attribute == null)
				return default;
			return getModuleId(attribute);
		}

		interface IVersionSpecificImplementation
		{
			void InitializePluginContext(IServiceProvider services, IShutdownSignal shutdownSignal, SerializableLog log);
			void InitializeCulture();
			int? TryGetModuleId(Type pluginType);
			string TryGetApiVersionName(Type pluginType);
			string TryGetConfigurationDirectory(IServiceProvider services);
		}

		sealed class V7SpecificOperations : IVersionSpecificImplementation
		{
			void IVersionSpecificImplementation.InitializePluginContext(IServiceProvider services, IShutdownSignal shutdownSignal, SerializableLog log)
			{
				V7.PluginContext.Initialize(services, shutdownSignal.Shutdown, log);
#if ENABLE_SINGLE_ROOT_INIT
				RemotingHelpers.DisconnectableMarshalByRefObject.Disconnect = RemotingServices.Disconnect;
#endif
			}
			void IVersionSpecificImplementation.InitializeCulture()
			{
				var terminalSettings = V7.PluginContext.Operations.GetHostTerminalSettings();
				var ci = terminalSettings.Culture;
				CultureInfo.DefaultThreadCurrentCulture = ci;
				Thread.CurrentThread.CurrentCulture = ci;
				var ui = terminalSettings.UICulture;
				CultureInfo.DefaultThreadCurrentUICulture = ui;
				Thread.CurrentThread.CurrentUICulture = ui;
			}
			int? IVersionSpecificImplementation.TryGetModuleId(Type pluginType) =>
				TryGetModuleIdFromAttribute<Front.Api.Attributes.PluginLicenseModuleIdAttribute>(pluginType, a => a.ModuleId);
			string IVersionSpecificImplementation.TryGetApiVersionName(Type pluginType)
			{
				if (pluginType == null)
					throw new ArgumentNullException(nameof(pluginType));

				if (!typeof(V7.IFrontPlugin).IsAssignableFrom(pluginType))
					return null;
				return "V7";
			}
			string IVersionSpecificImplementation.TryGetConfigurationDirectory(IServiceProvider services)
			{
				var pluginIntegrationService = (V7.IPluginIntegrationService)services.GetService(typeof(V7.IPluginIntegrationService));
				return pluginIntegrationService?.GetConfigsDirectoryPath();
			}
		}

		sealed class V8SpecificOperations : IVersionSpecificImplementation
		{
			void IVersionSpecificImplementation.InitializePluginContext(IServiceProvider services, IShutdownSignal shutdownSignal, SerializableLog log)
			{
				V8.PluginContext.Initialize(services, shutdownSignal.Shutdown, log);
#if ENABLE_SINGLE_ROOT_INIT
				RemotingHelpers.DisconnectableMarshalByRefObject.Disconnect = RemotingServices.Disconnect;
#endif
			}
			void IVersionSpecificImplementation.InitializeCulture()
			{
				var terminalSettings = V8.PluginContext.Operations.GetHostTerminalSettings();
				var ci = terminalSettings.Culture;
				CultureInfo.DefaultThreadCurrentCulture = ci;
				Thread.CurrentThread.CurrentCulture = ci;
				var ui = terminalSettings.UICulture;
				CultureInfo.DefaultThreadCurrentUICulture = ui;
				Thread.CurrentThread.CurrentUICulture = ui;
			}
			int? IVersionSpecificImplementation.TryGetModuleId(Type pluginType) =>
				TryGetModuleIdFromAttribute<Front.Api.Attributes.PluginLicenseModuleIdAttribute>(pluginType, a => a.ModuleId);
			string IVersionSpecificImplementation.TryGetApiVersionName(Type pluginType)
			{
				if (pluginType == null)
					throw new ArgumentNullException(nameof(pluginType));

				if (!typeof(V8.IFrontPlugin).IsAssignableFrom(pluginType))
					return null;
				return "V8";
			}
			string IVersionSpecificImplementation.TryGetConfigurationDirectory(IServiceProvider services)
			{
				var pluginIntegrationService = (V8.IPluginIntegrationService)services.GetService(typeof(V8.IPluginIntegrationService));
				return pluginIntegrationService?.GetConfigsDirectoryPath();
			}
		}

		sealed class V9Preview3SpecificOperations : IVersionSpecificImplementation
		{
			void IVersionSpecificImplementation.InitializePluginContext(IServiceProvider services, IShutdownSignal shutdownSignal, SerializableLog log)
			{
				V9Preview3.PluginContext.Initialize(services, shutdownSignal.Shutdown, log);
#if ENABLE_SINGLE_ROOT_INIT
				RemotingHelpers.DisconnectableMarshalByRefObject.Disconnect = RemotingServices.Disconnect;
#endif
			}
			void IVersionSpecificImplementation.InitializeCulture()
			{
				var terminalSettings = V9Preview3.PluginContext.Operations.GetHostTerminalSettings();
				var ci = terminalSettings.Culture;
				CultureInfo.DefaultThreadCurrentCulture = ci;
				Thread.CurrentThread.CurrentCulture = ci;
				var ui = terminalSettings.UICulture;
				CultureInfo.DefaultThreadCurrentUICulture = ui;
				Thread.CurrentThread.CurrentUICulture = ui;
			}
			int? IVersionSpecificImplementation.TryGetModuleId(Type pluginType) =>
				TryGetModuleIdFromAttribute<Front.Api.Attributes.PluginLicenseModuleIdAttribute>(pluginType, a => a.ModuleId);
			string IVersionSpecificImplementation.TryGetApiVersionName(Type pluginType)
			{
				if (pluginType == null)
					throw new ArgumentNullException(nameof(pluginType));

				if (!typeof(V9Preview3.IFrontPlugin).IsAssignableFrom(pluginType))
					return null;
				return "V9Preview3";
			}
			string IVersionSpecificImplementation.TryGetConfigurationDirectory(IServiceProvider services)
			{
				var pluginIntegrationService = (V9Preview3.IPluginIntegrationService)services.GetService(typeof(V9Preview3.IPluginIntegrationService));
				return pluginIntegrationService?.GetConfigsDirectoryPath();
			}
		}

		sealed class V9Preview4SpecificOperations : IVersionSpecificImplementation
		{
			void IVersionSpecificImplementation.InitializePluginContext(IServiceProvider services, IShutdownSignal shutdownSignal, SerializableLog log)
			{
				V9Preview4.PluginContext.Initialize(services, shutdownSignal.Shutdown, log);
#if ENABLE_SINGLE_ROOT_INIT
				RemotingHelpers.DisconnectableMarshalByRefObject.Disconnect = RemotingServices.Disconnect;
#endif
			}
			void IVersionSpecificImplementation.InitializeCulture()
			{
				var terminalSettings = V9Preview4.PluginContext.Operations.GetHostTerminalSettings();
				var ci = terminalSettings.Culture;
				CultureInfo.DefaultThreadCurrentCulture = ci;
				Thread.CurrentThread.CurrentCulture = ci;
				var ui = terminalSettings.UICulture;
				CultureInfo.DefaultThreadCurrentUICulture = ui;
				Thread.CurrentThread.CurrentUICulture = ui;
			}
			int? IVersionSpecificImplementation.TryGetModuleId(Type pluginType) =>
				TryGetModuleIdFromAttribute<Front.Api.Attributes.PluginLicenseModuleIdAttribute>(pluginType, a => a.ModuleId);
			string IVersionSpecificImplementation.TryGetApiVersionName(Type pluginType)
			{
				if (pluginType == null)
					throw new ArgumentNullException(nameof(pluginType));

				if (!typeof(V9Preview4.IFrontPlugin).IsAssignableFrom(pluginType))
					return null;
				return "V9Preview4";
			}
			string IVersionSpecificImplementation.TryGetConfigurationDirectory(IServiceProvider services)
			{
				var pluginIntegrationService = (V9Preview4.IPluginIntegrationService)services.GetService(typeof(V9Preview4.IPluginIntegrationService));
				return pluginIntegrationService?.GetConfigsDirectoryPath();
			}
		}

		sealed class V9Preview5SpecificOperations : IVersionSpecificImplementation
		{
			void IVersionSpecificImplementation.InitializePluginContext(IServiceProvider services, IShutdownSignal shutdownSignal, SerializableLog log)
			{
				V9Preview5.PluginContext.Initialize(services, shutdownSignal.Shutdown, log);
#if ENABLE_SINGLE_ROOT_INIT
				RemotingHelpers.DisconnectableMarshalByRefObject.Disconnect = RemotingServices.Disconnect;
#endif
			}
			void IVersionSpecificImplementation.InitializeCulture()
			{
				var terminalSettings = V9Preview5.PluginContext.Operations.GetHostTerminalSettings();
				var ci = terminalSettings.Culture;
				CultureInfo.DefaultThreadCurrentCulture = ci;
				Thread.CurrentThread.CurrentCulture = ci;
				var ui = terminalSettings.UICulture;
				CultureInfo.DefaultThreadCurrentUICulture = ui;
				Thread.CurrentThread.CurrentUICulture = ui;
			}
			int? IVersionSpecificImplementation.TryGetModuleId(Type pluginType) =>
				TryGetModuleIdFromAttribute<Front.Api.Attributes.PluginLicenseModuleIdAttribute>(pluginType, a => a.ModuleId);
			string IVersionSpecificImplementation.TryGetApiVersionName(Type pluginType)
			{
				if (pluginType == null)
					throw new ArgumentNullException(nameof(pluginType));

				if (!typeof(V9Preview5.IFrontPlugin).IsAssignableFrom(pluginType))
					return null;
				return "V9Preview5";
			}
			string IVersionSpecificImplementation.TryGetConfigurationDirectory(IServiceProvider services)
			{
				var pluginIntegrationService = (V9Preview5.IPluginIntegrationService)services.GetService(typeof(V9Preview5.IPluginIntegrationService));
				return pluginIntegrationService?.GetConfigsDirectoryPath();
			}
		}

		sealed class V9SpecificOperations : IVersionSpecificImplementation
		{
			void IVersionSpecificImplementation.InitializePluginContext(IServiceProvider services, IShutdownSignal shutdownSignal, SerializableLog log)
			{
				V9.PluginContext.Initialize(services, shutdownSignal.Shutdown, log);
#if ENABLE_SINGLE_ROOT_INIT
				RemotingHelpers.DisconnectableMarshalByRefObject.Disconnect = RemotingServices.Disconnect;
#endif
			}
			void IVersionSpecificImplementation.InitializeCulture()
			{
				var terminalSettings = V9.PluginContext.Operations.GetHostTerminalSettings();
				var ci = terminalSettings.Culture;
				CultureInfo.DefaultThreadCurrentCulture = ci;
				Thread.CurrentThread.CurrentCulture = ci;
				var ui = terminalSettings.UICulture;
				CultureInfo.DefaultThreadCurrentUICulture = ui;
				Thread.CurrentThread.CurrentUICulture = ui;
			}
			int? IVersionSpecificImplementation.TryGetModuleId(Type pluginType) =>
				TryGetModuleIdFromAttribute<Front.Api.Attributes.PluginLicenseModuleIdAttribute>(pluginType, a => a.ModuleId);
			string IVersionSpecificImplementation.TryGetApiVersionName(Type pluginType)
			{
				if (pluginType == null)
					throw new ArgumentNullException(nameof(pluginType));

				if (!typeof(V9.IFrontPlugin).IsAssignableFrom(pluginType))
					return null;
				return "V9";
			}
			string IVersionSpecificImplementation.TryGetConfigurationDirectory(IServiceProvider services)
			{
				var pluginIntegrationService = (V9.IPluginIntegrationService)services.GetService(typeof(V9.IPluginIntegrationService));
				return pluginIntegrationService?.GetConfigsDirectoryPath();
			}
		}
	}
}
