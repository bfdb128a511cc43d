// Stand-in for Silverlight's System.Windows.Threading: a dispatcher queue per UI thread, and a
// timer that ticks on that queue.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        [ThreadStatic]
        private static Dispatcher current;

        private readonly Thread thread = Thread.CurrentThread;
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        /// <summary>
        /// The calling thread's dispatcher, made on first use.
        /// </summary>
        public static Dispatcher CurrentDispatcher
        {
            get { return current ?? (current = new Dispatcher()); }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        public void BeginInvoke(Action action)
        {
            queue.Add(action);
        }

        /// <summary>
        /// The loop a host runs on the UI thread, until InvokeShutdown.
        /// </summary>
        public void Run()
        {
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                if (action == null)
                    return;
                action();
            }
        }

        public void InvokeShutdown()
        {
            queue.Add(null);
        }
    }

    public class DispatcherTimer
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        private Timer timer;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            if (timer == null)
                timer = new Timer(_ => dispatcher.BeginInvoke(OnTick), null, Interval, Interval);
        }

        public void Stop()
        {
            if (timer != null)
                timer.Dispose();
            timer = null;
        }

        private void OnTick()
        {
            // A tick that was queued before Stop is dropped.
            if (timer != null && Tick != null)
                Tick(this, EventArgs.Empty);
        }
    }
}
