using Brarovo.Front.Api.Host.ConsoleUtils;
using System;
using System.IO;

namespace Brarovo.Front.Api.Host
{
	/// <summary>
	/// What the Front asked this host process to run, from the command line.
	/// </summary>
	[Serializable]
	internal sealed class HostSetup
	{
		private const string ConsoleSwitch = "--console";

		public const string Usage = "Usage: Brarovo.Front.Api.Host.exe <plugin name> <assembly path> <class name> <services url> <log file path> [" + ConsoleSwitch + "]";

		private HostSetup(string[] args)
		{
			PluginName = args[0];
			// Resolved against the current directory at parse time.
			AssemblyPath = Path.GetFullPath(args[1]);
			ClassName = args[2];
			ServicesUrl = args[3];
			LogFilePath = Path.GetFullPath(args[4]);
			// Parse lets six arguments through only when the sixth is the console switch.
			HasWindow = args.Length == 6;
		}

		public string PluginName { get; }
		public string AssemblyPath { get; }
		public string ClassName { get; }
		public string ServicesUrl { get; }
		public string LogFilePath { get; }
		public bool HasWindow { get; }

		public static HostSetup Parse(string[] args)
		{
			// Exactly five arguments, or six ending with --console; anything else is a
			// command-line error.
			if (args.Length != 5 && !(args.Length == 6 && args[5] == ConsoleSwitch))
				throw new CommandLineException($"Wrong command line: {string.Join(" ", args)}");

			var setup = new HostSetup(args);
			if (!File.Exists(setup.AssemblyPath))
				throw new CommandLineException($"Plugin assembly “{setup.AssemblyPath}” is not found.");
			return setup;
		}
	}
}
