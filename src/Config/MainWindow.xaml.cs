/*
 * The program's one window. It shows the current page in a ContentControl and moves between pages
 * on the routed events of Events/Routes.cs: a home page, the device page for a new stream, the
 * device page again, or an edit page for one of the device's models. The sensor search runs while
 * a home page shows and stops while a device is open, so no scan holds the port in use. At start
 * the window applies the saved theme, restores its size, position and state, and opens the home
 * page Settings.LastPage names; on closing it closes an open device and writes its placement back
 * to the settings, which App.ExitServices saves.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using SELROVIA.Config.Events;
using SELROVIA.Config.Services;
using SELROVIA.Config.Views;
using ThemeService = Wpf.Ui.Mvvm.Services.ThemeService;



namespace SELROVIA.Config
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// The pages a RouteHome may show; Settings.LastPage holds the type name of one of them.
		/// </summary>
		private static readonly Type[] HomePages = { typeof( HomePage ) };

		/// <summary>
		/// The open device's page, kept while its edit pages show so RouteReturnDevice can show it
		/// again; null while a home page shows.
		/// </summary>
		private DevicePage device;

		//--------------------------------------------------------------
		public MainWindow()
		{
			InitializeComponent();

			this.caption.Text = "SELROVIA Config " + App.Version;

			// Settings.Load only set the theme field, so the saved theme reaches the theme service
			// here, before the window first shows.
			new ThemeService().SetTheme( App.Settings.Theme );

			// Width and height read 0 until a placement was saved; the window then keeps its XAML
			// size and opens centred.
			var settings = App.Settings;
			if( settings.WindowWidth > 0 && settings.WindowHeight > 0 )
			{
				this.WindowStartupLocation = WindowStartupLocation.Manual;
				this.Left   = settings.WindowX;
				this.Top    = settings.WindowY;
				this.Width  = settings.WindowWidth;
				this.Height = settings.WindowHeight;
			}
			this.WindowState = settings.WindowState;

			this.AddHandler( Routes.HomeEvent,                 new RoutedEventHandler( this.OnRouteHome ) );
			this.AddHandler( Routes.DeviceEvent,               new RoutedEventHandler( this.OnRouteDevice ) );
			this.AddHandler( Routes.ReturnDeviceEvent,         new RoutedEventHandler( this.OnRouteReturnDevice ) );
			this.AddHandler( Routes.EditUartEvent,             new RoutedEventHandler( this.OnRouteEditUart ) );
			this.AddHandler( Routes.EditEthernetEvent,         new RoutedEventHandler( this.OnRouteEditEthernet ) );
			this.AddHandler( Routes.EditModbusEvent,           new RoutedEventHandler( this.OnRouteEditModbus ) );
			this.AddHandler( Routes.EditMeasurementPointEvent, new RoutedEventHandler( this.OnRouteEditMeasurementPoint ) );

			// Hooks the serial and network lists into the search list; done once, Start and Stop
			// follow the pages.
			SearchService.Init();

			// An empty or unknown LastPage opens the first home page.
			var home = HomePages.FirstOrDefault( x => x.Name == settings.LastPage ) ?? HomePages[0];
			this.ShowHome( home );
		}


		//--------------------------------------------------------------
		private void ShowHome( Type type )
		{
			this.device = null;
			App.Settings.LastPage = type.Name;
			this.page.Content = Activator.CreateInstance( type );

			SearchService.Start();
		}


		//--------------------------------------------------------------
		private void OnRouteHome( object sender, RoutedEventArgs e )
		{
			var args = (RouteHomeEventArgs)e;
			this.ShowHome( args.Page );
			e.Handled = true;
		}


		//--------------------------------------------------------------
		private void OnRouteDevice( object sender, RoutedEventArgs e )
		{
			var args = (RouteDeviceEventArgs)e;

			// Stopped before the device page opens its stream, so a serial scan has let go of the
			// port.
			SearchService.Stop();

			this.device = new DevicePage( args.Stream );
			this.page.Content = this.device;
			e.Handled = true;
		}


		//--------------------------------------------------------------
		private void OnRouteReturnDevice( object sender, RoutedEventArgs e )
		{
			this.page.Content = this.device;
			e.Handled = true;
		}


		//--------------------------------------------------------------
		private void OnRouteEditUart( object sender, RoutedEventArgs e )
		{
			var args = (RouteEditUartEventArgs)e;
			this.page.Content = new EditUartPage( this.device.Device, args.Model );
			e.Handled = true;
		}


		//--------------------------------------------------------------
		private void OnRouteEditEthernet( object sender, RoutedEventArgs e )
		{
			var args = (RouteEditEthernetEventArgs)e;
			this.page.Content = new EditEthernetPage( this.device.Device, args.Model, args.IsNew );
			e.Handled = true;
		}


		//--------------------------------------------------------------
		private void OnRouteEditModbus( object sender, RoutedEventArgs e )
		{
			var args = (RouteEditModbusEventArgs)e;
			this.page.Content = new EditModbusPage( this.device.Device, args.Model, args.IsNew );
			e.Handled = true;
		}


		//--------------------------------------------------------------
		private void OnRouteEditMeasurementPoint( object sender, RoutedEventArgs e )
		{
			var args = (RouteEditMeasurementPointEventArgs)e;
			this.page.Content = new EditMeasurementPointPage( this.device.Device, args.Model );
			e.Handled = true;
		}


		//--------------------------------------------------------------
		protected override void OnClosing( CancelEventArgs e )
		{
			// An open link is closed so its port or socket is released with the window.
			this.device?.Device.Close();

			// RestoreBounds keeps the normal size and position while the window is maximized or
			// minimized; a minimized window is remembered as normal so it does not reopen hidden.
			var settings = App.Settings;
			var bounds = this.WindowState == WindowState.Normal
				? new Rect( this.Left, this.Top, this.Width, this.Height )
				: this.RestoreBounds;

			if( !bounds.IsEmpty )
			{
				settings.WindowX      = (int)bounds.Left;
				settings.WindowY      = (int)bounds.Top;
				settings.WindowWidth  = (int)bounds.Width;
				settings.WindowHeight = (int)bounds.Height;
			}
			settings.WindowState = this.WindowState == WindowState.Minimized ? WindowState.Normal : this.WindowState;

			base.OnClosing( e );
		}
	}
}
