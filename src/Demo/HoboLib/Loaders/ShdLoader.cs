/*
 * Reads a shader script through HoboScript and builds named Shader programs from it: newshd
 * creates a program and makes it current, define adds script-wide names, and vert, frag, geom and
 * comp attach a ShaderStage read from a file. Stage sources pass through a line-based preprocessor
 * that expands #include, evaluates #if, #elif, #else and #endif by whether single names are
 * defined, and writes #line markers naming each included file by a numeric id. Stages are cached
 * by path across loads, while PrepareLoad resets programs, defines and the dependency list, which
 * starts with the script itself and gains every file read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Syvidor.Demo.HoboLib.Gpu;

namespace Syvidor.Demo.HoboLib.Loaders {

    public class ShdLoader {

        public IEnumerable<string> DependencyFilenames => _dependencyFilenames;

        public Dictionary<string, Shader> Programs => _programs;

        private Dictionary<string, Shader> _programs = new Dictionary<string, Shader>();
        private Shader _currentPrg;
        private Dictionary<string, ShaderStage> _shaders = new Dictionary<string, ShaderStage>();
        private HashSet<string> _defines = new HashSet<string>();
        /// <summary>
        /// Include ids of the files being expanded, innermost on top, used to build #line ids.
        /// </summary>
        private Stack<int> _includeStack = new Stack<int>();
        private string _folder;
        readonly HoboScript _hobo;
        private List<string> _dependencyFilenames = new List<string>();
        private readonly Daltavia.Stubble.Loading.LoadingContext _context;

        public ShdLoader( Daltavia.Stubble.Loading.LoadingContext context ) {
            _context = context;
            _hobo = new HoboScript( _context );
            _hobo.Register( "newshd", ScriptNewShd );
            _hobo.Register( "define", ScriptDefine );
            _hobo.Register( "vert", ScriptVert );
            _hobo.Register( "frag", ScriptFrag );
            _hobo.Register( "geom", ScriptGeom );
            _hobo.Register( "comp", ScriptComp );
        }

        public Task LoadAsync( string filename ) {
            PrepareLoad( filename);
            return _hobo.ExecuteFileAsync( filename);
        }

        public void Load( string filename ) {
            PrepareLoad( filename);
            _hobo.ExecuteFile( filename);
        }

        private void PrepareLoad( string filename ) {
            int i = filename.LastIndexOf('/');
            if (i >= 0)
                _folder = filename.Substring( 0, i) + "/";
            else
                _folder = null;
            _dependencyFilenames.Clear();
            _dependencyFilenames.Add( filename);
            _programs.Clear();
            _defines.Clear();
        }

        enum Directive {
            Version,
            Extensions,
            Line,
            Include,
            If,
            Else,
            ElIf,
            EndIf,
            Define,
            UnDef
        };

        static Dictionary<string,Directive> _directives = new Dictionary<string,Directive>()
        { { "#version", Directive.Version }
        , { "#extension", Directive.Extensions }
        , { "#line", Directive.Line }
        , { "#include", Directive.Include }
        , { "#if", Directive.If }
        , { "#else", Directive.Else }
        , { "#elif", Directive.ElIf }
        , { "#endif", Directive.EndIf }
        , { "#define", Directive.Define }
        , { "#undef", Directive.UnDef }
        };

        private string GetIncludeNameForLineDirective( int incnr) {
            string res = "";
            _includeStack.Push( incnr);
            bool printzeros = false;
            // Stack enumeration runs from the top, so the new id comes first and outer ids follow
            // padded to two digits. Inside the top file (id 1), the second include gets "201", and
            // an include nested in the first include gets "10101".
            foreach ( var nr in _includeStack) {
                var nrs = nr.ToString();
                if (printzeros) {
                    while (nrs.Length < 2)
                        nrs = "0" + nrs;
                }
                printzeros = true;
                res += nrs;
            }
            _includeStack.Pop();
            return res;
        }

        private string GetShaderSourceFile( string filename, int depth, int thisincnr) {
            // The top file is read at depth 1 and depth 5 throws, so includes nest at most three
            // levels below it.
            if (depth > 4)
                throw new InvalidOperationException( "HoboLib.ShdLoader: include depth > 4");
            if (_folder != null)
                filename = _folder + filename;
            _dependencyFilenames.Add( filename);
            // Blocks the thread running the handler until the file data arrives, even under
            // LoadAsync.
            using (var reader = new StreamReader( _context.GetDataAsync( filename).GetAwaiter().GetResult())) {
                return GetShaderSourceStream( reader, depth, thisincnr);
            }
        }

        private string GetShaderSourceStream( StreamReader reader, int depth, int thisincludenr) {
            string source = "";
            string lineincludename = GetIncludeNameForLineDirective( thisincludenr);
            _includeStack.Push( thisincludenr);
            // Each file starts from a copy of the script-level defines, so a #define or #undef in
            // one file is seen neither by files it includes nor by the file that included it.
            HashSet<string> defines = new HashSet<string>();
            foreach (string d in _defines)
                defines.Add( d);

            char[] separators = { ' ', '\t' };

            // Handle nested ifs
            bool iftrue = true;
            Stack<bool> stackOfIfs = new Stack<bool>();
            // Whether a branch of each open #if was active, so one chain emits one branch at most.
            Stack<bool> stackOfTaken = new Stack<bool>();

            // Parse the lines
            var line = reader.ReadLine();
            int linenr = 1;
            int includenr = 0;
            for (; line != null; linenr++, line = reader.ReadLine()) {
                // Only a '#' in the first column marks a directive; indented directives pass
                // through as source text.
                if (line.StartsWith( "#")) {
                    var parts = line.Split( separators, StringSplitOptions.RemoveEmptyEntries);
                    var p = parts[0];
                    Directive directive;
                    if (_directives.TryGetValue( p, out directive)) {
                        switch (directive) {
                            case Directive.Version:
                            case Directive.Extensions:
                                // When inactive, this and the other directive cases emit a blank
                                // line, while ordinary lines in inactive blocks are dropped
                                // entirely.
                                if (iftrue)
                                    source += string.Format("{0}\n", line);
                                else
                                    source += "\n";
                                break;
                            case Directive.Line:
                                if (iftrue)
                                    source += string.Format("{0}\n", line);
                                else
                                    source += "\n";
                                break;
                            case Directive.Include:
                                if (iftrue) {
                                    includenr += 1; // nested includes
                                    // Splitting '#include "common.glsl"' on quotes gives the
                                    // directive and the name. The name is resolved against the
                                    // script's folder, not against the including file.
                                    var filenames = line.Split( new [] { '"' }, StringSplitOptions.RemoveEmptyEntries);
                                    var filename = filenames[1];
                                    string includesource = GetShaderSourceFile( filename, depth+1, includenr);
                                    source += string.Format( "#line 1 {0}\n{1}#line {2} {3}\n", GetIncludeNameForLineDirective( includenr), includesource, linenr+1, lineincludename);
                                    break;
                                }
                                else
                                    source += "\n";
                                break;
                            case Directive.If:
                                stackOfIfs.Push( iftrue);
                                // Only the second token is looked up as a name, with no expression
                                // evaluated. The &= keeps a block nested in an inactive one
                                // inactive.
                                iftrue &= defines.Contains( parts[1]);
                                stackOfTaken.Push( iftrue);
                                source += "\n";
                                break;
                            case Directive.Else:
                                // Active only when no earlier branch was active and the enclosing
                                // block is active.
                                iftrue = !iftrue && (stackOfTaken.Count == 0 || !stackOfTaken.Peek()) && (stackOfIfs.Count == 0 || stackOfIfs.Peek());
                                source += "\n";
                                break;
                            case Directive.ElIf:
                                // Depends on the enclosing block, the earlier branches and its own name.
                                iftrue = stackOfIfs.Peek() & !stackOfTaken.Peek() & defines.Contains( parts[1]);
                                // The chain is marked taken once any branch is active: with A
                                // undefined and B defined, "#if A", "#elif B", "#else" activates
                                // only the #elif part.
                                stackOfTaken.Push( stackOfTaken.Pop() | iftrue);
                                source += "\n";
                                break;
                            case Directive.EndIf:
                                // Restores the enclosing block's state. An #endif, or an #elif,
                                // with no open #if throws InvalidOperationException from the empty
                                // stack.
                                iftrue = stackOfIfs.Pop();
                                stackOfTaken.Pop();
                                source += "\n";
                                break;
                            case Directive.Define:
                                if (iftrue)
                                    defines.Add( parts[1]);
                                source += "\n";
                                break;
                            case Directive.UnDef:
                                if (iftrue)
                                    defines.Remove( parts[1]);
                                source += "\n";
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException( string.Format("HoboLib.ShdLoader: unknown preprocessor directive: {0}",line));
                    }
                }
                else if (iftrue) {
                    source += string.Format("{0}\n", line);
                }
            }
            _includeStack.Pop();
            return source;
        }

        private string ScriptNewShd(HoboScript hobo, string[] args) {
            var name = args[1];
            for (int i = 2; i < args.Length; ++i)
                name += " " + args[i];
            _currentPrg = new Shader( name);
            // Dictionary.Add throws for a program name used twice in one load.
            _programs.Add( name, _currentPrg);
            return null;
        }

        private string ScriptDefine(HoboScript hobo, string[] args) {
            for (var i = 1; i < args.Length; ++i)
                _defines.Add( args[i]);
            return null;
        }

        private void AddShader( OpenGL.ShaderType shadertype, string name) {
            var fullname = (_folder != null ? _folder : string.Empty) + name;
            ShaderStage stage;
            // The key is the path alone and survives PrepareLoad, so a file attached again reuses
            // its first preprocessed source and is not read again.
            if (_shaders.ContainsKey(fullname))
                stage = _shaders[fullname];
            else {
                var source = GetShaderSourceFile( name);
                stage = new ShaderStage( fullname, shadertype, source);
                _shaders.Add( fullname, stage);
            }
            _currentPrg.Attach( stage);
        }

        private string GetShaderSourceFile( string filename) {
            // Resets include ids so the top file always gets id 1 at depth 1.
            _includeStack.Clear();
            return GetShaderSourceFile( filename, 1, 1);
        }

        private string ScriptVert(HoboScript hobo, string[] args) {
            AddShader( OpenGL.ShaderType.VertexShader, args[1]);
            return null;
        }

        private string ScriptFrag(HoboScript hobo, string[] args) {
            AddShader( OpenGL.ShaderType.FragmentShader, args[1]);
            return null;
        }

        private string ScriptGeom(HoboScript hobo, string[] args) {
            AddShader( OpenGL.ShaderType.GeometryShader, args[1]);
            return null;
        }

        private string ScriptComp(HoboScript hobo, string[] args) {
            AddShader( OpenGL.ShaderType.ComputeShader, args[1]);
            return null;
        }
    }
}
