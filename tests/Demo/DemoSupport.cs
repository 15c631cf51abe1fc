using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using Syvidor.Daltavia.Stubble.Loading;

namespace Syvidor.Tests.Demo
{
    internal static class DemoSupport
    {
        /// <summary>
        /// A flat (not run-length encoded) Radiance .hdr file of RGBE pixels, top row first.
        /// </summary>
        public static byte[] Hdr(int width, int height, IEnumerable<byte> pixels) =>
            Encoding.ASCII.GetBytes($"#?RADIANCE\n# made by a test\nFORMAT=32-bit_rle_rgbe\n\n-Y {height} +X {width}\n")
                .Concat(pixels).ToArray();

        /// <summary>
        /// Runs the load inside a loading task, as the HoboLib loaders expect, and rethrows what it threw.
        /// </summary>
        public static void Load(Action<LoadingContext> load)
        {
            Exception error = null;
            using (var manager = new LoadingManager(new LocalFileSystem(Path.GetTempPath()), new ListLog(), action => { action(); return Task.CompletedTask; }))
            {
                manager.AddLoadingTask(context =>
                {
                    try { load(context); }
                    catch (Exception e) { error = e; }
                    return Task.CompletedTask;
                });
                manager.StartAsync().Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// A private field of the object, or of its base classes.
        /// </summary>
        public static T Field<T>(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static void WritePng(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var bitmap = new Bitmap(1, 1))
                bitmap.Save(path, ImageFormat.Png);
        }
    }
}
