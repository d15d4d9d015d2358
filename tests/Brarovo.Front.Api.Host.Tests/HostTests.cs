/*
 * Runs the sample plugins through the Front and checks exit codes, console output and the host
 * log. The checks cover plugin API version, licence module id, culture, configs directory, log
 * header and mode, and what stops the plugin. The two shared runs in Runs start once, when xUnit
 * builds the class fixture; the theories and the bad-input tests start runs of their own.
 */
using System;
using System.Globalization;
using Xunit;

namespace Brarovo.Front.Api.Host.Tests
{
	public sealed class HostTests : IClassFixture<HostTests.Runs>
	{
		/// <summary>
		/// A V9 plugin with a licence module id that the Front stops (console mode, ru-RU) and a V7 plugin without one
		/// that stops itself (background mode, en-US): started once for the tests that look at them.
		/// </summary>
		public sealed class Runs
		{
			/// <summary>
			/// A stop after 1500 ms comes well inside the 60-second wait in Start, so the Front's
			/// stop request is what ends this run.
			/// </summary>
			internal readonly HostRun StoppedByFront = HostRun.ByFront("V9Plugin", 1500, "ru-RU", console: true);
			/// <summary>
			/// The 60000 ms stop delay leaves the plugin to end the run itself, which
			/// HostsPluginUntilThePluginStopsIt confirms by the missing Front message.
			/// </summary>
			internal readonly HostRun StoppedByPlugin = HostRun.ByFront("V7Plugin", 60000, "en-US", console: false);
		}

		private readonly Runs runs;

		public HostTests(Runs runs)
		{
			this.runs = runs;
		}

		[Fact]
		public void HostsPluginUntilTheFrontStopsIt()
		{
			var run = runs.StoppedByFront;
			Assert.Equal(0, run.ExitCode);
			Assert.Contains("Front: asked the plugin host to stop.", run.Output);
			Assert.Contains("V9Plugin started", run.Log);
			// Ordinal IndexOf compares positions in the log, so disposal has to be written before
			// the host's stop line.
			Assert.True(run.Log.IndexOf("V9Plugin disposed.", StringComparison.Ordinal) < run.Log.IndexOf("Plugin stopped.", StringComparison.Ordinal));
		}

		[Fact]
		public void HostsPluginUntilThePluginStopsIt()
		{
			var run = runs.StoppedByPlugin;
			Assert.Equal(0, run.ExitCode);
			Assert.DoesNotContain("Front: asked", run.Output);
			Assert.Contains("V7Plugin disposed.", run.Log);
			Assert.Contains("Plugin stopped.", run.Log);
		}

		[Theory]
		[InlineData("V7Plugin", "V7")]
		[InlineData("V8Plugin", "V8")]
		[InlineData("V9Preview3Plugin", "V9Preview3")]
		[InlineData("V9Preview4Plugin", "V9Preview4")]
		[InlineData("V9Preview5Plugin", "V9Preview5")]
		[InlineData("V9Plugin", "V9")]
		public void TellsThePluginApiVersion(string pluginClass, string version)
		{
			var run = HostRun.ByFront(pluginClass, 1000, "en-US", console: false);

			Assert.Equal(0, run.ExitCode);
			Assert.Contains($"Plugin API version {version},", run.Log);
		}

		[Fact]
		public void TellsTheLicenseModuleId()
		{
			Assert.Contains("license module id 21016.", runs.StoppedByFront.Log);
			Assert.Contains("license module id none.", runs.StoppedByPlugin.Log);
		}

		[Fact]
		public void PluginRunsInTheTerminalCulture()
		{
			var ru = new CultureInfo("ru-RU");
			// The expected number and date are formatted with the same ru-RU culture, so the check
			// follows the runtime's culture data instead of fixed separators and date order.
			Assert.Contains($"V9Plugin started, culture=ru-RU, {1234.5.ToString("N1", ru)}, {new DateTime(2024, 3, 1).ToString("d", ru)}.", runs.StoppedByFront.Log);
			Assert.Contains("Terminal culture=en-US, UI culture=en-US.", runs.StoppedByPlugin.Log);
		}

		[Fact]
		public void TellsTheConfigsDirectory()
		{
			// The trailing new line makes the whole directory path match, not just a prefix of a
			// longer one.
			Assert.Contains("Plugin configs directory: " + HostRun.ConfigsDirectory + Environment.NewLine, runs.StoppedByFront.Log);
		}

		[Fact]
		public void WritesTheHostLogWithItsHeaderAndToTheConsoleInConsoleMode()
		{
			var console = runs.StoppedByFront;
			Assert.Contains("Brarovo.Front.Api.Host ver. ", console.Log);
			Assert.Contains("Host process V9Plugin (", console.Log);
			Assert.Contains($"for “Brarovo.Front.SamplePlugins.V9Plugin” class from “{HostRun.PluginsDll}” assembly is running in console mode.", console.Log);
			Assert.Contains("Plugin assembly info:", console.Log);
			// Console mode copies log lines to standard output, so a log entry appears there;
			// background mode must keep INFO lines out of it.
			Assert.Contains("INFO [ 1] - V9Plugin disposed.", console.Output);

			var background = runs.StoppedByPlugin;
			Assert.Contains("is running in background mode.", background.Log);
			Assert.DoesNotContain("INFO", background.Output);
		}

		[Fact]
		public void EndsWithAnErrorOnBadArguments()
		{
			// The host is started directly with two arguments instead of the command line the
			// Front builds, and it reports the error on standard error.
			var run = HostRun.Start(HostRun.HostExe, "V9Plugin", HostRun.PluginsDll);

			Assert.Equal(1, run.ExitCode);
			Assert.Contains("Wrong command line", run.Errors);
		}

		[Theory]
		[InlineData("NotAPlugin", "is not a plugin of a supported Front API version.")]
		[InlineData("NoSuchClass", "is not found in")]
		public void EndsWithAnErrorForAClassThatIsNoPlugin(string pluginClass, string error)
		{
			var run = HostRun.ByFront(pluginClass, 60000, "en-US", console: false);

			Assert.Equal(1, run.ExitCode);
			Assert.Contains(error, run.Log);
			Assert.DoesNotContain("Plugin started", run.Log);
		}
	}
}
