using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Brarovo.Front.Api.Host.Logging
{
	/// <summary>
	/// This class is in separate assembly. To launch this path we have to MarshalByRef it.
	/// </summary>
	internal sealed class Log : MarshalByRefObject, IDisposable
	{
		private readonly bool hasWindow;
		private readonly HostSetup setup;

		private readonly ILogger log;

		public Log(string logFilePath, bool hasWindow, HostSetup setup)
		{
			if (logFilePath == null)
				throw new ArgumentNullException(nameof(logFilePath));
			if (setup == null)
				throw new ArgumentNullException(nameof(setup));

			this.hasWindow = hasWindow;
			this.setup = setup;

			// https://logging.apache.org/log4net/release/faq.html
			// Thread safety
			// It is recommended that internally log4net Loggers are not passed between AppDomains. log4net uses remoting to attempt to
			// proxy calls across the AppDomain boundary but this substantially reduces performance. The recommended solution is to
			// create a new logger in each AppDomain that is to be used but to use the same underlying Repository. This is achieved by
			// locating or configuring the Repository in the Root AppDomain and then using one of the log4net.Core.LoggerManager
			// CreateRepository methods that takes a repository as an argument. An AppDomain loading event handler could be created
			// that configures the new child AppDomain's logging environment automatically.
			// The method also applies to events and threads, always use a Logger in the thread that you are using it, do not pass the
			// Logger between threads.
			// Applications that really can only have a single repository can assign that a repository as the DefaultRepository in the
			// Root AppDomain. When any child AppDomains are created they will first try to resolve a repository from their parent
			// AppDomain, log4net calls are proxied over remoting to the configured default repository.
			// This should enable the use of log4net in a multithreaded environment under the following conditions:
			// 1. Create a repository in the Root AppDomain, configure it and assign as the default repository
			// 2. Create each logger in its own thread or AppDomain
			// 3. Do not pass Logger instances across thread or AppDomain boundaries

			// Using solution 1 and 2.

			var appenders = GetAppenders(logFilePath).ToArray();
			// GetAppenders is a lazy iterator that builds new appender objects on every pass, so
			// it is materialized once; the instances given to Configure must be the same ones
			// activated below.
			var list = appenders
				.Cast<IAppender>()
				.ToArray();
			log4net.Config.BasicConfigurator.Configure(list);
			// Options are set through initializers, so each appender needs ActivateOptions before
			// it works; the file appender opens its file here.
			foreach (var appender in appenders)
				appender.ActivateOptions();

			log = LoggerManager.GetLogger(Assembly.GetCallingAssembly(), string.Empty);
		}

		private static string VersionInfo {
			get {
				var asm = Assembly.GetExecutingAssembly().GetName();
				return Environment.NewLine
					+ "================================================================================" + Environment.NewLine
					+ $"{asm.Name} ver. {asm.Version}" + Environment.NewLine
					+ "================================================================================";
			}
		}

		private string HostSetupInfo {
			get {
				var mode = hasWindow ? "console" : "background";
				var processId = Process.GetCurrentProcess().Id;
				return $"Host process {setup.PluginName} ({processId}) for “{setup.ClassName}” class from “{setup.AssemblyPath}” assembly is running in {mode} mode.";
			}
		}

		private string PluginAssemblyInfo {
			get {
				// GetVersionInfo throws if AssemblyPath does not exist, and headers are built in
				// the constructor, so a bad path fails construction.
				var versionInfo = FileVersionInfo.GetVersionInfo(setup.AssemblyPath);
				return string.Format("Plugin assembly info:") + Environment.NewLine +
						$"  {versionInfo.CompanyName} {versionInfo.LegalTrademarks}" + Environment.NewLine +
						$"  {versionInfo.ProductName} v{versionInfo.ProductVersion}, {versionInfo.Comments} ({versionInfo.OriginalFilename} v{versionInfo.FileVersion}, {versionInfo.FileDescription})";
			}
		}

		public void Dispose() => LogManager.Shutdown();

		/// <summary>
		/// A null lease means the remoting lifetime never expires, so a proxy held in another
		/// AppDomain stays valid for as long as this object lives.
		/// </summary>
		public override object InitializeLifetimeService() => null;

		/// <summary>
		/// faster than XML serialization. https://www.codeproject.com/articles/20930/using-remoteobject-for-distributed-communication
		/// "Just note that log4net.Core.LoggingEvent is not serializable (which it could have been, a change for log4net 1.2.10).
		/// You should consider creating your own implementation of
		/// log4net.Appender.IAppender and then using log4net.IRemoteLoggingSink
		/// in your server."
		/// </summary>
		public void Info(string message)
		{
			// Null messages are rejected here instead of being passed on to log4net.
			if (message == null)
				throw new ArgumentNullException(nameof(message));
			Write(Level.Info, message);
		}

		/// <summary>
		/// see <see cref="Info"/>
		/// </summary>
		public void Warn(string message)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message));
			Write(Level.Warn, message);
		}
		/// <summary>
		/// see <see cref="Info"/>
		/// </summary>
		public void Error(string message)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message));
			Write(Level.Error, message);
		}

		private void Write(Level level, string message)
		{
			// Passing typeof(Log) as the stack boundary makes log4net report the code that called
			// Info/Warn/Error as the location, not this class.
			log.Log(typeof(Log), level, message, null);
		}

		private string GetFullVersionInfo()
		{
			// Each appender gets its own header, so this runs once per appender, up to three
			// times.
			return string.Join(Environment.NewLine, VersionInfo, HostSetupInfo, PluginAssemblyInfo, Environment.NewLine);
		}

		private IEnumerable<AppenderSkeleton> GetAppenders(string logFilePath)
		{
			// The console appender is added only when the host has a window; the debug appender
			// only when a debugger is attached at construction time.
			if (hasWindow) {
				yield return new ConsoleAppender {
					Layout = new PatternLayout("[%date{HH:mm:ss,fff}] %5p [%2t] - %m%n") {
						Header = GetFullVersionInfo(),
					}
				};
			}
			if (Debugger.IsAttached) {
				yield return new DebugAppender {
					Layout = new PatternLayout("[%date{HH:mm:ss,fff}] %5p [%2t] - %m%n") {
						Header = GetFullVersionInfo(),
					}
				};
			}
			// This appender is always added. The exclusive lock is held until Dispose shuts
			// log4net down, so other processes cannot open the log file while this object lives.
			yield return new ZippedRollingFileAppender(byDay: true, maxFilesCount: 90) {
				File = logFilePath,
				// High-load logging in host can lead to crashes, because of exceiption "The process cannot access the file {file path} because it is being used by another process" in System.IO.__Error.WinIOError(Int32 errorCode, String maybeFullPath)
				// as documented, by current appender-mode we also
				// "Locks the file exclusively and holds it until disposed. Provides the highest throughput and lowest chance of contention with other processes, 
				// but locks other processes out of the log file while it is retained."
				// https://apache.github.io/logging-log4net/release/sdk/log4net.Appender.FileAppender.ExclusiveLock.html
				LockingModel = new FileAppender.ExclusiveLock(),

				Layout = new PatternLayout("[%date{yyyy-MM-dd HH:mm:ss,fff}] %5p [%2t] - %m%n") {
					Header = GetFullVersionInfo()
				}
			};
		}
	}
}
