using System.IO.Ports;
using SELROVIA.Shared;
using Xunit;

namespace SELROVIA.Tests
{
    public class RatesTests
    {
        [Fact]
        public void MatchIsTrueOnlyWhenTheBaudRateCarriesTheSentences()
        {
            // 9600 baud at 10 bits a byte carries 960 bytes a second, 950 with the 1% margin.
            Assert.True(Rates.Match(new string('x', 95), 9600, 10));
            Assert.False(Rates.Match(new string('x', 96), 9600, 10));

            // One stop bit is the 10 bits a byte above.
            Assert.False(Rates.Match(96, 9600, 10, StopBits.One, Parity.None));
        }
    }
}
