/*
 * Sets up the process before any window opens: invariant culture, the dispatcher handed to the
 * serial, network and search services, settings loaded into a static, and handlers for unhandled
 * exceptions. At startup, command-line switches can open a debug console or turn on live
 * statistics, and rendering is forced to software. On exit, ExitServices saves the settings, stops
 * the services and releases the console.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

using System.Threading;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Threading;

using System.Reflection;

using SELROVIA.Config.Services;
using SELROVIA.Shared;



namespace SELROVIA.Config
{
	public partial class App : INotifyPropertyChanged
	{
		/// <summary>
		/// Opens a console window for the --dev switch; FreeConsole releases it in ExitServices.
		/// </summary>
		[DllImport( "Kernel32", EntryPoint = "AllocConsole" )]
		public static extern void AllocConsole();

		[DllImport( "Kernel32", EntryPoint = "FreeConsole" )]
		public static extern void FreeConsole();

		public event PropertyChangedEventHandler PropertyChanged;


		/// <summary>
		/// Static so that App.Settings and ExitServices can reach it without an instance.
		/// </summary>
		private static Settings settings;
		private bool hasConsole;
		private static readonly string version;
		private static App self;
		private bool isanotherinstanceopen;
		public static bool LiveStats;

		//------------------------------
		static App()
		{
			// Computed once, before any instance exists.
			version = GetVersion();
		}


		//------------------------------
		public App()
		{
			// Sets the invariant culture for new threads and for the current one; Settings' date
			// round-trip depends on it.
			CultureInfo.DefaultThreadCurrentCulture   = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

			// The services receive the dispatcher before settings load or any window is created.
			SerialService .SetDispatcher( this.Dispatcher );
			NetworkService.SetDispatcher( this.Dispatcher );
			SearchService .SetDispatcher( this.Dispatcher );

			settings = new Settings();
			// Loading in the constructor makes the values ready before the StartupUri window is
			// built.
			settings.Load();



			// The static ExitServices needs self to read hasConsole.
			self = this;


			DispatcherUnhandledException += this.OnDispatcherUnhandledException;
			AppDomain.CurrentDomain.UnhandledException += this.CurrentDomainOnUnhandledException;
		}

		//------------------------------
		private static string GetVersion()
		{
			// Strips the prefix and suffix from the full assembly name, leaving only the version;
			// if the name differs, the text comes back unchanged.
			return typeof( App ).Assembly.ToString().Replace( @"mrucfg, Version=", "" ).
						Replace( @", Culture=neutral, PublicKeyToken=null", "" );
		}


		//------------------------------
		private void CurrentDomainOnUnhandledException( object sender, UnhandledExceptionEventArgs e )
		{
			if (!( e.ExceptionObject is Exception ex ))
				return;

			// TargetInvocationException is dropped silently here and in the dispatcher handler;
			// other exceptions show their stack trace as text and their message as the caption.
			if (ex is TargetInvocationException)
				return;

			MessageBox.Show( ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error );
		}


		//--------------------------------------------------------------
		private void OnDispatcherUnhandledException( object sender, DispatcherUnhandledExceptionEventArgs e )
		{
			e.Handled = true;
			if( e.Exception is TargetInvocationException )
				return;

			MessageBox.Show( e.Exception.StackTrace, e.Exception.Message, MessageBoxButton.OK, MessageBoxImage.Error );
		}


		//--------------------------------------------------------------
		protected override void OnStartup( StartupEventArgs e )
		{
			// Args are matched as whole, case-sensitive strings.
			if( e.Args.Contains( "--dev" ) || e.Args.Contains( "/dev" ) )
			{
				AllocConsole();
				this.hasConsole = true;
			}
			if( e.Args.Contains( "--livestats" ) || e.Args.Contains( "/livestats" ) )
				LiveStats = true;


			// Software rendering applies to the whole process.
			RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

			Printing.WriteTime();
			Printing.WriteNoticeLine( "SELROVIA Config starting up" );


			base.OnStartup( e );
		}


		//--------------------------------------------------------------
		protected override void OnExit( ExitEventArgs e )
		{
			ExitServices();
			base.OnExit( e );
		}

		//--------------------------------------------------------------
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}


		//--------------------------------------------------------------
		public static void ExitServices()
		{
			// Settings are saved before the services stop; the console is freed last, only if
			// OnStartup opened it.
			settings.Save();
			SearchService . Exit();
			NetworkService. Exit();
			SerialService . Exit();

			if (self.hasConsole)
				FreeConsole();
		}


		//--------------------------------------------------------------
		public static Settings Settings => settings;
		//--------------------------------------------------------------
		public static string Version => version;
		//--------------------------------------------------------------
		public bool IsAnotherInstanceOpen
		{
			get => this.isanotherinstanceopen;
			set
			{
				// Notifies only on a real change; CallerMemberName fills in the property name.
				if( this.isanotherinstanceopen == value )
					return;

				this.isanotherinstanceopen = value;
				OnPropertyChanged();
			}

		}
		//--------------------------------------------------------------
		public static App Self => self;
	}
}
