/*
 * Keeps the tool's user preferences and its list of recently connected devices in the current
 * user's registry, and exposes them as bindable properties. Load reads the main key, falling back
 * to defaults, and then rebuilds the history from one subkey per connection, newest first. Push
 * validates a new device entry, writes it to its own subkey, and then moves or inserts the
 * matching in-memory item at the front on the UI dispatcher thread. Save writes the main values
 * back. Theme changes go straight to the theme service and raise change notifications for the
 * theme and its two boolean views.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using SELROVIA.Config.Annotations;
using SELROVIA.Config.Models;
using ThemeType = Wpf.Ui.Appearance.ThemeType;
using ThemeService = Wpf.Ui.Mvvm.Services.ThemeService;


namespace SELROVIA.Config
{
	public class Settings : INotifyPropertyChanged
	{

		public event PropertyChangedEventHandler PropertyChanged;


		/// <summary>
		/// HistoryPath is the "History" subkey of RegistryPath, and ClearHistory relies on this
		/// when it deletes "History" under RegistryPath.
		/// </summary>
		private const string RegistryPath = @"SOFTWARE\SELLEZO\MRUconfig\";
		private const string HistoryPath = @"SOFTWARE\SELLEZO\MRUconfig\History\";

		/// <summary>
		/// Value names under each history subkey; Push writes them and LoadHistory reads them, so
		/// both must use the same names.
		/// </summary>
		private const string KeyLastAccess = "LastAccess";
		private const string KeySerial = "Serial";
		private const string KeyHardware = "Hardware";
		private const string KeyFirmware = "Firmware";
		private const string KeyBuild = "Build";

		/// <summary>
		/// Readonly, so the same collection instance lives as long as the object; reloading clears
		/// and refills it rather than replacing it.
		/// </summary>
		private readonly ObservableCollection<HistoryItemModel> history;

		private ThemeType theme;
		private readonly ThemeService themeService;

		private bool isMP1expanded;
		private bool isMP2expanded;
		private bool isMP3expanded;

		private WindowState windowState;
		private int windowWidth;
		private int windowHeight;
		private int windowX;
		private int windowY;
		//--------------------------------------------------------------

		//--------------------------------------------------------------
		public Settings()
		{
			// The field starts from whatever theme the service reports; Load later overwrites it
			// from the registry.
			themeService = new ThemeService();
			theme       = themeService.GetTheme();
			history     = new ObservableCollection<HistoryItemModel>();
		}

		//--------------------------------------------------------------
		private void LoadHistory()
		{
			// CreateSubKey opens the key or creates it, so on first run this yields an empty key
			// with no subkeys.
			var key = Registry.CurrentUser.CreateSubKey( HistoryPath );
			if (key == null)
				return;

			// Each subkey name is a connection string as Push wrote it; entries are appended to
			// whatever the collection already holds.
			foreach( var name in key.GetSubKeyNames() )
			{
				this.LoadHistory( name );
			}
			key.Close();


			// Sorts newest first into a temporary list and refills the same collection, so
			// bindings to History keep working.
			var list = this.history.OrderByDescending( x => x.LastAccess ).ToList();
			this.history.Clear();
			foreach( var item in list )
				this.history.Add( item );
		}

		//--------------------------------------------------------------
		private void LoadHistory( string name )
		{
			using var key = Registry.CurrentUser.CreateSubKey( HistoryPath + name );
			if (key == null)
				return;

			// The "as string" cast turns any non-string value into null, which the checks below
			// treat as missing.
			var last_access = key.GetValue( KeyLastAccess, string.Empty ) as string;
			var serial      = key.GetValue( KeySerial, string.Empty ) as string;
			var hardware    = key.GetValue( KeyHardware, string.Empty ) as string;
			var firmware    = key.GetValue( KeyFirmware, string.Empty ) as string;
			var build       = key.GetValue( KeyBuild, string.Empty ) as string;

			// An entry missing its access time, serial, firmware or hardware is skipped; build may
			// be empty.
			if (string.IsNullOrEmpty( last_access ))
				return;
			if (string.IsNullOrEmpty( serial ))
				return;
			if (string.IsNullOrEmpty( firmware ))
				return;
			if (string.IsNullOrEmpty( hardware ))
				return;


			// Parses the text Push wrote; App sets the invariant culture, so the "/" separators
			// stay literal and the text round-trips.
			if (!DateTime.TryParse( last_access, out var last_access_date ))
				return;


			this.history.Add( new HistoryItemModel( name, serial, firmware, hardware, build, last_access_date ) );
			key.Close();
		}


		//--------------------------------------------------------------
		private void Replace( HistoryItemModel item )
		{
			// Moves the first entry with the same Connection to the front, or inserts a new one
			// there, keeping the newest-first order that LoadHistory sets.
			for( int i = 0; i < this.history.Count; i++ )
			{
				if (this.history[i].Connection != item.Connection)
					continue;

				this.history.RemoveAt(   i );
				this.history.Insert(    0, item );
				return;
			}

			this.history.Insert( 0, item );
		}

		//--------------------------------------------------------------
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}

		//--------------------------------------------------------------
		public void Save()
		{
			// All preferences are values of one key; booleans are stored as DWord 1 or 0, and
			// enums as their int value.
			var key = Registry.CurrentUser.CreateSubKey( RegistryPath );
			if (key == null)
				return;

			key.SetValue( "Theme",              (int)this.theme, RegistryValueKind.DWord );
			// SetValue needs non-null strings; Load supplies these by defaulting each string to
			// empty.
			key.SetValue( "LastPage",           this.LastPage, RegistryValueKind.String );
			key.SetValue( "LastNetworkIP",      this.LastNetworkIP, RegistryValueKind.String );
			key.SetValue( "LastNetworkPort",    this.LastNetworkPort, RegistryValueKind.DWord );
			key.SetValue( "LastSerialPort",     this.LastSerialPort, RegistryValueKind.String );
			key.SetValue( "LastSerialBaud",     this.LastSerialBaud, RegistryValueKind.DWord );
			key.SetValue( "IsMP1Expanded",      this.isMP1expanded ? 1 : 0, RegistryValueKind.DWord );
			key.SetValue( "IsMP2Expanded",      this.isMP2expanded ? 1 : 0, RegistryValueKind.DWord );
			key.SetValue( "IsMP3Expanded",      this.isMP3expanded ? 1 : 0, RegistryValueKind.DWord );

			key.SetValue( "WindowState",        (int)this.windowState, RegistryValueKind.DWord );
			key.SetValue( "WindowWidth",        this.windowWidth, RegistryValueKind.DWord );
			key.SetValue( "WindowHeight",       this.windowHeight, RegistryValueKind.DWord );
			key.SetValue( "WindowX",            this.windowX, RegistryValueKind.DWord );
			key.SetValue( "WindowY",            this.windowY, RegistryValueKind.DWord );


			key.Close();
		}
		//--------------------------------------------------------------
		public void Load()
		{
			var key = Registry.CurrentUser.CreateSubKey( RegistryPath );
			if (key == null)
				return;


			// Each read falls back when the value is absent: Dark theme, port 9500, 115200 baud,
			// and only the first panel expanded. Theme is assigned to the field, so the theme
			// service is not called and no notification is raised.
			this.theme                 =                      (ThemeType)key.GetValue( "Theme"                   , ThemeType.Dark );
			this.LastPage              =                         (string)key.GetValue( "LastPage"                , string.Empty );
			this.LastNetworkIP         =                         (string)key.GetValue( "LastNetworkIP"           , string.Empty );
			this.LastSerialPort        =                         (string)key.GetValue( "LastSerialPort"          , string.Empty );
			this.LastNetworkPort       =                            (int)key.GetValue( "LastNetworkPort"         , Services.NetworkService.BuiltinPort );
			this.LastSerialBaud        =                            (int)key.GetValue( "LastSerialBaud"          , 115200 );
			// Any stored value other than 1 reads as false.
			this.isMP1expanded         =               (int)key.GetValue( "IsMP1Expanded"    , 1 ) == 1;
			this.isMP2expanded         =               (int)key.GetValue( "IsMP2Expanded"    , 0 ) == 1;
			this.isMP3expanded         =               (int)key.GetValue( "IsMP3Expanded"    , 0 ) == 1;

			this.windowState           =                   (WindowState)key.GetValue( "WindowState"            , WindowState.Normal );
			// Window size and position read 0 when they were never saved.
			this.windowWidth           =                            (int)key.GetValue( "WindowWidth"             , 0 );
			this.windowHeight          =                            (int)key.GetValue( "WindowHeight"            , 0 );
			this.windowX               =                            (int)key.GetValue( "WindowX"                 , 0 );
			this.windowY               =                            (int)key.GetValue( "WindowY"                 , 0 );



			// History comes from its own subkey tree, after the main values are read.
			LoadHistory();


			key.Close();
		}


		//--------------------------------------------------------------
		public void Push( string connection, string serial, string firmware, string hardware, string build )
		{
			// Requires the same fields LoadHistory checks, so every entry written here can be read
			// back.
			if (string.IsNullOrEmpty( connection ))
				return;
			if (string.IsNullOrEmpty( serial ))
				return;
			if (string.IsNullOrEmpty( firmware ))
				return;
			if (string.IsNullOrEmpty( hardware ))
				return;

			if (connection.StartsWith( "COM" ))
				connection = "serial://" + connection;

			var key = Registry.CurrentUser.CreateSubKey( HistoryPath + connection );
			if( key == null )
				return;

			// A null build is stored as an empty string, since SetValue does not accept null.
			if (build == null)
				build = "";

			// LoadHistory's TryParse reads this format back.
			key.SetValue( KeyLastAccess, DateTime.Now.ToString( "yyyy/MM/dd HH:mm:ss" ) );
			key.SetValue( KeySerial,     serial );
			key.SetValue( KeyHardware,   hardware );
			key.SetValue( KeyFirmware,   firmware );
			key.SetValue( KeyBuild,      build );
			key.Close();


			// The item's time comes from a second DateTime.Now call, so it can differ slightly
			// from the stored text.
			var item = new HistoryItemModel( connection, serial, firmware, hardware, build, DateTime.Now );

			// History is changed only on the dispatcher thread; Invoke blocks until Replace has
			// run.
			if( !Application.Current.Dispatcher.CheckAccess() )
				Application.Current.Dispatcher.Invoke( new Action<HistoryItemModel>( Replace ), item );
			else
				Replace( item );
		}

		//--------------------------------------------------------------
		public void ClearHistory()
		{
			// The in-memory list is cleared even if the key cannot be opened; passing false means
			// no exception is thrown when History is absent.
			this.history.Clear();

			var key = Registry.CurrentUser.CreateSubKey( RegistryPath );
			if (key == null)
				return;

			key.DeleteSubKeyTree( "History", false );
			key.Close();
		}


		//--------------------------------------------------------------
		public void SwapTheme()
		{
			// Any theme other than Light becomes Light.
			if( this.theme == ThemeType.Light )
				this.Theme = ThemeType.Dark;
			else
				this.Theme = ThemeType.Light;
		}

		//--------------------------------------------------------------
		public ThemeType Theme
		{
			get => this.theme;
			set
			{
				// Skipping an equal value avoids a theme service call and needless notifications.
				if (this.theme == value)
					return;

				this.theme = value;
				this.themeService.SetTheme( this.theme );
				// IsThemeLight and IsThemeDark are derived from theme, so all three names are
				// notified.
				this.OnPropertyChanged( nameof( this.Theme         ) );
				this.OnPropertyChanged( nameof( this.IsThemeLight  ) );
				this.OnPropertyChanged( nameof( this.IsThemeDark   ) );
			}
		}
		//--------------------------------------------------------------
		public bool IsThemeLight
		{
			get => this.theme == ThemeType.Light;
			set
			{
				// Setting false does nothing; the theme changes only when one of the flags is set
				// true.
				if( !value )
					return;

				this.Theme = ThemeType.Light;
			}
		}
		//--------------------------------------------------------------
		public bool IsThemeDark
		{
			get => this.theme == ThemeType.Dark;
			set
			{
				if( !value )
					return;

				this.Theme = ThemeType.Dark;
			}
		}


		//--------------------------------------------------------------
		public bool IsMP1Expanded 
		{ 
			// The panel and window properties raise no change notifications; they only hold values
			// for Save.
			get => isMP1expanded; 
			set => isMP1expanded = value; 
		}
		//--------------------------------------------------------------
		public bool IsMP2Expanded
		{
			get => isMP2expanded;
			set => isMP2expanded = value;
		}
		//--------------------------------------------------------------
		public bool IsMP3Expanded
		{
			get => isMP3expanded;
			set => isMP3expanded = value;
		}



		//--------------------------------------------------------------
		public ObservableCollection< HistoryItemModel > History => this.history;
		//--------------------------------------------------------------
		public WindowState WindowState 
		{ 
			get => windowState; 
			set => windowState = value; 
		}
		//--------------------------------------------------------------
		public int WindowWidth 
		{ 
			get => windowWidth; 
			set => windowWidth = value; 
		}
		//--------------------------------------------------------------
		public int WindowHeight
		{
			get => windowHeight;
			set => windowHeight = value;
		}
		//--------------------------------------------------------------
		public int WindowX
		{
			get => windowX;
			set => windowX = value;
		}
		//--------------------------------------------------------------
		public int WindowY
		{
			get => windowY;
			set => windowY = value;
		}


		/// <summary>
		/// These are null until Load assigns them.
		/// </summary>
		public string LastPage { get; set; }
		public string LastNetworkIP { get; set; }
		public int LastNetworkPort { get; set; }
		public string LastSerialPort { get; set; }
		public int LastSerialBaud { get; set; }
	}
}
