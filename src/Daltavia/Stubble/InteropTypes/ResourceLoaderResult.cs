/*
 * Immutable outcome of a resource load, built only through three factory methods. A success
 * carries its path and any dependency files found, while a failure carries an optional error
 * message. An already-loaded result reports success but has no path and HasLoadedResource false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.InteropTypes
{
    [ComVisible(false)]
    public class ResourceLoaderResult
    {
        public string ResourcePath { get; }
        public bool Success { get; }
        public string ErrorMessage { get; }
        public string[] FoundFileDependencyPaths { get; }
        public bool HasLoadedResource { get; }

        private ResourceLoaderResult(string resourcePath, bool success, bool hasLoadedResource = false, IEnumerable<string> foundFileDependencyPaths = null, string errorMessage = null)
        {
            ResourcePath = resourcePath;
            Success = success;
            ErrorMessage = errorMessage;
            HasLoadedResource = hasLoadedResource;
            // Copies the dependencies into an array, or uses an empty array when none are given,
            // so the property is never null.
            FoundFileDependencyPaths = foundFileDependencyPaths?.ToArray() ?? new string[0];
        }

        public static ResourceLoaderResult FromSuccess(string resourcePath, IEnumerable<string> foundFileDependencyPaths = null) 
            => new ResourceLoaderResult(resourcePath, success: true, hasLoadedResource: true, foundFileDependencyPaths: foundFileDependencyPaths);
        public static ResourceLoaderResult FromFailure(string resourcePath, string errorMessage = null) 
            => new ResourceLoaderResult(resourcePath, success: false, hasLoadedResource: false, errorMessage: errorMessage);
        /// <summary>
        /// Reports success without a path, so callers must check HasLoadedResource rather than
        /// Success to know whether anything new was loaded.
        /// </summary>
        public static ResourceLoaderResult FromAlreadyLoaded() 
            => new ResourceLoaderResult(null, success: true);
    }
}
