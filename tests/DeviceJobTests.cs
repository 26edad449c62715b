/*
 * Drives DeviceModel end to end against a separate device process. Each test starts a Unit, which
 * reserves a free loopback port, launches the device program on it and waits for its Listening
 * line; the test then connects, waits for the load to end and asserts on the SensorModel. Page
 * actions such as Authorize, Save and Cancel are run through Ui.Invoke on the one dispatcher
 * thread. A load counts as ended when IsReady is set and a new entry for this port appears in the
 * shared App.Settings.Pushed list, which every read locks because the load thread adds to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using SELROVIA.Config;
using SELROVIA.Config.Models;
using SELROVIA.Config.Streams;
using SELROVIA.Shared;
using SELROVIA.Shared.Commands;
using Xunit;

namespace SELROVIA.Tests
{
    /// <summary>
    /// The device jobs as the pages run them: DeviceModel over a TcpStream, against the sensor
    /// stand-in started as its own process on a free loopback port. What the pages call runs on
    /// the UI dispatcher.
    /// </summary>
    public class DeviceJobTests
    {
        /// <summary>
        /// Every DeviceModel in these tests shares this one dispatcher thread, which runs its work
        /// in order.
        /// </summary>
        private static readonly System.Windows.Threading.Dispatcher Ui = Application.Current.Dispatcher;

        /// <summary>
        /// Owns one device process for the length of a test; the using declarations end it with the
        /// test.
        /// </summary>
        private sealed class Unit : IDisposable
        {
            private readonly Process process;

            public readonly int Port;

            public Unit(params string[] options)
            {
                // Binding port 0 lets the system pick a free port; the listener is stopped at once
                // so the device process can bind that port.
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                Port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();

                // When DOTNET_HOST_PATH is set it names the dotnet host, so the device runs under
                // the same runtime; otherwise dotnet is looked up on the path.
                var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true };
                info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SELROVIA.Device.dll"));
                // The port comes first and any options from the test, such as a password, follow.
                foreach (var option in new[] { "--port", Port.ToString() }.Concat(options)) info.ArgumentList.Add(option);
                process = Process.Start(info);
                var listening = new ManualResetEventSlim();
                // The handler is attached before reading begins, so no output line is missed; the
                // first line starting with Listening marks the device as ready.
                process.OutputDataReceived += (s, e) => { if (e.Data?.StartsWith("Listening") == true) listening.Set(); };
                process.BeginOutputReadLine();
                // Twenty seconds are allowed for the process to start; if the line never comes,
                // the test fails here.
                Assert.True(listening.Wait(20000));
            }

            /// <summary>
            /// Each call opens a new connection, so a test can reconnect to the same unit after
            /// closing a device.
            /// </summary>
            public DeviceModel Connect() => new DeviceModel(new TcpStream("127.0.0.1", Port), Ui);

            public void Dispose()
            {
                // Kill only a process still running, then wait for it to end. A second Dispose, as
                // in the timeout test where using follows an explicit call, finds it exited and
                // only waits.
                if (!process.HasExited) process.Kill();
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Polls every 20 ms until the condition holds or the time runs out, then asserts once
        /// more, so a late success still passes and a timeout fails.
        /// </summary>
        private static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < seconds) Thread.Sleep(20);
            Assert.True(condition());
        }

        /// <summary>
        /// Waits for the load's last step, the record of the connection, which follows IsReady and
        /// the sensor's Begin on the load thread.
        /// </summary>
        private static DeviceModel Loaded(Unit unit, DeviceModel device, int pushes)
        {
            // Pushes must rise above a count taken earlier, because a reconnect to the same port
            // has already pushed once for this connection.
            WaitFor(() => device.IsReady && Pushes(unit) > pushes);
            return device;
        }

        private static int Pushes(Unit unit)
        {
            // Counts only the entries whose connection string is this unit's.
            lock (App.Settings.Pushed) return App.Settings.Pushed.Count(x => x.Connection == $"tcp://127.0.0.1:{unit.Port}");
        }

        private static DeviceModel Load(Unit unit) => Loaded(unit, unit.Connect(), Pushes(unit));

        [Fact]
        public void ConnectLoadsTheWholeConfigurationAndRecordsTheConnection()
        {
            using var unit = new Unit();
            var device = Load(unit);
            var sensor = device.Sensor;

            Assert.Equal(100, device.LoadProgress);
            Assert.Null(device.LoadCurrent);
            Assert.False(sensor.HasChanges);
            Assert.Equal(("24017", "SELROVIA-012", new Version(0, 1, 2, 0)), (sensor.Serial, sensor.Model, sensor.BuildVersion));
            Assert.True(sensor.IsDHCP);
            Assert.Equal(0.12, sensor.RollOffset);
            Assert.Equal(25.0, sensor.GetMP(2).DistanceVectorX);
            Assert.Equal((Protocol.Custom, 38400, "$PSRMT"), (sensor.GetUart(2).Protocol, sensor.GetUart(2).BaudRate, sensor.GetUart(2).CustomProtocol.Header));
            Assert.Equal(new[] { 1, 2, 4 }, sensor.ActiveEthernets.Select(x => x.Index).OrderBy(x => x));
            Assert.Equal((3, 1000), (sensor.ActiveModbuses.Single().Index, sensor.ActiveModbuses.Single().Register));
            Assert.Equal(45, sensor.GetCraneNode(2).Offset);
            // The record holds connection, serial, firmware, hardware and build, in the order
            // Settings.Push takes them.
            lock (App.Settings.Pushed) Assert.Contains(($"tcp://127.0.0.1:{unit.Port}", "24017", "2.7.1", "3.2", "0.1.2.0"), App.Settings.Pushed);
            device.Close();
        }

        [Fact]
        public void AWrongPasswordTypedLateAsksAgainAndTheRightOneLoadsTheUnit()
        {
            // The device process is started with a password, so the load stops and asks for one.
            using var unit = new Unit("--password", "secret");
            var pushes = Pushes(unit);
            var device = unit.Connect();
            var requests = 0;
            device.PasswordRequest += () => requests++;

            WaitFor(() => requests == 1);
            // Waiting over three seconds makes the wrong password arrive late, after the prompt
            // has been open a while; the device must still ask again rather than give up.
            Thread.Sleep(3200);
            Ui.Invoke(() => device.Authorize("guess"));
            WaitFor(() => requests == 2);
            Thread.Sleep(300);
            Ui.Invoke(() => device.Authorize("secret"));

            // The count taken before Connect is used, since only the load after authorizing
            // records the connection.
            Loaded(unit, device, pushes);
            Assert.Equal("24017", device.Sensor.Serial);
            Assert.False(device.Sensor.HasChanges);
            lock (App.Settings.Pushed) Assert.Contains(App.Settings.Pushed, x => x.Connection == $"tcp://127.0.0.1:{unit.Port}" && x.Serial == "24017");
            device.Close();
        }

        [Fact]
        public void EditsSavedAsThePagesSaveThemAreThereAfterAReconnect()
        {
            using var unit = new Unit();
            var device = Load(unit);
            var sensor = device.Sensor;
            // Save runs BuildChanges and then CommitChanges for each name on the dispatcher; a
            // null name is used for the edits outside the named groups, here the offsets, the
            // crane node and the network.
            void Save(params string[] names) => Ui.Invoke(() =>
            {
                foreach (var name in names)
                {
                    device.BuildChanges(name);
                    device.CommitChanges(name);
                }
            });

            sensor.RollOffset = 1.5;
            sensor.GetCraneNode(3).Distance1 = 11.25;
            Save((string)null);
            sensor.GetMP(1).RollInversion = true;
            Save("MP_1");
            sensor.GetUart(3).OutputRate = 5;
            Save("Uart_3");
            // FindEmptyEthernet returns an unused slot, so its index is read back rather than
            // assumed.
            var ethernet = sensor.FindEmptyEthernet();
            ethernet.Enabled = true;
            ethernet.IP = "10.0.0.9";
            ethernet.Port = 6000;
            Save($"Ethernet_{ethernet.Index}");
            var modbus = sensor.FindEmptyModbus();
            modbus.Enabled = true;
            modbus.Register = 2000;
            // A Modbus output is saved in two steps: first the Ethernet group of the same index,
            // then its own Modbus group.
            Save($"Ethernet_{modbus.Index}", $"Modbus_{modbus.Index}");
            Assert.False(sensor.HasChanges);
            device.Close();

            // Reconnecting loads everything again from the device, so the checks below show the
            // device stored the values, not only the model.
            device = Load(unit);
            sensor = device.Sensor;
            Assert.Equal((1.5, 11.25, true, 5), (sensor.RollOffset, sensor.GetCraneNode(3).Distance1, sensor.GetMP(1).RollInversion, sensor.GetUart(3).OutputRate));
            Assert.Equal(("10.0.0.9", 6000), (sensor.GetEth(ethernet.Index).IP, sensor.GetEth(ethernet.Index).Port));
            Assert.Contains(sensor.ActiveEthernets, x => x.Index == ethernet.Index);
            Assert.Equal(2000, sensor.ActiveModbuses.Single(x => x.Index == modbus.Index).Register);

            var networkChanged = 0;
            device.NetworkChanged += () => networkChanged++;
            sensor.IsStaticNetwork = true;
            sensor.NetworkIP = "10.0.0.5";
            sensor.NetworkGateway = "10.0.0.1";
            Save((string)null);
            // Saving a switch to a static address must raise NetworkChanged exactly once.
            Assert.Equal(1, networkChanged);
            device.Close();
        }

        [Fact]
        public void CancelReturnsEditsToTheLoadedValuesAndAnnouncesTheNetworkRadios()
        {
            using var unit = new Unit();
            var device = Load(unit);
            var sensor = device.Sensor;
            // These edits are left unsaved so that cancel has something to undo.
            sensor.IsStaticNetwork = true;
            sensor.NetworkIP = "10.0.0.5";
            sensor.RollOffset = 1.5;
            sensor.GetUart(1).BaudRate = 9600;
            var seen = new List<string>();
            sensor.PropertyChanged += (s, e) => seen.Add(e.PropertyName);

            // CancelChanges runs on the dispatcher and puts back the values loaded from the
            // device.
            Ui.Invoke(device.CancelChanges);

            Assert.Equal((true, "", 0.12, 115200), (sensor.IsDHCP, sensor.NetworkIP, sensor.RollOffset, sensor.GetUart(1).BaudRate));
            Assert.False(sensor.HasChanges);
            // Either the property itself is announced, or a null or empty name, which tells
            // bindings that every property changed.
            Assert.True(seen.Contains(nameof(SensorModel.IsStaticNetwork)) || seen.Any(string.IsNullOrEmpty));
            device.Close();
        }

        [Fact]
        public void LoadedAnalogModesDecideWhetherAllChannelsShowAsOne()
        {
            // No device is needed here: ParseCommands is given answered Get commands directly.
            var sensor = new SensorModel();
            // Builds one parsed answer per channel, numbering the channels from 1 in argument
            // order, and marks each Done as a finished query would be.
            List<Command> Answers(params int[] modes) => modes.Select((mode, i) =>
            {
                var command = new GetAnalogChannelModeCommand(i + 1);
                Assert.True(command.Deserialize($"$aomans,{i + 1},{mode}"));
                command.State = CommandState.Done;
                return (Command)command;
            }).ToList();

            // Modes 3, 2, 4 and 2 differ, so AnalogAllSame is false; four 2s make it true, and
            // mode 2 is Current4_20, as the command tests show.
            sensor.ParseCommands(Answers(3, 2, 4, 2));
            Assert.False(sensor.AnalogAllSame);

            sensor.ParseCommands(Answers(2, 2, 2, 2));
            Assert.True(sensor.AnalogAllSame);
            Assert.True(sensor.AnalogAllCurrent4_20);
        }

        [Fact]
        public void ValuePollingBringsLiveFramesUntilItStops()
        {
            using var unit = new Unit();
            var device = Load(unit);
            var panel = device.Sensor.Values[1];

            // Polling starts on the dispatcher; waiting first for a frame and then for a different
            // heave shows that frames keep coming, not just one.
            Ui.Invoke(() => device.StartValuePolling(2));
            WaitFor(() => panel.Data != null);
            var first = panel.Data;
            WaitFor(() => panel.Data.Heave != first.Heave);

            // After StopPolling the panel must stay unchanged for a full second; each change
            // restarts the quiet clock, and eight seconds are allowed for frames already on the
            // way to drain.
            Ui.Invoke(device.StopPolling);
            var last = panel.Data;
            var quiet = Stopwatch.StartNew();
            WaitFor(() =>
            {
                if (panel.Data != last)
                {
                    last = panel.Data;
                    quiet.Restart();
                }
                return quiet.ElapsedMilliseconds > 1000;
            }, 8);
            device.Close();
        }

        [Fact]
        public void TerminalSendsATypedLineAndShowsWhatArrives()
        {
            using var unit = new Unit();
            var device = Load(unit);
            var received = "";
            // Each block of bytes is decoded as ASCII and appended, so a reply split across reads
            // still builds up the whole line.
            device.DataReceived += data => received += System.Text.Encoding.ASCII.GetString(data);

            Ui.Invoke(() => device.Send("$mdlget\r\n"));

            // The accumulated text is read through Ui.Invoke, on the dispatcher thread.
            WaitFor(() => ((string)Ui.Invoke(() => received)).Contains("$mdlans,SELROVIA-012\r\n"));
            device.Close();
        }

        [Fact]
        public void AUnitThatGoesAwayOrNeverAnswersEndsTimedOut()
        {
            using var unit = new Unit();
            var device = Load(unit);
            var timedOut = 0;
            device.TimedOut += () => timedOut++;

            // Killing the device process drops the link under a model that has already loaded.
            unit.Dispose();

            // TimedOut is raised after IsTimedOut is set.
            WaitFor(() => timedOut > 0);
            Assert.True(device.IsTimedOut);
            // The event is raised only once, and IsReady goes back to false.
            Assert.Equal(1, timedOut);
            Assert.False(device.IsReady);
            device.Close();

            // A new connection to the dead port must also end timed out and never become ready.
            var nowhere = unit.Connect();
            WaitFor(() => nowhere.IsTimedOut, 10);
            Assert.False(nowhere.IsReady);

            // A unit that takes the link and never answers: each query ends after its timeout.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var silent = new DeviceModel(new TcpStream("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port), Ui);
            // The listener accepts the connection but never reads or writes, so the first load
            // query reaches Done only once its timeout passes.
            WaitFor(() => silent.LoadCommands[0].State == CommandState.Done, 10);
            silent.Close();
            listener.Stop();
        }
    }
}
