/*
 * Drives a line-based ASCII command protocol to a sensor over a DataStream, using background
 * threads that share one receive queue. A load thread sends four identity queries and has
 * SensorModel parse them. It then builds a second list of queries that depends on the features
 * found, and extends that list as replies arrive. A long-lived poll thread afterwards repeats a
 * small, swappable set of queries, and a save thread writes a prepared list of set commands in
 * order. OnRead rebuilds frames from the byte stream, sends binary "$MP" frames to live-value
 * parsing, queues the rest and signals loadmutex for whichever loop is waiting. UI-facing
 * notifications go through the supplied Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using SELROVIA.Config.Annotations;
using SELROVIA.Config.Data;
using SELROVIA.Config.Streams;
using SELROVIA.Shared;
using SELROVIA.Shared.Commands;
using SELROVIA.Shared.Commands.Crane;
using SELROVIA.Shared.Commands.Ethernet;
using SELROVIA.Shared.Commands.Modbus;
using SELROVIA.Shared.Commands.MeasurementPoint;
using SELROVIA.Shared.Commands.Uart;

namespace SELROVIA.Config.Models
{
    /// <summary>
    /// The private constructor starts the poll thread and the public one starts loading, so a model
    /// begins talking to the device as soon as it is constructed.
    /// </summary>
    public sealed class DeviceModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Upper bound on custom UART protocol variables requested per port, however many the
        /// device reports.
        /// </summary>
        internal const int MaxCustomVariables = 20;
        
        /// <summary>
        /// Number of measurement points queried, numbered 1 to 3; live frames naming any other
        /// point are rejected.
        /// </summary>
        private const int MPs = 3;
        
        /// <summary>
        /// Ethernet channels probed, numbered 1 to 20; only enabled ones get their full settings
        /// queried.
        /// </summary>
        private const int Eths = 20;
        
        /// <summary>
        /// Crane nodes are queried as 1 to 5; the UART loop uses the same constant with a strict
        /// bound, so UART ports 1 to 4 are queried.
        /// </summary>
        private const int CraneNodes = 5;
        
        /// <summary>
        /// Milliseconds the poll loop waits for a reply before resending, and roughly the pause
        /// between poll passes.
        /// </summary>
        private const int PollDelay = 1000;
        
        /// <summary>
        /// Milliseconds between resends of an unanswered load command, also the length of each wait
        /// on loadmutex in the load loop.
        /// </summary>
        private const int RepeatDelay = 250;
        
        /// <summary>
        /// Milliseconds without an answered poll command or live frame after which the device is
        /// reported as timed out.
        /// </summary>
        private const int TimeoutDelay = 5000;
        
        /// <summary>
        /// Set by Close; every loop checks it to stop.
        /// </summary>
        private bool isDisposed;
            
        private readonly Dispatcher dispatcher;

        private readonly DataStream stream;

        private readonly SensorModel sensor;

        private readonly DataList<GetCommand> loadcommands;

        private readonly DataList<GetCommand> pollcommands;

        private GetCommand loadcurrent;

        private int loadindex;

        private bool isLoading;

        private bool isTimedOut;

        private bool isopen;

        /// <summary>
        /// Fixed 4096-byte buffer handed to each BeginRead; OnRead copies out of it before starting
        /// the next read.
        /// </summary>
        private readonly byte[] datarx;

        /// <summary>
        /// Bytes received but not yet consumed as complete frames; grows in OnRead and keeps only
        /// the tail after the last CRLF.
        /// </summary>
        private byte[] datapr;

        /// <summary>
        /// Signalled by OnRead whenever at least one complete frame was handled; both the load and
        /// poll loops wait on it and reset it.
        /// </summary>
        private readonly ManualResetEvent loadmutex;

        /// <summary>
        /// Reset after a password prompt so the load loop blocks until Authorize sets it again.
        /// </summary>
        private readonly ManualResetEvent passmutex;

        /// <summary>
        /// Set while a polling set is active; reset by StopPolling and at the start of every
        /// Start...Polling call.
        /// </summary>
        private readonly ManualResetEvent pollmutex;

        /// <summary>
        /// Signalled by OnWrite so the save loop sends one command at a time.
        /// </summary>
        private readonly ManualResetEvent savemutex;
        
        /// <summary>
        /// Lets WakeupPoll cut short the pause between poll passes.
        /// </summary>
        private readonly ManualResetEvent exitmutex;
        
        /// <summary>
        /// Text frames waiting to be matched to the current command; always used under its own lock
        /// because OnRead fills it from the stream's callback while the load, poll and save threads
        /// drain or clear it.
        /// </summary>
        private readonly Queue<string> messages;

        private readonly List<SetCommand> savecommands;

        private SetCommand savecurrent;

        private int saveindex;

        private bool isSaving;

        private bool ispollalive;
        
        private Thread loadthread;

        private Thread savethread;

        private readonly Thread pollthread;

        /// <summary>
        /// Backing delegates for the public events; the worker threads raise them through the
        /// dispatcher.
        /// </summary>
        private Action<byte[]> dataReceived;

        private Action networkChanged;

        private Action<string, int> portChanged;

        private Action passwordRequest;

        private Action timedout;

        /// <summary>
        /// Arrival time of the previous live frame, used only for the frequency statistics.
        /// </summary>
        private DateTime lastlivedata;

        /// <summary>
        /// Time of the last answered command or live frame; MaxValue keeps the elapsed time
        /// negative, so no timeout is reported before the first answer.
        /// </summary>
        private DateTime lastmessage = DateTime.MaxValue;

        /// <summary>
        /// Sets up shared state and starts the low-priority poll thread at once; with an empty poll
        /// list it idles in one-second waits until a Start...Polling call fills it.
        /// </summary>
        private DeviceModel()
        { 
            loadcommands   = new DataList<GetCommand>();
            pollcommands   = new DataList<GetCommand>();
            messages  = new Queue<string>();
            savecommands   = new List<SetCommand>();
            loadmutex  = new ManualResetEvent(false);
            savemutex  = new ManualResetEvent(false);
            pollmutex  = new ManualResetEvent(false);
            exitmutex  = new ManualResetEvent(false);
            // Only this event starts signalled, so the load loop is not held back before any
            // password prompt has been seen.
            passmutex  = new ManualResetEvent(true);
            sensor     = new SensorModel();
            datarx     = new byte[4096];
            datapr     = new byte[0];
            // The model counts as loading from construction until RunLoad finishes both passes.
            isLoading  = true;
            ispollalive= true;
            pollthread      = new Thread(RunPoll)
            {
                Name = "Polling Thread",
                IsBackground = true,
                Priority = ThreadPriority.Lowest
            };
            pollthread.Start();
            // Queues the four identity commands so the load thread starts with them.
            CreateInitCommands();
        }

        /// <summary>
        /// Assigns the stream and dispatcher before starting the load thread, which uses both
        /// immediately.
        /// </summary>
        public DeviceModel(DataStream stream, Dispatcher dispatcher) : this()
        {
            this.dispatcher = dispatcher;
            this.stream = stream;
            CreateInitThread();
            loadthread.Start();
        }
        
        private void CreateInitThread()
        {
            loadthread           = new Thread(RunLoad) { IsBackground = true, Name = "Load Thread" };
        }
        
        private void CreateWriteThread()
        {
            savethread          = new Thread(RunSave) { IsBackground = true, Name = "Save Thread" };
        }
        
        /// <summary>
        /// Resets the load list to the identity queries. Their replies decide which
        /// feature-dependent commands CreateLoadCommands adds, so they must run and be parsed
        /// first.
        /// </summary>
        private void CreateInitCommands()
        {
            loadcommands.Clear();
            loadindex = 0;
            
            loadcommands.Add(new GetSerialCommand());
            loadcommands.Add(new GetFirmwareVersionCommand());
            loadcommands.Add(new GetHardwareVersionCommand());
            loadcommands.Add(new GetModelCommand());
        }

        /// <summary>
        /// Appends the settings queries after the identity ones without resetting loadindex, so the
        /// second pass of RunLoadCommands continues at index 4. The choices depend on flags
        /// SensorModel set in the first parse (time aiding, custom units, build version) and on
        /// whether the link is serial. RunLoadCheck adds more commands later as replies arrive.
        /// </summary>
        private void CreateLoadCommands()
        {
            lock (loadcommands)
            {
                loadcommands.Add(new GetIPCommand());
                loadcommands.Add(new GetNetworkConfigCommand());
                loadcommands.Add(new GetPasswordCommand());
                loadcommands.Add(new GetCalibrationDateCommand());
                loadcommands.Add(new GetSerialPortNumberCommand());
                loadcommands.Add(new GetPortSwitchCommand());
                
                if (sensor.HasTimeAiding)
                {
                    loadcommands.Add(new GetTimeStatisticsCommand());
                    loadcommands.Add(new GetUnixTimeCommand());
                }

                loadcommands.Add(new GetKalmanAngularAccelerationCommand());
                loadcommands.Add(new GetKalmanAngularVelocityCommand());
                loadcommands.Add(new GetHeaveFilterDampingCommand());
                loadcommands.Add(new GetMaxHeavePeriodCommand());

                loadcommands.Add(new SELROVIA.Shared.Commands.Inputs.GetAidingInputSourceCommand());
                loadcommands.Add(new SELROVIA.Shared.Commands.Inputs.GetHeadingQueryCommand());
                loadcommands.Add(new SELROVIA.Shared.Commands.Inputs.GetVelocityQueryCommand());
                
                loadcommands.Add(new GetCraneActiveHeaveCompensationCommand());
                loadcommands.Add(new GetCenterOfGravityXCommand());
                loadcommands.Add(new GetCenterOfGravityYCommand());
                loadcommands.Add(new GetCenterOfGravityZCommand());
                
                loadcommands.Add(new GetRollOffsetCommand());
                loadcommands.Add(new GetPitchOffsetCommand());
                loadcommands.Add(new GetYawOffsetCommand());
                
                for (var i = 1; i <= MPs; ++i)
                {
                    loadcommands.Add(new GetRemoteHeaveFilterCommand(i));
                    loadcommands.Add(new GetAccelerationsFilterCommand(i));
                    loadcommands.Add(new GetSystemCoordinatesCommand(i));
                    loadcommands.Add(new GetTranslationalCoordinatesCommand(i));
                    loadcommands.Add(new GetInvertRollCommand(i));
                    loadcommands.Add(new GetInvertPitchCommand(i));
                    loadcommands.Add(new GetInvertYawCommand(i));
                    loadcommands.Add(new GetInvertSurgeCommand(i));
                    loadcommands.Add(new GetInvertSwayCommand(i));
                    loadcommands.Add(new GetInvertHeaveCommand(i));
                    loadcommands.Add(new GetMeasurementPointDistanceVectorCommand(i));
                }

                // Strict bound: UART ports 1 to 4.
                for (var i = 1; i < CraneNodes; ++i)
                {
                    loadcommands.Add(new GetUartOutputRateCommand(i));
                    loadcommands.Add(new GetUartProtocolCommand(i));
                    loadcommands.Add(new GetUartBaudRateCommand(i));
                    loadcommands.Add(new GetUartCustomProtocolSettingCommand(i));
                    loadcommands.Add(new GetUartCustomProtocolChecksumCommand(i));
                    loadcommands.Add(new GetUartCustomProtocolHeaderCommand(i));
                    loadcommands.Add(new GetMappingCommand(i));
                    
                    if (sensor.HasCustomUnitFeature)
                    {
                        loadcommands.Add(new GetUartCustomProtocolUnitCommand(i));
                    }
                }
                
                loadcommands.Add(new GetCraneQueryCommand());
                // Inclusive bound here, so crane nodes 1 to 5 are queried.
                for (var i = 1; i <= CraneNodes; ++i)
                {
                    loadcommands.Add(new GetCraneNodeCommand(i));
                }

                // Only the enabled flag is read for every channel; RunLoadCheck appends the
                // remaining ethernet queries for channels that report enabled.
                for (var i = 1; i <= Eths; ++i)
                {
                    loadcommands.Add(new GetEthernetEnabledCommand(i));
                }

                // The analog test is queued only on a serial link and from build FeatureAnalog on;
                // RunLoadCheck adds the channel queries when it reports the hardware available.
                if (stream is SerialStream && sensor.HasBuildVersion && sensor.BuildVersion >= SensorModel.FeatureAnalog)
                {
                    loadcommands.Add(new GetAnalogTestCommand());
                }
            }

            // Invoke is synchronous, so the UI sees the grown list before the second pass starts.
            dispatcher.Invoke(NotifyLoadCommandsChanged);
        }

        /// <summary>
        /// Runs the whole load sequence on the load thread. It opens the stream once and starts the
        /// receive chain, runs the identity pass, parses it, adds and runs the settings pass,
        /// parses again, then hands over to serial polling. CreateLoadCommands must follow the
        /// first parse because it reads the flags that parse sets.
        /// </summary>
        private void RunLoad()
        {
            // Reload reaches here with isopen already true, so the stream is not reopened and no
            // second read chain is started.
            if (!isopen)
            {
                var result = stream.BeginOpen(null, null);
                isopen = stream.EndOpen(result);
                if (!isopen)
                {
                    // Nothing answers, and no poll runs yet to report it: shown as a timeout.
                    isTimedOut = true;
                    dispatcher.Invoke(NotifyIsLoadingChanged);
                    return;
                }
                
                // Starts the OnRead chain; each OnRead issues the next read.
                stream.BeginRead(datarx, 0, datarx.Length, OnRead, null);
            }

            RunLoadCommands();

            if (isDisposed)
            {
                return;
            }

            // The whole list is handed to SensorModel, on the dispatcher thread.
            dispatcher.Invoke(new Action<List<GetCommand>>(sensor.ParseCommands), loadcommands);
            CreateLoadCommands();

            if (isDisposed)
            {
                return;
            }
            
            RunLoadCommands();
            // The second parse again covers the full list, identity commands included.
            dispatcher.Invoke(new Action<List<GetCommand>>(sensor.ParseCommands), loadcommands);
            isLoading = false;
            // Switches the poll thread to serial-number queries, which also restarts the timeout
            // clock.
            StartSerialPolling();
            dispatcher.Invoke(NotifyIsLoadingChanged);
            sensor.Begin();
            // Records this connection and the identity the device reported in the application
            // settings.
            App.Settings.Push(stream.ToString(), sensor.Serial, sensor.FirmwareVersion, sensor.HardwareVersion, sensor.BuildVersion.ToString());
        }

        /// <summary>
        /// Sends each command from loadindex onward and waits for a reply it accepts. An unanswered
        /// command is resent every RepeatDelay ms. After its timeout (3 s, or 50 ms for the analog
        /// test) it is marked done with whatever it holds. RunLoadCheck may insert or append
        /// commands during the pass; the loop re-reads Count, so they run in the same pass.
        /// </summary>
        private void RunLoadCommands()
        {
            // Clears any hold left over from an earlier pass.
            passmutex.Set();
            while (loadindex < loadcommands.Count && !isDisposed)
            {
                loadcurrent = loadcommands[loadindex];
                
                dispatcher.Invoke(NotifyLoadCurrentChanged);
                
                loadcurrent.State = CommandState.Pending;
                dispatcher.Invoke(loadcurrent.NotifyStateChanged);

                var text = loadcurrent.Serialize();
                var data = Encoding.ASCII.GetBytes(text);
                var timeout = TimeSpan.FromSeconds(3);

                // The analog test gets a much shorter timeout and, below, does not wait for
                // loadmutex to be signalled.
                if (loadcurrent is GetAnalogTestCommand)
                {
                    timeout = TimeSpan.FromMilliseconds(50);
                }

                // MinValue makes the first iteration send at once.
                var send = DateTime.MinValue;
                // Start time of this command; its timeout is measured from here, not from the last
                // resend.
                var start = DateTime.UtcNow;
                var done = false;
                while (!done && !isDisposed)
                {
                    // Blocks here while a password prompt is outstanding, until Authorize or Close
                    // sets passmutex; the command's timeout then starts again, so the time the
                    // password took does not count.
                    if (!passmutex.WaitOne(0))
                    {
                        passmutex.WaitOne();
                        start = DateTime.UtcNow;
                    }

                    var now = DateTime.UtcNow;
                    // Resends only when RepeatDelay has passed since the last send; otherwise the
                    // signal is cleared, so the wait below waits for new data.
                    if (now - send > TimeSpan.FromMilliseconds(RepeatDelay))
                    {
                        var result = stream.BeginWrite(data, 0, data.Length, null, null);
                        // A negative write result ends the pass only when the list has been
                        // emptied, as Close does.
                        if (stream.EndWrite(result) < 0 && loadcommands.Count == 0)
                        {
                            return;
                        }
                        if (isDisposed)
                        {
                            return;
                        }

                        send = now;
                    }
                    else
                    {
                        loadmutex.Reset();
                    }

                    // Proceeds when OnRead reported a frame within RepeatDelay, always for the
                    // analog test, and once the timeout has passed, so a command that nothing
                    // answers still ends.
                    if (loadmutex.WaitOne(RepeatDelay) || loadcurrent is GetAnalogTestCommand || DateTime.UtcNow - start >= timeout)
                    {
                        bool prompted = false;
                        
                        // Frames are consumed up to the first one the command accepts; frames
                        // before it are dropped and frames after it stay queued.
                        lock (messages)
                        {
                            while (messages.Count > 0)
                            {
                                var message = messages.Dequeue();

                                // This reply marks a password prompt; the flag is acted on after
                                // the drain, outside the queue lock.
                                if (message == "$elians,0")
                                {
                                    prompted = true;
                                }
                                
                                done = loadcurrent.Deserialize(message);
                                
                                if (done)
                                {
                                    break;
                                }
                            }
                        }

                        // Either an accepted reply or an expired timeout finishes the command; for
                        // example, a 3 s command with no reply ends on the first iteration at or
                        // after 3 s.
                        if (done || DateTime.UtcNow - start >= timeout)
                        {
                            done = true;
                            
                            // A finished command, even a timed-out one, counts as traffic for the
                            // poll loop's timeout check.
                            lastmessage = DateTime.UtcNow;
                            send = DateTime.MinValue;
                        }

                        if (prompted && passwordRequest != null)
                        {
                            dispatcher.Invoke(passwordRequest);
                            // Resetting after the UI call makes the next iteration block in
                            // passmutex.WaitOne until Authorize.
                            passmutex.Reset();
                        }
                        
                        // Called on every iteration of this branch, not only once the command is
                        // done; RunLoadCheck returns early while counts are zero or flags are false.
                        RunLoadCheck(loadcurrent, loadindex);
                        
                        loadmutex.Reset();
                    }
                }

                loadcurrent.State = CommandState.Done;
                dispatcher.Invoke(loadcurrent.NotifyStateChanged);
                dispatcher.Invoke(loadcurrent.NotifyTextChanged);
                loadindex++;
                
                dispatcher.Invoke(NotifyLoadCurrentChanged);

                // Progress is published only past the four identity commands, that is from the
                // fifth completed command on.
                if (loadindex > 4)
                {
                    dispatcher.Invoke(NotifyLoadProgressChanged);
                }
            }
            
            // Clearing the current command happens at the end of every pass, including the
            // identity pass.
            loadcurrent = null;

            dispatcher.Invoke(NotifyLoadCurrentChanged);
        }

        /// <summary>
        /// Grows the load list from a reply. Custom-protocol settings insert their variable queries
        /// right after the current position, so they run next. An enabled ethernet channel or an
        /// available analog unit appends its queries to the end. Returns without notifying when
        /// nothing was added.
        /// </summary>
        private void RunLoadCheck(GetCommand cmd, int index)
        {
            var uartsettings = cmd as GetUartCustomProtocolSettingCommand;
            if (uartsettings != null)
            {
                if (uartsettings.Variables <= 0)
                {
                    return;
                }

                // Example: at index 12 with Variables = 3, variable queries 1, 2, 3 land at 13,
                // 14, 15; a reported 25 is capped at MaxCustomVariables, 20.
                for (var i = 0; i < uartsettings.Variables && i < MaxCustomVariables; ++i)
                {
                    loadcommands.Insert(index + 1 + i, new GetUartCustomProtocolVariableCommand(uartsettings.Port, i + 1));
                }
            }
            else
            {
                var ethsettings = cmd as GetEthernetCustomProtocolSettingCommand;
                if (ethsettings != null)
                {
                    if (ethsettings.Variables <= 0)
                    {
                        return;
                    }

                    // Unlike the UART case, this count is not capped.
                    for (var i = 0; i < ethsettings.Variables; ++i)
                    {
                        loadcommands.Insert(index + 1 + i, new GetEthernetCustomProtocolVariableCommand(ethsettings.Index, i + 1));
                    }
                }
                else
                {
                    var eth = cmd as GetEthernetEnabledCommand;
                    if (eth != null)
                    {
                        if (!eth.Enabled)
                        {
                            return;
                        }

                        // Ethernet custom-protocol setting commands are added only here, so their
                        // own variables are expanded when these appended commands run.
                        var i = eth.Index;
                        
                        loadcommands.Add(new GetEthernetStatusCommand(i));
                        loadcommands.Add(new GetEthernetPauseCommand(i));
                        loadcommands.Add(new GetEthernetProtocolCommand(i));
                        loadcommands.Add(new GetEthernetOutputRateCommand(i));
                        loadcommands.Add(new GetEthernetTypeCommand(i));
                        loadcommands.Add(new GetEthernetMeasurementPointCommand(i));
                        loadcommands.Add(new GetEthernetSocketCommand(i));
                        loadcommands.Add(new GetEthernetCustomProtocolSettingCommand(i));
                        loadcommands.Add(new GetEthernetCustomProtocolChecksumCommand(i));
                        loadcommands.Add(new GetEthernetCustomProtocolHeaderCommand(i));
                        
                        loadcommands.Add(new GetModbusFunctionCommand(i));
                        loadcommands.Add(new GetModbusUnitCommand(i));
                        loadcommands.Add(new GetModbusStartRegisterCommand(i));
                        loadcommands.Add(new GetARPPeriodCommand(i));
                        loadcommands.Add(new GetARPReplyTimeoutCommand(i));
                        loadcommands.Add(new GetModbusTcpHandshakeStatusCommand(i));
                        loadcommands.Add(new GetModbusTcpHandshakeTimeoutCommand(i));
                        
                        // 17 queries per enabled channel, 18 when the custom unit feature is
                        // present.
                        if (sensor.HasCustomUnitFeature)
                        {
                            loadcommands.Add(new GetEthernetCustomProtocolUnitCommand(i));
                        }
                    }
                    else
                    {
                        var analogtest = cmd as GetAnalogTestCommand;
                        if (analogtest != null)
                        {
                            if (analogtest.Available)
                            {
                                loadcommands.Add(new GetAnalogVersionCommand());
                            
                                // Analog channels are numbered 1 to 4.
                                for (var i = 0; i < 4; ++i)
                                {
                                    loadcommands.Add(new GetAnalogChannelModeCommand(i + 1));
                                }
                            }
                            else
                            {
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
            
            // Asynchronous at Background priority, so the load thread does not wait on the UI.
            dispatcher.InvokeAsync(NotifyLoadCommandsChanged, DispatcherPriority.Background);
        }

        /// <summary>
        /// Poll thread body for the model's lifetime. Each pass sends every command in
        /// pollcommands, repeating one every PollDelay until it accepts a reply, then parses it
        /// into SensorModel on the dispatcher. It shares loadmutex and the message queue with the
        /// load loop, so whichever loop drains the queue first consumes a frame. Between passes it
        /// waits about a second, cut short by WakeupPoll.
        /// </summary>
        private void RunPoll()
        {
            var parse = new Action<Command>(sensor.ParseCommand);
            
            while (ispollalive)
            {
                // Reset so that only a WakeupPoll after this point ends the coming pause early.
                exitmutex.Reset();
                
                var i = 0;
                // Count is re-read each time, so a list replaced by a Start...Polling call takes
                // effect at the next index; the read and the replacements hold the list's lock, so
                // a list emptied after the check reads as a null entry.
                while (i < pollcommands.Count)
                {
                    GetCommand command;
                    lock (pollcommands)
                    {
                        command = i < pollcommands.Count ? pollcommands[i] : null;
                    }
                    // A null entry ends the pass early.
                    if (command == null)
                    {
                        break;
                    }

                    var text = command.Serialize();
                    var data = Encoding.ASCII.GetBytes(text);
                    var done = false;

                    while (!done && !isDisposed)
                    {
                        // More than TimeoutDelay (5000 ms) since the last answered command or live
                        // frame raises the timeout, once per episode.
                        var elapsed = DateTime.UtcNow - lastmessage;
                        if (elapsed.TotalMilliseconds > TimeoutDelay)
                        {
                            Timeout();
                        }
                        
                        var result = stream.BeginWrite(data, 0, data.Length, null, null);
                        stream.EndWrite(result);
                        
                        if (command is GetPollDataCommand && App.LiveStats)
                        {
                            lock (Printing.Sync)
                            {
                                Printing.WriteTime();
                                Printing.WriteNoticeLine(command.Text);
                            }
                        }

                        // Waits up to PollDelay for OnRead; on a miss the command is simply
                        // resent.
                        if (loadmutex.WaitOne(PollDelay))
                        {
                            lock (messages)
                            {
                                while (messages.Count > 0)
                                {
                                    var message = messages.Dequeue();
                                    // Frames the command does not accept are discarded. The first
                                    // accepted one counts as traffic, ends any timeout and is
                                    // parsed synchronously before the next command.
                                    if (command.Deserialize(message))
                                    {
                                        done = true;
                                        lastmessage = DateTime.UtcNow;
                                        Recovered();
                                        dispatcher.Invoke(parse, command);
                                        i++;
                                        break;
                                    }
                                }
                            }

                            loadmutex.Reset();
                        }
                    }
                }

                // With polling active, pollmutex is already set, so the pause is the wait of up to
                // PollDelay on exitmutex; when stopped, the pollmutex wait itself times out after
                // PollDelay.
                if (pollmutex.WaitOne(PollDelay))
                {
                    exitmutex.WaitOne(PollDelay);
                }
            }
        }
        
        /// <summary>
        /// Sets exitmutex as well as pollmutex, so a pause already in progress ends at once.
        /// </summary>
        private void WakeupPoll()
        {
            exitmutex.Set();
            pollmutex.Set();
        }
        
        /// <summary>
        /// Save thread body; state is the change-set name passed to CommitChanges. Stale frames are
        /// cleared first, all commands are written, then Commit and Begin are called on SensorModel
        /// with the same name. Afterwards NetworkChanged is raised once per network config command,
        /// and PortChanged for a baud rate change on the port in use.
        /// </summary>
        private void RunSave(object state)
        {
            var name = state as string;
            
            lock (messages)
            {
                messages.Clear();
            }

            RunSaveCommands();
            
            isSaving = false;
            dispatcher.Invoke(NotifyIsSavingChanged);
            
            sensor.Commit(name);
            sensor.Begin(name);
            
            foreach (var command in savecommands)
            {
                if (command is SetNetworkConfigCommand && networkChanged != null)
                {
                    dispatcher.Invoke(networkChanged);
                }

                var baudrate = command as SetUartBaudRateCommand;
                // Only a baud rate change on the port this serial link uses is reported, together
                // with the current serial port name.
                if (baudrate != null && baudrate.Port == Sensor.PortNumber && portChanged != null && stream is SerialStream current)
                {
                    dispatcher.Invoke(portChanged, current.PortName, baudrate.Baudrate);
                }
            }
        } 
        
        /// <summary>
        /// Writes the save list in order without waiting for replies. Each write must complete
        /// (OnWrite) and is followed by a fixed pause: 50 ms, or 200 ms for analog channel modes.
        /// saveindex is not reset here; CommitChanges sets it to 0.
        /// </summary>
        private void RunSaveCommands()
        {
            // On a serial link, baud rate commands for the port in use move to the end in their
            // original order, so every other setting is sent before the link speed changes.
            // BuildChanges already moved network config commands to the end, so these land after
            // them.
            if (stream is SerialStream)
            {
                var baudrates = savecommands.Where(x =>
                {
                    var cmd = x as SetUartBaudRateCommand;
                    return cmd != null && cmd.Port == Sensor.PortNumber;
                }).ToList();

                foreach (var command in baudrates)
                {
                    savecommands.Remove(command);
                }

                foreach (var command in baudrates)
                {
                    savecommands.Add(command);
                }
            }
            
            while (saveindex < savecommands.Count)
            {
                savecurrent = savecommands[saveindex];
                
                dispatcher.Invoke(NotifySaveCurrentChanged);
                
                savecurrent.State = CommandState.Pending;
                dispatcher.Invoke(savecurrent.NotifyStateChanged);

                var text = savecurrent.Serialize();
                var data = Encoding.ASCII.GetBytes(text);

                var wait = 50; 
                if (savecurrent is SetAnalogChannelModeCommand)
                {
                    wait = 200;
                }

                // Reset before the write so that only this write's completion releases the wait.
                savemutex.Reset();
                stream.BeginWrite(data, 0, data.Length, OnWrite, null);
                savemutex.WaitOne();
                
                Thread.Sleep(wait);
                
                savecurrent.State = CommandState.Done;
                dispatcher.Invoke(savecurrent.NotifyStateChanged);
                dispatcher.Invoke(savecurrent.NotifyTextChanged);
                saveindex++;
                
                dispatcher.Invoke(NotifySaveCurrentChanged);
                dispatcher.Invoke(NotifySaveProgressChanged);
            }
            
            savecurrent = null;

            dispatcher.Invoke(NotifySaveCurrentChanged);
        }

        /// <summary>
        /// Receive callback: appends the new bytes to datapr, hands a raw copy to DataReceived,
        /// cuts out every complete "$...\r\n" frame and starts the next read. Frames beginning
        /// "$MP" go to ParseLiveData and the rest to the message queue. loadmutex is set if any
        /// frame was handled.
        /// </summary>
        private void OnRead(IAsyncResult ar)
        {
            var read = stream.EndRead(ar);
            // A result of -1 (a failed read) or 0 (the peer closed the link) ends the read chain
            // without starting another read.
            if (read <= 0)
            {
                return;
            }

            var offset = datapr.Length;
            var total = offset + read;
            Array.Resize(ref datapr, total);
            Array.Copy(datarx, 0, datapr, offset, read);

            if (dataReceived != null)
            {
                // Subscribers get their own copy of just this read, taken before framing.
                var data = new byte[read];
                Array.Copy(datarx, 0, data, 0, read);
                dispatcher.Invoke(dataReceived, data);
            }

            var loaded = false;
            var parsed = 0;

            // A frame starts at the first '$' seen while no frame is open and ends at a '\n'
            // preceded by '\r'; bytes outside frames are skipped.
            for (int start = -1, i = 0; i < datapr.Length; ++i)
            {
                var ca = datapr[i];
                
                if (ca == '$' && start == -1)
                {
                    start = i;
                }
                
                if (ca == '\n' && i != 0 && datapr[i - 1] == '\r' && start != -1)
                {
                    // The length excludes the CRLF: "$AB\r\n" starting at index 0 ends at i = 4,
                    // giving len = 4 - 0 - 1 = 3 and the text "$AB".
                    var len = i - start - 1;
                    var msg = Encoding.ASCII.GetString(datapr, start, len);

                    if (msg.StartsWith("$MP"))
                    {
                        ParseLiveData(datapr, start, len);
                    }
                    else
                    {
                        lock (messages)
                        {
                            messages.Enqueue(msg);
                        }
                    }
                    
                    // parsed keeps the index of the last frame's '\n'.
                    parsed = i;
                    start = -1;
                    loaded = true;
                }
            }

            if (parsed > 0)
            {
                // Keeps only the bytes after that '\n'; for example, 10 bytes with the last frame
                // ending at 6 leave bytes 7 to 9 as a 3-byte datapr, which may hold the start of
                // the next frame.
                Array.Copy(datapr, parsed + 1, datapr, 0, datapr.Length - parsed - 1);
                Array.Resize(ref datapr, datapr.Length - parsed - 1);
            }

            // The next read is started before signalling, so reading continues while the loops
            // process the queue.
            stream.BeginRead(datarx, 0, datarx.Length, OnRead, null);
            if (loaded)
            {
                loadmutex.Set();
            }
        }
        
        /// <summary>
        /// Completes a save write and releases RunSaveCommands for the next one.
        /// </summary>
        private void OnWrite(IAsyncResult r)
        {
            stream.EndWrite(r);
            savemutex.Set();
        }
        
        /// <summary>
        /// Decodes one binary live frame; offset points at the '$' and length excludes the CRLF.
        /// The layout is "$MP", a digit 1 to 3 choosing the measurement point, then 18 16-bit
        /// values: 4 + 36 = 40 bytes. Other lengths or digits are rejected, and logged only when
        /// LiveStats is on.
        /// </summary>
        private void ParseLiveData(byte[] data, int offset, int length)
        {
            if (length != 40)
            {
                if (App.LiveStats)
                {
                    lock (Printing.Sync)
                    {
                        Printing.WriteTime();
                        Printing.WriteCriticalLine(
                            $"Incorrect live message size, expected = 40, got = {length}");
                    }
                }
                return;
            }

            int index;
            var mp = (char) data[offset + 3];
            switch (mp)
            {
                case '1': index = 1; break;
                case '2': index = 2; break;
                case '3': index = 3; break;
                default:
                    if (App.LiveStats)
                    {
                        lock (Printing.Sync)
                        {
                            Printing.WriteTime();
                            Printing.WriteCriticalLine($"Incorrect MP Value = {(byte) mp:0xFF}");
                        }
                    }

                    return;
            }

            var now = DateTime.UtcNow;

            if (App.LiveStats)
            {
                // On the first frame lastlivedata is still DateTime.MinValue, so delta is far
                // above 100 and nothing is logged.
                var delta = (now - lastlivedata).TotalSeconds;

                if (delta is > 0 and < 100)
                {
                    // Example: frames 0.1 s apart give 10 Hz (success), 0.15 s gives 6 Hz
                    // (warning), 0.25 s gives 4 Hz (critical).
                    var freq = (int)(1d / delta);
                    var line = $"Live Data Performance: {freq}Hz";

                    lock (Printing.Sync)
                    {
                        Printing.WriteTime();
                        switch (freq)
                        {
                            case >= 9:
                                Printing.WriteSuccessLine(line);
                                break;
                            case > 5:
                                Printing.WriteWarningLine(line);
                                break;
                            default:
                                Printing.WriteCriticalLine(line);
                                break;
                        }
                    }
                }
            }

            lastlivedata = now;
            // Live frames count as traffic for the poll loop's timeout check.
            lastmessage = now;

            var values = new ValueDataModel();
            
            for (var i = 0; i < 18; ++i)
            {
                // Value i sits at offset + 4 + 2i; BitConverter uses the machine's byte order,
                // little-endian on x86 and x64.
                var start = offset + 4 + (i * 2);
                var raw = BitConverter.ToInt16(data, start);
                // Fixed scale of 0.01: a raw 1234 becomes 12.34.
                var value = raw * 0.01;

                switch (i)
                {
                    case 0: values.Roll = value; break;
                    case 1: values.Pitch = value; break;
                    // Yaw is read unsigned, so raw 0xFFFF becomes 655.35 instead of -0.01.
                    case 2: values.Yaw = (ushort) raw * 0.01; break;
                    case 3: values.RollVelocity = value; break;
                    case 4: values.PitchVelocity = value; break;
                    case 5: values.YawVelocity = value; break;
                    case 6: values.RollAcceleration = value; break;
                    case 7: values.PitchAcceleration = value; break;
                    case 8: values.YawAcceleration = value; break;
                    case 9: values.Surge = value; break;
                    case 10: values.Sway = value; break;
                    case 11: values.Heave = value; break;
                    case 12: values.SurgeVelocity = value; break;
                    case 13: values.SwayVelocity = value; break;
                    case 14: values.HeaveVelocity = value; break;
                    case 15: values.SurgeAcceleration = value; break;
                    case 16: values.SwayAcceleration = value; break;
                    case 17: values.HeaveAcceleration = value; break;
                }
            }

            // Measurement point digit 1 to 3 maps to array index 0 to 2; the inversion flags are
            // copied from that point's settings.
            var mpi = index - 1;
            values.RollInversion = sensor.MeasurementPoints[mpi].RollInversion;
            values.PitchInversion = sensor.MeasurementPoints[mpi].PitchInversion;
            sensor.Values[mpi].Data = values;

            // Notified asynchronously at Background priority; the values object is replaced, not
            // modified.
            dispatcher.InvokeAsync(sensor.Values[mpi].NotifyDataChanged, DispatcherPriority.Background);
        }
        
        /// <summary>
        /// Reports a timeout once per episode and only while something is being polled; Recovered
        /// clears it, and IsReady is false while it holds.
        /// </summary>
        private void Timeout()
        {
            if (isTimedOut)
            {
                return;
            }

            if (pollcommands.Count == 0)
            {
                return;
            }
            
            isTimedOut = true;

            if (timedout != null)
            {
                dispatcher.Invoke(timedout);
            }

            // Raises IsLoading, IsTimedOut and IsReady on the calling thread.
            NotifyIsLoadingChanged();
        }

        private void Recovered()
        {
            if (!isTimedOut)
            {
                return;
            }

            isTimedOut = false;
            NotifyIsLoadingChanged();
        }
        
        private void NotifyLoadCommandsChanged()
        {
            loadcommands.Reset();
        }
        
        private void NotifyLoadCurrentChanged()
        {
            OnPropertyChanged(nameof(LoadCurrent));
        }
        
        private void NotifySaveCurrentChanged()
        {
            OnPropertyChanged(nameof(SaveCurrent));
        }
        
        private void NotifyLoadProgressChanged()
        {
            OnPropertyChanged(nameof(LoadProgress));
        }
        
        private void NotifySaveProgressChanged()
        {
            OnPropertyChanged(nameof(SaveProgress));
        }
        
        /// <summary>
        /// Grouped because IsReady depends on both flags.
        /// </summary>
        private void NotifyIsLoadingChanged()
        {
            OnPropertyChanged(nameof(IsLoading));
            OnPropertyChanged(nameof(IsTimedOut));
            OnPropertyChanged(nameof(IsReady));
        }
        
        private void NotifyIsSavingChanged()
        {
            OnPropertyChanged(nameof(IsSaving));
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The accessors store handlers in the private delegate fields, which the worker threads
        /// raise through the dispatcher.
        /// </summary>
        public event Action<byte[]> DataReceived
        {
            add => dataReceived += value;
            remove => dataReceived -= value;
        }

        public event Action NetworkChanged
        {
            add => networkChanged += value;
            remove => networkChanged -= value;
        }
        
        public event Action<string, int> PortChanged
        {
            add => portChanged += value;
            remove => portChanged -= value;
        }

        public event Action PasswordRequest
        {
            add => passwordRequest += value;
            remove => passwordRequest -= value;
        }

        public event Action TimedOut
        {
            add => timedout += value;
            remove => timedout -= value;
        }

        /// <summary>
        /// Write without waiting for completion; any reply lands in the shared queue and in
        /// DataReceived.
        /// </summary>
        public void Send(string text)
        {
            var data = Encoding.ASCII.GetBytes(text);
            stream.BeginWrite(data, 0, data.Length, null, null);
        }

        /// <summary>
        /// Answers a password prompt. It sends the password query and drops queued frames, so the
        /// blocked load loop does not take them for its reply. It then releases passmutex; the load
        /// loop resumes and, once RepeatDelay has passed since its last send, resends its current
        /// command.
        /// </summary>
        public void Authorize(string password)
        {
            Send("$eliqry," + password + "\r\n");
            
            lock (messages)
            {
                messages.Clear();
            }
            
            passmutex.Set();
        }

        /// <summary>
        /// Restarts loading from the identity queries on a new thread; ignored while a load is
        /// running. The stream stays open and the existing read chain keeps delivering.
        /// </summary>
        public void Reload()
        {
            if (isLoading)
            {
                return;
            }

            sensor.Clear();

            isLoading = true;
            NotifyIsLoadingChanged();

            CreateInitCommands();
            OnPropertyChanged(nameof(LoadCommands));
            NotifyLoadProgressChanged();
            NotifyLoadCurrentChanged();

            loadthread          = new Thread(RunLoad) { IsBackground = true, Name = "Command Thread" };
            loadthread.Start();
        }

        /// <summary>
        /// Each Start...Polling method replaces the poll list and wakes the poll thread; this one
        /// queries the status of every channel the sensor marks enabled.
        /// </summary>
        public void StartEthernetPolling()
        {
            lock (pollcommands)
            {
                pollcommands.Clear();
                pollmutex.Reset();
      
                foreach (var item in sensor.Ethernets)
                {
                    if (item.Enabled)
                    {
                        pollcommands.Add(new GetEthernetStatusCommand(item.Index));
                    }
                }
            }

            WakeupPoll();
        }
        
        public void StartIPPolling()
        {
            lock (pollcommands)
            {
                pollcommands.Clear();
                pollmutex.Reset();
                pollcommands.Add(new GetIPCommand());
            }
            WakeupPoll();
        }
        
        public void StartValuePolling(int mp)
        {
            lock (pollcommands)
            {
                pollcommands.Clear();
                pollmutex.Reset();
                pollcommands.Add(new GetPollDataCommand(mp));
            }
            WakeupPoll();
        }
        
        public void StartAidingPolling()
        {
            lock (pollcommands)
            {
                pollcommands.Clear();
                pollmutex.Reset();
            
                pollcommands.Add(new SELROVIA.Shared.Commands.Inputs.GetHeadingQueryCommand());
                pollcommands.Add(new SELROVIA.Shared.Commands.Inputs.GetVelocityQueryCommand());

                if (sensor.HasTimeAiding)
                {
                    pollcommands.Add(new GetTimeStatisticsCommand());
                }
            }
            
            WakeupPoll();
        }
        
        public void StartCranePolling()
        {
            lock (pollcommands)
            {
                pollcommands.Clear();
                pollmutex.Reset();
                pollcommands.Add(new GetCraneQueryCommand());
            }
            WakeupPoll();
        }

        public void StartSerialPolling()
        {
            // Restarting the timeout clock keeps time spent before this call from counting toward
            // a timeout.
            lastmessage = DateTime.UtcNow;

            lock (pollcommands)
            {
                pollcommands.Clear();
                pollmutex.Reset();
                pollcommands.Add(new GetSerialCommand());
            }
            WakeupPoll();
        }

        /// <summary>
        /// The poll thread keeps running with an empty list, idling in PollDelay waits.
        /// </summary>
        public void StopPolling()
        {
            lock (pollcommands)
            {
                pollmutex.Reset();
                pollcommands.Clear();
            }
        }

        public void BuildChanges()
        {
            BuildChanges(null);
        }
        
        /// <summary>
        /// Fills the save list from the sensor's change set for name, then moves every network
        /// config command to the end, keeping their relative order.
        /// </summary>
        public void BuildChanges(string name)
        {
            savecommands.Clear();

            foreach (var command in sensor.GetChangeSet(name))
            {
                savecommands.Add(command);
            }
            
            // Network
            var later = new List<SetCommand>();
            // Example: [A, Net, B] becomes [A, B, Net]; i-- revisits the index that the removal
            // shifted the next command into.
            for (var i = 0; i < savecommands.Count; ++i)
            {
                var command = savecommands[i];
                if (command is SetNetworkConfigCommand)
                {
                    savecommands.RemoveAt(i);
                    later.Add(command);
                    i--;
                }
            }

            foreach (var command in later)
            {
                savecommands.Add(command);
            }

            OnPropertyChanged(nameof(SaveCommands));
        }

        public void CommitChanges()
        {
            CommitChanges(null);
        }
        
        /// <summary>
        /// Starts the save thread and blocks the caller until it finishes, while the loop below
        /// keeps the application dispatcher processing queued work.
        /// </summary>
        public void CommitChanges(string name)
        {
            isSaving = true;
            saveindex = 0;
            dispatcher.Invoke(NotifyIsSavingChanged);

            CreateWriteThread();
            savethread.Start(name);
            while (!savethread.Join(5))
            {
                // An empty Background-priority Invoke on the calling thread first runs operations
                // queued at higher priority. When the model's dispatcher is the application's,
                // this includes the save thread's own synchronous Invoke calls, which would
                // otherwise wait on the blocked thread.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
            }
        }

        /// <summary>
        /// Discards the prepared commands and calls Rollback then Begin on the sensor.
        /// </summary>
        public void CancelChanges()
        {
            savecommands.Clear();
            OnPropertyChanged(nameof(SaveCommands));
            sensor.Rollback();
            sensor.Begin();
        }

        public void Close()
        {
            // Set first so the loops see it and stop issuing work.
            isDisposed = true;
            var result = stream.BeginClose(null, null);
            stream.EndClose(result);
            stream.Dispose();

            // Emptying the list makes the load loop's condition false.
            loadcommands.Clear();
            
            ispollalive = false;
            StopPolling();
            // Setting every event wakes threads blocked on them so they can see the flags and
            // exit.
            passmutex.Set();
            pollmutex.Set();
            exitmutex.Set();
        }

        /// <summary>
        /// Sends two unix time commands back to back without waiting; the first passes false, the
        /// second the sensor's GPS aiding flag.
        /// </summary>
        public void SyncTime()
        {
            var cmd = new SetUnixTimeCommand(false);
            var cmd2 = new SetUnixTimeCommand(sensor.GPSAiding);
            var text = cmd.Serialize();
            var text2 = cmd2.Serialize();
            var data = Encoding.ASCII.GetBytes(text);
            var data2 = Encoding.ASCII.GetBytes(text2);
            stream.BeginWrite(data, 0, data.Length, null, null);
            stream.BeginWrite(data2, 0, data2.Length, null, null);
        }
        
        public DataStream Stream => stream;
        
        public SensorModel Sensor => sensor;

        public bool IsReady => !isLoading && !isTimedOut;

        public List<GetCommand> LoadCommands => loadcommands;

        public List<SetCommand> SaveCommands => savecommands;

        public GetCommand LoadCurrent => loadcurrent;

        public SetCommand SaveCurrent => savecurrent;

        public bool IsLoading => isLoading;

        public bool IsTimedOut => isTimedOut;

        public bool IsSaving => isSaving;

        /// <summary>
        /// Percentage of load commands done. While the last command runs the index is Count - 1,
        /// which already reports 100; otherwise it is index / Count, so 10 of 40 gives 25. The list
        /// grows during loading, so the value can fall.
        /// </summary>
        public double LoadProgress
        {
            get
            {
                if (loadindex == 0)
                {
                    return 0;
                }

                if (loadindex == (loadcommands.Count - 1))
                {
                    return 100;
                }

                return ((double)loadindex / loadcommands.Count) * 100;
            }
        }

        /// <summary>
        /// Same scheme for the save list, whose length is fixed during a save.
        /// </summary>
        public double SaveProgress
        {
            get
            {
                if (saveindex == 0)
                {
                    return 0;
                }

                if (saveindex == (savecommands.Count - 1))
                {
                    return 100;
                }

                return ((double)saveindex / savecommands.Count) * 100;
            }
        }
    }
}
