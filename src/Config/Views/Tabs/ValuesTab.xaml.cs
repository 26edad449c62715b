/*
 * The live values tab of the device page: a panel per measurement point, showing the values the
 * device streams for the point being polled. The device streams one point at a time, so opening a
 * panel polls its point, and closing the polled panel moves polling to another open panel, or back
 * to the serial number poll when none is open. The panels' IsExpanded keeps their state in the
 * settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SELROVIA.Config.Models;



namespace SELROVIA.Config.Views.Tabs
{
	public partial class ValuesTab : UserControl
	{
		/// <summary>
		/// Measurement point (1 to 3) whose values are being polled, 0 while none is.
		/// </summary>
		private int polled;

		//------------------------------
		public ValuesTab()
		{
			InitializeComponent();
		}


		//--------------------------------------------------------------
		/// <summary>
		/// Called when the tab is shown: keeps the point already polled while its panel is open,
		/// else polls the first open panel's point.
		/// </summary>
		public void StartPolling()
		{
			var device = (DeviceModel)this.DataContext;
			var values = device.Sensor.Values;

			if( this.polled != 0 && values[this.polled - 1].IsExpanded )
			{
				device.StartValuePolling( this.polled );
				return;
			}

			for( var i = 0; i < values.Length; ++i )
			{
				if( values[i].IsExpanded )
				{
					this.polled = i + 1;
					device.StartValuePolling( this.polled );
					return;
				}
			}

			this.polled = 0;
			device.StartSerialPolling();
		}


		//--------------------------------------------------------------
		private void OnPanelExpanded( object sender, RoutedEventArgs e )
		{
			var device = (DeviceModel)this.DataContext;
			var mp = GetPoint( device, sender );

			this.polled = mp;
			device.StartValuePolling( mp );
		}


		//--------------------------------------------------------------
		private void OnPanelCollapsed( object sender, RoutedEventArgs e )
		{
			var device = (DeviceModel)this.DataContext;
			if( GetPoint( device, sender ) == this.polled )
				StartPolling();
		}


		//--------------------------------------------------------------
		/// <summary>
		/// The panel's point is its place in Sensor.Values, counted from 1.
		/// </summary>
		private static int GetPoint( DeviceModel device, object sender )
		{
			var panel = (ValuesPanelModel)( (FrameworkElement)sender ).DataContext;
			return Array.IndexOf( device.Sensor.Values, panel ) + 1;
		}
	}
}
