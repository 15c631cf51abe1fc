/*
 * Shares Texture2D objects between loaders, keyed by a normalized path, so each image file is
 * loaded once while its texture lives. The first request creates the texture around an empty Image
 * and loads it, either blocking or as a task. Later requests get the same object, and async
 * callers also get the load task added to their list. Disposing a texture removes its entry, so
 * the next request loads it again, and the lock on _mapNameToTasks guards both dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Syvidor.Demo.HoboLib.Gpu;

namespace Syvidor.Demo.HoboLib.Loaders
{
    public class TextureLoader {

        Dictionary<string, Texture2D> _mapNameToTexture = new Dictionary<string, Texture2D>();
        Dictionary<string, Task> _mapNameToTasks = new Dictionary<string, Task>();

        private static string NormalizePath( string path) {
            // Relative paths are resolved against the current directory and made relative to it
            // again, so "./a/../b.png" and "b.png" share a key. A path that resolves outside the
            // current directory throws ArgumentException.
            if (Path.IsPathRooted( path))
                return path;
            var longpath = Path.GetFullPath( path);
            var currentDir = Environment.CurrentDirectory + Path.DirectorySeparatorChar.ToString();
            if (longpath.StartsWith( currentDir)) {
                return longpath.Substring( currentDir.Length);
            }
            throw new ArgumentException( string.Format( "Malformed path '{0}'.", path));
        }

        private void RemoveTexture( string name) {
            Logger.Log(string.Format("[hobo] {0}: removing texture {1}",GetType().FullName,name));
            lock (_mapNameToTasks) {
                _mapNameToTexture.Remove( name);
                _mapNameToTasks.Remove( name);
            }
        }

        public Texture2D GetTexture( string oname, Daltavia.Stubble.Loading.LoadingContext context, List<Task> pendingTasks, bool async) {
            var name = NormalizePath( oname);
            Texture2D texture;
            lock (_mapNameToTasks) {
                if (_mapNameToTexture.ContainsKey(name))
                    texture = _mapNameToTexture[name];
                else {
                    var img = new Image();
                    texture = new Texture2D( name, img);
                    texture.OnDispose = () => RemoveTexture( name);
                    var loader = new ImageLoader( context);
                    if (async) {
                        var task = loader.LoadAsync( name, img);
                        _mapNameToTasks.Add( name, task);
                    }
                    else {
                        loader.Load( name, img);
                        // Loaded already, so a later async request waits for nothing.
                        _mapNameToTasks.Add( name, Task.CompletedTask);
                    }
                    // Added once the load started without throwing, so a failed load is tried again.
                    _mapNameToTexture.Add( name, texture);
                }
                // Async callers get the stored task whether the texture is new or cached; sync
                // callers get no task.
                if (async) {
                    var task = _mapNameToTasks[name];
                    pendingTasks.Add( task);
                }
            }
            return texture;
        }
    }
}
