/*
 * Writes messages to the console, each stamped with the bracketed local time.
 */
using System;

namespace WelteVio {
	public class Logger {
		public static void Log(string prefix, string message) {
			Log(prefix + " " + message);
		}

		public static void Log(string message) {
			Console.WriteLine("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + message);
		}
	}
}
