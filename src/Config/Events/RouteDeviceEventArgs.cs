/*
 * Routed event arguments carrying the data stream a handler should act on, assigned once at
 * construction.
 */
using SELROVIA.Config.Streams;
using System.Windows;

namespace SELROVIA.Config.Events
{
    public class RouteDeviceEventArgs : RoutedEventArgs
    {
        public readonly DataStream Stream = null!;

        public RouteDeviceEventArgs(RoutedEvent ev, DataStream stream) : base(ev)
        {
            Stream = stream;
        }
    }
}
