/*
 * Reads mesh data either as text lines run by HoboScript or as a binary program run by HoboVM, and
 * turns the result into GPU buffers on a Geometry. The constructor binds the same command names in
 * both interpreters to paired handlers, and every handler appends to the same per-load lists.
 * Execute chooses the interpreter from the stream's first bytes; Load and LoadAsync reset the
 * lists, fetch data through the loading context, execute it, then CreateBuffers copies the lists
 * into storage and vertex buffers. Since PrepareLoad replaces lists shared by all handlers, one
 * instance cannot serve two overlapping loads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.Loading;
using Syvidor.Demo.HoboLib.Gpu;
using Syvidor.Demo.HoboLib.Loaders;

namespace Syvidor.Demo.HoboLib
{
    /// <summary>
    /// File.Create creates or truncates the file; the StreamWriter takes over the stream it wraps
    /// and closes it when disposed.
    /// </summary>
    public class StreamProvider
    {
        public Stream GetWriteStream(string filename) 
        {
            return File.Create(filename);
        }

        public StreamWriter GetStreamWriter(string filename)
        {
            return new StreamWriter(GetWriteStream(filename));
        }
    }
    

    public static class StringHelper
    {
        public static float ParseFloat(string str)
        {
            // Only the exact lowercase text "nan" maps to 0; anything else goes to float.Parse
            // with the invariant culture, so '.' is always the decimal separator.
            if (str == "nan")
                return 0.0f;
            return float.Parse(str, CultureInfo.InvariantCulture);
        }

        public static int ParseInt(string str)
        {
            // Unlike ParseFloat, the integer parsers use the current culture.
            return int.Parse(str);
        }

        public static uint ParseUInt(string str)
        {
            return uint.Parse(str);
        }
        
    }

    public class ObjLoader
    {
        /// <summary>
        /// Positions, three floats per vertex.
        /// </summary>
        private List<float> _vertices;
        /// <summary>
        /// RGB triples, filled only when a v line carries a color.
        /// </summary>
        private List<float> _colors;
        private List<float> _normals;

        /// <summary>
        /// Two floats per entry, with the second already flipped.
        /// </summary>
        private List<float> _texcoords;

        /// <summary>
        /// Pairs of (start, count) that point into _weightindices and _weights.
        /// </summary>
        private List<uint> _weightctrl;
        private List<float> _weights;
        private List<uint> _weightindices;

        /// <summary>
        /// Three indices per triangle corner: position, texcoord, normal.
        /// </summary>
        private List<uint> _faces;

        private readonly HoboScript _hobo;
        private readonly HoboVM _hobovm;

        private readonly LoadingContext _context;

        public ObjLoader(LoadingContext context)
        {
            _context = context;
            
            // Both tables bind the same nine command names to handlers that fill the same lists.
            _hobo = new HoboScript(_context);
            _hobo.Register("mtllib", ScriptMtlLib );
            _hobo.Register("usemtl", ScriptUseMtl);
            _hobo.Register("o", ScriptO);
            _hobo.Register("g", ScriptG);
            _hobo.Register("v", ScriptV);
            _hobo.Register("vt", ScriptVt);
            _hobo.Register("vn", ScriptVn);
            _hobo.Register("vw", ScriptVw);
            _hobo.Register("f", ScriptF);

            _hobovm = new HoboVM();
            _hobovm.Register("mtllib", OpMtlLib);
            _hobovm.Register("usemtl", OpUseMtl);
            _hobovm.Register("o", OpO);
            _hobovm.Register("g", OpG);
            _hobovm.Register("v", OpV);
            _hobovm.Register("vt", OpVt);
            _hobovm.Register("vn", OpVn);
            _hobovm.Register("vw", OpVw);
            _hobovm.Register("f", OpF);
        }

        private void Execute(Stream stream, string filename)
        {
            // The last argument keeps the stream open after the reader is disposed, so it can be
            // rewound and handed on.
            var binreader = new BinaryReader(stream, System.Text.Encoding.UTF8, true);
            // BinaryReader.ReadString reads a 7-bit length prefix, so the six-character tag
            // "HoboVM" begins with byte 6; checking that byte first avoids reading a full string
            // from text files.
            if (binreader.ReadByte() == 6)
            {
                // Rewinds so ReadString sees the length byte again.
                binreader.BaseStream.Position = 0;
                if (binreader.ReadString() == "HoboVM")
                {
                    binreader.Dispose();
                    // The VM receives the stream from its start, tag included.
                    stream.Position = 0;
                    _hobovm.Execute(stream);
                    return;
                }
            }

            binreader.Dispose();
            // Anything without the tag, including a first byte of 6 followed by another string, is
            // read as text.
            stream.Position = 0;
            var data = stream.ReadAllTextAndDispose();
            _hobo.ExecuteScript(data, filename);
        }

        /// <summary>
        /// The lists are reset before the fetch starts; the continuation parses and builds buffers
        /// once data arrives, and task.Result rethrows a fetch failure as an AggregateException
        /// that faults the returned task.
        /// </summary>
        public Task LoadAsync(string filename, Geometry geom)
        {
            PrepareLoad();
            return _context.GetDataAsync(filename).ContinueWith(task =>
            {
                var stream = task.Result;

                Execute(stream, filename);
                // Only buffer creation is timed under the "mesh" label; parsing falls outside the
                // traced scope.
                using (_context.TraceDuration(filename, "mesh"))
                {
                    CreateBuffers(filename, geom);
                }
            });
        }

        public void Load(string filename, Geometry geom)
        {
            PrepareLoad();
            // Blocks on the fetch; GetAwaiter().GetResult rethrows the original exception
            // unwrapped, unlike task.Result in LoadAsync.
            var stream = _context.GetDataAsync(filename).GetAwaiter().GetResult();

            Execute(stream, filename);
            using (_context.TraceDuration(filename, "mesh"))
            {
                CreateBuffers(filename, geom);
            }
        }


        /// <summary>
        /// Fresh lists for each load keep data from an earlier load out of this one.
        /// </summary>
        void PrepareLoad()
        {
            _vertices = new List<float>();
            _colors = new List<float>();
            _normals = new List<float>();
            _texcoords = new List<float>();
            _weightctrl = new List<uint>();
            _weights = new List<float>();
            _weightindices = new List<uint>();
            _faces = new List<uint>();
        }

        void CreateBuffers(string filename, Geometry geom)
        {
            // Slots 0 to 2 hold positions, texcoords and normals with 3, 2 and 3 components, and
            // are created even when a list is empty.
            var buffer = new DataBuffer(filename + " vertices", OpenGL.VertexBufferObject.ShaderStorageBuffer, 3, _vertices.ToArray());
            geom.AddStorageBuffer(0, buffer);

            buffer = new DataBuffer(filename + " texcoords", OpenGL.VertexBufferObject.ShaderStorageBuffer, 2, _texcoords.ToArray());
            geom.AddStorageBuffer(1, buffer);

            buffer = new DataBuffer(filename + " normals", OpenGL.VertexBufferObject.ShaderStorageBuffer, 3, _normals.ToArray());
            geom.AddStorageBuffer(2, buffer);

            // Slots 3 to 5 exist only when at least one weight was read; weightctrl has 2
            // components to match its (start, count) pairs.
            if (_weights.Count > 0)
            {
                buffer = new DataBuffer(filename + " weights", OpenGL.VertexBufferObject.ShaderStorageBuffer, 1, _weights.ToArray());
                geom.AddStorageBuffer(3, buffer);

                buffer = new DataBuffer(filename + " weightindices", OpenGL.VertexBufferObject.ShaderStorageBuffer, 1, _weightindices.ToArray());
                geom.AddStorageBuffer(4, buffer);

                buffer = new DataBuffer(filename + " weightctrl", OpenGL.VertexBufferObject.ShaderStorageBuffer, 2, _weightctrl.ToArray());
                geom.AddStorageBuffer(5, buffer);
            }

            // Each 3-component entry here is one corner's position, texcoord and normal index, not
            // an xyz position.
            buffer = new DataBuffer(filename + " faces", OpenGL.VertexBufferObject.ArrayBuffer, 3, _faces.ToArray());
            geom.AddVertexBuffer(0, buffer);
        }

        /// <summary>
        /// Material, object and group commands are accepted in both forms and add no data.
        /// </summary>
        string ScriptMtlLib(HoboScript hobo, string[] args) => null;
        void OpMtlLib(HoboVM hobo, HoboVM.Parameter[] args){}

        string ScriptUseMtl(HoboScript hobo, string[] args) => null;
        void OpUseMtl(HoboVM hobo, HoboVM.Parameter[] args){}

        string ScriptO(HoboScript hobo, string[] args) => null;
        void OpO(HoboVM hobo, HoboVM.Parameter[] args){}

        string ScriptG(HoboScript hobo, string[] args) => null;
        void OpG(HoboVM hobo, HoboVM.Parameter[] args){}

        /// <summary>
        /// Values start at index 1. A line with at least seven tokens carries an RGB color after
        /// xyz, e.g. "v 1 2 3 0.5 0.5 0.5".
        /// </summary>
        string ScriptV(HoboScript hobo, string[] args)
        {
            _vertices.Add(StringHelper.ParseFloat(args[1]));
            _vertices.Add(StringHelper.ParseFloat(args[2]));
            _vertices.Add(StringHelper.ParseFloat(args[3]));
            if (args.Length >= 7)
            {
                _colors.Add(StringHelper.ParseFloat(args[4]));
                _colors.Add(StringHelper.ParseFloat(args[5]));
                _colors.Add(StringHelper.ParseFloat(args[6]));
            }
            return null;
        }
        /// <summary>
        /// Same layout as ScriptV, reading each parameter's Float.
        /// </summary>
        void OpV(HoboVM hobo, HoboVM.Parameter[] args)
        {
            _vertices.Add(args[1].Float);
            _vertices.Add(args[2].Float);
            _vertices.Add(args[3].Float);
            if (args.Length >= 7)
            {
                _colors.Add(args[4].Float);
                _colors.Add(args[5].Float);
                _colors.Add(args[6].Float);
            }
        }

        /// <summary>
        /// Stores 1 - v, so 0.25 becomes 0.75; the binary handler flips too, so both forms expect
        /// the value as written in the file.
        /// </summary>
        string ScriptVt(HoboScript hobo, string[] args)
        {
            _texcoords.Add(StringHelper.ParseFloat(args[1]));
            _texcoords.Add(1.0f - StringHelper.ParseFloat(args[2])); // why, obj, why?
            return null;
        }
        void OpVt(HoboVM hobo, HoboVM.Parameter[] args)
        {
            _texcoords.Add(args[1].Float);
            _texcoords.Add(1.0f - args[2].Float); // why, obj, why?
        }

        string ScriptVn(HoboScript hobo, string[] args)
        {
            _normals.Add(StringHelper.ParseFloat(args[1]));
            _normals.Add(StringHelper.ParseFloat(args[2]));
            _normals.Add(StringHelper.ParseFloat(args[3]));
            return null;
        }
        void OpVn(HoboVM hobo, HoboVM.Parameter[] args)
        {
            _normals.Add(args[1].Float);
            _normals.Add(args[2].Float);
            _normals.Add(args[3].Float);
        }

        /// <summary>
        /// Each token is index/weight. With 5 indices already stored, "vw 2/0.7 4/0.3" adds the
        /// control pair (5, 2), then indices 2 and 4 and weights 0.7 and 0.3; indices are kept as
        /// written, without the minus one used for faces.
        /// </summary>
        string ScriptVw(HoboScript hobo, string[] args)
        {
            uint lastIndex = (uint)_weightindices.Count;
            uint count = (uint)(args.Length - 1);

            _weightctrl.Add(lastIndex);
            _weightctrl.Add(count);
            for (int i = 1; i < args.Length; i++)
            {
                var parts = args[i].Split('/');
                _weightindices.Add(StringHelper.ParseUInt(parts[0]));
                _weights.Add(StringHelper.ParseFloat(parts[1]));
            }
            return null;
        }
        /// <summary>
        /// The binary form gives index and weight as separate parameters, so the count is half the
        /// entries after the name: 5 entries give count 2, with pairs at 1-2 and 3-4.
        /// </summary>
        void OpVw(HoboVM hobo, HoboVM.Parameter[] args)
        {
            uint lastIndex = (uint)_weightindices.Count;
            uint count = (uint)((args.Length - 1) / 2);

            _weightctrl.Add(lastIndex);
            _weightctrl.Add(count);
            for (int i = 1; i < args.Length; i+=2)
            {
                _weightindices.Add((uint)args[i].Int);
                _weights.Add(args[i+1].Float);
            }
        }

        /// <summary>
        /// Each corner token is v/vt/vn and all three parts are read, each turned from 1-based to
        /// 0-based. A fourth corner adds a second triangle of corners 1, 3 and 4, so "f a b c d"
        /// becomes triangles abc and acd; lines with fewer than three corners add nothing and
        /// corners past the fourth are ignored.
        /// </summary>
        string ScriptF(HoboScript hobo, string[] args)
        {
            if (args.Length >= 4)
            {
                var part = args[1].Split('/');
                uint index1 = StringHelper.ParseUInt(part[0]) - 1;
                uint indextex1 = StringHelper.ParseUInt(part[1]) - 1;
                uint indexnorm1 = StringHelper.ParseUInt(part[2]) - 1;
                _faces.Add(index1);
                _faces.Add(indextex1);
                _faces.Add(indexnorm1);

                part = args[2].Split('/');
                uint index2 = StringHelper.ParseUInt(part[0]) - 1;
                uint indextex2 = StringHelper.ParseUInt(part[1]) - 1;
                uint indexnorm2 = StringHelper.ParseUInt(part[2]) - 1;
                _faces.Add(index2);
                _faces.Add(indextex2);
                _faces.Add(indexnorm2);

                part = args[3].Split('/');
                uint index3 = StringHelper.ParseUInt(part[0]) - 1;
                uint indextex3 = StringHelper.ParseUInt(part[1]) - 1;
                uint indexnorm3 = StringHelper.ParseUInt(part[2]) - 1;
                _faces.Add(index3);
                _faces.Add(indextex3);
                _faces.Add(indexnorm3);

                if (args.Length >= 5)
                {
                    part = args[4].Split('/');
                    uint index4 = StringHelper.ParseUInt(part[0]) - 1;
                    uint indextex4 = StringHelper.ParseUInt(part[1]) - 1;
                    uint indexnorm4 = StringHelper.ParseUInt(part[2]) - 1;
                    
                    _faces.Add(index1);
                    _faces.Add(indextex1);
                    _faces.Add(indexnorm1);

                    _faces.Add(index3);
                    _faces.Add(indextex3);
                    _faces.Add(indexnorm3);

                    _faces.Add(index4);
                    _faces.Add(indextex4);
                    _faces.Add(indexnorm4);
                }
            }
            return null;
        }
        /// <summary>
        /// Corners come as three separate ints each with no 1 subtracted, so binary indices are
        /// stored as given; nine ints after the name form a triangle, and thirteen entries in all
        /// bring a fourth corner split the same 1-3-4 way.
        /// </summary>
        void OpF(HoboVM hobo, HoboVM.Parameter[] args)
        {
            if (args.Length >= 4)
            {
                uint index1 = (uint)args[1].Int;
                uint indextex1 = (uint)args[2].Int;
                uint indexnorm1 = (uint)args[3].Int;
                _faces.Add(index1);
                _faces.Add(indextex1);
                _faces.Add(indexnorm1);

                uint index2 = (uint)args[4].Int;
                uint indextex2 = (uint)args[5].Int;
                uint indexnorm2 = (uint)args[6].Int;
                _faces.Add(index2);
                _faces.Add(indextex2);
                _faces.Add(indexnorm2);

                uint index3 = (uint)args[7].Int;
                uint indextex3 = (uint)args[8].Int;
                uint indexnorm3 = (uint)args[9].Int;
                _faces.Add(index3);
                _faces.Add(indextex3);
                _faces.Add(indexnorm3);

                if (args.Length >= 13)
                {
                    uint index4 = (uint)args[10].Int;
                    uint indextex4 = (uint)args[11].Int;
                    uint indexnorm4 = (uint)args[12].Int;
                    
                    _faces.Add(index1);
                    _faces.Add(indextex1);
                    _faces.Add(indexnorm1);

                    _faces.Add(index3);
                    _faces.Add(indextex3);
                    _faces.Add(indexnorm3);

                    _faces.Add(index4);
                    _faces.Add(indextex4);
                    _faces.Add(indexnorm4);
                }
            }
        }
    }
}
