/*
 * Edit page for one Modbus output of the open device: enabled, function, unit, start register,
 * ARP period and reply timeout, TCP handshake and its timeout, with the channel's live link status.
 * The controls bind straight to the channel's ModbusModel, so every edit lands in the sensor's
 * store. A Modbus output is an Ethernet channel of type TcpModbus: a new one is a free channel
 * taken by FindEmptyModbus, which the page enables (ModbusModel.Enabled also sets the type), and
 * its Enabled and Type keys are the channel's "Ethernet_{index}" keys. While shown, the device
 * polls the status of the enabled channels. Save writes the channel's changes under
 * "Ethernet_{index}" and then those under "Modbus_{index}" to the device, Cancel rolls the store
 * back; both return to the device page.
 */
using System.Windows;
using System.Windows.Controls;

using SELROVIA.Config.Events;
using SELROVIA.Config.Models;



namespace SELROVIA.Config.Views
{
	public partial class EditModbusPage : UserControl
	{
		private readonly DeviceModel device;
		private readonly ModbusModel model;


		//------------------------------
		public EditModbusPage( DeviceModel device, ModbusModel model, bool isNew )
		{
			this.device = device;
			this.model  = model;

			InitializeComponent();

			// Adding an output enables the free channel as TcpModbus; SensorModel then lists it as
			// an active Modbus output, and Cancel's rollback takes it out again.
			if( isNew )
				model.Enabled = true;

			DataContext = model;
		}


		//--------------------------------------------------------------
		private void OnLoaded( object sender, RoutedEventArgs e )
		{
			// The live status comes from polling every enabled channel, this one included.
			device.StartEthernetPolling();
		}


		//--------------------------------------------------------------
		private void OnSave( object sender, RoutedEventArgs e )
		{
			// CommitChanges keeps the window answering clicks while it writes, so the page takes
			// none until it is left: a second Save or a Cancel would run against the same save.
			IsEnabled = false;

			// The channel's type and enabled state go first, so the device has a Modbus channel
			// before its Modbus settings arrive.
			foreach( var name in new[] { $"Ethernet_{model.Index}", $"Modbus_{model.Index}" } )
			{
				device.BuildChanges( name );
				device.CommitChanges( name );
			}

			RaiseEvent( new RouteReturnDeviceEventArgs( Routes.ReturnDeviceEvent ) );
		}


		//--------------------------------------------------------------
		private void OnCancel( object sender, RoutedEventArgs e )
		{
			// CancelChanges rolls back every unsaved change of the device, not only this channel's.
			device.CancelChanges();

			RaiseEvent( new RouteReturnDeviceEventArgs( Routes.ReturnDeviceEvent ) );
		}
	}
}
