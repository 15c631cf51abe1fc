/*
 * ViewportSaver snapshots the viewport and the draw-framebuffer binding when it is constructed and
 * puts them back in Restore; offscreen passes wrap their work in it. AudioResourceLoader feeds a
 * single chosen stream to the AudioManager reached through the DemoPlayer singleton.
 * TextureResourceLoader decodes images into Texture2D objects keyed by file name. It defers each
 * GPU acquisition to the player's pre-frame action queue.
 */
using Syvidor.Daltavia.Stubble;
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Syvidor.Daltavia.Stubble.InteropTypes;
using Syvidor.Daltavia.Stubble.Loading;
using Syvidor.Daltavia.Stubble.Runtime;
using Syvidor.Demo.HoboLib.Math;
using Syvidor.Demo.HoboLib.Gpu;
using Syvidor.Demo.HoboLib.Loaders;
using System.Threading.Tasks;
using System.Linq;
using OpenGL;

namespace Syvidor.Demo.HoboLib
{
	public class ViewportSaver
	{
		/// <summary>
		/// x, y, width and height, in the order GetIntegerv fills them.
		/// </summary>
		int[] _vp = new int[4]; // xywh
		int[] _fb = new int[1];

		public ViewportSaver()
		{
			GL.GetIntegerv( GetIntegerMode.Viewport,              _vp );
			GL.GetIntegerv( GetIntegerMode.DrawFramebufferBinding, _fb );
		}

		public void Restore()
		{
			// The framebuffer is rebound before the viewport is reset.
			GL.BindFramebuffer( FramebufferTarget.DrawFramebuffer, (uint)_fb[0] );
			GL.Viewport( _vp[0], _vp[1], _vp[2], _vp[3] );
		}
	}

	public class AudioResourceLoader : ResourceLoaderBase, IDisposable
	{
		protected override string[] SupportedFileExtensions
		{
			get
			{
				return new[] { "mp3", "mp2", "mp1", "ogg", "wav", "aiff" };
			}
		}

		private AudioManager AudioMan { get { return DemoPlayer.Instance.PlatformUserData.AudioMan; } }
		private int AudioStreamIndex { get { return AudioMan.AudioStreamIndex; } }

		public AudioResourceLoader(ILog log) : base(log)
		{

		}

		/// <summary>
		/// Only one path is loaded, chosen by AudioStreamIndex; with an index of 1 and three paths,
		/// paths[1] loads, while an index of -1 or 3 throws.
		/// </summary>
		public override Task<ResourceLoaderResult> LoadFromManyAsync(string[] paths, LoadingContext context)
		{
			if (AudioStreamIndex >= 0 && AudioStreamIndex < paths.Length)
				return LoadAsync(paths[AudioStreamIndex], context);
			throw new ArgumentOutOfRangeException("paths");
		}

		public void Dispose()
		{
			AudioMan.UnloadStream();
		}

		protected override async Task<ResourceLoaderResult> LoadInternalAsync(string path, LoadingContext context)
		{
			// The whole file is read into memory before it is handed to the audio manager.
			var data = (await context.GetDataAsync(path)).ReadAllBytesAndDispose();
			var ok = AudioMan.LoadStream(data, path);
			var result = ok ? ResourceLoaderResult.FromSuccess(path) : ResourceLoaderResult.FromFailure(path);
			if (result.Success)
				Log.Message($"Loaded audio stream from {path}.");
			else
				Log.Error($"Failed to load audio stream from {path}.");
			return result;
		}

		/// <summary>
		/// The path is ignored: whichever stream is currently loaded gets unloaded, and the result
		/// is always true.
		/// </summary>
		protected override bool UnloadInternal(string path, string[] runtimeFileDependencyPaths)
		{
			Log.Message($"Unloading audio stream ...");
			AudioMan.UnloadStream();
			return true;
		}
	}

	public class TextureResourceLoader : ResourceLoaderBase, IDisposable
	{
		protected override string[] SupportedFileExtensions
		{
			get
			{
				// "hdr" is added to the image loader's own list of extensions.
				return ImageLoader.SupportedBitmapExtensions.Concat(new[] { "hdr" }).ToArray();
			}
		}

		/// <summary>
		/// Keys are bare file names compared case-insensitively, so "a/Tex.png" and "b/tex.PNG"
		/// count as the same texture.
		/// </summary>
		private readonly ConcurrentDictionary<string, Texture2D> _nameToTex = new ConcurrentDictionary<string, Texture2D>(StringComparer.OrdinalIgnoreCase);

		public TextureResourceLoader(ILog log) : base(log)
		{

		}

		/// <summary>
		/// Paths load concurrently; once all of them finish, the combined result carries an empty
		/// path and does not reflect the individual results.
		/// </summary>
		public async override Task<ResourceLoaderResult> LoadFromManyAsync(string[] paths, LoadingContext context)
		{
			await Task.WhenAll(paths.Select(p => LoadAsync(p, context)));
			return ResourceLoaderResult.FromSuccess(String.Empty);
		}

		/// <summary>
		/// Lookup is by file name only, and null comes back when nothing is stored.
		/// </summary>
		public Texture2D GetTextureOrDefaultFrom(string textureFileName)
		{
			Texture2D tex;
			if (!_nameToTex.TryGetValue(textureFileName, out tex))
				return null;
			return tex;
		}

		public void Dispose()
		{
			// The keys are snapshotted first, and each entry is disposed only after its own
			// TryRemove succeeds, so a texture is never disposed twice.
			foreach (var key in _nameToTex.Keys.ToArray())
			{
				Texture2D tex;
				if (_nameToTex.TryRemove(key, out tex))
					tex.Dispose();
			}
		}

		protected override async Task<ResourceLoaderResult> LoadInternalAsync(string path, LoadingContext context)
		{
			var name = Path.GetFileName(path);
			// Duplicates are rejected before decoding; if two concurrent loads both pass this
			// check, the TryAdd below picks one winner and the other reports AlreadyLoaded without
			// acquiring its texture.
			if (_nameToTex.ContainsKey(name))
			{
				Log.Error($"Unable to load a texture from '{path}': a texture with the same name is already loaded.");
				return ResourceLoaderResult.FromFailure(path);
			}

			Log.Message($"[hobo] Loading texture at {path} ...");

			var loader = new ImageLoader(context);

			var img = new Image();
			await loader.LoadAsync(path, img);

			var tex = new Texture2D(name, img);
			var added = _nameToTex.TryAdd(name, tex);
			if (added)
			{
				// The GPU upload is queued to run before a later frame instead of running inside
				// this asynchronous load.
				DemoPlayer.Instance.EnqueuePreFrameAction(tex.Acquire);
				return ResourceLoaderResult.FromSuccess(path);
			}
			return ResourceLoaderResult.FromAlreadyLoaded();
		}

		protected override bool UnloadInternal(string path, string[] runtimeFileDependencyPaths)
		{
			// Matching is by file name, the same key that loading uses.
			var name = Path.GetFileName(path);
			Texture2D tex;
			if (_nameToTex.TryRemove(name, out tex))
			{
				Log.Message($"[hobo] Unloading texture at {path}.");
				tex.Dispose();
				return true;
			}
			return false;
		}
	}
}
