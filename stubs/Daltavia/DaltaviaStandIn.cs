// Stand-in for Daltavia, the authoring tool that can host the player and hands it an IDaltavia. The tool
// is not rebuilt: this plain stand-in holds a project folder, logs each call it gets and records the
// project items and custom resources it is asked to ensure, so the tool-side calls can run.

using System.Collections.Generic;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;

namespace Syvidor.Daltavia.StandIn
{
    public class DaltaviaStandIn : IDaltavia
    {
        private readonly ILog _log;

        public string project_directory { get; }
        public List<string> ProjectItems { get; } = new List<string>();
        public List<(string resourcePath, string dataPath)> CustomResources { get; } = new List<(string, string)>();

        public DaltaviaStandIn(string projectDirectory, ILog log)
        {
            project_directory = projectDirectory;
            _log = log;
        }

        public void log(string line) => _log.Message("[daltavia] " + line);

        public void ensure_project_item_exists_for(string path)
        {
            _log.Message($"[daltavia] Project item for {path}");
            ProjectItems.Add(path);
        }

        public void ensure_custom_resource_exists_for(string resourcePath, string dataPath)
        {
            _log.Message($"[daltavia] Custom resource {resourcePath} for {dataPath}");
            CustomResources.Add((resourcePath, dataPath));
        }
    }
}
