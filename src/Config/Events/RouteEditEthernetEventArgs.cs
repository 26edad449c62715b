/*
 * Routed event arguments carrying an Ethernet model to edit, plus a flag telling handlers whether
 * that model is newly created.
 */
using SELROVIA.Config.Models;
using System.Windows;

namespace SELROVIA.Config.Events
{
    public class RouteEditEthernetEventArgs : RoutedEventArgs
    {
        public readonly EthernetModel Model = null!;
        public readonly bool IsNew = false;

        public RouteEditEthernetEventArgs(RoutedEvent ev, EthernetModel model, bool isnew) : base(ev)
        {
            Model = model;
            IsNew = isnew;
        }
    }
}
