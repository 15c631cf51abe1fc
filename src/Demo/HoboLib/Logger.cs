/*
 * Routes log and error messages through replaceable delegates that both default to
 * Console.WriteLine.
 */
using System;

namespace Syvidor.Demo.HoboLib {
	public static class Logger {
		public static void Log (string message) { LogFunction.Invoke(message); }
		public static void Error(string message) { ErrorFunction.Invoke(message); }

		public static Action<string> LogFunction = (string message) => Console.WriteLine(message);
		public static Action<string> ErrorFunction = (string message) => Console.WriteLine(message);
	}
}
