/*
 * Edit page for one Ethernet output of the open device: enabled, paused, type, IP address and
 * port, protocol, output rate, measurement point and, while the protocol is Custom, the custom
 * protocol, with the channel's live link status. The controls bind straight to the channel's
 * EthernetModel, so every edit lands in the sensor's store. A new output is a free channel taken
 * by FindEmptyEthernet, which the page enables. While shown, the device polls the status of the
 * enabled channels. Save writes the channel's changes (the keys under "Ethernet_{index}") to the
 * device, Cancel rolls the store back; both return to the device page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using SELROVIA.Config.Events;
using SELROVIA.Config.Models;
using SELROVIA.Shared;



namespace SELROVIA.Config.Views
{
	public partial class EditEthernetPage : UserControl
	{
		private readonly DeviceModel device;
		private readonly EthernetModel model;


		//------------------------------
		public EditEthernetPage( DeviceModel device, EthernetModel model, bool isNew )
		{
			this.device = device;
			this.model  = model;

			InitializeComponent();

			// Every protocol, shown by its display name and selected by its value.
			ProtocolBox.ItemsSource = Enum.GetValues( typeof( Protocol ) ).Cast<Protocol>()
				.Select( x => new KeyValuePair<Protocol, string>( x, UI.GetProtocolName( x ) ) ).ToList();
			MeasurementPointBox.ItemsSource = device.Sensor.MeasurementPoints.Select( x => x.Index ).ToList();

			// Adding an output enables the free channel; SensorModel then lists it as active, and
			// Cancel's rollback takes it out again.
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

			var name = $"Ethernet_{model.Index}";

			device.BuildChanges( name );
			device.CommitChanges( name );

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
