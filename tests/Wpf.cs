// Stands in, for the tests alone, for the little of WPF and of the app (App, Settings) that the
// program's models use, so DeviceModel and SensorModel run here as the windows run them.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows.Threading
{
    public enum DispatcherPriority
    {
        Background = 4,
        Send = 10
    }

    /// <summary>
    /// One thread that runs what it is given in order. Invoke from another thread waits for its
    /// work and passes its exception on; InvokeAsync only queues. Invoke on the thread itself first
    /// runs what is queued, as WPF does for an Invoke below Send priority, then the work.
    /// </summary>
    public sealed class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        public Dispatcher()
        {
            thread = new Thread(() =>
            {
                foreach (var work in queue.GetConsumingEnumerable()) work();
            }) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool CheckAccess() => Thread.CurrentThread == thread;

        public object Invoke(Delegate method, params object[] args)
        {
            if (CheckAccess())
            {
                while (queue.TryTake(out var work)) work();
                return Run(method, args);
            }

            object result = null;
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            queue.Add(() =>
            {
                try { result = Run(method, args); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            });
            done.Wait();
            error?.Throw();
            return result;
        }

        public void Invoke(Action action) => Invoke((Delegate)action);

        public object Invoke(DispatcherPriority priority, Delegate method) => Invoke(method);

        public void InvokeAsync(Action action, DispatcherPriority priority) => queue.Add(action);

        private static object Run(Delegate method, object[] args)
        {
            try { return method.DynamicInvoke(args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }
    }
}

namespace System.Windows
{
    public sealed class Application
    {
        public static Application Current { get; } = new Application();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }
}

namespace System.Windows.Media
{
    public sealed class SolidColorBrush
    {
    }

    public static class Brushes
    {
        public static readonly SolidColorBrush Red = new SolidColorBrush();
        public static readonly SolidColorBrush Orange = new SolidColorBrush();
        public static readonly SolidColorBrush Gray = new SolidColorBrush();
        public static readonly SolidColorBrush ForestGreen = new SolidColorBrush();
    }
}

namespace SELROVIA.Config
{
    public static class App
    {
        public static bool LiveStats;

        public static Settings Settings { get; } = new Settings();
    }

    /// <summary>Keeps in memory what the registry would; Push records each connection it is given.</summary>
    public sealed class Settings
    {
        public readonly List<(string Connection, string Serial, string Firmware, string Hardware, string Build)> Pushed = new();

        public bool IsMP1Expanded { get; set; }

        public bool IsMP2Expanded { get; set; }

        public bool IsMP3Expanded { get; set; }

        public void Push(string connection, string serial, string firmware, string hardware, string build)
        {
            lock (Pushed) Pushed.Add((connection, serial, firmware, hardware, build));
        }
    }
}
