using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.InteropTypes
{
    /// <summary>
    /// The authoring tool that can host the player; the tool hands it in.
    /// </summary>
    [ComVisible(false)]
    public interface IDaltavia
    {
        string project_directory { get; }
        void log(string line);
        void ensure_project_item_exists_for(string path);
        void ensure_custom_resource_exists_for(string resourcePath, string dataPath);
    }
}
