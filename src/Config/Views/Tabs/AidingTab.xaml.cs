/*
 * The aiding and time tab of the device page: heading, velocity and time-source status as the
 * aiding poll brings them in, and a button that sets the device clock to this computer's time.
 */
using System.Windows;
using System.Windows.Controls;

using SELROVIA.Config.Models;



namespace SELROVIA.Config.Views.Tabs
{
	public partial class AidingTab : UserControl
	{
		//------------------------------
		public AidingTab()
		{
			InitializeComponent();
		}


		//--------------------------------------------------------------
		private void OnSyncTime( object sender, RoutedEventArgs e )
		{
			( (DeviceModel)this.DataContext ).SyncTime();
		}
	}
}
