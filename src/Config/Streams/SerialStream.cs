/*
 * Adapts a serial port to the DataStream begin/end interface. Opening and closing run
 * synchronously inside BeginOpen and BeginClose, which call the callback before returning a
 * placeholder result. Reads and writes go to the port's base stream, obtained on open. Failures
 * are logged and reported as null from Begin methods or -1 from End methods.
 */
using System;
using System.IO;
using System.IO.Ports;

using SELROVIA.Shared;

namespace SELROVIA.Config.Streams
{
    public sealed class SerialStream : DataStream
    {
        public readonly string PortName;
        public readonly int Baudrate;

        private readonly SerialPort port;
        private Stream stream;

        public SerialStream( string portName, int baudrate )
        {
            PortName = portName;
            Baudrate = baudrate;

            // The port is only constructed here; it is opened in BeginOpen.
            this.port = new SerialPort( portName, baudrate );
        }

        public override void Dispose( )
        {
            try
            {
                port.Dispose( );
            }
            catch ( Exception e )
            {
                Printing.WriteException( e );
            }
        }

        public override string ToString( )
        {
            // Gives the port name and rate joined by a colon, for example COM3:9600.
            return String.Format( "{0}:{1}", port.PortName, port.BaudRate );
        }

        public override IAsyncResult BeginOpen( AsyncCallback callback, object state )
        {
            SerialResult si = new SerialResult( );

            try
            {
                // The port opens on the calling thread, so BeginOpen blocks until the open
                // succeeds or fails.
                port.Open( );
                stream = port.BaseStream;
            }
            catch ( UnauthorizedAccessException )
            {
            }
            catch ( IOException ioe )
            {
                Printing.WriteException( ioe );
                // An I/O failure returns null without running the callback. Access-denied or
                // disposal failures still run it, and EndOpen then reports false because the port
                // is not open.
                return null;
            }
            catch ( ObjectDisposedException ode )
            {
                Printing.WriteException( ode );
            }

            // The callback runs synchronously with a result whose properties all hold default
            // values.
            callback?.Invoke( si );

            return si;
        }

        public override bool EndOpen( IAsyncResult ar )
        {
            // Success is judged only by whether the port is open, not by the result passed in.
            return port.IsOpen;
        }

        public override IAsyncResult BeginClose( AsyncCallback callback, object state )
        {
            SerialResult si = new SerialResult( );
            port.Close( );
            callback?.Invoke( si );
            // Returns a new placeholder rather than the one given to the callback; EndClose
            // ignores its argument, so either works.
            return new SerialResult( );
        }

        public override void EndClose( IAsyncResult ar )
        {
        }

        public override IAsyncResult BeginRead( byte[ ] buffer, int offset, int count, AsyncCallback callback, object state )
        {
            try
            {
                // stream is set only by a successful open, so reads and writes need BeginOpen to
                // have succeeded first.
                return stream.BeginRead( buffer, offset, count, callback, state );
            }
            catch ( IOException ioe )
            {
                Printing.WriteException( ioe );
                return null;
            }
            catch ( ObjectDisposedException ode )
            {
                Printing.WriteException( ode );
                return null;
            }
            catch ( ArgumentNullException ane )
            {
                Printing.WriteException( ane );
                return null;
            }
        }

        public override int EndRead( IAsyncResult ar )
        {
            try
            {
                return stream.EndRead( ar );
            }
            catch ( IOException ioe )
            {
                Printing.WriteException( ioe );
                return -1;
            }
            catch ( ObjectDisposedException ode )
            {
                Printing.WriteException( ode );
                return -1;
            }
            catch ( ArgumentNullException ane )
            {
                Printing.WriteException( ane );
                return -1;
            }
        }

        public override IAsyncResult BeginWrite( byte[ ] buffer, int offset, int count, AsyncCallback callback, object state )
        {
            try
            {
                return stream.BeginWrite( buffer, offset, count, callback, state );
            }
            catch ( IOException ioe )
            {
                Printing.WriteException( ioe );
                return null;
            }
            catch ( ObjectDisposedException ode )
            {
                Printing.WriteException( ode );
                return null;
            }
            catch ( Exception e )
            {
                Printing.WriteException( e );
                return null;
            }
        }

        public override int EndWrite( IAsyncResult ar )
        {
            try
            {
                stream.EndWrite( ar );
            }
            catch ( IOException ioe )
            {
                Printing.WriteException( ioe );
                return -1;
            }
            catch ( ObjectDisposedException ode )
            {
                Printing.WriteException( ode );
                return -1;
            }
            catch ( ArgumentNullException ane )
            {
                Printing.WriteException( ane );
                return -1;
            }

            // Success yields 0 rather than a byte count, unlike EndRead.
            return 0;
        }

        /// <summary>
        /// Placeholder async result. Its properties have no setters and the constructor sets
        /// nothing, so AsyncState and AsyncWaitHandle are null and both flags are false; callers
        /// must not wait on the handle.
        /// </summary>
        private class SerialResult : IAsyncResult
        {
            public object AsyncState
            {
                get;
            }

            public System.Threading.WaitHandle AsyncWaitHandle
            {
                get;
            }

            public bool CompletedSynchronously
            {
                get;
            }

            public bool IsCompleted
            {
                get;
            }

            public SerialResult( )
            {
            }
        }
    }
}
