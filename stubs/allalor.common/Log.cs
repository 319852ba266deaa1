// Stand-in for the allalor.common library's log: writes each message as one line on the console.
using System;

namespace allalor.common.log
{
	/// <summary>
	/// Writes one line a message, with its level, to the console.
	/// </summary>
	public static class Log
	{
		public static void Debug(string format, params object[] args)
		{
			Console.WriteLine("DEBUG " + format, args);
		}

		public static void Error(string format, params object[] args)
		{
			Console.WriteLine("ERROR " + format, args);
		}
	}
}
