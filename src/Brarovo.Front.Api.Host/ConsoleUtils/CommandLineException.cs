using System;

namespace Brarovo.Front.Api.Host.ConsoleUtils
{
	/// <summary>
	/// Represents errors that occur when processing command line arguments.
	/// </summary>
	internal sealed class CommandLineException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the CommandLineException class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public CommandLineException(string message) :
			base(message) {

		}

		/// <summary>
		/// The exception that is thrown when an exception occurs while processing a command line argument.
		/// </summary>
		/// <param name="message">A message that describes the error.</param>
		/// <param name="innerException">The exception that is a cause of the error.</param>
		public CommandLineException(string message, Exception innerException) : base(message, innerException) {

		}
	}
}
