/*
 * Scans the machine's serial ports for devices on a background thread and keeps a list of those
 * that answer. Each round queues one thread-pool job per port, waits until a shared count of
 * pending jobs reaches zero, then pauses three seconds. A job tries each configured baud rate,
 * asks for serial number, firmware and hardware version, and adds or updates an entry through the
 * dispatcher. Stop clears the alive flag, closes open ports and wakes the worker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;

using SELROVIA.Config.Models;
using SELROVIA.Shared;
using SELROVIA.Shared.Commands;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace SELROVIA.Config.Services
{
	public static class SerialService
	{
		static SerialService( )
		{
			try
			{
				// Port names are read once at type initialization and never refreshed; if that
				// fails, the empty list makes every round queue nothing.
				ports = SerialPort.GetPortNames( );
			}
			catch ( Exception e )
			{
				ports = new string[ 0 ];
				Printing.WriteTime( );
				Printing.WriteException( e );
			}
		}

		private static Dispatcher dispatcher;
		private static readonly ManualResetEvent sleeper = new ManualResetEvent( false );
		private static bool isalive;
		private static readonly string[ ] ports;
		private static readonly ObservableCollection<HistoryItemModel> sensors = new ObservableCollection<HistoryItemModel>( );

		private static void Run( )
		{
			while ( isalive )
			{
				// Startup the mutex
				portmutex.Reset( );
				// Counts the jobs still running this round; the job that decrements it to zero
				// sets portmutex.
				portjobs = ports.Length;

				Printing.WriteTime( );
				Printing.WriteNoticeLine( "Queueing available ports for scan." );
				for ( int idx = 0; idx < portjobs; idx++ )
				{
					var port = ports[ idx ];

					ManualResetEvent manualResetEvent;
					lock ( portblock )
					{
						if ( !portblock.TryGetValue( port, out manualResetEvent ) )
						{
							manualResetEvent = new ManualResetEvent( true );
							portblock.Add( port, manualResetEvent );
						}
					}

					Printing.WriteTime( );
					Printing.WriteNoticeLine( "Queueing " + port + " for scan." );
					// A job that could not be queued is counted as done at once.
					if ( !ThreadPool.QueueUserWorkItem( CheckPort, port ) )
						Interlocked.Decrement( ref portjobs );
				}

				// With no ports, or no job queued, the count is already zero and nothing would set
				// the event, so the wait is skipped.
				if ( portjobs != 0 )
					portmutex.WaitOne( );

				// Wait for 3 seconds
				sleeper.WaitOne( 3000 );
			}

			// At this point, we should be quiting, make sure any port we have open are closed
			// Can happen if Thread is aborted Randomly in its middle
			lock ( portref )
			{
				foreach ( KeyValuePair<string, SerialPort> kvp in portref )
				{
					try
					{
						kvp.Value.Dispose( );
					}
					catch ( ObjectDisposedException )
					{
					}
					catch ( Exception )
					{
						// Cant print, program is likely aborting
					}
				}
				portref.Clear( );
			}
		}

		private static readonly object portlock = new object( );
		private static readonly ManualResetEvent portmutex = new ManualResetEvent( false );
		private static readonly Dictionary<string, ManualResetEvent> portblock = new Dictionary<string, ManualResetEvent>( );
		private static readonly Dictionary<string, SerialPort> portref = new Dictionary<string, SerialPort>( );

		private static void CheckPort( object state )
		{
		    String name = ( String ) state;

		    lock ( sensors )
		    {
		        // A port with an entry seen in the last ten seconds is skipped this round. The
		        // prefix match ignores the baud-rate part of the id.
		        if ( sensors.Where( x => x.ID.StartsWith( "serial://" + name + ":" ) && DateTime.Now - x.LastAccess < TimeSpan.FromSeconds( 10 ) ).Any( ) )
		        {
		            if ( Interlocked.Decrement( ref portjobs ) == 0 )
		                portmutex.Set( );
		            return;
		        }
		    }

			ManualResetEvent portDown;
			lock ( portblock )
				portDown = portblock[ name ];
			// Held unsignaled while this job uses the port, so Stop can wait for the job to let go
			// of it.
			portDown.Reset( );

			bool found = false;
			GetSerialCommand cmd = new GetSerialCommand();
			GetFirmwareVersionCommand frm = new GetFirmwareVersionCommand();
			GetHardwareVersionCommand hwr = new GetHardwareVersionCommand();
			SerialPort port = null;

			Stopwatch timer = new Stopwatch( );
			timer.Start( );

			var foundrate = 0;
			for ( int i = 0; i < UI.ScanRates.Length; i++ )
			{
				var rate = UI.ScanRates[ i ];
				var timeout = UI.ScanTimeouts[ i ];

				try
				{
					if ( !isalive ) break;
					// open serial port
					var commands = new Queue<GetCommand>( );
					commands.Enqueue( cmd );
					commands.Enqueue( frm );
					commands.Enqueue( hwr );

					port = new SerialPort( name, rate )
					{
						NewLine = "\r\n",
						ReadTimeout = timeout,
						WriteTimeout = timeout
					};

					lock ( portref )
						portref[ name ] = port;

					port.Open( );

					// set the baud rate
					port.Write( "\r\n" );
					Thread.Sleep( 5 );
					port.Write( "\r\n" );

					bool sent = false;
					var start = DateTime.UtcNow;
					var last = DateTime.UtcNow;
					var min = UI.ScanWait[ i ];
					// The window starts at ScanWait for this rate, and each answer or
					// unknown-command error extends it by the same amount; with a ScanWait of 200
					// ms, three accepted answers let the exchange run up to 800 ms.
					while ( DateTime.UtcNow - start < TimeSpan.FromMilliseconds( min ) && commands.Count > 0 )
					{
						if ( !isalive ) break;
						var top = commands.Peek( );

						// Writes the current command again once 75 ms have passed since it was
						// last written.
						if ( !sent || DateTime.UtcNow - last > TimeSpan.FromMilliseconds( 75 ) )
						{
							port.Write( top.Serialize( ) );
							sent = true;
							last = DateTime.UtcNow;
						}

						var line = port.ReadLine( );

						if ( String.IsNullOrEmpty( line ) ) continue;
						if ( line.StartsWith( "$errans, unknown command" ) )
						{
							// The device did not take the command, so it is written again on the
							// next pass and the window is extended.
							min += UI.ScanWait[ i ];
							sent = false;
							continue;
						}

						if ( top.Deserialize( line ) )
						{
							min += UI.ScanWait[ i ];
							commands.Dequeue( );
							sent = false;
							found = true;
						}
					}

					port.Close( );
				}
				catch ( TimeoutException )
				{
					// we probably are at the wrong baud rate, continue
					continue;
				}
				catch ( ObjectDisposedException )
				{
					// we were closed
					break;
				}
				catch ( IOException )
				{
					// failed to open port, likely program itself is just trying too quickly
					// or device removed
					break;
				}
				catch ( UnauthorizedAccessException )
				{
					// Access denied is treated like a timeout, and the next baud rate is tried.
					continue;
				}
				catch ( Exception )
				{
					break;
				}
				finally
				{
					lock ( portref )
					{
						// Only a port that is still registered is disposed here; if Stop has
						// already removed and closed it, Remove returns false.
						if ( portref.Remove( name ) )
						{
							try
							{
								port?.Dispose( );
							}
							catch ( ObjectDisposedException )
							{
							}
							catch
							{
							}
						}
					}
				}

				// Any accepted answer ends the rate loop at this rate, even if later commands went
				// unanswered.
				if ( !found ) continue;
				foundrate = rate;
				break;
			}

			timer.Stop( );
			Console.WriteLine( $"Port {name} scanned in {timer.ElapsedMilliseconds}ms" );

			portDown.Set( );
			if ( Interlocked.Decrement( ref portjobs ) == 0 )
				portmutex.Set( );

			// Not found
			if ( String.IsNullOrEmpty( cmd.Serial ) ||
				 String.IsNullOrEmpty( frm.FirmwareVersion ) ||
				 String.IsNullOrEmpty( hwr.Version ) )
				return;

			var id = $"serial://{name}:{foundrate}";

			lock ( sensors )
			{
				for ( int i = 0; i < sensors.Count; i++ )
				{
					var item = sensors[ i ];
					if ( item.ID != id ) continue;
					item.Firmware	= frm.FirmwareVersion;
					item.Hardware	= hwr.Version;
					item.Build		= frm.BuildVersion.ToString( );
					item.Serial		= cmd.Serial;
					item.LastAccess = DateTime.Now;
					dispatcher.Invoke( item.DelegateNotifyEverythingChanged );
					return;
				}

				HistoryItemModel newItem =
					new HistoryItemModel( id, cmd.Serial, frm.FirmwareVersion, hwr.Version, frm.BuildVersion.ToString( ), DateTime.Now );
					
				dispatcher.Invoke( DelegateAddHistoryItem, newItem );
			}
		}

		private static readonly Action<HistoryItemModel> DelegateAddHistoryItem = AddHistoryItem;
		private static void AddHistoryItem( HistoryItemModel item )
		{
			sensors.Add( item );
		}

		public static void SetDispatcher( Dispatcher value )
		{
			dispatcher = value;
		}

		public static void Start( )
		{
			if ( App.Self.IsAnotherInstanceOpen )
				return;

			if ( isalive )
				return;

			// Clearing raises a Reset, which makes SearchService rebuild its merged list.
			lock ( portlock )
				sensors.Clear( );

			// The worker of an earlier Stop has been woken; it ends before the new one starts.
			worker?.Join( );
			sleeper.Reset( );
			portmutex.Set( );

			isalive = true;
			worker = new Thread( Run )
			{
				IsBackground = true,
				Name = "Background COM worker",
				Priority = ThreadPriority.Lowest
			};
			worker.Start( );
		}

		private static Thread worker;

		public static void Stop( )
		{
			var wasalive = isalive;

			// Clearing the flag makes each job stop trying rates and makes Run leave its loop
			// after the current round.
			if ( isalive )
				isalive = false;

			portjobs = 2;
			string[ ] names;
			lock ( portref )
				names = portref.Keys.ToArray( );

			foreach ( String name in names )
			{
				SerialPort port;
				lock ( portref )
				{
					if ( !portref.TryGetValue( name, out port ) ) continue;
					portref.Remove( name );
				}

				try
				{
					// Closing the port interrupts a job blocked reading it; Stop then waits up to
					// 500 ms for that job to release the port.
					port.Close( );
					port.Dispose( );
				}
				catch ( ObjectDisposedException )
				{
				}
				catch ( Exception e )
				{
					Printing.WriteException( e );
				}

				ManualResetEvent mreset;
				if ( portblock.TryGetValue( name, out mreset ) )
					mreset.WaitOne( 500 );
			}

			lock ( portref )
				portref.Clear( );

			if ( !wasalive ) return;
			// Wakes Run from either its three-second pause or its wait for the round's jobs.
			sleeper.Set( );
			portmutex.Set( );
		}

		public static void Exit( )
		{
			if ( App.Self.IsAnotherInstanceOpen )
				return;

			Stop( );

			// Gives the worker two seconds to finish its round and dispose any leftover ports
			// before aborting it.
			if ( worker == null || worker.Join( 2000 ) ) return;
			Printing.WriteTime( );
			Printing.WriteCriticalLine( "Serial thread failed to exit nicely." );
			worker?.Abort( );
		}

		public static ObservableCollection<HistoryItemModel> Sensors => sensors;

		public static string[] Ports => ports;

		private static int portjobs;
	}
}
