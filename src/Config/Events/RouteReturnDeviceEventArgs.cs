/*
 * Routed event arguments with no payload; the routed event alone carries the meaning.
 */
using System.Windows;

namespace SELROVIA.Config.Events
{
    public class RouteReturnDeviceEventArgs : RoutedEventArgs
    {
        public RouteReturnDeviceEventArgs(RoutedEvent ev) : base(ev)
        {
        }
    }
}
