/*
 * Checks the Time helpers: ToIsoString, Printing.WriteTime with the console sent to a
 * StringWriter, and the UTC offset read with TZ pinned to a fixed zone. Both tests put back the
 * global state they change, the console writer and TZ, in finally blocks.
 */
using System;
using System.Globalization;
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
            // The 890 milliseconds are cut off, not rounded, or the seconds would read 08.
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
            // WriteTime turns the time into local time before formatting it and puts it in
            // brackets followed by a space.
            Assert.Contains("[" + utc.ToLocalTime().ToIsoString() + "] ", output.ToString());
        }

        [Fact]
        public void UtcOffsetAndZoneGiveTheLocalZonesOffset()
        {
            // Etc/GMT-3 is three hours ahead of UTC all year; ClearCachedData makes TZ count again.
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT-3");
            CultureInfo.CurrentCulture.ClearCachedData();
            try
            {
                Assert.Equal(TimeSpan.FromHours(3), Time.UtcOffset);
                Assert.Equal(TimeSpan.FromHours(3), Time.Zone());
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                CultureInfo.CurrentCulture.ClearCachedData();
            }
        }
    }
}
