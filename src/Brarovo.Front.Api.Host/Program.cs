using Brarovo.Front.Api.Host.ConsoleUtils;
using Brarovo.Front.Api.Host.Logging;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace Brarovo.Front.Api.Host
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			HostSetup setup;
			try
			{
				setup = HostSetup.Parse(args);
			}
			catch (CommandLineException e)
			{
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine(HostSetup.Usage);
				// Exit codes: 0 normal stop, 1 bad command line or plugin lookup, 2 any other
				// failure.
				return 1;
			}

			// The log exists only after parsing, since its path comes from the arguments; parse
			// errors go to stderr.
			using (var log = new Log(setup.LogFilePath, setup.HasWindow, setup))
			{
				try
				{
					return Run(setup, log);
				}
				catch (CommandLineException e)
				{
					log.Error(e.Message);
					return 1;
				}
				catch (Exception e)
				{
					log.Error(e.ToString());
					return 2;
				}
			}
		}

		private static int Run(HostSetup setup, Log log)
		{
			var pluginType = Assembly.LoadFrom(setup.AssemblyPath).GetType(setup.ClassName)
				?? throw new CommandLineException($"Class “{setup.ClassName}” is not found in “{setup.AssemblyPath}”.");
			// This picks the target version that the culture, module id and config directory steps
			// below rely on, so it must come first.
			var apiVersion = VersionSpecificOperations.InitializeApiVersionAndGetName(pluginType)
				?? throw new CommandLineException($"Class “{setup.ClassName}” is not a plugin of a supported Front API version.");
			var moduleId = VersionSpecificOperations.TryGetModuleId(pluginType);
			log.Info($"Plugin API version {apiVersion}, license module id {(moduleId.HasValue ? moduleId.ToString() : "none")}.");

			// The channel name carries the pid so several hosts can run side by side.
			ChannelServices.RegisterChannel(new IpcChannel("Brarovo.Front.Api.Host." + Process.GetCurrentProcess().Id), false);
			var shutdownSignal = new ShutdownSignal();
			// Published under "ShutdownSignal" so the Front can stop the host over IPC.
			RemotingServices.Marshal(shutdownSignal, "ShutdownSignal");
			var services = (IServiceProvider)Activator.GetObject(typeof(IServiceProvider), setup.ServicesUrl);

			VersionSpecificOperations.InitializePluginContextsAndCurrentVersion(services, shutdownSignal, new SerializableLog(log));
			VersionSpecificOperations.InitializePluginCulture();
			log.Info($"Terminal culture={CultureInfo.CurrentCulture.Name}, UI culture={CultureInfo.CurrentUICulture.Name}.");
			log.Info($"Plugin configs directory: {VersionSpecificOperations.TryGetConfigurationDirectory(services)}");

			// The plugin must implement IDisposable, or the cast throws and the host exits with 2.
			// It is disposed only after shutdown is signalled.
			using ((IDisposable)Activator.CreateInstance(pluginType))
			{
				log.Info("Plugin started, waiting for shutdown.");
				shutdownSignal.Wait();
			}
			log.Info("Plugin stopped.");
			return 0;
		}
	}
}
