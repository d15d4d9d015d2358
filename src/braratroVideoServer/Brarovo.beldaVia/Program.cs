using log4net.Config;
using Mono.Unix;
using Mono.Unix.Native;

namespace Brarovo.beldaVia
{
	internal static class Program
	{
		/// <summary>
		/// Видеосервер без Cash Server: работает до SIGINT/SIGTERM
		/// </summary>
		private static void Main()
		{
			XmlConfigurator.Configure();
			var server = new BeldaViaServer();
			server.StartUp();
			// Blocks the main thread until either signal arrives, so ShutDown always runs before
			// exit.
			UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });
			server.ShutDown();
		}
	}
}
