/*
 * Loads MTL libraries through MtlLoader inside a temporary folder that also serves as the current
 * directory, and checks material values, map options and fallback textures. The fixture writes
 * placeholder PNGs for the maps and for the default textures, each test writes its scene.mtl into
 * maps/, and Dispose removes everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syvidor.Daltavia.Stubble;
using Syvidor.Demo.HoboLib;
using Syvidor.Demo.HoboLib.Loaders;
using Xunit;

namespace Syvidor.Tests.Demo
{
    public class MtlLoaderTests : IDisposable
    {
        private readonly TempFolder _folder = new TempFolder();
        private readonly CurrentDirectoryScope _scope;

        public MtlLoaderTests()
        {
            // The default textures are asked for relative to the current directory.
            foreach (var name in new[] { "white", "black", "up" })
                DemoSupport.WritePng(_folder[$"HoboLib/Textures/{name}.png"]);
            DemoSupport.WritePng(_folder["maps/wood.png"]);
            DemoSupport.WritePng(_folder["maps/bumps.png"]);
            _scope = new CurrentDirectoryScope(_folder.Path);
        }

        public void Dispose()
        {
            // The current directory is restored before the folder is deleted, so the folder is no
            // longer the current directory when it is removed.
            _scope.Dispose();
            _folder.Dispose();
        }

        private MtlLoader Load(string text)
        {
            // scene.mtl sits in maps/, so the map names it contains resolve against that folder.
            _folder.Write("maps/scene.mtl", System.Text.Encoding.UTF8.GetBytes(text));
            MtlLoader loader = null;
            DemoSupport.Load(context =>
            {
                loader = new MtlLoader(context, new TextureLoader());
                loader.Load(_folder["maps/scene.mtl"]);
            });
            return loader;
        }

        [Fact]
        public void StatementsSetTheLatestMaterial()
        {
            // Extra blanks in a newmtl name collapse to a single space, a single Kd value fills
            // all three components, and Pm keeps only its first value.
            var materials = Load(
                "newmtl red  metal\nKd 0.5\nKe 0.1 0.2 0.3\nPr 0.25\nPm 0.75 0.1 0.1\nKa 0.3\n" +
                "newmtl glass\nKd 0.1 0.2 0.3\n").Materials.ToArray();

            Assert.Equal(new[] { "red metal", "glass" }, materials.Select(m => m.Name));
            var red = materials[0];
            Assert.Equal(new[] { 0.5f, 0.5f, 0.5f }, new[] { red.Kd.X, red.Kd.Y, red.Kd.Z });
            Assert.Equal(new[] { 0.1f, 0.2f, 0.3f }, new[] { red.Ke.X, red.Ke.Y, red.Ke.Z });
            Assert.Equal(0.25f, red.Pr);
            Assert.Equal(0.75f, red.Pm);
            Assert.Equal(0.3f, red.Ka);
            Assert.Equal(0.1f, materials[1].Kd.X);
        }

        [Fact]
        public void MapOptionsComeBeforeANameResolvedInTheMtlFolder()
        {
            // -mm sets blackpoint and whitepoint, and -bm sets the scale, with unset values left
            // at 0, 1 and 1; the first name after the options is used and the trailing one is
            // ignored.
            var loader = Load("newmtl m\nmap_Kd -mm 0.2 0.8 wood.png ignored.png\nnorm -bm 2 bumps.png\nmap_Pr wood.png\n");
            var material = loader.Materials.Single();

            Assert.Equal((0.2f, 0.8f, 1f), (material.MapKd.Blackpoint, material.MapKd.Whitepoint, material.MapKd.Scale));
            Assert.Equal((0f, 1f, 2f), (material.Norm.Blackpoint, material.Norm.Whitepoint, material.Norm.Scale));
            Assert.Equal(_folder["maps/wood.png"], material.MapKd.Map.Name);
            Assert.Equal(_folder["maps/bumps.png"], material.Norm.Map.Name);
            // map_Pr names wood.png a second time, yet it is listed only once, in order of first
            // use.
            Assert.Equal(new[] { _folder["maps/wood.png"], _folder["maps/bumps.png"] }, loader.DependencyFilenames);
        }

        [Fact]
        public void MissingMapsGetTheDefaultTextures()
        {
            var materials = Load("newmtl given\nmap_Kd wood.png\nnewmtl bare\n").Materials.ToArray();

            Assert.Equal(_folder["maps/wood.png"], materials[0].MapKd.Map.Name);
            var bare = materials[1];
            // Defaults are kept as relative names, which is why the constructor writes them under
            // the current directory: white for Kd, Ka, Pr and Pm, black for Ke, up for Norm, and
            // none for D or Bump.
            Assert.All(new[] { bare.MapKd, bare.MapKa, bare.MapPr, bare.MapPm },
                sampler => Assert.Equal("HoboLib/Textures/white.png", sampler.Map.Name));
            Assert.Equal("HoboLib/Textures/black.png", bare.MapKe.Map.Name);
            Assert.Equal("HoboLib/Textures/up.png", bare.Norm.Map.Name);
            Assert.Null(bare.MapD);
            Assert.Null(bare.Bump);
        }

        [Fact]
        public void ATextureLoadedAtOnceIsReadyForALaterAsyncRequest()
        {
            var textures = new TextureLoader();
            var pending = new List<Task>();
            DemoSupport.Load(context =>
            {
                // The second request asks for async loading of a texture that was already loaded
                // synchronously, and it returns the same object.
                var loaded = textures.GetTexture("maps/wood.png", context, pending, false);
                Assert.Same(loaded, textures.GetTexture("maps/wood.png", context, pending, true));
            });

            // Exactly one task is left pending, and it has already completed.
            Assert.True(pending.Single().IsCompleted);
        }
    }
}
