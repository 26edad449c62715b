/*
 * Edit page for one measurement point of the open device: accelerations and remote heave filters,
 * translational and system coordinates, the six inversions and the distance vector. The controls
 * bind straight to the point's MeasurementPointModel, so every edit lands in the sensor's store.
 * Save writes the point's changes (the keys under "MP_{index}") to the device, Cancel rolls the
 * store back; both return to the device page.
 */
using System.Windows;
using System.Windows.Controls;

using SELROVIA.Config.Events;
using SELROVIA.Config.Models;



namespace SELROVIA.Config.Views
{
	public partial class EditMeasurementPointPage : UserControl
	{
		private readonly DeviceModel device;
		private readonly MeasurementPointModel model;


		//------------------------------
		public EditMeasurementPointPage( DeviceModel device, MeasurementPointModel model )
		{
			this.device = device;
			this.model  = model;

			InitializeComponent();

			DataContext = model;
		}


		//--------------------------------------------------------------
		private void OnSave( object sender, RoutedEventArgs e )
		{
			// CommitChanges keeps the window answering clicks while it writes, so the page takes
			// none until it is left: a second Save or a Cancel would run against the same save.
			IsEnabled = false;

			var name = $"MP_{model.Index}";

			device.BuildChanges( name );
			device.CommitChanges( name );

			RaiseEvent( new RouteReturnDeviceEventArgs( Routes.ReturnDeviceEvent ) );
		}


		//--------------------------------------------------------------
		private void OnCancel( object sender, RoutedEventArgs e )
		{
			// CancelChanges rolls back every unsaved change of the device, not only this point's.
			device.CancelChanges();

			RaiseEvent( new RouteReturnDeviceEventArgs( Routes.ReturnDeviceEvent ) );
		}
	}
}
