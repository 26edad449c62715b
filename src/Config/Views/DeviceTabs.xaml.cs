/*
 * The tabs of the device page, bound to the DeviceModel that DevicePage sets as DataContext. The
 * list tabs open the edit pages by raising the routed events MainWindow handles; adding an Ethernet
 * or Modbus output opens the edit page for the first free channel. Whenever a tab is shown, the
 * model's poll list is switched to what that tab displays live, and to the serial number poll for
 * tabs that show nothing live, which keeps the timeout watch going. Leaving for an edit page keeps
 * the poll of the list it was opened from, which is what that page shows; Close ends polling when
 * the device is left.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using SELROVIA.Config.Events;
using SELROVIA.Config.Models;



namespace SELROVIA.Config.Views
{
	public partial class DeviceTabs : UserControl
	{
		//------------------------------
		public DeviceTabs()
		{
			InitializeComponent();
		}


		//--------------------------------------------------------------
		private DeviceModel Device => (DeviceModel)this.DataContext;


		//--------------------------------------------------------------
		/// <summary>
		/// Also runs on the way back from an edit page, so the shown tab's polling resumes.
		/// </summary>
		private void OnLoaded( object sender, RoutedEventArgs e )
		{
			StartPolling();
		}


		//--------------------------------------------------------------
		private void OnTabChanged( object sender, SelectionChangedEventArgs e )
		{
			// Selection changes of the lists and combo boxes inside the tabs bubble up to here; the
			// first selection happens before the control is loaded, and OnLoaded covers it.
			if( e.OriginalSource != this.Tabs || !this.IsLoaded )
				return;

			StartPolling();
		}


		//--------------------------------------------------------------
		private void StartPolling()
		{
			var device = this.Device;
			var tab = this.Tabs.SelectedItem;

			if( tab == this.UnitItem )
			{
				device.StartIPPolling();
			}
			else if( tab == this.EthernetItem || tab == this.ModbusItem )
			{
				// The status poll covers the enabled channels only. With none enabled the poll list
				// would be empty, so no answer would keep the timeout clock running.
				if( device.Sensor.Ethernets.Any( x => x.Enabled ) )
					device.StartEthernetPolling();
				else
					device.StartSerialPolling();
			}
			else if( tab == this.CraneItem )
			{
				device.StartCranePolling();
			}
			else if( tab == this.ValuesItem )
			{
				this.ValuesPanel.StartPolling();
			}
			else if( tab == this.AidingItem )
			{
				device.StartAidingPolling();
			}
			else
			{
				device.StartSerialPolling();
			}
		}


		//--------------------------------------------------------------
		private void OnEditMeasurementPoint( object sender, RoutedEventArgs e )
		{
			var model = (MeasurementPointModel)( (FrameworkElement)sender ).DataContext;
			RaiseEvent( new RouteEditMeasurementPointEventArgs( Routes.EditMeasurementPointEvent, model ) );
		}


		//--------------------------------------------------------------
		private void OnEditUart( object sender, RoutedEventArgs e )
		{
			var model = (UartModel)( (FrameworkElement)sender ).DataContext;
			RaiseEvent( new RouteEditUartEventArgs( Routes.EditUartEvent, model ) );
		}


		//--------------------------------------------------------------
		private void OnEditEthernet( object sender, RoutedEventArgs e )
		{
			var model = (EthernetModel)( (FrameworkElement)sender ).DataContext;
			RaiseEvent( new RouteEditEthernetEventArgs( Routes.EditEthernetEvent, model, false ) );
		}


		//--------------------------------------------------------------
		private void OnEditModbus( object sender, RoutedEventArgs e )
		{
			var model = (ModbusModel)( (FrameworkElement)sender ).DataContext;
			RaiseEvent( new RouteEditModbusEventArgs( Routes.EditModbusEvent, model, false ) );
		}


		//--------------------------------------------------------------
		/// <summary>
		/// Ethernet and Modbus outputs share the device's 20 channels; FindEmptyEthernet gives the
		/// first one not enabled, or null when all are in use.
		/// </summary>
		private void OnAddEthernet( object sender, RoutedEventArgs e )
		{
			var model = this.Device.Sensor.FindEmptyEthernet();
			if( model == null )
			{
				MessageBox.Show( "All 20 channels are in use by Ethernet or Modbus outputs.", "Add Ethernet output", MessageBoxButton.OK, MessageBoxImage.Information );
				return;
			}

			RaiseEvent( new RouteEditEthernetEventArgs( Routes.EditEthernetEvent, model, true ) );
		}


		//--------------------------------------------------------------
		private void OnAddModbus( object sender, RoutedEventArgs e )
		{
			var model = this.Device.Sensor.FindEmptyModbus();
			if( model == null )
			{
				MessageBox.Show( "All 20 channels are in use by Ethernet or Modbus outputs.", "Add Modbus output", MessageBoxButton.OK, MessageBoxImage.Information );
				return;
			}

			RaiseEvent( new RouteEditModbusEventArgs( Routes.EditModbusEvent, model, true ) );
		}
	}
}
