/*
 * Adapts an IPv4 TCP socket to the DataStream begin/end interface, mapping open, close, read and
 * write onto the socket's asynchronous connect, disconnect, receive and send. Each open replaces
 * the previous socket with a new one. Errors are logged and returned as null from Begin methods,
 * false from EndOpen and -1 from EndRead and EndWrite. The End methods treat a null result as
 * failure, so a failed Begin passes straight through.
 */
using System;
using System.Net.Sockets;

using SELROVIA.Shared;

namespace SELROVIA.Config.Streams
{
    public sealed class TcpStream : DataStream
    {
        private readonly string host;
        private readonly int port;
        private Socket socket;

        public TcpStream( string host, int port )
        {
            this.host = host;
            this.port = port;
        }

        public override string ToString( )
        {
            return String.Format( "tcp://{0}:{1}", host, port );
        }

        public override void Dispose( )
        {
            socket?.Dispose( );
        }

        public override IAsyncResult BeginOpen( AsyncCallback callback, object state )
        {
            // Any earlier socket is disposed first, so calling BeginOpen again after a close or a
            // failed connect starts with a fresh socket.
            socket?.Dispose( );
            socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
            // The host is passed as a string, so BeginConnect resolves a name or parses an address
            // before connecting.
            return socket.BeginConnect( host, port, callback, state );
        }

        public override bool EndOpen( IAsyncResult ar )
        {
            try
            {
                socket.EndConnect( ar );
                // Returns whether the socket ended up connected; a refused or unreachable host
                // surfaces as a logged SocketException and false.
                return socket.Connected;
            }
            catch ( SocketException e )
            {
                Printing.WriteException( e );
                return false;
            }
            catch ( ObjectDisposedException e )
            {
                Printing.WriteException( e );
                return false;
            }
        }

        public override IAsyncResult BeginClose( AsyncCallback callback, object state )
        {
            // There is nothing to close before the first open, and the null result makes EndClose
            // return at once.
            if ( socket == null ) return null;

            try
            {
                // false tells the socket it will not be reused; the next BeginOpen creates a new
                // one regardless.
                return socket.BeginDisconnect( false, callback, state );
            }
            catch ( SocketException e )
            {
                Printing.WriteException( e );
                return null;
            }
            catch ( ObjectDisposedException e )
            {
                Printing.WriteException( e );
                return null;
            }
        }

        public override void EndClose( IAsyncResult ar )
        {
            // A null result comes from a BeginClose that had no socket or that failed.
            if ( ar == null ) return;

            try
            {
                socket.EndDisconnect( ar );
            }
            catch ( SocketException e )
            {
                Printing.WriteException( e );
            }
            catch ( ObjectDisposedException e )
            {
                Printing.WriteException( e );
            }
        }

        public override IAsyncResult BeginRead( byte[ ] buffer, int offset, int count, AsyncCallback callback, object state )
        {
            try
            {
                return socket.BeginReceive( buffer, offset, count, SocketFlags.None, callback, state );
            }
            catch ( SocketException e )
            {
                Printing.WriteException( e );
                return null;
            }
            catch ( ObjectDisposedException e )
            {
                Printing.WriteException( e );
                return null;
            }
        }

        public override int EndRead( IAsyncResult ar )
        {
            if ( ar == null ) return -1;

            try
            {
                // Returns the number of bytes received, which is 0 when the peer has closed the
                // connection, or -1 on failure.
                return socket.EndReceive( ar );
            }
            catch ( SocketException e )
            {
                Printing.WriteException( e );
                return -1;
            }
            catch ( ObjectDisposedException e )
            {
                Printing.WriteException( e );
                return -1;
            }
            catch ( ArgumentNullException e )
            {
                Printing.WriteException( e );
                return -1;
            }
        }

        public override IAsyncResult BeginWrite( byte[ ] buffer, int offset, int count, AsyncCallback callback, object state )
        {
            try
            {
                return socket.BeginSend( buffer, offset, count, SocketFlags.None, callback, state );
            }
            catch ( SocketException e )
            {
                Printing.WriteException( e );
                return null;
            }
            catch ( ObjectDisposedException e )
            {
                Printing.WriteException( e );
                return null;
            }
        }

        public override int EndWrite( IAsyncResult ar )
        {
            if ( ar == null ) return -1;

            try
            {
                // Returns the number of bytes sent, unlike SerialStream, whose EndWrite gives 0 on
                // success.
                return socket.EndSend( ar );
            }
            catch ( SocketException e )
            {
                Printing.WriteException( e );
                return -1;
            }
            catch ( ObjectDisposedException e )
            {
                Printing.WriteException( e );
                return -1;
            }
            catch ( ArgumentNullException e )
            {
                Printing.WriteException( e );
                return -1;
            }
        }
    }
}
