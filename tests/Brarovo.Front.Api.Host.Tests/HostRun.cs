/*
 * Starts the Front executable or the plugin host under mono, waits for it, and keeps its exit
 * code, standard output and standard error. For runs through the Front it also keeps the host's
 * log file. ByFront builds the Front's host command line with a unique temporary log path, calls
 * Start, then reads that log and deletes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Brarovo.Front.Api.Host.Tests
{
	/// <summary>
	/// One run of the plugin host as the Front stand-in starts it (or of the host alone), with what it left behind.
	/// </summary>
	internal sealed class HostRun
	{
		private static readonly string BinDirectory = Path.GetDirectoryName(new Uri(typeof(HostRun).Assembly.CodeBase).LocalPath);
		public static readonly string HostExe = Path.Combine(BinDirectory, "Brarovo.Front.Api.Host.exe");
		public static readonly string PluginsDll = Path.Combine(BinDirectory, "Brarovo.Front.SamplePlugins.dll");
		public static readonly string ConfigsDirectory = Path.Combine(BinDirectory, "Configs");

		public int ExitCode;
		public string Output;
		public string Errors;
		public string Log;

		public static HostRun ByFront(string pluginClass, int stopAfterMs, string culture, bool console, string assembly = null)
		{
			var logFile = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N") + ".log");
			try
			{
				// When console is false the last argument is null, and Start drops null arguments,
				// so the host runs in background mode.
				var run = Start(Path.Combine(BinDirectory, "Brarovo.Front.exe"), "host", HostExe, assembly ?? PluginsDll,
					"Brarovo.Front.SamplePlugins." + pluginClass, logFile, stopAfterMs.ToString(), culture, console ? "--console" : null);
				run.Log = File.Exists(logFile) ? File.ReadAllText(logFile) : string.Empty;
				return run;
			}
			finally
			{
				File.Delete(logFile);
			}
		}

		public static HostRun Start(string exe, params string[] args)
		{
			var startInfo = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Where(a => a != null).Select(a => "\"" + a + "\""))) {
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			using (var process = Process.Start(startInfo))
			{
				// Standard error is drained in the background while standard output is read, so a
				// child that fills one pipe cannot block waiting on the other.
				var errors = process.StandardError.ReadToEndAsync();
				var output = process.StandardOutput.ReadToEnd();
				if (!process.WaitForExit(60000))
					process.Kill();
				return new HostRun { ExitCode = process.ExitCode, Output = output, Errors = errors.Result, Log = string.Empty };
			}
		}
	}
}
