/*
 * The unit settings tab of the device page: network, password protection, filters, offsets,
 * centre of gravity, crane and port switch, and aiding. Everything is bound in XAML to the
 * DeviceModel's SensorModel; the device page saves or cancels the changes.
 */
using System.Windows.Controls;



namespace SELROVIA.Config.Views.Tabs
{
	public partial class UnitTab : UserControl
	{
		//------------------------------
		public UnitTab()
		{
			InitializeComponent();
		}
	}
}
