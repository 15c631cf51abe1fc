/*
 * Checks the named pins that carry values into and out of nodes, and the wrapper that drives a
 * plain object's Execute through them. A number set on a pin comes back converted to the pin's own
 * type. Putting a Pin into a Pins slot stores that same object. The wrapper hands the platform
 * data to the node, converts the time and inputs to the node's types, and refuses a target whose
 * Execute does not take a number.
 */
using System;
using Syvidor.Daltavia.Stubble;
using Syvidor.Daltavia.Stubble.InteropTypes;
using Xunit;

namespace Syvidor.Tests.Player
{
    public class NodeTests
    {
        /// <summary>
        /// Test node whose count input starts at 1 and twice output at 0; the wrapper fills the
        /// platform field, as the test checks with Assert.Same.
        /// </summary>
        private class IntTimeNode
        {
            public PlatformUserData platform;
            public int LastTime = -1;
            private Pins inputs = new Pins { ["count"] = 1 };
            public Pins outputs = new Pins { ["twice"] = 0 };

            public void Execute(int time)
            {
                LastTime = time;
                outputs.Set("twice", inputs.Get<int>("count") * 2);
            }
        }

        /// <summary>
        /// Its only Execute takes a string, so the wrapper constructor throws ArgumentException for
        /// it.
        /// </summary>
        private class NodeWithoutExecute
        {
            public void Execute(string time) { }
        }

        [Fact]
        public void SavedNumbersComeBackAsThePinsType()
        {
            Pin pin = new Pin<int>();
            // A double assigned through the untyped Pin base still reads as the int 4 from the
            // typed view.
            pin.Value = 4.0;
            Assert.Equal(4, ((Pin<int>)pin).Value);

            var pins = new Pins { ["enabled"] = true, ["ratio"] = 2 };
            Assert.Equal(2.0, pins.Get<double>("ratio"));
            // Text that is no number can't be converted to the pin's type, so the setter throws
            // FormatException.
            Assert.Throws<FormatException>(() => pins["ratio"].Value = "many");
        }

        [Fact]
        public void SettingAPinKeepsThatVeryPin()
        {
            var numeric = new Pin<double>(3.14);
            var pins = new Pins();
            pins["numeric"] = numeric;

            // The int 42 goes into the very Pin<double> stored above and is read back as 42.0.
            pins["numeric"].Value = 42;

            Assert.Equal(42.0, numeric.Value);
        }

        [Fact]
        public void WrapperRunsTheNodeThroughItsPins()
        {
            var platform = new PlatformUserData();
            var node = new IntTimeNode();
            var wrapper = new CSharpNodeWrapper(node, platform);

            // The double 21.0 becomes the int 21 on the pin, and Execute doubles it to the int 42;
            // the time 2.0 arrives as the int 2.
            wrapper.set_input("count", 21.0);
            wrapper.execute(2.0);

            Assert.Same(platform, node.platform);
            Assert.Equal(2, node.LastTime);
            Assert.Equal(42, wrapper.get_output("twice"));
            Assert.Throws<ArgumentException>(() => new CSharpNodeWrapper(new NodeWithoutExecute(), platform));
        }
    }
}
