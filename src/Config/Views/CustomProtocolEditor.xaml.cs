/*
 * Edits the custom protocol of one UART port or Ethernet output; its DataContext is that output's
 * CustomProtocolModel. Header, checksum and unit bind to the model, each line of the list to its
 * CustomProtocolLineModel. Lines are added through the model's list, which gives a new line the
 * next slot and its default values, and removed through the model, which renumbers the rest.
 * Shared by the UART and Ethernet edit pages.
 */
using System.Windows;
using System.Windows.Controls;

using SELROVIA.Config.Models;



namespace SELROVIA.Config.Views
{
	public partial class CustomProtocolEditor : UserControl
	{
		//------------------------------
		public CustomProtocolEditor()
		{
			InitializeComponent();
		}


		//--------------------------------------------------------------
		private void OnAddLine( object sender, RoutedEventArgs e )
		{
			var model = (CustomProtocolModel)DataContext;

			// AddNew raises AddingNew, where the model makes the line for slot Count + 1; EndNew
			// keeps it in the list.
			model.Variables.AddNew();
			model.Variables.EndNew( model.Variables.Count - 1 );
		}


		//--------------------------------------------------------------
		private void OnRemoveLine( object sender, RoutedEventArgs e )
		{
			var model = (CustomProtocolModel)DataContext;
			var line  = (CustomProtocolLineModel)( (FrameworkElement)sender ).DataContext;

			model.Remove( line );
		}
	}
}
