/*
 * Reads export options by calling the get_export_settings function in the script's global stubble
 * table and copying three fields from the table it returns. A missing table, function, result or
 * field falls back to false or 0, so GetInstanceFrom never returns null.
 */
using MoonSharp.Interpreter;
using Syvidor.Daltavia.Stubble.Scripting;

namespace Syvidor.Daltavia.Stubble
{
    internal class ExportSettings
    {
        public bool UseLoadingManager { get; }
        public int NumResources { get; }
        public int NumResourceFiles { get; }

        private ExportSettings(bool useLoadingManager, int numResources, int numResourceFiles)
        {
            UseLoadingManager = useLoadingManager;
            NumResources = numResources;
            NumResourceFiles = numResourceFiles;
        }

        private ExportSettings()
        {
        }

        public static ExportSettings GetInstanceFrom(ScriptManager scriptMan)
        {
            var table = scriptMan.GetGlobalTable("stubble");
            var func = table?.Get("get_export_settings");
            if (func?.Function != null)
                return GetFrom(func.Function.Call()?.Table);

            // Scripts without the function get all defaults from the parameterless constructor.
            return new ExportSettings();
        }

        private static ExportSettings GetFrom(Table table)
        {
            var useLoadingManager = table?.Get("use_loading_manager")?.Boolean ?? false;
            // Script numbers arrive as doubles and the int cast truncates them, so 3.7 becomes 3.
            var numResources = (int?)table?.Get("num_resources")?.Number ?? 0;
            var numResourceFiles = (int?)table?.Get("num_resource_files")?.Number ?? 0;

            return new ExportSettings(useLoadingManager, numResources, numResourceFiles);
        }
    }
}
