/*
 * Declares the navigation events as routed events that bubble from the page raising them up
 * through the element tree, so the single set of handlers added on an enclosing window catches
 * them from any page it shows.
 */
using System.Windows;

namespace SELROVIA.Config.Events
{
    /// <summary>The navigation events pages raise with the Route*EventArgs and MainWindow handles.</summary>
    public static class Routes
    {
        public static readonly RoutedEvent HomeEvent = Register("Home");
        public static readonly RoutedEvent DeviceEvent = Register("Device");
        public static readonly RoutedEvent ReturnDeviceEvent = Register("ReturnDevice");
        public static readonly RoutedEvent EditUartEvent = Register("EditUart");
        public static readonly RoutedEvent EditEthernetEvent = Register("EditEthernet");
        public static readonly RoutedEvent EditModbusEvent = Register("EditModbus");
        public static readonly RoutedEvent EditMeasurementPointEvent = Register("EditMeasurementPoint");

        private static RoutedEvent Register(string name)
        {
            // A second registration of the same name for the same owner type is rejected, so each
            // name here must stay unique; handlers get plain RoutedEventArgs and cast them.
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Routes));
        }
    }
}
