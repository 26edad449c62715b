/*
 * Edit page for one UART port of the open device: protocol, output rate, baud rate and parity,
 * measurement point and, while the protocol is Custom, the custom protocol. The controls bind
 * straight to the port's UartModel, so every edit lands in the sensor's store. Save writes the
 * port's changes (the keys under "Uart_{port}") to the device; a new baud rate on the port this
 * link uses then raises DeviceModel.PortChanged, which the device page answers. Cancel rolls the
 * store back. Both return to the device page.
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
	public partial class EditUartPage : UserControl
	{
		private readonly DeviceModel device;
		private readonly UartModel model;


		//------------------------------
		public EditUartPage( DeviceModel device, UartModel model )
		{
			this.device = device;
			this.model  = model;

			InitializeComponent();

			// Every protocol, shown by its display name and selected by its value.
			ProtocolBox.ItemsSource = Enum.GetValues( typeof( Protocol ) ).Cast<Protocol>()
				.Select( x => new KeyValuePair<Protocol, string>( x, UI.GetProtocolName( x ) ) ).ToList();
			// The usual rates to pick from; the box also takes any other typed rate.
			BaudRateBox.ItemsSource = UI.ScanRates.OrderBy( x => x ).ToList();
			MeasurementPointBox.ItemsSource = device.Sensor.MeasurementPoints.Select( x => x.Index ).ToList();

			DataContext = model;
		}


		//--------------------------------------------------------------
		private void OnSave( object sender, RoutedEventArgs e )
		{
			// CommitChanges keeps the window answering clicks while it writes, so the page takes
			// none until it is left: a second Save or a Cancel would run against the same save.
			IsEnabled = false;

			var name = $"Uart_{model.Port}";

			device.BuildChanges( name );
			device.CommitChanges( name );

			RaiseEvent( new RouteReturnDeviceEventArgs( Routes.ReturnDeviceEvent ) );
		}


		//--------------------------------------------------------------
		private void OnCancel( object sender, RoutedEventArgs e )
		{
			// CancelChanges rolls back every unsaved change of the device, not only this port's.
			device.CancelChanges();

			RaiseEvent( new RouteReturnDeviceEventArgs( Routes.ReturnDeviceEvent ) );
		}
	}
}
