/*
 * The home page: the sensors the search finds on the network and the serial ports, the history of
 * earlier connections, and a form to connect by IP address and port or by serial port and baud
 * rate. The form's fields are bound to the settings' Last* values, so they are remembered. Every
 * way of connecting builds a stream and raises RouteDevice with it; found and history items carry
 * their connection as "tcp://host:port" or "serial://COMn:baud".
 */
using System.Net;
using System.Windows;
using System.Windows.Controls;

using SELROVIA.Config.Events;
using SELROVIA.Config.Models;
using SELROVIA.Config.Services;
using SELROVIA.Config.Streams;
using SELROVIA.Shared;



namespace SELROVIA.Config.Views
{
	public partial class HomePage : UserControl
	{
		private const string TcpPrefix = "tcp://";
		private const string SerialPrefix = "serial://";

		//--------------------------------------------------------------
		public HomePage()
		{
			InitializeComponent();

			this.found.ItemsSource   = SearchService.Sensors;
			this.history.ItemsSource = App.Settings.History;
			this.ports.ItemsSource   = SerialService.Ports;
			this.bauds.ItemsSource   = UI.ScanRates;

			// The connect form binds to LastNetworkIP, LastNetworkPort, LastSerialPort and
			// LastSerialBaud.
			this.DataContext = App.Settings;
		}


		//--------------------------------------------------------------
		private void Connect( DataStream stream )
		{
			this.RaiseEvent( new RouteDeviceEventArgs( Routes.DeviceEvent, stream ) );
		}


		//--------------------------------------------------------------
		private void Connect( string connection )
		{
			// The number after the last colon is the TCP port or the baud rate; what sits between
			// the prefix and that colon is the host or the serial port name.
			var colon = connection.LastIndexOf( ':' );
			if( colon < 0 || !int.TryParse( connection.Substring( colon + 1 ), out var number ) )
				return;

			if( connection.StartsWith( TcpPrefix ) )
				this.Connect( new TcpStream( connection.Substring( TcpPrefix.Length, colon - TcpPrefix.Length ), number ) );
			else if( connection.StartsWith( SerialPrefix ) )
				this.Connect( new SerialStream( connection.Substring( SerialPrefix.Length, colon - SerialPrefix.Length ), number ) );
		}


		//--------------------------------------------------------------
		private void OnConnectFound( object sender, RoutedEventArgs e )
		{
			var item = (HistoryItemModel)( (FrameworkElement)sender ).DataContext;
			this.Connect( item.ID );
		}


		//--------------------------------------------------------------
		private void OnConnectHistory( object sender, RoutedEventArgs e )
		{
			var item = (HistoryItemModel)( (FrameworkElement)sender ).DataContext;
			this.Connect( item.Connection );
		}


		//--------------------------------------------------------------
		private void OnConnectNetwork( object sender, RoutedEventArgs e )
		{
			// The stream would fail on its own thread with no host or a port out of range, so the
			// button does nothing until both are given.
			var settings = App.Settings;
			if( string.IsNullOrWhiteSpace( settings.LastNetworkIP ) )
				return;
			if( settings.LastNetworkPort <= IPEndPoint.MinPort || settings.LastNetworkPort > IPEndPoint.MaxPort )
				return;

			this.Connect( new TcpStream( settings.LastNetworkIP.Trim(), settings.LastNetworkPort ) );
		}


		//--------------------------------------------------------------
		private void OnConnectSerial( object sender, RoutedEventArgs e )
		{
			// A serial port needs a name and a positive baud rate.
			var settings = App.Settings;
			if( string.IsNullOrEmpty( settings.LastSerialPort ) || settings.LastSerialBaud <= 0 )
				return;

			this.Connect( new SerialStream( settings.LastSerialPort, settings.LastSerialBaud ) );
		}


		//--------------------------------------------------------------
		private void OnClearHistory( object sender, RoutedEventArgs e )
		{
			App.Settings.ClearHistory();
		}
	}
}
