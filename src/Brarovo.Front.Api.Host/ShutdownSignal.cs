using Brarovo.Front.Api.Ipc;
using System;
using System.Threading;

namespace Brarovo.Front.Api.Host
{
	/// <summary>
	/// Signalled by the plugin or, over IPC, by the Front when the host has to stop.
	/// </summary>
	internal sealed class ShutdownSignal : MarshalByRefObject, IShutdownSignal
	{
		/// <summary>
		/// Manual reset: once set it stays set, so a Wait after Shutdown returns at once.
		/// </summary>
		private readonly ManualResetEvent signalled = new ManualResetEvent(false);

		public void Shutdown() => signalled.Set();

		public void Wait() => signalled.WaitOne();

		/// <summary>
		/// A null lease keeps the remoted object alive for the whole process, so the Front's
		/// reference does not expire while the host waits.
		/// </summary>
		public override object InitializeLifetimeService() => null;
	}
}
