// Stands in for Android's main thread (its Looper): a queue of work and timers, run by whoever drives the phone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.StandIn
{
    public sealed class MainThread : SynchronizationContext
    {
        private readonly object _lock = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly Queue<Action> _input = new Queue<Action>();
        private readonly List<Timer> _timers = new List<Timer>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly Action<Exception> _onException;
        private readonly Action _afterWork;
        private Thread _thread;

        public MainThread(Action<Exception> onException, Action afterWork)
        {
            _onException = onException;
            _afterWork = afterWork;
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public void Post(Action action)
        {
            lock (_lock)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_lock);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        /// <summary>
        /// The user's input waits until the work before it is done and no timer is due, as a user
        /// waits for the screen to settle.
        /// </summary>
        public void PostInput(Action action)
        {
            lock (_lock)
            {
                _input.Enqueue(action);
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Off this thread the call waits until RunUntil runs the queued work, so Send blocks for
        /// as long as no thread drives the loop. The base SynchronizationContext instead runs the
        /// delegate at once on the calling thread.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }

            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { d(state); } finally { done.Set(); }
                });
                done.Wait();
            }
        }

        /// <summary>
        /// Returns this same instance, while the base SynchronizationContext returns a new context.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Calls back on this thread after the interval, again and again while it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (_lock)
            {
                _timers.Add(new Timer { Interval = interval, Due = _clock.Elapsed + interval, Callback = callback });
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Runs the queued work and the due timers on the calling thread until the condition holds
        /// or the time runs out; true when the condition holds.
        /// </summary>
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var previous = Current;
            var previousThread = _thread;
            _thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            var deadline = _clock.Elapsed + timeout;
            try
            {
                while (!condition())
                {
                    var work = Next(deadline);
                    if (work == null)
                    {
                        if (_clock.Elapsed >= deadline)
                        {
                            return false;
                        }

                        continue;
                    }

                    Run(work);
                    Run(_afterWork);
                }

                return true;
            }
            finally
            {
                _thread = previousThread;
                SetSynchronizationContext(previous);
            }
        }

        private void Run(Action work)
        {
            try
            {
                work();
            }
            catch (Exception e)
            {
                _onException(e);
            }
        }

        private Action Next(TimeSpan deadline)
        {
            lock (_lock)
            {
                while (true)
                {
                    if (_queue.Count > 0)
                    {
                        return _queue.Dequeue();
                    }

                    var now = _clock.Elapsed;
                    Timer next = null;
                    foreach (var timer in _timers)
                    {
                        if (next == null || timer.Due < next.Due)
                        {
                            next = timer;
                        }
                    }

                    if (next != null && next.Due <= now)
                    {
                        _timers.Remove(next);
                        return () =>
                        {
                            if (next.Callback())
                            {
                                lock (_lock)
                                {
                                    next.Due = _clock.Elapsed + next.Interval;
                                    _timers.Add(next);
                                }
                            }
                        };
                    }

                    if (_input.Count > 0)
                    {
                        return _input.Dequeue();
                    }

                    var wake = next == null || next.Due > deadline ? deadline : next.Due;
                    if (wake <= now)
                    {
                        return null;
                    }

                    var wait = wake - now;
                    Monitor.Wait(_lock, wait < TimeSpan.FromMinutes(1) ? wait : TimeSpan.FromMinutes(1));
                    if (_clock.Elapsed >= deadline && _queue.Count == 0 && _input.Count == 0)
                    {
                        return null;
                    }
                }
            }
        }

        private sealed class Timer
        {
            public TimeSpan Interval;
            public TimeSpan Due;
            public Func<bool> Callback;
        }
    }
}
