using System;

namespace SELROVIA.Config.Streams
{
    /// <summary>
    /// A link to a sensor, opened, read, written and closed in the Begin/End pattern, so
    /// DeviceModel talks the same way over TCP and over a serial port.
    /// </summary>
    public abstract class DataStream : IDisposable
    {
        public abstract void Dispose( );

        public abstract IAsyncResult BeginOpen( AsyncCallback callback, object state );

        /// <summary>
        /// True when the link is open.
        /// </summary>
        public abstract bool EndOpen( IAsyncResult ar );

        public abstract IAsyncResult BeginClose( AsyncCallback callback, object state );

        public abstract void EndClose( IAsyncResult ar );

        public abstract IAsyncResult BeginRead( byte[ ] buffer, int offset, int count, AsyncCallback callback, object state );

        /// <summary>
        /// The number of bytes read, or -1 when the link failed.
        /// </summary>
        public abstract int EndRead( IAsyncResult ar );

        public abstract IAsyncResult BeginWrite( byte[ ] buffer, int offset, int count, AsyncCallback callback, object state );

        /// <summary>
        /// Below 0 when the write failed.
        /// </summary>
        public abstract int EndWrite( IAsyncResult ar );
    }
}
