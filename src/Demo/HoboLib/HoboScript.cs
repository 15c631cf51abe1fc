using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.Loading;

namespace Syvidor.Demo.HoboLib
{
    /// <summary>
    /// Runs text scripts of one command per line: a keyword and its arguments, separated by spaces
    /// or tabs. Empty lines, lines starting with '#' and unregistered keywords are skipped.
    /// </summary>
    public class HoboScript
    {
        /// <summary>
        /// args[0] is the keyword and the arguments follow. The returned string is not used.
        /// </summary>
        public delegate string CommandHandlerDelegate(HoboScript hobo, string[] args);

        static readonly char[] _separators = { ' ', '\t' };

        readonly Dictionary<string, CommandHandlerDelegate> _handlers = new Dictionary<string, CommandHandlerDelegate>();
        readonly LoadingContext _context;

        public HoboScript(LoadingContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Keywords are case-sensitive. Registering one twice throws.
        /// </summary>
        public void Register(string keyword, CommandHandlerDelegate handler)
        {
            _handlers.Add(keyword, handler);
        }

        /// <summary>
        /// Blocks until the file is read, then runs it on the calling thread.
        /// </summary>
        public void ExecuteFile(string filename)
        {
            var stream = _context.GetDataAsync(filename).GetAwaiter().GetResult();
            ExecuteScript(stream.ReadAllTextAndDispose(), filename);
        }

        public async Task ExecuteFileAsync(string filename)
        {
            var stream = await _context.GetDataAsync(filename).ConfigureAwait(false);
            ExecuteScript(stream.ReadAllTextAndDispose(), filename);
        }

        /// <summary>
        /// filename only names the script in error messages. A handler's exception is rethrown
        /// wrapped, with the file and line number.
        /// </summary>
        public void ExecuteScript(string text, string filename)
        {
            var lines = text.Split('\n');
            for (int i = 0; i < lines.Length; ++i)
            {
                // TrimEnd drops the '\r' of CRLF line endings.
                var args = lines[i].TrimEnd('\r').Split(_separators, StringSplitOptions.RemoveEmptyEntries);
                if (args.Length == 0 || args[0][0] == '#')
                    continue;

                CommandHandlerDelegate handler;
                if (!_handlers.TryGetValue(args[0], out handler))
                    continue;
                try
                {
                    handler(this, args);
                }
                catch (Exception e)
                {
                    throw new InvalidOperationException(string.Format("HoboLib.HoboScript: {0}({1}): {2}", filename, i + 1, e.Message), e);
                }
            }
        }
    }
}
