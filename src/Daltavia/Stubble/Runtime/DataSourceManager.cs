/*
 * Loads and saves named data objects stored as JSON under the project's _datasources folder.
 * Loading goes through the JSON resource loader and yields null when no loader is registered or
 * the result is not a TData. Saving needs the IDaltavia interface: it writes the file directly,
 * then asks the tool to register a project item and a matching .res resource.
 */
using System.IO;
using Newtonsoft.Json;
using Syvidor.Daltavia.Stubble.InteropTypes;

namespace Syvidor.Daltavia.Stubble.Runtime
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DataSourceManager
	{
		public DataSourceManager(ResourceLoaders resourceLoaders, IDaltavia daltavia)
		{
			_resourceLoaders = resourceLoaders;
			_daltavia = daltavia;
		}

		public TData GetNamedDataOrDefault<TData>(string name) where TData : class
		{
			// For example, the name "scores" maps to "_datasources/scores.json".
			var projectRelativePath = GetProjectRelativePathFromName(name);

			var jsonLoader = _resourceLoaders.GetLoaderOrDefault<JsonResourceLoader>();
			var data = jsonLoader?.GetObjectOrDefaultFrom(projectRelativePath) as TData;
			// A miss, or an object of another type, leads to one reload from disk before null is
			// returned.
			if ( data == null )
				data = jsonLoader?.ReloadObject(projectRelativePath) as TData;

			return data;
		}

		public void SaveData<TData>(TData data, string name)
		{
			// Without the tool interface there is no project directory to write into.
			if ( _daltavia == null )
				throw new System.ArgumentException($"Cannot save data object named '{name}': this functionality is only " +
													"available from within daltavia tool.");

			var projectRelativePath = GetProjectRelativePathFromName(name);
			var fullPath = Path.GetFullPath(Path.Combine(_daltavia.project_directory, projectRelativePath));
			var directory = Path.GetDirectoryName(fullPath);

			Directory.CreateDirectory(directory);
			// Type names are written into the JSON so the object can be read back as its runtime
			// type. That is also why data.GetType() is passed instead of TData.
			var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
			var json = JsonConvert.SerializeObject(data, data.GetType(), settings);
			File.WriteAllText(fullPath, json);

			_daltavia.ensure_project_item_exists_for(fullPath);
			// The .res file is placed in the same folder as the JSON file, named after the data
			// name.
			var resourcePath = Path.Combine(directory, name + ".res");
			_daltavia.ensure_custom_resource_exists_for(resourcePath, fullPath);
		}

		private static string GetProjectRelativePathFromName(string name) => $"_datasources/{name}.json";

		private readonly ResourceLoaders _resourceLoaders;
		private readonly IDaltavia _daltavia;
	}
}
