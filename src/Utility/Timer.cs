/*
 * Runs an async callback on a thread-pool timer; Start replaces any running timer and Stop
 * disposes it, both under one lock so they never race over the single instance.
 */
using System;
using System.Threading;
using Task = System.Threading.Tasks.Task;

namespace AlveTra.Utility
{
    /// <summary>
    /// Runs Elapsed once after Delay milliseconds, then every Interval milliseconds (never when
    /// Interval is 0), until stopped.
    /// </summary>
    public class Timer
    {
        System.Threading.Timer timer;
        readonly object locker = new object();

        public Timer() { }

        public Timer(int interval) { Interval = interval; }

        public Func<Task> Elapsed { get; set; }
        public int Delay { get; set; }
        public int Interval { get; set; }

        public void Start()
        {
            lock (locker)
            {
                timer?.Dispose();
                // Delay and Interval are read only here, so changing them needs another Start;
                // Elapsed is read at each tick, and the Task it returns is not awaited.
                timer = new System.Threading.Timer(_ => Elapsed?.Invoke(), null, Delay, Interval > 0 ? Interval : Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (locker)
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }
}
