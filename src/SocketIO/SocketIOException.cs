/*
 * A Socket.IO error that keeps the exception that caused it as InnerException.
 */
using System;

namespace SocketIO
{
	public class SocketIOException : Exception
	{
		public SocketIOException(string message, Exception innerException) : base(message, innerException) { }
	}
}
