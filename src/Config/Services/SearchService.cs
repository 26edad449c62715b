/*
 * Merges the device lists of the network and serial services into one collection and uses a
 * machine-wide named mutex to decide whether this instance runs the scans. Init subscribes to both
 * lists, Start takes the mutex and starts both services, and Stop releases the mutex and stops
 * them.
 */
using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Threading;

using SELROVIA.Config.Models;
using SELROVIA.Shared;
using SELROVIA.Shared.Commands;

namespace SELROVIA.Config.Services
{
    public static class SearchService
    {
        private static Mutex globalMutex;
        private static bool started;
        private static readonly ObservableCollection<HistoryItemModel> sensors;
        private static Dispatcher dispatcher;

        static SearchService( )
        {
            sensors = new ObservableCollection<HistoryItemModel>( );
        }

        /// <summary>
        /// Mirrors each change of either source list. Replace and Move changes are not handled and
        /// leave the merged list as it was.
        /// </summary>
        private static void SensorsChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            switch ( e.Action )
            {
            case NotifyCollectionChangedAction.Reset:
                // One service cleared its list: the other's entries stay listed.
                sensors.Clear( );
                foreach ( HistoryItemModel i in NetworkService.Sensors )
                    sensors.Add( i );
                foreach ( HistoryItemModel i in SerialService.Sensors )
                    sensors.Add( i );
                break;
            case NotifyCollectionChangedAction.Add:
                // New items are appended at the end, so the merged order follows arrival rather
                // than the order of the source lists.
                foreach ( Object i in e.NewItems )
                    sensors.Add( ( HistoryItemModel ) i );
                break;
            case NotifyCollectionChangedAction.Remove:
                foreach ( Object i in e.OldItems )
                    sensors.Remove( ( HistoryItemModel ) i );
                break;
            }
        }

        public static void SetDispatcher( Dispatcher value )
        {
            dispatcher = value;
        }

        /// <summary>
        /// Must run before the services change their lists, because only a Reset rebuilds the
        /// merged list from both sources.
        /// </summary>
        public static void Init( )
        {
            SerialService.Sensors.CollectionChanged += SensorsChanged;
            NetworkService.Sensors.CollectionChanged += SensorsChanged;
        }

        public static void Exit( )
        {
            SerialService.Sensors.CollectionChanged -= SensorsChanged;
            NetworkService.Sensors.CollectionChanged -= SensorsChanged;
            // Releases the mutex of a scanning instance, so another instance scans after it.
            Stop( );
        }

        public static void Start( )
        {
            if ( started )
                return;
            started = true;

            try
            {
                globalMutex = new Mutex( false, "SELLEZO SELROVIA Config Singleton App" );
                // A zero timeout tests the mutex without waiting. False means another process
                // holds it, and both services' Start methods then return without scanning.
                App.Self.IsAnotherInstanceOpen = !globalMutex.WaitOne( TimeSpan.Zero );
            }
            catch ( Exception e )
            {
                Printing.WriteException( e );
                // On any failure this instance acts as the second one, so it never scans.
                App.Self.IsAnotherInstanceOpen = true;
            }

            NetworkService.Start( );
            SerialService.Start( );
        }

        public static void Stop( )
        {
            if ( !started ) return;
            try
            {
                // Only the instance that acquired the mutex releases it.
                if ( !App.Self.IsAnotherInstanceOpen )
                    globalMutex.ReleaseMutex( );
            }
            catch ( Exception e )
            {
                Printing.WriteException( e );
            }

            NetworkService.Stop( );
            SerialService.Stop( );
            started = false;
        }

        public static ObservableCollection<HistoryItemModel> Sensors => sensors;
    }
}
