using System;
using System.IO;
using SELROVIA.Shared;
using Xunit;

namespace SELROVIA.Tests
{
    public class TimeTests
    {
        [Fact]
        public void IsoStringIsPaddedToTheSecondAndPrintingBracketsItInLocalTime()
        {
            var utc = new DateTime(2026, 3, 4, 5, 6, 7, 890, DateTimeKind.Utc);
            Assert.Equal("2026-03-04 05:06:07", Time.ToIsoString(utc));

            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Printing.WriteTime(utc);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("[" + utc.ToLocalTime().ToIsoString() + "] ", output.ToString());
        }
    }
}
