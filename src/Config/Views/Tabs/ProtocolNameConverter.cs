/*
 * Shows a UART or Ethernet protocol in the device tabs' lists under its display name, as
 * UI.GetProtocolName gives it. The lists only read the protocol, so there is no way back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using SELROVIA.Shared;



namespace SELROVIA.Config.Views.Tabs
{
	public class ProtocolNameConverter : IValueConverter
	{
		//--------------------------------------------------------------
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			return UI.GetProtocolName( (Protocol)value );
		}


		//--------------------------------------------------------------
		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			throw new NotSupportedException();
		}
	}
}
