/*
 * Routed event arguments carrying a Modbus model to edit, and whether that model is new rather
 * than existing.
 */
using SELROVIA.Config.Models;
using System.Windows;

namespace SELROVIA.Config.Events
{
    public class RouteEditModbusEventArgs : RoutedEventArgs
    {
        public readonly ModbusModel Model = null!;
        public readonly bool IsNew = false;

        public RouteEditModbusEventArgs(RoutedEvent ev, ModbusModel model, bool isnew) : base(ev)
        {
            Model = model;
            IsNew = isnew;
        }
    }
}
