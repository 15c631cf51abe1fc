/*
 * Turns the player's command-line words into settings. Parse walks the array once, and each option
 * takes the next word through ValueAfter or NumberAfter, which advance the shared index. The one
 * word that is not an option becomes the demo path. Options may come before or after the demo, and
 * a repeated option keeps its last value. Every failure is an ArgumentException whose message
 * suits printing next to Usage.
 */
using System;
using System.IO;

namespace Syvidor.Daltavia.Stubble
{
    /// <summary>
    /// The player's command line. Paths are made absolute, since the player changes the current
    /// directory to the demo's folder.
    /// </summary>
    internal class DemoArguments
    {
        public const string Usage =
            "Usage: Stubble.exe DEMO [--video DIR] [--fps N] [--trace FILE.json] [--width W] [--height H] [--scripts DLL]";

        public string DemoPath { get; set; }
        public string VideoDirectory { get; set; }
        /// <summary>
        /// Video output is switched on only by giving --video; there is no separate flag.
        /// </summary>
        public bool RenderToVideo => VideoDirectory != null;
        public int EncoderFps { get; set; } = 60;
        public string TracePath { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        /// <summary>
        /// Defaults to the scripts assembly beside the player's own assembly, not to a file in the
        /// current directory.
        /// </summary>
        public string ScriptsPath { get; set; } =
            Path.Combine(Path.GetDirectoryName(typeof(DemoArguments).Assembly.Location), "Syvidor.Demo.dll");

        /// <exception cref="ArgumentException">The arguments do not fit the usage.</exception>
        public static DemoArguments Parse(string[] args)
        {
            var arguments = new DemoArguments();
            for (var i = 0; i < args.Length; ++i)
            {
                switch (args[i])
                {
                    case "--video": arguments.VideoDirectory = Path.GetFullPath(ValueAfter(args, ref i)); break;
                    case "--fps": arguments.EncoderFps = NumberAfter(args, ref i); break;
                    case "--trace": arguments.TracePath = Path.GetFullPath(ValueAfter(args, ref i)); break;
                    case "--width": arguments.Width = NumberAfter(args, ref i); break;
                    case "--height": arguments.Height = NumberAfter(args, ref i); break;
                    case "--scripts": arguments.ScriptsPath = Path.GetFullPath(ValueAfter(args, ref i)); break;
                    default:
                        // A second bare word, or an unknown word starting with "--", is rejected;
                        // for example "a.demo b.demo" fails on "b.demo".
                        if (args[i].StartsWith("--") || arguments.DemoPath != null)
                            throw new ArgumentException($"Unexpected argument '{args[i]}'.");
                        arguments.DemoPath = Path.GetFullPath(args[i]);
                        break;
                }
            }

            if (arguments.DemoPath == null)
                throw new ArgumentException("No demo given.");
            return arguments;
        }

        private static string ValueAfter(string[] args, ref int i)
        {
            // Advances i past the option so the caller's loop skips the value; when the option is
            // the last word, args[i - 1] is that option.
            if (++i >= args.Length)
                throw new ArgumentException($"{args[i - 1]} needs a value.");
            return args[i];
        }

        private static int NumberAfter(string[] args, ref int i)
        {
            var value = ValueAfter(args, ref i);
            // Zero, negatives and non-numbers are refused, so "--fps 0" and "--width 1.5" both
            // throw.
            if (!int.TryParse(value, out var number) || number <= 0)
                throw new ArgumentException($"{args[i - 1]} needs a positive whole number, not '{value}'.");
            return number;
        }
    }
}
