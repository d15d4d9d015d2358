using Brarovo.Front.Api.Ipc;
using System;

namespace Brarovo.Front.Api.Host.Logging
{
	/// <summary>
	/// The host log as the plugin contexts get it: it travels by value and writes through the <see cref="Log"/> it was made for.
	/// </summary>
	[Serializable]
	internal sealed class SerializableLog : ILog
	{
		private readonly Log log;

		public SerializableLog(Log log)
		{
			// A null Log is refused here, so every call can forward without checks.
			this.log = log ?? throw new ArgumentNullException(nameof(log));
		}

		public void Info(string message) => log.Info(message);

		public void Warn(string message) => log.Warn(message);

		public void Error(string message) => log.Error(message);
	}
}
