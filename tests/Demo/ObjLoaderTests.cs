/*
 * Checks that the mesh loader turns a text OBJ quad and the same quad written as a HoboVM command
 * stream into identical buffer contents. BinaryQuad writes a header of opcode definitions, then
 * each command as an opcode byte followed by its parameters. Load runs ObjLoader through
 * DemoSupport and reads the geometry's private buffer fields by name. The test first pins the text
 * result to exact numbers, then requires the binary result to have the same keys and arrays.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syvidor.Demo.HoboLib;
using Syvidor.Demo.HoboLib.Gpu;
using Xunit;
using P = Syvidor.Demo.HoboLib.HoboVM.ParameterType;

namespace Syvidor.Tests.Demo
{
    public class ObjLoaderTests
    {
        /// <summary>
        /// Positions, texcoords and normals use 1-based indices in the face line, while the vw
        /// pairs already use 0-based indices, since the binary stream repeats them unchanged. The
        /// texcoord v values come back as 1 - v: 0.25 becomes 0.75 and 1 becomes 0.
        /// </summary>
        private const string TextQuad =
            "o quad\n" +
            "v 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\n" +
            "vt 0 0.25\nvt 1 0.25\nvt 1 1\nvt 0 1\n" +
            "vn 0 0 1\n" +
            "vw 0/0.5 3/0.5\n" +
            "f 1/1/1 2/2/1 3/3/1 4/4/1\n";

        /// <summary>
        /// The same quad as a HoboVM command stream: 0-based face indices, unflipped texcoords.
        /// </summary>
        private static byte[] BinaryQuad()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // A RepeatCount parameter means a count byte comes first, followed by that many
                // groups of the parameters after it. For example, vw is written below as count 2
                // and then two int/float pairs.
                HoboVM.WriteHeader(writer, new[]
                {
                    new HoboVM.OpcodeDefinition(1, "o", new[] { P.StringValue }),
                    new HoboVM.OpcodeDefinition(2, "v", new[] { P.FloatValue, P.FloatValue, P.FloatValue }),
                    new HoboVM.OpcodeDefinition(3, "vt", new[] { P.FloatValue, P.FloatValue }),
                    new HoboVM.OpcodeDefinition(4, "vn", new[] { P.FloatValue, P.FloatValue, P.FloatValue }),
                    new HoboVM.OpcodeDefinition(5, "vw", new[] { P.RepeatCount, P.IntValue, P.FloatValue }),
                    new HoboVM.OpcodeDefinition(6, "f", new[] { P.RepeatCount, P.IntValue, P.IntValue, P.IntValue }),
                });
                // The string overload of BinaryWriter.Write writes a length prefix before the
                // characters.
                writer.Write((byte)1);
                writer.Write("quad");
                foreach (var v in new[] { new[] { 0f, 0, 0 }, new[] { 1f, 0, 0 }, new[] { 1f, 1, 0 }, new[] { 0f, 1, 0 } })
                {
                    writer.Write((byte)2);
                    // The list holds floats, so the method group binds to the float overload and
                    // writes 4 bytes per component.
                    v.ToList().ForEach(writer.Write);
                }
                foreach (var t in new[] { new[] { 0f, 0.25f }, new[] { 1f, 0.25f }, new[] { 1f, 1 }, new[] { 0f, 1 } })
                {
                    writer.Write((byte)3);
                    t.ToList().ForEach(writer.Write);
                }
                writer.Write((byte)4);
                new[] { 0f, 0, 1 }.ToList().ForEach(writer.Write);
                // This is vw with two (index, weight) pairs, (0, 0.5) and (3, 0.5), the same
                // values as the text line "0/0.5 3/0.5".
                writer.Write((byte)5);
                writer.Write((byte)2);
                writer.Write(0); writer.Write(0.5f);
                writer.Write(3); writer.Write(0.5f);
                // This is the face with count 4. Each corner writes position and texcoord index
                // equal to the corner number and normal index 0, which is the 0-based form of
                // 1/1/1 through 4/4/1.
                writer.Write((byte)6);
                writer.Write((byte)4);
                for (int corner = 0; corner < 4; ++corner)
                {
                    writer.Write(corner); writer.Write(corner); writer.Write(0);
                }
                // Flushing pushes the writer's buffered bytes into the stream before ToArray
                // copies it.
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The data each buffer slot holds until it is acquired: storage slots, then "faces" for vertex slot 0.
        /// </summary>
        private static Dictionary<string, object> Load(string path)
        {
            var geometry = new Geometry("quad");
            DemoSupport.Load(context => new ObjLoader(context).Load(path, geometry));
            // Storage slot numbers are turned into strings so that vertex slot 0 can sit in the
            // same dictionary under the key "faces".
            var buffers = DemoSupport.Field<Dictionary<int, DataBuffer>>(geometry, "_storagebuffers")
                .ToDictionary(pair => pair.Key.ToString(), pair => pair.Value);
            buffers["faces"] = DemoSupport.Field<Dictionary<int, DataBuffer>>(geometry, "_vertexbuffers")[0];
            // When the float field is null, the ?? falls through to the uint data, so each entry
            // holds whichever array the buffer filled.
            return buffers.ToDictionary(pair => pair.Key,
                pair => (object)DemoSupport.Field<float[]>(pair.Value, "_floatdata") ?? DemoSupport.Field<uint[]>(pair.Value, "_uintdata"));
        }

        [Fact]
        public void TextAndBinaryMeshesGiveTheSameBuffers()
        {
            using (var folder = new TempFolder(("quad.obj", TextQuad)))
            {
                folder.Write("quad.hobovm", BinaryQuad());

                var text = Load(folder["quad.obj"]);
                var binary = Load(folder["quad.hobovm"]);

                Assert.Equal(new[] { 0f, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0 }, text["0"]);
                Assert.Equal(new[] { 0f, 0.75f, 1, 0.75f, 1, 0, 0, 0 }, text["1"]);
                Assert.Equal(new[] { 0f, 0, 1 }, text["2"]);
                Assert.Equal(new[] { 0.5f, 0.5f }, text["3"]);
                // The vw line's two indices land here, and its two weights land in slot 3.
                Assert.Equal(new uint[] { 0, 3 }, text["4"]);
                Assert.Equal(new uint[] { 0, 2 }, text["5"]);
                // The quad is split into the fan triangles (0,1,2) and (0,2,3). Each corner is a
                // position/texcoord/normal index triple.
                Assert.Equal(new uint[] { 0, 0, 0, 1, 1, 0, 2, 2, 0, 0, 0, 0, 2, 2, 0, 3, 3, 0 }, text["faces"]);
                // The keys are sorted before comparing, so dictionary enumeration order does not
                // matter.
                Assert.Equal(text.Keys.OrderBy(k => k), binary.Keys.OrderBy(k => k));
                foreach (var key in text.Keys)
                    Assert.Equal(text[key], binary[key]);
            }
        }
    }
}
