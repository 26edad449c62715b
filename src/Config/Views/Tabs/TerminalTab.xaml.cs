/*
 * The terminal tab of the device page. A typed line goes to the device with the CRLF every
 * command ends in (Enter or Send); the bytes the device sends arrive through
 * DeviceModel.DataReceived while the tab is shown and are appended as ASCII text.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SELROVIA.Config.Models;



namespace SELROVIA.Config.Views.Tabs
{
	public partial class TerminalTab : UserControl
	{
		/// <summary>
		/// The model subscribed to in OnLoaded, kept so OnUnloaded unsubscribes from the same one.
		/// </summary>
		private DeviceModel device;

		//------------------------------
		public TerminalTab()
		{
			InitializeComponent();
		}


		//--------------------------------------------------------------
		private void OnLoaded( object sender, RoutedEventArgs e )
		{
			this.device = (DeviceModel)this.DataContext;
			this.device.DataReceived += this.OnDataReceived;
		}


		//--------------------------------------------------------------
		private void OnUnloaded( object sender, RoutedEventArgs e )
		{
			this.device.DataReceived -= this.OnDataReceived;
		}


		//--------------------------------------------------------------
		/// <summary>
		/// Raised on the dispatcher by the model's read callback, so the text box can be written
		/// directly.
		/// </summary>
		private void OnDataReceived( byte[] data )
		{
			this.ReceivedBox.AppendText( Encoding.ASCII.GetString( data ) );
			this.ReceivedBox.ScrollToEnd();
		}


		//--------------------------------------------------------------
		private void OnSend( object sender, RoutedEventArgs e )
		{
			Send();
		}


		//--------------------------------------------------------------
		private void OnCommandKeyDown( object sender, KeyEventArgs e )
		{
			if( e.Key != Key.Enter )
				return;

			Send();
			e.Handled = true;
		}


		//--------------------------------------------------------------
		private void Send()
		{
			( (DeviceModel)this.DataContext ).Send( this.CommandBox.Text + "\r\n" );
			this.CommandBox.Clear();
		}
	}
}
