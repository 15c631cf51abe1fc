/*
 * Builds a Scene from a line-based script: a handler is registered per command word on a
 * HoboScript, and each handler reads its arguments from index 1 of the args array. The handlers
 * share cursor state. "o" names the next object, and an object command makes the current object
 * that id, parentid, take and transform commands then change. "take" opens the take data that
 * "track" attaches to, and "track" opens the track that "key" appends to, so commands must come in
 * that order. Material libraries and meshes load inline under Load and as tracked tasks under
 * LoadAsync, and every file touched is gathered in DependencyFilenames.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;
using System.Collections.Concurrent;

using Syvidor.Demo.HoboLib.Math;
using Syvidor.Demo.HoboLib.Objects;
using Syvidor.Demo.HoboLib.Gpu;
using Syvidor.Demo.HoboLib.Anim;

using Syvidor.Daltavia.Stubble.Loading;

namespace Syvidor.Demo.HoboLib.Loaders
{
    /// <summary>
    /// One instance serves one load at a time: PrepareLoad resets the scene, dependency list and
    /// pending task lists at the start of each Load or LoadAsync, so Scene and DependencyFilenames
    /// describe the latest load.
    /// </summary>
    public class HoboLoader
    {
        /// <summary>
        /// The handlers are registered once here and reused by every later load through the same
        /// HoboScript instance.
        /// </summary>
        public HoboLoader(LoadingContext context, TextureLoader loader)
        {
            _texLoader = loader;
            _context = context;
            _hobo = new HoboScript(_context);
			
            // add file commands
            _hobo.Register("mtllib",   ScriptMtlLib);
			
            // animation commands
            _hobo.Register("newtake",  ScriptNewTake);
            // "o" only records a name; no object exists until a following object command consumes
            // it.
            _hobo.Register("o",        ScriptO);
            _hobo.Register("id",       ScriptID);
            _hobo.Register("parentid", ScriptParentID);
            _hobo.Register("take",     ScriptTake);
            _hobo.Register("scale",    ScriptScale);
            _hobo.Register("rotation", ScriptRotation);
            _hobo.Register("position", ScriptPosition);
            _hobo.Register("track",    ScriptTrack);
            _hobo.Register("key",      ScriptKey);

            // object commands
            _hobo.Register("null",     ScriptNull);
            _hobo.Register("stage",    ScriptStage);
            _hobo.Register("sky",      ScriptSky);
            _hobo.Register("camera",   ScriptCamera);
            _hobo.Register("light",    ScriptLight);
            _hobo.Register("joint",    ScriptJoint);
            _hobo.Register("skin",     ScriptSkin);
            _hobo.Register("instance", ScriptInstance);
            _hobo.Register("polygon",  ScriptPolygon);

        }

        private HoboScript                  _hobo;

        private Scene                       _scene;
        public IEnumerable<String>          DependencyFilenames { get { return _dependencyFilenames; } }
        public Scene                        Scene { get { return _scene; } }

        /// <summary>
        /// Not cleared after use, so two object commands with no "o" between them get the same
        /// name.
        /// </summary>
        private String                      _currentobjname;
        /// <summary>
        /// Set by every object command; id, parentid, take, scale, rotation and position
        /// dereference it, so they throw a NullReferenceException if no object command has run yet.
        /// </summary>
        private NullObject                  _currentobj;

        private Take                        _currenttake;
        private TakeData                    _currenttakedata;
        private Track                       _currenttrack;

        /// <summary>
        /// Directory prefix of the script path with a trailing slash, or null when the path has no
        /// '/'; mtllib and polygon file names are resolved against it.
        /// </summary>
        private String                      _folder;


        private Dictionary<string, Shader>  _renderShaders;
        private Dictionary<string, Shader>  _iblShaders;
        private readonly LoadingContext     _context;
        /// <summary>
        /// A concurrent bag because CollectMaterials adds to it from task continuations while
        /// script handlers add from the script thread.
        /// </summary>
        private ConcurrentBag<string>       _dependencyFilenames;

        private readonly TextureLoader      _texLoader;

        /// <summary>
        /// Read by mtllib and polygon to choose between queuing tasks and loading inline.
        /// </summary>
        private bool                        _async;
		
        /// <summary>
        /// Material load tasks and mesh load tasks, awaited only when LoadAsync finishes.
        /// </summary>
        private List<Task>                  _pendingTasks = new List<Task>();
        /// <summary>
        /// Continuations that copy parsed materials into the scene, awaited before sky and polygon
        /// look up a material and before LoadAsync completes.
        /// </summary>
        private List<Task>                  _pendingMaterialTasks = new List<Task>();

        public Task LoadAsync(String filename)
        {
            // Must be set before the script starts, since handlers check it while the script runs.
            _async = true;

            PrepareLoad(filename);

            // The continuation runs however the script task ended and rethrows its fault last.
            // Material collection is awaited first, then the remaining tasks queued by mtllib and
            // polygon commands.
            var loadTask = _hobo.ExecuteFileAsync(filename).ContinueWith(scriptTask =>
                {
                    // Materials must be collected before the other tasks are awaited and before
                    // the script's own outcome is observed; if a pending task faults, WaitAll
                    // throws an AggregateException first.
                    WaitForMaterialsToLoad();
                    System.Threading.Tasks.Task.WaitAll(_pendingTasks.ToArray());
                    _pendingTasks.Clear();
                    scriptTask.GetAwaiter().GetResult();
                });

            return loadTask;
        }

        /// <summary>
        /// Blocking variant: every material and mesh is fully loaded by the time its handler
        /// returns.
        /// </summary>
        public void Load(String filename)
        {
            _async = false;

            PrepareLoad(filename);

            _hobo.ExecuteFile(filename);
        }

        /// <summary>
        /// Runs synchronously on every load and appends the shader loader's dependency files to the
        /// current dependency bag.
        /// </summary>
        private void LoadRenderShaders()
        {
            ShdLoader shdloader = new ShdLoader(_context);
            shdloader.Load("HoboLib/Shaders/render.shd");

            _renderShaders = shdloader.Programs;

            foreach (var filename in shdloader.DependencyFilenames)
                _dependencyFilenames.Add(filename);
        }

        private void LoadIBLShaders()
        {
            ShdLoader shdloader = new ShdLoader(_context);
            shdloader.Load("HoboLib/Shaders/ibl_preprocess.shd");

            _iblShaders = shdloader.Programs;

            foreach (var filename in shdloader.DependencyFilenames)
                _dependencyFilenames.Add(filename);
        }

        /// <summary>
        /// The order matters: the bag and task lists are reset before anything is added, and both
        /// shader sets are loaded before the Scene is built, because the Scene constructor takes
        /// their program dictionaries.
        /// </summary>
        private void PrepareLoad(String filename)
        {
            _dependencyFilenames = new ConcurrentBag<string>();
            _pendingMaterialTasks.Clear();
            _pendingTasks.Clear();

            // These built-in textures are only listed as dependencies here; nothing in this method
            // loads them.
            _dependencyFilenames.Add("HoboLib/Textures/white.png");
            _dependencyFilenames.Add("HoboLib/Textures/black.png");
            _dependencyFilenames.Add("HoboLib/Textures/up.png");

            LoadRenderShaders();
            LoadIBLShaders();

            _dependencyFilenames.Add(filename);

            _scene = new Scene(filename, _renderShaders, _iblShaders);

            // For example, "scenes/demo.hobo" gives folder "scenes/", while "demo.hobo" gives a
            // null folder, so relative names are used as written.
            int folderindex = filename.LastIndexOf('/');
            if (folderindex >= 0)
                _folder = filename.Substring(0, folderindex) + "/";
            else
                _folder = null;
        }

        /// <summary>
        /// Blocks the calling thread until every queued material collection has finished, then
        /// empties the list so later calls return at once.
        /// </summary>
        private void WaitForMaterialsToLoad()
        {
            if (_pendingMaterialTasks.Count > 0)
            {
                System.Threading.Tasks.Task.WaitAll(_pendingMaterialTasks.ToArray());
                _pendingMaterialTasks.Clear();
            }
        }

        /// <summary>
        /// Runs after the material file is parsed; in async mode this happens on a continuation
        /// thread, concurrently with later script commands.
        /// </summary>
        private void CollectMaterials(MtlLoader mtlLoader)
        {
            foreach (var mtl in mtlLoader.Materials)
                _scene.AddMaterial(mtl);

            foreach (var filename in mtlLoader.DependencyFilenames)
                _dependencyFilenames.Add(filename);
        }

        /// <summary>
        /// The file name in args[1] is resolved against the script folder, so "mtllib mats.mtl" in
        /// "scenes/demo.hobo" loads "scenes/mats.mtl".
        /// </summary>
        private string ScriptMtlLib(HoboScript hobo, string[] args)
        {
            // material library
            var mtlLoader = new MtlLoader(_context, _texLoader);
            var filename = (_folder??String.Empty) + args[1];
            _dependencyFilenames.Add(filename);

            if (_async)
            {
                var source = mtlLoader.LoadAsync(filename);

                // The continuation runs whatever state the parse task ends in, and only its
                // collect step is awaited before material lookups; Item2 is awaited only at the
                // end of LoadAsync.
                var collectTask = source.Item1.ContinueWith(parseTask => CollectMaterials(mtlLoader));

                _pendingMaterialTasks.Add(collectTask);
                _pendingTasks.Add(source.Item2);
            }
            else
            {
                mtlLoader.Load(filename);
                CollectMaterials(mtlLoader);
            }

            return null;
        }

        // SCRIPT COMMANDS
        private string ScriptNewTake(HoboScript hobo, string[] args)
        {
            int id                    = StringHelper.ParseInt  (args[1]);
            String name = args[2];
            for (var i=3;i<args.Length;++i)
                name = name + " " + args[i];

            var take = new Take(name, id);
            // Take 0 starts at weight 1, and any other take starts at 0.
            take.Weight = id == 0 ? 1 : 0;
            _scene.AddTake(take);
            return null;
        }
        private string ScriptO(HoboScript hobo, string[] args)
        {
            String name = args[1];
            // The remaining words are joined with single spaces, the same way as take names.
            for (var i=2;i<args.Length;++i)
                name = name + " " + args[i];
            _currentobjname = name;
            return null;
        }
        private string ScriptID(HoboScript hobo, string[] args)
        {
            _currentobj.Id = StringHelper.ParseInt(args[1]);
            return null;
        }
        private string ScriptParentID(HoboScript hobo, string[] args)
        {
            _currentobj.ParentId = StringHelper.ParseInt(args[1]);
            return null;
        }
        private Vec3 MakeVec3(String x, String y, String z)
        {
            return new Vec3(StringHelper.ParseFloat(x), StringHelper.ParseFloat(y), StringHelper.ParseFloat(z));    
        }
        /// <summary>
        /// Binds the current object to an existing take through a fresh TakeData; the take must
        /// already have been created by newtake with that id, and later track commands go into this
        /// TakeData.
        /// </summary>
        private string ScriptTake(HoboScript hobo, string[] args)
        {
            int id = StringHelper.ParseInt(args[1]);
            _currenttake = _scene.GetTake(id);
            _currenttakedata = new TakeData(_currentobj);
            _currenttake.AddTakeData(_currenttakedata);
            return null;
        }
        private string ScriptScale(HoboScript hobo, string[] args)
        {
            _currentobj.Scale = MakeVec3(args[1], args[2], args[3]);
            return null;
        }
        private string ScriptRotation(HoboScript hobo, string[] args)
        {
            _currentobj.Rotation = MakeVec3(args[1], args[2], args[3]);
            return null;
        }
        private string ScriptPosition(HoboScript hobo, string[] args)
        {
            _currentobj.Position = MakeVec3(args[1], args[2], args[3]);
            return null;
        }
        /// <summary>
        /// Maps a parameter name to its target, and any unrecognised name gets
        /// ObjectParameters.None; the track is attached at once, so keys added afterwards still
        /// land in it.
        /// </summary>
        private string ScriptTrack(HoboScript hobo, string[] args)
        {
            _currenttrack = new Track();
            String trackname = args[1];
            if      (trackname == "position.x") _currenttrack.Target = ObjectParameters.PositionX;
            else if (trackname == "position.y") _currenttrack.Target = ObjectParameters.PositionY;
            else if (trackname == "position.z") _currenttrack.Target = ObjectParameters.PositionZ;
            else if (trackname == "rotation.x") _currenttrack.Target = ObjectParameters.RotationX;
            else if (trackname == "rotation.y") _currenttrack.Target = ObjectParameters.RotationY;
            else if (trackname == "rotation.z") _currenttrack.Target = ObjectParameters.RotationZ;
            else if (trackname == "scale.x"   ) _currenttrack.Target = ObjectParameters.ScaleX;
            else if (trackname == "scale.y"   ) _currenttrack.Target = ObjectParameters.ScaleY;
            else if (trackname == "scale.z"   ) _currenttrack.Target = ObjectParameters.ScaleZ;
            else if (trackname == "scale.z"   ) _currenttrack.Target = ObjectParameters.ScaleZ;
            else if (trackname == "visible"   ) _currenttrack.Target = ObjectParameters.Visibility;
            else if (trackname == "camera"    ) _currenttrack.Target = ObjectParameters.Camera;
            else                                _currenttrack.Target = ObjectParameters.None;
            _currenttakedata.AddTrack(_currenttrack);
            return null;
        }
        /// <summary>
        /// "key none &lt;time&gt; &lt;value&gt;" makes a step key without tangents. Every other
        /// type reads time, left time, right time, value, left value and right value from args[2]
        /// to args[7], for example "key linear 1 0.5 0.5 3 0 0". An unknown type still reads all
        /// six numbers but falls back to Step.
        /// </summary>
        private string ScriptKey(HoboScript hobo, string[] args)
        {
            Key key = new Key();
            String keytype = args[1];
            if (keytype == "none")
            {
                key.Interpolation = Interpolation.Step;
                key.Time  = StringHelper.ParseFloat(args[2]);
                key.Value = StringHelper.ParseFloat(args[3]);
            }
            else
            {
                if      (keytype == "linear") key.Interpolation = Interpolation.Linear;
                else if (keytype == "spline") key.Interpolation = Interpolation.Spline;
                else                          key.Interpolation = Interpolation.Step;

                key.Time  = StringHelper.ParseFloat(args[2]);

                key.TimeLeft  = StringHelper.ParseFloat(args[3]);
                key.TimeRight = StringHelper.ParseFloat(args[4]);

                key.Value  = StringHelper.ParseFloat(args[5]);

                key.ValueLeft  = StringHelper.ParseFloat(args[6]);
                key.ValueRight = StringHelper.ParseFloat(args[7]);
            }

            _currenttrack.Add(key);
            return null;
        }  
        /// <summary>
        /// Creates a plain transform node and makes it the current object.
        /// </summary>
        private string ScriptNull(HoboScript hobo, string[] args)
        {
            _currentobj = new NullObject(_currentobjname);
            _scene.AddObject(_currentobj);
            return null;
        }
        private string ScriptStage(HoboScript hobo, string[] args)
        {
            _currentobj = new StageObject(_currentobjname);
            _scene.AddObject(_currentobj);
            return null;
        }
        /// <summary>
        /// Waits for pending materials so the lookup sees materials from earlier mtllib commands;
        /// "sky usemtl &lt;name&gt;" picks a named material, and anything else picks "default".
        /// </summary>
        private string ScriptSky(HoboScript hobo, string[] args)
        {
            WaitForMaterialsToLoad();

            var skyobj = new SkyObject(_currentobjname);
            if (args[1] == "usemtl")
                skyobj.Material = _scene.GetMaterial(args[2]);
            else
                skyobj.Material = _scene.GetMaterial("default");

            _currentobj = skyobj;
            _scene.AddObject(_currentobj);
            return null;
        }
        /// <summary>
        /// "camera perspective &lt;focal&gt; &lt;sensor&gt; [znear zfar]" sets the near and far
        /// planes only when both are present. "parallel" sets only the projection, and any other
        /// kind keeps the Camera's defaults.
        /// </summary>
        private string ScriptCamera(HoboScript hobo, string[] args)
        {
            var camobj = new Camera(_currentobjname);
            if (args[1] == "perspective")
            {
                camobj.Projection  = ProjectionType.Perspective;
                camobj.FocalLength = StringHelper.ParseFloat(args[2]);
                camobj.SensorSize  = StringHelper.ParseFloat(args[3]);
                if (args.Length >= 6)
                {
                    camobj.ZNear       = StringHelper.ParseFloat(args[4]);
                    camobj.ZFar        = StringHelper.ParseFloat(args[5]);
                }
            }
            else if (args[1] == "parallel")
			{
                camobj.Projection  = ProjectionType.Parallel;
			}
			
            _currentobj = camobj;
            _scene.AddObject(_currentobj);
            return null;
        }
        /// <summary>
        /// Omni options are keyword groups in any order, with i advanced past the values each
        /// keyword consumes and unknown words skipped one at a time. Spot and other light types
        /// ignore any further arguments.
        /// </summary>
        private string ScriptLight(HoboScript hobo, string[] args)
        {
            var lightobj = new Light(_currentobjname);
            if (args[1] == "omni")
            {
                lightobj.LightType = LightType.Omni;

                for (int i=2;i<args.Length;++i)
                {
                    if (args[i] == "color")
                    {
                        lightobj.Color = MakeVec3(args[i+1], args[i+2], args[i+3]);
                        i+=3;
                    }
                    else if (args[i] == "brightness")
                    {
                        lightobj.Brightness = StringHelper.ParseFloat(args[i+1]);
                        i++;
                    }
                    else if (args[i] == "shadow")
                    {
                        // "shadow soft <resolution>" enables shadows, while "shadow" followed by
                        // any other word disables them and consumes only that word.
                        if (args[i+1] == "soft")
                        {
                            lightobj.CastShadow = true;
                            lightobj.ShadowMapResolution = StringHelper.ParseInt(args[i+2]);
                            i+=2;
                        }
                        else
                        {
                            lightobj.CastShadow = false;
                            i++;
                        }
                    }
                    else if (args[i] == "bias")
                    {
                        lightobj.AbsoluteShadowBias = StringHelper.ParseFloat(args[i+1]);
                        lightobj.RelativeShadowBias = StringHelper.ParseFloat(args[i+2]);
                        i+=2;
                    }
                    else if (args[i] == "falloff")
                    {
                        // Falloff is a weight vector: step (1,0,0), linear (0,1,0), inversesquare
                        // (0,0,1), inversesquare_clamped (0.1,0,1). An unknown mode uses radius
                        // 10000 with the step vector and consumes only the mode word.
                        if (args[i+1] == "step")
                        {
                            lightobj.Radius = StringHelper.ParseFloat(args[i+2]);
                            lightobj.Falloff = new Vec3(1,0,0);
                            i+=2;
                        }
                        else if (args[i+1] == "linear")
                        {                             
                            lightobj.Radius = StringHelper.ParseFloat(args[i+2]);
                            lightobj.Falloff = new Vec3(0,1,0);
                            i+=2;
                        }
                        else if (args[i+1] == "inversesquare")
                        {
                            lightobj.Radius = StringHelper.ParseFloat(args[i+2]);
                            lightobj.Falloff = new Vec3(0,0,1);
                            i+=2;
                        }
                        else if (args[i+1] == "inversesquare_clamped")
                        {
                            lightobj.Radius = StringHelper.ParseFloat(args[i+2]);
                            lightobj.Falloff = new Vec3(0.1f,0,1);
                            i+=2;
                        }
                        else
                        {
                            lightobj.Radius = 10000;
                            lightobj.Falloff = new Vec3(1,0,0);
                            i++;
                        }
                    }
                }
            }
            else if (args[1] == "spot")
                lightobj.LightType = LightType.Spot;
            else 
                lightobj.LightType = LightType.None;
            _currentobj = lightobj;
            _scene.AddObject(_currentobj);
            return null;
        }
        private string ScriptJoint(HoboScript hobo, string[] args)
        {
            var jointObj = new JointObject(_currentobjname);
            // The twelve numbers come in groups of three, and each group fills one column across
            // the first three rows given to Mat4: args 1, 4, 7 and 10 form the first row, and 0,
            // 0, 0, 1 is appended as the last row.
            Mat4 m = new Mat4(StringHelper.ParseFloat(args[1]), StringHelper.ParseFloat(args[4]), StringHelper.ParseFloat(args[7]), StringHelper.ParseFloat(args[10]),
                StringHelper.ParseFloat(args[2]), StringHelper.ParseFloat(args[5]), StringHelper.ParseFloat(args[8]), StringHelper.ParseFloat(args[11]),
                StringHelper.ParseFloat(args[3]), StringHelper.ParseFloat(args[6]), StringHelper.ParseFloat(args[9]), StringHelper.ParseFloat(args[12]),
                0, 0, 0, 1);
            // Multiplying by Scale(1,1,-1) on both sides flips the sign of every entry in exactly
            // one of the z row or z column, so the z value in the fourth group, args[12], changes
            // from 5 to -5, while the zz entry keeps its sign.
            jointObj.JointMatrix = Mat4.Scale(1,1,-1) * m * Mat4.Scale(1,1,-1);
            _currentobj = jointObj;
            _scene.AddObject(_currentobj);
            return null;
        }
        /// <summary>
        /// A skin produces a plain NullObject and ignores its arguments.
        /// </summary>
        private string ScriptSkin(HoboScript hobo, string[] args)
        {
            return ScriptNull(hobo, args);
        }
        /// <summary>
        /// The object records only the numeric id it refers to.
        /// </summary>
        private string ScriptInstance(HoboScript hobo, string[] args)
        {
            var instObj = new InstanceObject(_currentobjname);
            instObj.InstanceId = StringHelper.ParseInt(args[1]);
            _currentobj = instObj;
            _scene.AddObject(_currentobj);
            return null;
        }
        private string ScriptPolygon(HoboScript hobo, string[] args)
        {
            WaitForMaterialsToLoad();

            var polObj = new PolygonObject(_currentobjname);
            if (args[2] == "usemtl")
                polObj.Material = _scene.GetMaterial(args[3]);
            else
                polObj.Material = _scene.GetMaterial("default");

            var polyFilename = args[1];
            if (_folder != null)
                polyFilename = _folder + polyFilename;

            // The Geometry is attached to the object before loading, so in async mode the scene
            // already holds the object while the loader is still filling its mesh, up until
            // LoadAsync completes.
            var mesh = new Geometry(polyFilename);
            _dependencyFilenames.Add(polyFilename);
            polObj.Mesh = mesh;

            var objLoader = new ObjLoader(_context);

            if (_async)
            {
                _pendingTasks.Add(objLoader.LoadAsync(polyFilename, mesh));
            }
            else
            {
                objLoader.Load(polyFilename, mesh);
            }

            _currentobj = polObj;
            _scene.AddObject(_currentobj);
            return null;
        }
    }
}
