using Xunit;
using Syvidor.Daltavia.Stubble;

namespace Syvidor.Tests.Player
{
    public class SmokeTests
    {
        [Fact]
        public void PinConverts()
        {
            var pin = new Pin<int>();
            ((Pin)pin).Value = 4.0;
            Assert.Equal(4, pin.Value);
        }
    }
}
