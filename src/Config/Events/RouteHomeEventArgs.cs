/*
 * Routed event arguments holding a page type, not an instance, for the handler to use.
 */
using System;
using System.Windows;

namespace SELROVIA.Config.Events
{
    public class RouteHomeEventArgs : RoutedEventArgs
    {
        public readonly Type Page = null!;

        public RouteHomeEventArgs(RoutedEvent ev, Type page) : base(ev)
        {
            Page = page;
        }
    }
}
