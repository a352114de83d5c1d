// Stand-in for the external equipment framework (Aitex.Core.Util): the members the EFEM RT code calls.
using System;
using System.Collections.Generic;

namespace Aitex.Core.Util
{
    public class DeviceTimer
    {
        private readonly System.Diagnostics.Stopwatch _watch = new System.Diagnostics.Stopwatch();
        private double _timeout;

        public DeviceTimer() { }

        public double GetElapseTime() { return _watch.Elapsed.TotalMilliseconds; }

        public bool IsIdle() { return !_watch.IsRunning; }

        public bool IsTimeout() { return _watch.IsRunning && _watch.Elapsed.TotalMilliseconds >= _timeout; }

        public void Start(double ms)
        {
            _timeout = ms;
            _watch.Restart();
        }

        public void Stop() { _watch.Reset(); }
    }

    public class FixSizeQueue<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();
        private readonly int _size;

        public FixSizeQueue(int size) { _size = size; }

        public void Clear() { lock (_queue) _queue.Clear(); }

        public int Count { get { lock (_queue) return _queue.Count; } }

        public void Enqueue(T item)
        {
            lock (_queue)
            {
                _queue.Enqueue(item);
                while (_queue.Count > _size)
                    _queue.Dequeue();
            }
        }

        public List<T> ToList() { lock (_queue) return new List<T>(_queue); }

        public bool TryDequeue(out T item)
        {
            lock (_queue)
            {
                bool any = _queue.Count > 0;
                item = any ? _queue.Dequeue() : default(T);
                return any;
            }
        }
    }

    /// <summary>Calls the function on a thread of its own every interval milliseconds.</summary>
    public class PeriodicJob
    {
        private readonly System.Threading.Thread _thread;

        public PeriodicJob(int interval, Func<bool> func, string name, bool isStartNow, bool isBackground)
        {
            _thread = new System.Threading.Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        func();
                    }
                    catch (Exception ex)
                    {
                        Aitex.Core.RT.Log.LOG.Write(ex);
                    }
                    System.Threading.Thread.Sleep(interval);
                }
            }) { Name = name, IsBackground = isBackground };
            if (isStartNow)
                _thread.Start();
        }
    }

    /// <summary>Rising edge: Q is true for the one update where CLK turns true.</summary>
    public class R_TRIG
    {
        public R_TRIG() { }

        public bool CLK
        {
            get { return M; }
            set
            {
                Q = value && !M;
                M = value;
            }
        }

        public bool M { get; private set; }
        public bool Q { get; private set; }

        public bool RST
        {
            get { return false; }
            set
            {
                if (!value)
                    return;
                M = false;
                Q = false;
            }
        }
    }

    /// <summary>Both edges: R is true for the update where CLK turns true, T where it turns false.</summary>
    public class RD_TRIG
    {
        private bool _last;

        public RD_TRIG() { }

        public bool CLK
        {
            get { return _last; }
            set
            {
                R = value && !_last;
                T = !value && _last;
                _last = value;
            }
        }

        public bool R { get; private set; }

        public bool RST
        {
            get { return false; }
            set
            {
                if (!value)
                    return;
                _last = false;
                R = false;
                T = false;
            }
        }

        public bool T { get; private set; }
    }

    public class Singleton<T> where T : class, new()
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T());

        public Singleton() { }
        public static T Instance => _instance.Value;
    }
}
