/*
 * Discovers devices on the local network by UDP broadcast and keeps a list of them for the UI.
 * Start binds a broadcast socket, posts an asynchronous receive and starts a low-priority cleaner
 * thread that every five seconds drops stale entries and broadcasts a request. Each reply becomes
 * an entry keyed by the sender's address. List changes go through the dispatcher, and all access
 * locks the collection. A socket error marks the service failed and empties the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Threading;

using SELROVIA.Config.Models;
using SELROVIA.Shared;

namespace SELROVIA.Config.Services
{
    public static class NetworkService
    {
        /// <summary>
        /// This port is both bound for listening and targeted by the broadcast, so the socket
        /// receives its own request too; that echo splits into a single field and ParseData rejects
        /// it.
        /// </summary>
        private const int BroadcastPort = 8008;
        public const int BuiltinPort = 9500;
        private const int BufferSize = 64;
        private static readonly string[ ] MessageSplit = { ",", "\r", "\n" };

        private static readonly ObservableCollection<HistoryItemModel> sensors = new ObservableCollection<HistoryItemModel>( );
        private static Dispatcher dispatcher;

        private static Thread cleanThread;
        private static bool cleanAlive = true;
        /// <summary>
        /// Set by Stop and Exit so that the cleaner's five-second wait returns at once.
        /// </summary>
        private static readonly ManualResetEvent cleanMutex = new ManualResetEvent( false );

        /// <summary>
        /// Bound to the collection's own methods so that dispatcher.Invoke makes the change, and
        /// raises its CollectionChanged event, on the dispatcher's thread.
        /// </summary>
        private static readonly Action<HistoryItemModel> DelegateAddItem = sensors.Add;
        private static readonly Action<int> DelegateRemoveItem = sensors.RemoveAt;

        private static Socket udp;
        private static readonly byte[ ] data = new byte[ BufferSize ];
        private static readonly byte[ ] request = Encoding.ASCII.GetBytes( "$smcmru\r\n" );
        private static bool socketFailure;

        /// <summary>
        /// EndReceiveFrom stores each reply's sender here, and ParseData reads it to build the
        /// entry id.
        /// </summary>
        private static EndPoint sender = new IPEndPoint( IPAddress.Any, 0 );

        private static void OnReceiveFrom( IAsyncResult ar )
        {
            // A receive that completes after Stop has cleared the socket is dropped without
            // posting another.
            if ( udp == null ) return;

            try
            {
                // if we were close, this will throw a NullReferenceException
                int count = udp.EndReceiveFrom( ar, ref sender );

                if ( count > 0 )
                    ParseData( Encoding.ASCII.GetString( data, 0, count ) );

                // reestablish another read here
                udp.BeginReceiveFrom( data, 0, BufferSize, SocketFlags.None, ref sender, OnReceiveFrom, null );
            }
            catch ( NullReferenceException )
            {
                // drop
                // we were close MidReceiveFrom
                // Just allow this thread to die
            }
            catch ( SocketException )
            {
                // The failure flag stops the cleaner loop. The socket stays in its field, so Start
                // binds again only after Stop has cleared it.
                socketFailure = true;
                Reset( );
            }
            catch ( ObjectDisposedException )
            {
                Reset( );
            }
        }

        private static void SendRequest( )
        {
            Printing.WriteTime( );
            Printing.WriteSuccessLine( "Making UDP request." );
            try
            {
                udp.SendTo( request, new IPEndPoint( IPAddress.Broadcast, BroadcastPort ) );
            }
            catch ( Exception ex )
            {
                socketFailure = true;
                Printing.WriteException( ex );
                Reset( );
            }
        }

        /// <summary>
        /// Accepts four or five fields whose first equals the request text. For example,
        /// "$smcmru,S,H,F,B" gives serial S, hardware H, firmware F and build B; a four-field reply
        /// leaves the build empty.
        /// </summary>
        private static void ParseData( string value )
        {
            if ( string.IsNullOrEmpty( value ) ) return;
            string[ ] parsed = value.Split( MessageSplit, StringSplitOptions.RemoveEmptyEntries );
            
            // A successfull response has the basic string plus Serial, Hardware, Firmware and Build Version
            if ( parsed.Length != 5 && parsed.Length != 4 ) return;
            if ( parsed[ 0 ] != "$smcmru" ) return; // Does not contain basic response prefix;
            
            string serial = parsed[ 1 ];
            string hardware = parsed[ 2 ];
            string firmware = parsed[ 3 ];
            string build = parsed.Length == 5 ? parsed[ 4 ] : "";

            // Entries are keyed by the replying address plus the fixed TCP port, so a device that
            // answers from a new address becomes a new entry and the old one ages out.
            string id = string.Format( "tcp://{0}:{1}", ( ( IPEndPoint ) sender ).Address, BuiltinPort );
            lock ( sensors )
            {
                int index = Find( id );
                if ( index != -1 )
                {
                    HistoryItemModel historyItemModel = sensors[ index ];
                    historyItemModel.Serial = serial;
                    historyItemModel.Hardware = hardware;
                    historyItemModel.Firmware = firmware;
                    historyItemModel.Build = build;
                    historyItemModel.LastAccess = DateTime.Now;
                }
                else
                {
                    HistoryItemModel newItem =
                        new HistoryItemModel( id, serial, firmware, hardware, build, DateTime.Now );

                    // Invoke blocks until the dispatcher thread has added the item, and this
                    // thread still holds the collection lock meanwhile.
                    dispatcher.Invoke( DelegateAddItem, newItem );
                }
            }
        }

        private static int Find( String id )
        {
            for ( int x = 0; x < sensors.Count; x++ )
                if ( sensors[ x ].ID == id )
                    return x;

            return -1;
        }

        private static void Clean( )
        {
            try
            {
                while ( cleanAlive && !socketFailure )
                {
                    lock ( sensors )
                    {
                        for ( int x = 0; x < sensors.Count; x++ )
                        {
                            HistoryItemModel item = sensors[ x ];
                            // Entries heard within the last 30 seconds are kept; with a broadcast
                            // every five seconds, a device can miss several replies before it is
                            // dropped.
                            if ( DateTime.Now - item.LastAccess < TimeSpan.FromSeconds( 30 ) ) continue;
                            dispatcher.Invoke( DelegateRemoveItem, x );
                            // Removal shifts later items down, so x is stepped back to check the
                            // item that moved into its slot.
                            x--;
                        }
                    }

                    SendRequest( );

                    // Returns true only when Stop or Exit has set the event, which ends the
                    // thread; a timeout starts the next round.
                    if ( cleanMutex.WaitOne( 5000 ) )
                        return;
                }
            }
            catch ( ThreadAbortException )
            {
            }
        }

        private static void Reset( )
        {
            // The iterator decrements and then increments x, so x stays 0 and each pass removes
            // the first item until the list is empty; three entries mean three removals at index
            // 0.
            lock ( sensors )
                for ( int x = 0; x < sensors.Count; x--, x++ )
                    dispatcher.Invoke( DelegateRemoveItem, x );
        }

        public static void SetDispatcher( Dispatcher value )
        {
            dispatcher = value;
        }

        public static void Start( )
        {
            if ( App.Self.IsAnotherInstanceOpen )
                return;

            if ( udp != null )
                return;

            socketFailure = false;
            udp = new Socket( AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp ) { EnableBroadcast = true };

            try
            {
                udp.Bind( new IPEndPoint( IPAddress.Any, BroadcastPort ) );

                // start listening for responses to broadcasts
                EndPoint ep = sender;
                udp.BeginReceiveFrom( data, 0, BufferSize, SocketFlags.None,
                    ref ep, OnReceiveFrom, null );

                Printing.WriteTime( );
                Printing.WriteSuccessLine( "UDP Socket is bound." );

                cleanAlive = true;
                cleanMutex.Reset( );
                cleanThread = new Thread( Clean )
                {
                    IsBackground = true,
                    Name = "Network List Cleaner",
                    Priority = ThreadPriority.Lowest
                };
                cleanThread.Start( );
            }
            catch ( SocketException e )
            {
                socketFailure = true;
                Printing.WriteException( e );
            }
        }

        public static void Stop( )
        {
            if ( udp == null )
                return;

            // Disposing completes the pending receive. Its callback then either finds the field
            // null or catches the resulting exception, which empties the list.
            udp.Dispose( );
            udp = null;

            cleanAlive = false;
            cleanMutex.Set( );
        }

        public static void Exit( )
        {
            cleanAlive = false;
            cleanMutex.Set( );
            udp?.Dispose( );

            // Joins only a thread whose state is exactly Running or Background, and allows 500 ms
            // before aborting it.
            if ( ( cleanThread == null ) ||
                ( cleanThread.ThreadState != ThreadState.Running && cleanThread.ThreadState != ThreadState.Background ) )
                return;

            if ( cleanThread.Join( 500 ) ) return;

            Printing.WriteTime( );
            Printing.WriteCriticalLine( "Network thread failed to exit nicely." );
            cleanThread.Abort( );
        }

        public static ObservableCollection<HistoryItemModel> Sensors => sensors;

        public static bool SocketFailure => socketFailure;
    }
}
