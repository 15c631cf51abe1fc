using System;

namespace Syvidor.Daltavia.Stubble
{
    /// <summary>
    /// The player's log: messages to standard output, errors to standard error.
    /// </summary>
    internal class ConsoleLog : ILog
    {
        public void Message(string text) => Console.Out.WriteLine(text);

        public void Error(string text) => Console.Error.WriteLine("Error: " + text);

        public void Debug(string text) => Console.Out.WriteLine("Debug: " + text);
    }
}
