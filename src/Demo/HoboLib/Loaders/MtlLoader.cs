/*
 * Parses a material script through HoboScript, where each registered keyword calls a handler that
 * builds or edits Material objects. newmtl appends a material and makes it current, and the other
 * handlers write colors, scalars or texture samplers into that current material, so they need a
 * newmtl before them. Texture paths go through GetTexture, which records each distinct name as a
 * dependency and, in async mode, collects load tasks. After the script runs, every material's
 * unset maps get the white, up and black defaults.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Syvidor.Demo.HoboLib.Gpu;
using Syvidor.Demo.HoboLib.Math;

namespace Syvidor.Demo.HoboLib.Loaders
{
    public class MtlLoader {

        public IEnumerable<Material> Materials => _materials;

        public IEnumerable<string> DependencyFilenames => _dependencyFilenames;

        private List<Material> _materials = new List<Material>();
        private Material _currentmat;
        private HashSet<string> _texNames = new HashSet<string>();
        private List<string> _dependencyFilenames = new List<string>();
        private List<Task> _pendingTasks = new List<Task>();
        private string _folder;
        private readonly HoboScript _hobo;
        private Texture2D _whitetex, _blacktex, _uptex;
        private readonly Daltavia.Stubble.Loading.LoadingContext _context;
        private TextureLoader _texLoader;

        private bool _async;

        public MtlLoader( Daltavia.Stubble.Loading.LoadingContext context, TextureLoader texLoader ) {
            _texLoader = texLoader;
            _context = context;
            _hobo = new HoboScript( _context );
            _hobo.Register( "newmtl", ScriptNewMtl );
            _hobo.Register( "Ka", ScriptKa );
            _hobo.Register( "map_Ka", ScriptMapKa );
            _hobo.Register( "Kd", ScriptKd );
            _hobo.Register( "map_Kd", ScriptMapKd );
            _hobo.Register( "Ke", ScriptKe );
            _hobo.Register( "map_Ke", ScriptMapKe );
            _hobo.Register( "Pr", ScriptPr );
            _hobo.Register( "map_Pr", ScriptMapPr );
            _hobo.Register( "Pm", ScriptPm );
            _hobo.Register( "map_Pm", ScriptMapPm );
            _hobo.Register( "map_d", ScriptMapD );
            _hobo.Register( "bump", ScriptBump );
            _hobo.Register( "norm", ScriptNorm );
        }

        private Texture2D GetTexture( string name ) {
            // HashSet.Add returns false for a name already seen, so each texture is listed once,
            // while the texture itself is requested from the shared TextureLoader on every call.
            if (_texNames.Add( name))
                _dependencyFilenames.Add( name);
            return _texLoader.GetTexture( name, _context, _pendingTasks, _async );
        }

        public Tuple<Task, Task> LoadAsync( string filename ) {
            // Set before PrepareLoad so the default textures are requested in the same mode as the
            // script's textures.
            _async = true;
            PrepareLoad( filename );
            var task = _hobo.ExecuteFileAsync( filename );
            // Runs once the script task ends, applies the defaults and then blocks on every
            // texture task collected meanwhile. A failed texture load faults finish through
            // Task.WaitAll.
            var finish = task.ContinueWith( ( Task task2 ) => {
                SetDefaultTexturesInMaterials();
                Task.WaitAll( _pendingTasks.ToArray() );
                _pendingTasks.Clear();
            });
            return new Tuple<Task, Task>( task, finish );
        }

        public void Load( string filename ) {
            _async = false;
            PrepareLoad( filename );
            _hobo.ExecuteFile( filename );
            // In sync mode GetTexture adds no tasks to _pendingTasks, so nothing is waited on
            // here.
            SetDefaultTexturesInMaterials();
        }

        /// <summary>
        /// The three default textures are requested before the lists are cleared, so they never
        /// appear in DependencyFilenames, and after the pending tasks are cleared, so the finish
        /// task waits for them.
        /// </summary>
        private void PrepareLoad( string filename ) {
            // The folder keeps its trailing slash: "scenes/a/b.mtl" gives "scenes/a/". A name
            // without '/' gives null, so texture paths stay as written.
            int i = filename.LastIndexOf('/');
            if (i >= 0)
                _folder = filename.Substring( 0, i) + "/";
            else
                _folder = null;

            _pendingTasks.Clear();
            _whitetex = GetTexture( "HoboLib/Textures/white.png");
            _blacktex = GetTexture( "HoboLib/Textures/black.png");
            _uptex = GetTexture( "HoboLib/Textures/up.png");
            _materials.Clear();
            _texNames.Clear();
            _dependencyFilenames.Clear();
        }

        private void SetDefaultTexturesInMaterials() {
            foreach (var mat in _materials) {
                mat.SetDefaultTextures( _whitetex, _uptex, _blacktex);
            }
        }

        private string ScriptNewMtl(HoboScript hobo, string[] args) {
            // Tokens after the keyword are joined with single spaces, so a name split into several
            // tokens becomes one material name.
            var name = args[1];
            for (int i = 2; i < args.Length; ++i)
                name += " " + args[i];
            _currentmat = new Material( name);
            _materials.Add( _currentmat);
            return null;
        }

        private Vec3 MakeVec3( string[] args) {
            // Three or more values give a full color. A single value is copied to all three, so
            // "Kd 0.5" gives (0.5, 0.5, 0.5); two values use only the first.
            if (args.Length >= 4)
                return new Vec3( StringHelper.ParseFloat( args[1]),
                                 StringHelper.ParseFloat( args[2]),
                                 StringHelper.ParseFloat( args[3]));

            var val = StringHelper.ParseFloat( args[1]);
            return new Vec3( val, val, val);
        }

        private Sampler MakeSampler( string[] args) {
            int i = 1;
            // Used only if the loop consumes every token as an option.
            var location = args[args.Length-1];
            var rmin = 0.0f;
            var rmax = 1.0f;
            var bump = 1.0f;

            // Options come before the file name: "-mm 0.1 0.9 wood.png" sets Blackpoint 0.1 and
            // Whitepoint 0.9, and "-bm 2" sets Scale 2. The first other token becomes the
            // location, and any tokens after it are ignored.
            while (i < args.Length) {
                if (args[i] == "-mm") {
                    rmin = StringHelper.ParseFloat( args[i+1]);
                    rmax = StringHelper.ParseFloat( args[i+2]);
                    i += 3;
                }
                else if (args[i] == "-bm") {
                    bump = StringHelper.ParseFloat( args[i+1]);
                    i += 2;
                }
                else {
                    location = args[i];
                    break;
                }
            }

            // The path is made relative to the script's folder, and the result also names the
            // sampler.
            if (_folder != null)
                location = _folder + location;
            var texture = GetTexture( location);
            var sampler = new Sampler( location + " sampler") {
                Map = texture,
                Blackpoint = rmin,
                Whitepoint = rmax,
                Scale = bump
            };
            return sampler;
        }

        private string ScriptKa(HoboScript hobo, string[] args) {
            // Ka, Pm and Pr keep only the first component, so "Pr 0.3" and "Pr 0.3 0.4 0.5" both
            // set 0.3.
            _currentmat.Ka = MakeVec3( args).X;
            return null;
        }

        private string ScriptMapKa(HoboScript hobo, string[] args) {
            _currentmat.MapKa = MakeSampler( args);
            return null;
        }

        private string ScriptKd(HoboScript hobo, string[] args) {
            _currentmat.Kd = MakeVec3( args);
            return null;
        }

        private string ScriptMapKd(HoboScript hobo, string[] args) {
            _currentmat.MapKd = MakeSampler( args);
            return null;
        }

        private string ScriptKe(HoboScript hobo, string[] args) {
            _currentmat.Ke = MakeVec3( args);
            return null;
        }

        private string ScriptMapKe(HoboScript hobo, string[] args) {
            _currentmat.MapKe = MakeSampler( args);
            return null;
        }

        private string ScriptKs(HoboScript hobo, string[] args ) {
            // ignore
            return null;
        }

        private string ScriptMapKs(HoboScript hobo, string[] args ) {
            // ignore
            return null;
        }

        private string ScriptPm(HoboScript hobo, string[] args) {
            _currentmat.Pm = MakeVec3( args).X;
            return null;
        }

        private string ScriptMapPm(HoboScript hobo, string[] args) {
            _currentmat.MapPm = MakeSampler( args);
            return null;
        }

        private string ScriptPr(HoboScript hobo, string[] args) {
            _currentmat.Pr = MakeVec3( args).X;
            return null;
        }

        private string ScriptMapPr(HoboScript hobo, string[] args) {
            _currentmat.MapPr = MakeSampler( args);
            return null;
        }

        private string ScriptMapD(HoboScript hobo, string[] args) {
            _currentmat.MapD = MakeSampler( args);
            return null;
        }

        private string ScriptBump(HoboScript hobo, string[] args) {
            _currentmat.Bump = MakeSampler( args);
            return null;
        }

        private string ScriptNorm(HoboScript hobo, string[] args) {
            _currentmat.Norm = MakeSampler( args);
            return null;
        }
    }
}
