/*
 * Routed event arguments carrying the measurement point model to edit; the readonly field is
 * assigned once by the constructor.
 */
using SELROVIA.Config.Models;
using System.Windows;

namespace SELROVIA.Config.Events
{
    public class RouteEditMeasurementPointEventArgs : RoutedEventArgs
    {
        public readonly MeasurementPointModel Model = null!;

        public RouteEditMeasurementPointEventArgs(RoutedEvent ev, MeasurementPointModel model) : base(ev)
        {
            Model = model;
        }
    }
}
