// Stand-in for the game engine's log: writes each message with its level and time to standard error.
using System;

namespace RCRU.Engine
{
	public class Log
	{
		public static readonly Log Current = new Log();

		private void Write(string level, string message, Exception exception = null)
		{
			Console.Error.WriteLine("{0:HH:mm:ss} {1} {2}{3}", DateTime.Now, level, message, exception == null ? "" : Environment.NewLine + exception);
		}

		public void Info(string message)
		{
			Write("INFO", message);
		}

		public void Error(string message)
		{
			Write("ERROR", message);
		}

		public void Error(string message, Exception exception)
		{
			Write("ERROR", message, exception);
		}

		public void ErrorException(string message, Exception exception)
		{
			Write("ERROR", message, exception);
		}
	}
}
