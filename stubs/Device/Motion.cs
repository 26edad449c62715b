// Stands in for the sensor (a hardware device): the vessel motion it "measures" and the binary "$MP" live frames it sends.
using System;
using System.Text;
using SELROVIA.Shared.Commands.MeasurementPoint;

namespace SELROVIA.Device
{
    /// <summary>
    /// A vessel rolling, pitching and heaving in slow sine waves, seen at a measurement point.
    /// Angles are degrees, translations metres; velocities and accelerations are the time
    /// derivatives of the same motion, taken by central differences.
    /// </summary>
    public static class Motion
    {
        /// <summary>Bytes from '$' up to the CRLF: "$MP", the digit, 18 Int16 values.</summary>
        public const int FrameLength = 40;

        private const double Step = 0.005;

        /// <summary>
        /// Motion at the point: roll, pitch, yaw (not wrapped), surge, sway, heave. The point's
        /// lever arm (x forward, y starboard, z down) turns with roll (starboard down positive)
        /// and pitch (bow up positive), which adds to its surge, sway and heave; heave is
        /// positive down, as the z axis.
        /// </summary>
        private static double[] Position(double t, MeasurementPointSettings point)
        {
            var roll = 4.0 * Wave(t, 9.0, 0.0);
            var pitch = 2.5 * Wave(t, 7.0, 0.6);
            var yaw = 123.0 + 3.0 * Wave(t, 30.0, 0.0);
            var surge = 0.3 * Wave(t, 11.0, 0.0);
            var sway = 0.4 * Wave(t, 13.0, 1.1);
            var heave = 1.2 * Wave(t, 8.0, 0.3);

            var phi = roll * Math.PI / 180;
            var theta = pitch * Math.PI / 180;

            // Rotate the lever arm about x by roll, then about y by pitch.
            var y1 = point.Y * Math.Cos(phi) - point.Z * Math.Sin(phi);
            var z1 = point.Y * Math.Sin(phi) + point.Z * Math.Cos(phi);
            var x2 = point.X * Math.Cos(theta) + z1 * Math.Sin(theta);
            var z2 = -point.X * Math.Sin(theta) + z1 * Math.Cos(theta);

            return [roll, pitch, yaw, surge + x2 - point.X, sway + y1 - point.Y, heave + z2 - point.Z];
        }

        private static double Wave(double t, double period, double phase)
        {
            return Math.Sin(2 * Math.PI * t / period + phase);
        }

        /// <summary>
        /// The 18 live values of a point at time t, in frame order: roll, pitch, yaw, their
        /// velocities, their accelerations, surge, sway, heave, their velocities, their
        /// accelerations. The point's inversions negate an axis (yaw becomes 360 - yaw) and a
        /// z-up system turns heave positive up, as the unit outputs them.
        /// </summary>
        public static double[] Values(double t, MeasurementPointSettings point)
        {
            var before = Position(t - Step, point);
            var now = Position(t, point);
            var after = Position(t + Step, point);

            var signs = new[]
            {
                point.InvertRoll ? -1 : 1,
                point.InvertPitch ? -1 : 1,
                point.InvertYaw ? -1 : 1,
                point.InvertSurge ? -1 : 1,
                point.InvertSway ? -1 : 1,
                (point.InvertHeave ? -1 : 1) * (point.SystemCoordinates == SystemCoordinates.ZUp ? -1 : 1)
            };

            var values = new double[18];
            for (var axis = 0; axis < 6; ++axis)
            {
                // Angles fill 0 to 8, translations 9 to 17, each as value, velocity, acceleration.
                var group = axis < 3 ? 0 : 9;
                var offset = axis % 3;
                var velocity = (after[axis] - before[axis]) / (2 * Step);
                var acceleration = (after[axis] - 2 * now[axis] + before[axis]) / (Step * Step);

                values[group + offset] = signs[axis] * now[axis];
                values[group + 3 + offset] = signs[axis] * velocity;
                values[group + 6 + offset] = signs[axis] * acceleration;
            }

            // Yaw is a heading, 0 to 360.
            var yaw = values[2] % 360;
            values[2] = yaw < 0 ? yaw + 360 : yaw;

            return values;
        }

        /// <summary>
        /// "$MP" + digit + the 18 values as little-endian Int16 scaled by 100 (yaw read unsigned by
        /// the program, so 0 to 36000 fits), then CRLF: 42 bytes on the wire.
        /// </summary>
        public static byte[] Frame(int mp, double[] values)
        {
            var raw = new int[18];
            for (var i = 0; i < 18; ++i)
            {
                var scaled = (int)Math.Round(values[i] * 100);
                raw[i] = i == 2 ? Math.Clamp(scaled, 0, 35999) : Math.Clamp(scaled, short.MinValue, short.MaxValue);
            }

            var frame = new byte[FrameLength + 2];
            Encoding.ASCII.GetBytes("$MP" + mp).CopyTo(frame, 0);
            frame[FrameLength] = (byte)'\r';
            frame[FrameLength + 1] = (byte)'\n';

            // DeviceModel.OnRead ends a frame at any '\n' that follows a '\r', payload included,
            // so the payload must not hold the bytes 0x0D 0x0A in sequence. When it does, the value
            // owning the 0x0A byte (when it is a low byte) or the 0x0D byte (when the 0x0A is its
            // high byte, the 0x0D is its low byte) is raised by one raw step (0.01): that low byte
            // becomes 0x0B or 0x0E without carrying into the high byte, so no new pair appears.
            // A 0x0D as the last payload byte is harmless: the frame's own CRLF follows it.
            for (var pass = true; pass;)
            {
                pass = false;
                for (var i = 0; i < 18; ++i)
                {
                    BitConverter.TryWriteBytes(frame.AsSpan(4 + 2 * i), unchecked((short)raw[i]));
                }

                for (var k = 4; k + 1 < FrameLength; ++k)
                {
                    if (frame[k] == 0x0D && frame[k + 1] == 0x0A)
                    {
                        raw[(k + 1 - 4) / 2] += 1;
                        pass = true;
                    }
                }
            }

            return frame;
        }
    }
}
