/*
 * Tests the preprocessing ShdLoader applies to shader stages. Each test builds a folder with a
 * render.shd and its stage files, loads it inside DemoSupport.Load, and reads back program "prg"'s
 * stages in attach order. The tests cover include inlining with #line directives, #if/#elif/#else
 * branch selection, and the scope of define and #undef across stages.
 */
using System.Collections.Generic;
using System.Linq;
using Syvidor.Demo.HoboLib.Gpu;
using Syvidor.Demo.HoboLib.Loaders;
using Xunit;

namespace Syvidor.Tests.Demo
{
    public class ShdLoaderTests
    {
        /// <summary>
        /// The preprocessed sources of the program's stages, in the order attached.
        /// </summary>
        private static string[] StageSources(string shd, params (string name, string text)[] files)
        {
            // render.shd is appended to the caller's files, so every folder has the description
            // under that fixed name.
            using (var folder = new TempFolder(files.Append(("render.shd", shd)).ToArray()))
            {
                // The loader is captured out of the callback because the context exists only
                // inside DemoSupport.Load.
                var loader = (ShdLoader)null;
                DemoSupport.Load(context =>
                {
                    loader = new ShdLoader(context);
                    loader.Load(folder["render.shd"]);
                });
                return DemoSupport.Field<List<ShaderStage>>(loader.Programs["prg"], "_stages")
                    .Select(stage => DemoSupport.Field<string>(stage, "_source"))
                    .ToArray();
            }
        }

        /// <summary>
        /// Blank lines are dropped, so the asserts see only the surviving code lines and not the
        /// empty lines that removed directives leave behind.
        /// </summary>
        private static string[] CodeLines(string source) => source.Split('\n').Where(line => line != "").ToArray();

        [Fact]
        public void IncludesAreInlinedBetweenLineDirectives()
        {
            var source = StageSources("newshd prg\nvert main.vert\n",
                ("main.vert", "#version 430 core\n#extension GL_ARB_gpu_shader5 : enable\n#include \"a.glsl\"\n#include \"lib/b.glsl\"\nvoid main() {}\n"),
                ("a.glsl", "float a;\n"),
                ("lib/b.glsl", "float b;\n")).Single();

            Assert.Equal(
                "#version 430 core\n#extension GL_ARB_gpu_shader5 : enable\n" +
                "#line 1 101\nfloat a;\n#line 4 1\n" +
                "#line 1 201\nfloat b;\n#line 5 1\n" +
                "void main() {}\n", source);
        }

        [Fact]
        public void ConditionalsKeepTheBranchOfTheDefinedName()
        {
            // "define A" in the .shd makes A defined for the stage. The case with no matching
            // branch takes #else. A nested block inside a false branch is dropped even though A is
            // defined. Once a branch is taken, later true #elif and #else branches are skipped.
            var source = StageSources("define A\nnewshd prg\nvert main.vert\n",
                ("main.vert",
                    "#if A\nif-a\n#else\nelse-a\n#endif\n" +
                    "#if NONE\nif-none\n#elif A\nelif-a\n#else\nelse-b\n#endif\n" +
                    "#if NONE\nif-none\n#elif NONE2\nelif-none\n#else\nelse-c\n#endif\n" +
                    "#if NONE\n#if A\nnested-if\n#else\nnested-else\n#endif\n#endif\n" +
                    "#if A\nfirst-taken\n#elif A\nelif-after-taken\n#elif NONE\nelif-none\n#else\nelse-after-taken\n#endif\n")).Single();

            Assert.Equal(new[] { "if-a", "elif-a", "else-c", "first-taken" }, CodeLines(source));
        }

        [Fact]
        public void DefineAndUndefChangeTheNamesForTheRestOfTheStage()
        {
            // The first stage sees the global A until its #undef. A #define inside an inactive
            // branch has no effect. The second stage sees A again and not B, so one stage's
            // defines and undefs do not carry into the next stage.
            var sources = StageSources("define A\nnewshd prg\nvert first.vert\nfrag second.frag\n",
                ("first.vert",
                    "#if A\nbefore-undef\n#endif\n#undef A\n#if A\nafter-undef\n#endif\n" +
                    "#define B\n#if B\ndefined-b\n#endif\n" +
                    "#if NONE\n#define C\n#endif\n#if C\ninactive-define\n#endif\n"),
                ("second.frag", "#if A\nglobal-a\n#endif\n#if B\nleaked-b\n#endif\n"));

            Assert.Equal(new[] { "before-undef", "defined-b" }, CodeLines(sources[0]));
            Assert.Equal(new[] { "global-a" }, CodeLines(sources[1]));
        }
    }
}
