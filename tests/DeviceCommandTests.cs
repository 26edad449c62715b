/*
 * Tests the text-protocol commands without a device. Each Get command's Deserialize is given an
 * answer line. It must return false when the prefix, the field count or a field's format does not
 * fit, and true otherwise, after which its properties hold the parsed fields. Each Set command's
 * Serialize must give the exact line, ending in carriage return and line feed. The tests share no
 * state, except that the number-format test swaps the current culture and restores it in finally.
 */
using System;
using System.Globalization;
using SELROVIA.Shared.Commands;
using SELROVIA.Shared.Commands.Modbus;
using Xunit;

namespace SELROVIA.Tests
{
    public class DeviceCommandTests
    {
        [Fact]
        public void IdentityAnswersGiveSerialFirmwareBuildHardwareAndModel()
        {
            var serial = new GetSerialCommand();
            var firmware = new GetFirmwareVersionCommand();
            var bare = new GetFirmwareVersionCommand();
            var hardware = new GetHardwareVersionCommand();
            var model = new GetModelCommand();

            Assert.Equal(new Version(0, 0, 0, 0), bare.BuildVersion);
            // x.y is not a version, so the whole answer is refused even though the prefix and the
            // firmware field fit.
            Assert.False(firmware.Deserialize("$fwvans,1.2,x.y"));
            Assert.True(serial.Deserialize("$snrans,12345"));
            Assert.True(firmware.Deserialize("$fwvans,1.2.3,0.1.1.0"));
            // An answer without the build field is still accepted.
            Assert.True(bare.Deserialize("$fwvans,1.0.9"));
            Assert.True(hardware.Deserialize("$hwvans,C"));
            Assert.True(model.Deserialize("$mdlans,MRU-008"));

            Assert.Equal("12345", serial.Serial);
            Assert.Equal("1.2.3", firmware.FirmwareVersion);
            Assert.Equal(new Version(0, 1, 1, 0), firmware.BuildVersion);
            Assert.Equal("1.0.9", bare.FirmwareVersion);
            Assert.Equal(new Version(0, 0, 0, 0), bare.BuildVersion);
            Assert.Equal("C", hardware.Version);
            Assert.Equal("MRU-008", model.Model);
            // Text puts a label before the parsed serial.
            Assert.Equal("Serial Number = 12345", serial.Text);
        }

        [Fact]
        public void NetworkConfigAndPasswordTakeTheirFormsAndWriteTheSaveLines()
        {
            var dhcp = new GetNetworkConfigCommand();
            var fixedip = new GetNetworkConfigCommand();
            Assert.False(dhcp.Deserialize("$ipaans,1"));
            // A 0 asks for a fixed address and so needs the three address fields that follow it.
            Assert.False(dhcp.Deserialize("$ncfans,0"));
            // A 1 means DHCP and must stand alone, so extra address fields make the answer fail.
            Assert.False(dhcp.Deserialize("$ncfans,1,10.0.0.2,10.0.0.1,8.8.8.8"));
            Assert.True(dhcp.Deserialize("$ncfans,1"));
            Assert.True(fixedip.Deserialize("$ncfans,0,10.0.0.2,10.0.0.1,8.8.8.8"));
            Assert.True(dhcp.IsDHCP);
            Assert.False(fixedip.IsDHCP);
            Assert.Equal(("10.0.0.2", "10.0.0.1", "8.8.8.8"), (fixedip.IP, fixedip.Gateway, fixedip.DNS));

            var open = new GetPasswordCommand();
            var locked = new GetPasswordCommand();
            // Two fields after the prefix are one too many.
            Assert.False(locked.Deserialize("$pwdans,a,b"));
            // An empty field after the comma is accepted and read as no password, so Password
            // stays null rather than an empty string.
            Assert.True(open.Deserialize("$pwdans,"));
            Assert.True(locked.Deserialize("$pwdans,secret"));
            Assert.Null(open.Password);
            Assert.Equal("secret", locked.Password);

            // With no arguments the Set command writes the DHCP form; with three addresses it
            // writes 0 followed by them, the same forms the answers above are parsed from.
            Assert.Equal("$ncfset,1\r\n", new SetNetworkConfigCommand().Serialize());
            Assert.Equal("$ncfset,0,10.0.0.2,10.0.0.1,8.8.8.8\r\n", new SetNetworkConfigCommand("10.0.0.2", "10.0.0.1", "8.8.8.8").Serialize());
            // A null password is written as an empty field, the counterpart of the empty answer
            // read above.
            Assert.Equal("$pwdset,\r\n", new SetPasswordCommand(null).Serialize());
            Assert.Equal("$pwdset,secret\r\n", new SetPasswordCommand("secret").Serialize());
        }

        [Fact]
        public void FiltersAndOffsetsUseTheInvariantNumberFormat()
        {
            // The culture is switched to one whose decimal separator is a comma, so a parse or
            // format that followed the current culture would misread 0.25 or write 0,75; passing
            // shows these commands use the invariant format.
            var culture = CultureInfo.CurrentCulture;
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = comma;
            try
            {
                var kalman = new GetKalmanAngularAccelerationCommand();
                var roll = new GetRollOffsetCommand();
                // A second value is refused.
                Assert.False(kalman.Deserialize("$kaaans,0.25,1"));
                // The pitch offset command refuses the roll offset's prefix, so each offset
                // command accepts only its own answer.
                Assert.False(new GetPitchOffsetCommand().Deserialize("$rofans,1.5"));
                Assert.True(kalman.Deserialize("$kaaans,0.25"));
                Assert.True(roll.Deserialize("$rofans,-1.5"));
                Assert.Equal(0.25, kalman.Value);
                Assert.Equal(-1.5, roll.Offset);

                Assert.Equal("$hfdset,0.75\r\n", new SetHeaveFilterDampingCommand(0.75).Serialize());
            }
            finally
            {
                // Restoring in finally keeps the comma culture from reaching other tests on this
                // thread, even when an assert fails.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TimeStatisticsAndUnixTimeCarryAgesFlagsAndGpsAiding()
        {
            var stats = new GetTimeStatisticsCommand();
            // Before any answer the tracking mode is null, not an empty flag value.
            Assert.Null(stats.TrackingMode);
            // Six fields are refused; the accepted form has seven, the last being Unix seconds.
            Assert.False(stats.Deserialize("$tstans,3,1.5,2,999999,1,0"));
            Assert.True(stats.Deserialize("$tstans,3,1.5,2,999999,1,1,1700000000"));
            // The first field is a flags value: 3 holds both the PPS and the GPS bits.
            Assert.Equal(TimeTrackingMode.PPS | TimeTrackingMode.GPS, stats.TrackingMode);
            Assert.Equal((1.5f, 2f, 999999f), (stats.LastPPSTime.Value, stats.LastGPSTime.Value, stats.LastRTCTime.Value));
            // The fifth and sixth fields, both 1, set TimeIsStable and RTCStartupIssue.
            Assert.True(stats.TimeIsStable);
            Assert.True(stats.RTCStartupIssue);
            // The seconds field is read as Unix time and turned into a UTC DateTime.
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), stats.Date);

            var unix = new GetUnixTimeCommand();
            // The GPS-aiding flag after the seconds is required.
            Assert.False(unix.Deserialize("$utmans,1"));
            Assert.True(unix.Deserialize("$utmans,1700000000,1"));
            Assert.True(unix.GPSAiding);

            // The seconds are taken from the clock, so the test reads them back and checks they
            // fall within the last five seconds; the trailing field is the GPS-aiding flag.
            var sent = new SetUnixTimeCommand(true).Serialize();
            Assert.EndsWith(",1\r\n", sent);
            Assert.EndsWith(",0\r\n", new SetUnixTimeCommand(false).Serialize());
            // Index 1 is the seconds, because the command word comes before the first comma.
            var seconds = long.Parse(sent.Split(',')[1]);
            Assert.InRange(seconds, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }

        [Fact]
        public void AnalogAnswersMatchTheirChannel()
        {
            var test = new GetAnalogTestCommand();
            // An answer for another analog command word is refused.
            Assert.False(test.Deserialize("$aovans,1"));
            Assert.True(test.Deserialize("$aotans,1"));
            Assert.True(test.Available);

            // The channel given here must match the first field: channel 3 is refused, and so is
            // channel 2 with no mode.
            var mode = new GetAnalogChannelModeCommand(2);
            Assert.False(mode.Deserialize("$aomans,3,2"));
            Assert.False(mode.Deserialize("$aomans,2"));
            Assert.True(mode.Deserialize("$aomans,2,2"));
            Assert.Equal(AnalogOutputMode.Current4_20, mode.Mode);

            // Set writes the channel, then the mode code, here 3 and 3 for Voltage10.
            Assert.Equal("$aomset,3,3\r\n", new SetAnalogChannelModeCommand(3, AnalogOutputMode.Voltage10).Serialize());
        }

        [Fact]
        public void PollAcknowledgementAndHandshakeAnswersMatchTheirIndex()
        {
            // Poll and handshake answers lead with an index that must equal the one given to the
            // constructor.
            var poll = new GetPollDataCommand(2);
            Assert.False(poll.Deserialize("$pldans,1"));
            Assert.True(poll.Deserialize("$pldans,2"));

            var timeout = new GetModbusTcpHandshakeTimeoutCommand(4);
            Assert.False(timeout.Deserialize("$ehtans,5,30"));
            Assert.True(timeout.Deserialize("$ehtans,4,30"));
            // The field after the index is the timeout.
            Assert.Equal(30, timeout.Timeout);
        }
    }
}
