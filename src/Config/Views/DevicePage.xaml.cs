/*
 * Shows one connected sensor. The page creates the DeviceModel for the stream it is given, which
 * starts loading at once. While it loads the page shows the progress, the command in work and the
 * list of load commands; once loaded, the unit's identity and the DeviceTabs with its settings.
 * The toolbar saves (with the save progress and list), cancels the changes, reloads, syncs the
 * sensor's clock and disconnects. The page answers the model's events: a password prompt is asked
 * in a panel above the content, a saved network setting sends the user home (the unit has a new
 * address), and a saved baud rate on the port in use reopens the device at that baud.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SELROVIA.Config.Data;
using SELROVIA.Config.Events;
using SELROVIA.Config.Models;
using SELROVIA.Config.Streams;



namespace SELROVIA.Config.Views
{
	public partial class DevicePage : UserControl
	{
		private readonly DeviceModel device;

		/// <summary>
		/// Whether the identity and the tabs show the finished load; cleared by Reload so a new
		/// load builds them again.
		/// </summary>
		private bool loaded;

		/// <summary>
		/// Set once a password was sent, so a further prompt says the password was refused.
		/// </summary>
		private bool passwordSent;

		//--------------------------------------------------------------
		public DevicePage( DataStream stream )
		{
			InitializeComponent();

			// The model starts its load thread in its constructor; that thread waits on this
			// dispatcher, so the handlers below are in place before any event is raised.
			this.device = new DeviceModel( stream, this.Dispatcher );
			this.DataContext = this.device;
			this.connection.Text = stream.ToString();

			this.device.PropertyChanged        += this.OnDeviceChanged;
			this.device.Sensor.PropertyChanged += this.OnDeviceChanged;
			this.device.PasswordRequest        += this.OnPasswordRequest;
			this.device.NetworkChanged         += this.OnNetworkChanged;
			this.device.PortChanged            += this.OnPortChanged;

			this.Update();
		}


		//--------------------------------------------------------------
		public DeviceModel Device => this.device;


		//--------------------------------------------------------------
		private void Route( RoutedEventArgs args )
		{
			// A save from an edit page can raise NetworkChanged or PortChanged while this page is
			// out of the window; the window then takes the event itself.
			var window = Window.GetWindow( this ) ?? Application.Current.MainWindow;
			window.RaiseEvent( args );
		}


		//--------------------------------------------------------------
		private void OnDeviceChanged( object sender, PropertyChangedEventArgs e )
		{
			// The poll thread raises IsLoading, IsTimedOut and IsReady on itself, and the load
			// thread's Begin may raise the sensor's; both are handled on the dispatcher.
			if( !this.Dispatcher.CheckAccess() )
			{
				this.Dispatcher.BeginInvoke( new Action<object, PropertyChangedEventArgs>( this.OnDeviceChanged ), sender, e );
				return;
			}

			if( sender == this.device )
			{
				switch( e.PropertyName )
				{
				// Both lists keep their instance when refilled, so the binding sees no new value;
				// Reload and BuildChanges raise these names to have the views read them again.
				case nameof( DeviceModel.LoadCommands ):
					this.loadList.Items.Refresh();
					break;
				case nameof( DeviceModel.SaveCommands ):
					this.saveList.Items.Refresh();
					break;
				case nameof( DeviceModel.LoadCurrent ):
					this.ShowRow( this.loadList, this.device.LoadCurrent );
					break;
				case nameof( DeviceModel.SaveCurrent ):
					this.ShowRow( this.saveList, this.device.SaveCurrent );
					break;
				}
			}

			this.Update();
		}


		//--------------------------------------------------------------
		private void ShowRow( ItemsControl list, object item )
		{
			// The load list grows between its resets, so a command may have no row yet.
			if( item == null )
				return;

			var row = list.ItemContainerGenerator.ContainerFromItem( item ) as FrameworkElement;
			row?.BringIntoView();
		}


		//--------------------------------------------------------------
		private void Update()
		{
			var loading = this.device.IsLoading;
			var saving  = this.device.IsSaving;
			var ready   = this.device.IsReady && !saving;
			var changes = this.device.Sensor.HasChanges;

			// The tabs are built only after a load: their polling shares the reply queue with the
			// load loop and would take its answers.
			if( !loading && !this.loaded )
			{
				this.loaded = true;
				this.ShowIdentity();
				this.tabs.Content = new DeviceTabs();
			}

			this.loadPanel.Visibility    = loading ? Visibility.Visible : Visibility.Collapsed;
			this.savePanel.Visibility    = saving ? Visibility.Visible : Visibility.Collapsed;
			this.devicePanel.Visibility  = !loading && !saving ? Visibility.Visible : Visibility.Collapsed;
			this.timeoutPanel.Visibility = this.device.IsTimedOut ? Visibility.Visible : Visibility.Collapsed;

			// Saving needs an answering device and network inputs it can take (the unit tab warns of
			// them); cancelling only rolls back the local values.
			this.saveButton.IsEnabled       = ready && changes && this.device.Sensor.HasValidNetworkInputs;
			this.cancelButton.IsEnabled     = !loading && !saving && changes;
			this.reloadButton.IsEnabled     = !loading && !saving;
			this.syncButton.IsEnabled       = ready && this.device.Sensor.HasTimeAiding;
			this.disconnectButton.IsEnabled = !saving;
		}


		//--------------------------------------------------------------
		private void ShowIdentity()
		{
			var sensor = this.device.Sensor;

			this.identity.ItemsSource = new List<DataLine>
			{
				new DataLine( "Connection",       this.device.Stream.ToString() ),
				new DataLine( "Serial",           sensor.Serial ),
				new DataLine( "Model",            sensor.Model ),
				new DataLine( "Firmware",         sensor.FirmwareVersion ),
				new DataLine( "Build",            sensor.HasBuildVersion ? sensor.BuildVersion.ToString() : "" ),
				new DataLine( "Hardware",         sensor.HardwareVersion ),
				new DataLine( "Calibration date", sensor.CalibrationDate ),
				new DataLine( "IP address",       sensor.IP ),
			};
		}


		//--------------------------------------------------------------
		private void OnSave( object sender, RoutedEventArgs e )
		{
			// CommitChanges returns when every command is written; meanwhile it keeps the
			// dispatcher running, so the save panel follows the progress.
			this.device.BuildChanges();
			this.device.CommitChanges();
			this.Update();
		}


		//--------------------------------------------------------------
		private void OnCancel( object sender, RoutedEventArgs e )
		{
			this.device.CancelChanges();
			this.Update();
		}


		//--------------------------------------------------------------
		private void OnReload( object sender, RoutedEventArgs e )
		{
			// Polling stops and the tabs go, as their polling would take the load's answers; the
			// end of the load starts serial polling and Update builds new tabs. The flag drops
			// only after Reload, which clears the sensor before it marks itself loading: those
			// notifications would otherwise build the tabs again at once.
			this.device.StopPolling();
			this.device.Reload();
			this.loaded = false;
			this.tabs.Content = null;
			this.Update();
		}


		//--------------------------------------------------------------
		private void OnSyncTime( object sender, RoutedEventArgs e )
		{
			this.device.SyncTime();
		}


		//--------------------------------------------------------------
		private void OnDisconnect( object sender, RoutedEventArgs e )
		{
			this.device.Close();
			this.Route( new RouteHomeEventArgs( Routes.HomeEvent, typeof( HomePage ) ) );
		}


		//--------------------------------------------------------------
		private void OnPasswordRequest()
		{
			// The load thread holds after this handler returns until Authorize releases it, so the
			// password is asked without blocking here.
			this.passwordRefused.Visibility = this.passwordSent ? Visibility.Visible : Visibility.Collapsed;
			this.passwordPanel.Visibility   = Visibility.Visible;
			this.password.Clear();
			this.password.Focus();
		}


		//--------------------------------------------------------------
		private void OnUnlock( object sender, RoutedEventArgs e )
		{
			this.passwordSent = true;
			this.passwordPanel.Visibility = Visibility.Collapsed;
			this.device.Authorize( this.password.Password );
		}


		//--------------------------------------------------------------
		private void OnPasswordKeyDown( object sender, KeyEventArgs e )
		{
			if( e.Key != Key.Enter )
				return;

			this.OnUnlock( sender, e );
			e.Handled = true;
		}


		//--------------------------------------------------------------
		private void OnNetworkChanged()
		{
			// The unit took its new network settings, so it answers at another address now; it
			// is found again from the home page.
			this.device.Close();
			MessageBox.Show( "The network settings were saved. Connect to the sensor again at its new address.",
				"SELROVIA Config", MessageBoxButton.OK, MessageBoxImage.Information );
			this.Route( new RouteHomeEventArgs( Routes.HomeEvent, typeof( HomePage ) ) );
		}


		//--------------------------------------------------------------
		private void OnPortChanged( string port, int baud )
		{
			// The port this link uses now runs at the new baud rate: the link is closed and the
			// device opened again on the same port at that rate.
			this.device.Close();
			this.Route( new RouteDeviceEventArgs( Routes.DeviceEvent, new SerialStream( port, baud ) ) );
		}
	}
}
