/*
 * Checks that each sensor command's set line, turned into its answer, is taken back by the
 * matching get and fills that get's properties. RoundTrip builds the answer from the set's own
 * serialized text, so each set is checked against its get, and a few tests add literal lines where
 * the exact wire text matters. The floating-point tests run inside CommaDecimals, so a
 * culture-formatted number in a set would add a field and break both the refusals and the final
 * take.
 */
using System;
using System.Globalization;
using SELROVIA.Input;
using SELROVIA.Shared;
using SELROVIA.Shared.Commands;
using SELROVIA.Shared.Commands.Crane;
using SELROVIA.Shared.Commands.Ethernet;
using SELROVIA.Shared.Commands.Inputs;
using SELROVIA.Shared.Commands.MeasurementPoint;
using SELROVIA.Shared.Commands.Modbus;
using SELROVIA.Shared.Commands.Uart;
using Xunit;

namespace SELROVIA.Tests
{
    /// <summary>The port, output, point, crane and aiding commands as SensorModel reads and BuildChanges writes them.</summary>
    public class CommandTests
    {
        // Turns the line a set writes into the answer its get reads: the set must carry the get's mnemonic
        // ("$xxxget" -> "$xxxset"/"$xxxans", "$xxxg" -> "$xxxs"/"$xxxa") and the answer's fields.
        // The get must refuse the set line itself, a field more or less and another value in each key field
        // (index, port, variable), and then take the answer.
        private static void RoundTrip(SetCommand set, GetCommand get, params int[] keys)
        {
            // The get's mnemonic is what comes before the first comma or CR, so a line such as
            // "$xxxget,2\r\n" gives "$xxxget", and a get with no arguments still gives just its
            // mnemonic.
            var request = get.Serialize().Split(',', '\r')[0];
            var full = request.EndsWith("get");
            // Cuts the three-letter "get" or the one-letter "g" suffix, so "$xxxget" leaves the
            // stem "$xxx".
            var stem = request.Substring(0, request.Length - (full ? 3 : 1));
            var line = set.Serialize();
            Assert.StartsWith(stem + (full ? "set," : "s,"), line);
            Assert.EndsWith("\r\n", line);
            line = line.Substring(0, line.Length - 2);
            // Swaps the set suffix for the answer suffix and keeps every field: "$xxxset,2,1"
            // becomes "$xxxans,2,1".
            var answer = stem + (full ? "ans" : "a") + line.Substring(stem.Length + (full ? 3 : 1));

            // A line under the set mnemonic must fail even though its fields are those of a valid
            // answer.
            Assert.False(get.Deserialize(line));
            Assert.False(get.Deserialize(answer + ",1"));
            // Cutting at the last comma drops the final field, so "$xxxans,2,1" becomes
            // "$xxxans,2".
            Assert.False(get.Deserialize(answer.Substring(0, answer.LastIndexOf(','))));
            foreach (var key in keys)
            {
                // The answer is split again for each key, so each check alters one field only;
                // field 0 is the mnemonic, so key 1 is the first argument and, for example, port
                // "2" becomes "3".
                var fields = answer.Split(',');
                fields[key] = (int.Parse(fields[key]) + 1).ToString();
                Assert.False(get.Deserialize(string.Join(",", fields)));
            }
            // Only the unaltered answer may succeed; it is passed as the message so a failure
            // shows the exact text.
            Assert.True(get.Deserialize(answer), answer);
        }

        // The sets write their numbers in the invariant format whatever the machine's culture; a
        // comma decimal separator would split a number into two fields.
        private static void CommaDecimals(Action test)
        {
            var culture = CultureInfo.CurrentCulture;
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            // Invariant culture with only the decimal separator changed, so 1.5 would print as
            // "1,5" if a set used the current culture.
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = comma;
            // The finally restores the culture even when an assert throws, so later tests on this
            // thread don't run under the comma format.
            try { test(); }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void UartPortCommandsReadBackWhatTheirSetsWrite() => CommaDecimals(() =>
        {
            // Every get here is for port 2, and the variable line is port 2's variable 3; the sets
            // below use the same numbers so their answers match.
            var protocol = new GetUartProtocolCommand(2);
            var rate = new GetUartOutputRateCommand(2);
            var baud = new GetUartBaudRateCommand(2);
            var map = new GetMappingCommand(2);
            var count = new GetUartCustomProtocolSettingCommand(2);
            var checksum = new GetUartCustomProtocolChecksumCommand(2);
            var header = new GetUartCustomProtocolHeaderCommand(2);
            var unit = new GetUartCustomProtocolUnitCommand(2);
            var line = new GetUartCustomProtocolVariableCommand(2, 3);

            RoundTrip(new SetUartProtocolCommand(2, Protocol.Custom), protocol, 1);
            RoundTrip(new SetUartOutputRateCommand(2, 50), rate, 1);
            RoundTrip(new SetUartBaudRateCommand(2, 9600, Parity.Even), baud, 1);
            Assert.Equal(Parity.Even, baud.Parity);
            // The same get takes a second answer over the first: the assert below expects 38400
            // and Odd, not the earlier 9600 and Even.
            RoundTrip(new SetUartBaudRateCommand(2, 38400, Parity.Odd), baud, 1);
            RoundTrip(new SetMappingCommand(2, 3), map, 1);
            RoundTrip(new SetUartCustomProtocolSettingCommand(2, 4), count, 1);
            RoundTrip(new SetUartCustomProtocolChecksumCommand(2, true), checksum, 1);
            RoundTrip(new SetUartCustomProtocolHeaderCommand(2, "$PSXN"), header, 1);
            RoundTrip(new SetUartCustomProtocolUnitCommand(2, true), unit, 1);
            // Two key fields: field 1 is the port and field 2 the variable number, and each must
            // match the get's own; the fractional scale and the negative shift also pass through
            // the comma culture.
            RoundTrip(new SetUartCustomProtocolVariableCommand(2, 3, ReferenceVariable.Heave, 3, 2, true, 1.5f, -0.25f), line, 1, 2);

            Assert.Equal(Protocol.Custom, protocol.Protocol);
            Assert.Equal(50, rate.Rate);
            Assert.Equal((38400, Parity.Odd), (baud.BaudRate, baud.Parity));
            Assert.Equal(3, map.MeasurementPoint);
            Assert.Equal(4, count.Variables);
            Assert.True(checksum.Enabled);
            Assert.Equal("$PSXN", header.Header);
            Assert.True(unit.Unit);
            Assert.Equal((ReferenceVariable.Heave, 3, 2, true, 1.5f, -0.25f),
                (line.Reference, line.DecimalPlaces, line.ZeroPadding, line.PlusSign, line.Scale, line.Shift));
        });

        [Fact]
        public void EthernetOutputCommandsReadBackWhatTheirSetsWrite() => CommaDecimals(() =>
        {
            var enabled = new GetEthernetEnabledCommand(4);
            var mp = new GetEthernetMeasurementPointCommand(4);
            var rate = new GetEthernetOutputRateCommand(4);
            var pause = new GetEthernetPauseCommand(4);
            var protocol = new GetEthernetProtocolCommand(4);
            var socket = new GetEthernetSocketCommand(4);
            var type = new GetEthernetTypeCommand(4);
            var status = new GetEthernetStatusCommand(4);
            var count = new GetEthernetCustomProtocolSettingCommand(4);
            var checksum = new GetEthernetCustomProtocolChecksumCommand(4);
            var header = new GetEthernetCustomProtocolHeaderCommand(4);
            var line = new GetEthernetCustomProtocolVariableCommand(4, 2);

            RoundTrip(new SetEthernetEnabledCommand(4, true), enabled, 1);
            RoundTrip(new SetEthernetMeasurementPointCommand(4, 2), mp, 1);
            RoundTrip(new SetEthernetOutputRateCommand(4, 25), rate, 1);
            RoundTrip(new SetEthernetPauseCommand(4, true), pause, 1);
            RoundTrip(new SetEthernetProtocolCommand(4, Protocol.Nmea), protocol, 1);
            RoundTrip(new SetEthernetSocketCommand(4, "10.0.0.5", 5001), socket, 1);
            RoundTrip(new SetEthernetTypeCommand(4, EthernetType.TcpModbus), type, 1);
            RoundTrip(new SetEthernetCustomProtocolSettingCommand(4, 6), count, 1);
            RoundTrip(new SetEthernetCustomProtocolChecksumCommand(4, true), checksum, 1);
            RoundTrip(new SetEthernetCustomProtocolHeaderCommand(4, "$HDR"), header, 1);
            RoundTrip(new SetEthernetCustomProtocolVariableCommand(4, 2, ReferenceVariable.PitchVelocity, 1, 0, false, 0.5f, 12.75f), line, 1, 2);
            // The status has no set, so its answers are written out: port 5 is refused, a line
            // missing the status field is refused, and "$estans,4,2" is taken.
            Assert.False(status.Deserialize("$estans,5,2"));
            Assert.False(status.Deserialize("$estans,4"));
            Assert.True(status.Deserialize("$estans,4,2"));

            Assert.True(enabled.Enabled);
            Assert.Equal(2, mp.MeasurementPoint);
            Assert.Equal(25, rate.OutputRate);
            Assert.True(pause.Paused);
            Assert.Equal(Protocol.Nmea, protocol.Protocol);
            Assert.Equal(("10.0.0.5", 5001), (socket.IP, socket.Port));
            Assert.Equal(EthernetType.TcpModbus, type.Type);
            // The status field 2 from the taken line reads as Connected.
            Assert.Equal(EthernetStatus.Connected, status.Status);
            Assert.Equal(6, count.Variables);
            Assert.True(checksum.Enabled);
            Assert.Equal("$HDR", header.Header);
            Assert.Equal((ReferenceVariable.PitchVelocity, 1, 0, false, 0.5f, 12.75f),
                (line.Reference, line.DecimalPlaces, line.ZeroPadding, line.PlusSign, line.Scale, line.Shift));
        });

        [Fact]
        public void EthernetCustomUnitIsWrittenWithItsOwnMnemonicAndAFlag()
        {
            // It used to write "$ecsset,<index>,True", the variable count command.
            Assert.Equal("$ecuset,3,0\r\n", new SetEthernetCustomProtocolUnitCommand(3, false).Serialize());
            // The unit flag is written as a number, false as 0 in the line above, in the field the
            // get reads back.
            var unit = new GetEthernetCustomProtocolUnitCommand(3);
            RoundTrip(new SetEthernetCustomProtocolUnitCommand(3, true), unit, 1);
            Assert.True(unit.Unit);
        }

        [Fact]
        public void ModbusCommandsReadBackWhatTheirSetsWrite()
        {
            var function = new GetModbusFunctionCommand(2);
            var unit = new GetModbusUnitCommand(2);
            var register = new GetModbusStartRegisterCommand(2);
            var period = new GetARPPeriodCommand(2);
            var timeout = new GetARPReplyTimeoutCommand(2);

            RoundTrip(new SetModbusFunctionCommand(2, 4), function, 1);
            RoundTrip(new SetModbusUnitCommand(2, 7), unit, 1);
            RoundTrip(new SetModbusStartRegisterCommand(2, 1000), register, 1);
            RoundTrip(new SetARPPeriodCommand(2, 30), period, 1);
            RoundTrip(new SetARPReplyTimeoutCommand(2, 250), timeout, 1);

            // The expected line fixes the mnemonic, the port field and the unit number in that
            // order.
            Assert.Equal("$euiset,2,7\r\n", new SetModbusUnitCommand(2, 7).Serialize());
            // The ARP period goes out in thousandths: 30 is written as 30000, and the round trip
            // above still reads Period as 30.
            Assert.Equal("$eapset,2,30000\r\n", new SetARPPeriodCommand(2, 30).Serialize());
            Assert.Equal(4, function.Func);
            Assert.Equal(7, unit.Unit);
            Assert.Equal(1000, register.Register);
            Assert.Equal(30, period.Period);
            Assert.Equal(250, timeout.Timeout);
        }

        [Fact]
        public void MeasurementPointCommandsReadBackWhatTheirSetsWrite()
        {
            var accelerations = new GetAccelerationsFilterCommand(3);
            var remote = new GetRemoteHeaveFilterCommand(3);
            var system = new GetSystemCoordinatesCommand(3);
            var translation = new GetTranslationalCoordinatesCommand(3);
            var roll = new GetInvertRollCommand(3);
            var pitch = new GetInvertPitchCommand(3);
            var yaw = new GetInvertYawCommand(3);
            var surge = new GetInvertSurgeCommand(3);
            var sway = new GetInvertSwayCommand(3);
            var heave = new GetInvertHeaveCommand(3);
            var vector = new GetMeasurementPointDistanceVectorCommand(3);

            RoundTrip(new SetAccelerationsFilterCommand(3, true), accelerations, 1);
            RoundTrip(new SetRemoteHeaveFilterCommand(3, true), remote, 1);
            RoundTrip(new SetSystemCoordinatesCommand(3, SystemCoordinates.ZUp), system, 1);
            RoundTrip(new SetTranslationalCoordinatesCommand(3, TranslationCoordinates.Level), translation, 1);
            RoundTrip(new SetInvertRollCommand(3, true), roll, 1);
            RoundTrip(new SetInvertPitchCommand(3, true), pitch, 1);
            RoundTrip(new SetInvertYawCommand(3, true), yaw, 1);
            RoundTrip(new SetInvertSurgeCommand(3, true), surge, 1);
            RoundTrip(new SetInvertSwayCommand(3, true), sway, 1);
            RoundTrip(new SetInvertHeaveCommand(3, true), heave, 1);
            // No key fields: the point number is part of the mnemonic, not a field, as the next
            // line shows.
            RoundTrip(new SetMeasurementPointDistanceVector(3, 1.5, -2.25, 0.125), vector);
            // Point 2's get refuses an answer under point 3's mnemonic even though its three
            // fields are valid.
            Assert.False(new GetMeasurementPointDistanceVectorCommand(2).Deserialize("$mp3ans,1.5,-2.25,0.125"));

            Assert.True(accelerations.Enabled && remote.Enabled);
            Assert.Equal(SystemCoordinates.ZUp, system.Coordinates);
            Assert.Equal(TranslationCoordinates.Level, translation.Coordinates);
            Assert.True(roll.Inverted && pitch.Inverted && yaw.Inverted && surge.Inverted && sway.Inverted && heave.Inverted);
            Assert.Equal((1.5, -2.25, 0.125), (vector.X, vector.Y, vector.Z));
        }

        [Fact]
        public void CraneNodeReadsBackItsSetAndTheQueryGivesAgeAndEncoders() => CommaDecimals(() =>
        {
            var node = new GetCraneNodeCommand(2);
            var query = new GetCraneQueryCommand();

            // Field 1 is the node number; the eight values after it end with the node type, which
            // reads back as Rotator.
            RoundTrip(new SetCraneNodeCommand(2, 0, 0.5, 1, 90, 1.25, -2, 12.5, CraneNodeType.Rotator), node, 1);
            // Node and query answers share "$crnans" and differ in field count: the query refuses
            // the nine-field node answer, and the node refuses the six-field query answer.
            Assert.False(query.Deserialize("$crnans,2,0.000,0.500,1.000,90.000,1.250,-2.000,12.500,1"));
            Assert.False(node.Deserialize("$crnans,0.2,1,2,3,4,5"));
            // A field that is not a number fails the whole query line, as does the short line.
            Assert.False(query.Deserialize("$crnans,0.2,1,x"));
            // Age comes first, then five encoder readings, which may be fractional: 5.5 reads back
            // as 5.5.
            Assert.True(query.Deserialize("$crnans,0.2,1,2,3,4,5.5"));

            Assert.Equal((0.0, 0.5, 1.0, 90.0), (node.Direction1, node.Direction2, node.Direction3, node.Offset));
            Assert.Equal((1.25, -2.0, 12.5, CraneNodeType.Rotator), (node.Distance1, node.Distance2, node.Distance3, node.Type));
            Assert.Equal(0.2, query.Age);
            Assert.Equal(new[] { 1, 2, 3, 4, 5.5 }, query.Encoders);
        });

        [Fact]
        public void AidingSourceReadsBackItsSetAndHeadingAndVelocityGiveValueAndAge()
        {
            var aiding = new GetAidingInputSourceCommand();
            var heading = new GetHeadingQueryCommand();
            var velocity = new GetVelocityQueryCommand();

            // No keys: the aiding source carries no index field.
            RoundTrip(new SetAidingInputSourceCommand(ExternalInputAiding.CourseOverGroundAsHeading), aiding);
            // Heading refuses a velocity answer even with three fields, and a heading answer with
            // only two.
            Assert.False(heading.Deserialize("$velans,123.4,0.5,1"));
            Assert.False(heading.Deserialize("$hdgans,123.4,0.5"));
            Assert.True(heading.Deserialize("$hdgans,123.4,0.5,1"));
            // Velocity takes exactly three fields: a fourth makes it fail.
            Assert.False(velocity.Deserialize("$velans,2.5,0.1,0,0"));
            Assert.True(velocity.Deserialize("$velans,2.5,0.1,0"));

            Assert.Equal(ExternalInputAiding.CourseOverGroundAsHeading, aiding.Aiding);
            Assert.Equal((123.4, 0.5), (heading.Heading, heading.Age));
            Assert.Equal((2.5, 0.1), (velocity.Velocity, velocity.Age));
        }
    }
}
