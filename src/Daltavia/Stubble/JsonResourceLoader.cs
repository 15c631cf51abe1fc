/*
 * Turns JSON files into objects cached by path, with the type name embedded in each file choosing
 * the concrete .NET type through a serialization binder. The binder uses the supplied
 * ITypeResolver, or a standalone binder when none is given. The base class drives
 * LoadInternalAsync and UnloadInternal, GetObjectOrDefaultFrom reads the cache, and ReloadObject
 * re-reads one file through DemoPlayer and replaces its entry.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;
using Syvidor.Daltavia.Stubble.Loading;
using Syvidor.Daltavia.Stubble.Runtime;

namespace Syvidor.Daltavia.Stubble
{
    internal class JsonResourceLoader : ResourceLoaderBase
    {
        protected override string[] SupportedFileExtensions => new[] { "json" };

        /// <summary>
        /// New settings are built on every access; TypeNameHandling.All makes the embedded type
        /// names decide what gets created.
        /// </summary>
        private JsonSerializerSettings SerializerSettings => new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
            SerializationBinder = _serializationBinder,
        };

        /// <summary>
        /// The comparer ignores case, so "Scene.json" and "scene.json" share a single entry.
        /// </summary>
        private readonly Dictionary<string, object> _pathToObject =
            new Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase);
        private readonly ISerializationBinder _serializationBinder;

        public JsonResourceLoader(ILog log, ITypeResolver typeResolver)
            : base(log)
        {
            if (typeResolver == null)
            {
                _serializationBinder = new StandaloneSerializationBinder();
            }
            else
            {
                _serializationBinder = new TypeResolvingSerializationBinder(typeResolver);
            }
        }

        public object GetObjectOrDefaultFrom(string path)
        {
            path = path.ToLowerInvariant();
            object result;
            // An unknown path returns null instead of throwing.
            return _pathToObject.TryGetValue(path, out result) ? result : null;
        }

        public object ReloadObject(string path)
        {
            var player = DemoPlayer.Instance;
            object result = null;
            // When the file does not exist, null is returned and any cached entry stays as it was.
            if (player.ExistsStream(path))
            {
                var stream = player.GetStream(path);
                result = DeserializeObjectFrom(stream);

                _pathToObject[path] = result;
            }

            return result;
        }

        protected override async Task<ResourceLoaderResult> LoadInternalAsync(string path, LoadingContext context)
        {
            try
            {
                var stream = await context.GetDataAsync(path);

                var result = DeserializeObjectFrom(stream);
                _pathToObject[path] = result;

                return ResourceLoaderResult.FromSuccess(path);
            }
            catch (JsonSerializationException e)
            {
                // Only JsonSerializationException becomes a failure result; every other exception
                // type propagates to the caller.
                return ResourceLoaderResult.FromFailure(path, e.Message);
            }
        }

        protected override bool UnloadInternal(string path, string[] runtimeFileDependencyPaths)
        {
            // Returns false when the path was never loaded.
            return _pathToObject.Remove(path);
        }

        private object DeserializeObjectFrom(Stream stream)
        {
            // Disposing the reader also disposes the stream it wraps, so callers must not reuse
            // the stream afterwards.
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject(reader.ReadToEnd(), SerializerSettings);
            }
        }
    }
}
