// Stand-in for Silverlight's System.Windows.Threading (phone platform): the one UI thread's
// Dispatcher with a work queue, pumped by the host (Run, or ProcessPending where no loop runs),
// and DispatcherTimer, which ticks in real time through that queue.
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace System.Windows.Threading
{
    /// <summary>A queued piece of UI work.</summary>
    public sealed class DispatcherOperation
    {
        internal DispatcherOperation(Delegate method, object[] args)
        {
            Method = method;
            Args = args;
        }

        internal Delegate Method { get; private set; }
        internal object[] Args { get; private set; }
        internal ManualResetEventSlim Done { get; set; }
        internal ExceptionDispatchInfo Error { get; set; }
        internal bool Rethrow { get; set; }
        internal object Result { get; set; }
    }

    /// <summary>
    /// The UI thread's work queue. The host makes a thread the UI thread by calling <see cref="Run"/>
    /// on it (it returns after <see cref="Shutdown"/>), and hands work to it with <see cref="Invoke"/>
    /// (synchronous) or <see cref="BeginInvoke(Action)"/>. Where no loop runs (tests), the calling
    /// thread can run what is queued with <see cref="ProcessPending"/>.
    /// </summary>
    public sealed class Dispatcher
    {
        readonly object _lock = new object();
        readonly Queue<DispatcherOperation> _queue = new Queue<DispatcherOperation>();
        Thread _uiThread;
        bool _running;
        bool _shutdown;

        internal Dispatcher()
        {
        }

        /// <summary>True on the UI thread, and on any thread while no loop runs.</summary>
        public bool CheckAccess()
        {
            Thread ui = _uiThread;
            return ui == null || ui == Thread.CurrentThread;
        }

        /// <summary>Queues an action for the UI thread.</summary>
        public DispatcherOperation BeginInvoke(Action a)
        {
            return BeginInvoke((Delegate)a);
        }

        /// <summary>Queues a delegate with its arguments for the UI thread.</summary>
        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            var op = new DispatcherOperation(d, args);
            Enqueue(op);
            return op;
        }

        void Enqueue(DispatcherOperation op)
        {
            lock (_lock)
            {
                _queue.Enqueue(op);
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Host: runs the action on the UI thread and waits for it; its exception is thrown here.
        /// On the UI thread (or while no loop runs) it runs at once.
        /// </summary>
        public void Invoke(Action a)
        {
            Invoke<object>(() =>
            {
                a();
                return null;
            });
        }

        /// <summary>Host: as <see cref="Invoke(Action)"/>, returning the function's result.</summary>
        public T Invoke<T>(Func<T> f)
        {
            if (CheckAccess())
            {
                return f();
            }
            var op = new DispatcherOperation(new Func<object>(() => f()), new object[0]) { Done = new ManualResetEventSlim(), Rethrow = true };
            Enqueue(op);
            op.Done.Wait();
            if (op.Error != null)
            {
                op.Error.Throw();
            }
            return (T)op.Result;
        }

        /// <summary>
        /// Host: makes the calling thread the UI thread and runs queued work until
        /// <see cref="Shutdown"/>. An exception that Application.UnhandledException leaves
        /// unhandled ends the loop and is thrown from here.
        /// </summary>
        public void Run()
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            lock (_lock)
            {
                _uiThread = Thread.CurrentThread;
                _running = true;
                _shutdown = false;
            }
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            try
            {
                while (true)
                {
                    DispatcherOperation op;
                    lock (_lock)
                    {
                        while (_queue.Count == 0 && !_shutdown)
                        {
                            Monitor.Wait(_lock);
                        }
                        if (_shutdown)
                        {
                            break;
                        }
                        op = _queue.Dequeue();
                    }
                    Execute(op);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
                lock (_lock)
                {
                    _running = false;
                    _uiThread = null;
                    // Callers waiting in Invoke are released; other queued work stays queued.
                    var kept = new Queue<DispatcherOperation>();
                    foreach (DispatcherOperation waiting in _queue)
                    {
                        if (waiting.Done != null)
                        {
                            waiting.Error = ExceptionDispatchInfo.Capture(new InvalidOperationException("The UI loop has stopped."));
                            waiting.Done.Set();
                        }
                        else
                        {
                            kept.Enqueue(waiting);
                        }
                    }
                    _queue.Clear();
                    foreach (DispatcherOperation op in kept)
                    {
                        _queue.Enqueue(op);
                    }
                }
            }
        }

        /// <summary>Host: ends <see cref="Run"/> after the work item under way.</summary>
        public void Shutdown()
        {
            lock (_lock)
            {
                _shutdown = true;
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>Host: true while <see cref="Run"/> is pumping.</summary>
        public bool IsRunning
        {
            get { return _running; }
        }

        /// <summary>Host: the number of queued work items.</summary>
        public int PendingCount
        {
            get
            {
                lock (_lock)
                {
                    return _queue.Count;
                }
            }
        }

        /// <summary>
        /// Runs queued work on the calling thread until the queue is empty (work queued meanwhile
        /// included). For the UI thread inside a work item, or for any thread while no loop runs.
        /// </summary>
        public void ProcessPending()
        {
            if (!CheckAccess())
            {
                throw new InvalidOperationException("ProcessPending must run on the UI thread");
            }
            bool adopt = _uiThread == null;
            SynchronizationContext previous = SynchronizationContext.Current;
            if (adopt)
            {
                _uiThread = Thread.CurrentThread;
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            }
            try
            {
                while (true)
                {
                    DispatcherOperation op;
                    lock (_lock)
                    {
                        if (_queue.Count == 0)
                        {
                            break;
                        }
                        op = _queue.Dequeue();
                    }
                    Execute(op);
                }
            }
            finally
            {
                if (adopt)
                {
                    SynchronizationContext.SetSynchronizationContext(previous);
                    _uiThread = null;
                }
            }
        }

        /// <summary>
        /// Host, from a thread other than the UI thread: waits until the UI thread has run all
        /// queued work, including work that this work queued. Where no loop runs, it runs the
        /// queue itself (ProcessPending).
        /// </summary>
        public void WaitForIdle()
        {
            while (true)
            {
                if (CheckAccess())
                {
                    ProcessPending();
                    return;
                }
                if (Invoke(() => PendingCount) == 0)
                {
                    return;
                }
            }
        }

        void Execute(DispatcherOperation op)
        {
            try
            {
                op.Result = op.Method.DynamicInvoke(op.Args);
            }
            catch (Exception e)
            {
                Exception inner = e is Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                if (op.Rethrow)
                {
                    op.Error = ExceptionDispatchInfo.Capture(inner);
                }
                else if (!Application.RaiseUnhandledException(inner))
                {
                    ExceptionDispatchInfo.Capture(inner).Throw();
                }
            }
            finally
            {
                if (op.Done != null)
                {
                    op.Done.Set();
                }
            }
        }
    }

    /// <summary>Posts continuations of awaited work back to the UI queue.</summary>
    public sealed class DispatcherSynchronizationContext : SynchronizationContext
    {
        readonly Dispatcher _dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _dispatcher.BeginInvoke(new Action(() => d(state)));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            _dispatcher.Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    /// <summary>
    /// A timer whose Tick runs on the UI thread, in real time; while the app is dormant
    /// (deactivated with its instance kept) it does not tick, as the phone suspends the app.
    /// </summary>
    public class DispatcherTimer
    {
        /// <summary>Set by PhoneApplicationService from Deactivated until Activated.</summary>
        internal static volatile bool Dormant;

        readonly object _lock = new object();
        Timer _timer;
        TimeSpan _interval;
        int _generation;
        bool _tickQueued;

        public DispatcherTimer()
        {
        }

        public event EventHandler Tick;

        public TimeSpan Interval
        {
            get { return _interval; }
            set
            {
                _interval = value;
                if (IsEnabled)
                {
                    Restart();
                }
            }
        }

        public bool IsEnabled { get; private set; }

        public void Start()
        {
            if (!IsEnabled)
            {
                IsEnabled = true;
                Restart();
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                IsEnabled = false;
                _generation++;
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        void Restart()
        {
            lock (_lock)
            {
                _generation++;
                if (_timer != null)
                {
                    _timer.Dispose();
                }
                int generation = _generation;
                TimeSpan period = _interval < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : _interval;
                _timer = new Timer(_ => Elapsed(generation), null, period, period);
            }
        }

        void Elapsed(int generation)
        {
            lock (_lock)
            {
                if (generation != _generation || _tickQueued)
                {
                    return;
                }
                _tickQueued = true;
            }
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                lock (_lock)
                {
                    _tickQueued = false;
                    if (generation != _generation || !IsEnabled || Dormant)
                    {
                        return;
                    }
                }
                EventHandler tick = Tick;
                if (tick != null)
                {
                    tick(this, EventArgs.Empty);
                }
            });
        }
    }
}
