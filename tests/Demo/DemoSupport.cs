using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Syvidor.Daltavia.Stubble.Loading;

namespace Syvidor.Tests.Demo
{
    internal static class DemoSupport
    {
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
