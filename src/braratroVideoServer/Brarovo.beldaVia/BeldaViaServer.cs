/*
 * Hosts the video server as a remotable object. StartUp hooks process-wide exception logging, then
 * starts the shared VideoManager and its devices, and ShutDown stops that manager. InitLog builds
 * a file-backed log4net repository for each log name in a logs folder under the user's application
 * data. EncoderLog creates the encoder log through InitLog on first access and reuses it
 * afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using Brarovo.VideoUtils;
using Brarovo.Framework.Attributes.Debug;
using Brarovo.Framework.Common;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository;
using log4net.Config;
using System.Diagnostics;

namespace Brarovo.beldaVia
{
	/// <summary>
	/// Deriving from MarshalByRefObject lets remoting callers use this instance by reference
	/// instead of receiving a copy.
	/// </summary>
	public class BeldaViaServer : MarshalByRefObject
	{
		public const string LogFileNameEncoder = "braratro-evtatix-encoder";

		private static readonly ILog Log = LogManager.GetLogger(typeof(BeldaViaServer));

		private static ILog encoderLog;
		public static ILog EncoderLog
		{
			get
			{
				return encoderLog ?? (encoderLog = InitLog(LogFileNameEncoder));
			}
		}

		public static ILog InitLog(string logFileName)
		{
			String logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"braratro\CashServer\Logs");
			if (!Directory.Exists(logPath))
			{
				Directory.CreateDirectory(logPath);
			}
			string repositoryName = logFileName + "Repository";
			// An existing repository with this name is reused, so calling InitLog again for the
			// same name returns a logger without adding a second appender.
			ILoggerRepository repository = LogManager.GetAllRepositories().FirstOrDefault(i => i.Name == repositoryName);
			if (repository == null)
			{
				// MinimalLock opens the file only while each message is written, so the file is
				// not held locked between writes.
				var appender = new ZippedRollingFileAppender(true, 90)
				{
					File = Path.Combine(logPath, logFileName + ".log"),
					LockingModel = new log4net.Appender.FileAppender.MinimalLock(),
					Name = logFileName,
					Layout = new PatternLayout("[%date{yyyy-MM-dd HH:mm:ss,fff}] %5p [%2t] [%type{1}:%M] - %m%n")
				};
				appender.ActivateOptions();
				repository = LogManager.CreateRepository(repositoryName);
				BasicConfigurator.Configure(repository, appender);
			}
			return LogManager.GetLogger(repository.Name, logFileName + "Log");
		}

		public BeldaViaServer()
		{
			Log.Info("============================================================");
			Log.InfoFormat("{0} ver.{1} started at {2}", GetType(), AssemblyHelper.GetAssemblyVersion(Assembly.GetExecutingAssembly()), DateTime.Now);
		}

		public String Name
		{
			get
			{
				// Gives the type name and the process id, for example "BeldaViaServer [4120]".
				return GetType().Name + " [" + Process.GetCurrentProcess().Id + "]";
			}
		}


		public void StartUp()
		{
			Log.Debug("beldaViaServer starting");
			// The handler is attached before the video manager starts, so unhandled exceptions
			// raised while devices start are logged too.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
			VideoManager.Instance.StartUp();
			VideoManager.Instance.LoadDevicesAndStart();
			Log.Debug("beldaViaServer started");
		}

		private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Log.Error("currentDomain_UnhandledException");
			// ExceptionObject need not be an Exception; in that case ex is null and only the event
			// args text is logged.
			Exception ex = e.ExceptionObject as Exception;
			Log.Error("E = " + e, ex);
		}

		public void ShutDown()
		{
			Log.DebugFormat("Shut down started");
			VideoManager.Instance.ShutDown();
			Log.InfoFormat("{0} shut down finished", GetType());
			Log.Info("============================================================");
		}
	}
}
