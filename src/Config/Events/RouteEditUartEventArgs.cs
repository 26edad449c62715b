/*
 * Routed event arguments carrying the UART model to edit, fixed at construction.
 */
using SELROVIA.Config.Models;
using System.Windows;

namespace SELROVIA.Config.Events
{
    public class RouteEditUartEventArgs : RoutedEventArgs
    {
        public readonly UartModel Model = null!;

        public RouteEditUartEventArgs(RoutedEvent ev, UartModel model) : base(ev)
        {
            Model = model;
        }
    }
}
