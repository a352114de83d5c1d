// Stand-in for the external equipment framework (Aitex.Core.RT.Routine): the members the EFEM RT code calls.
using System;
using System.Collections.Generic;

namespace Aitex.Core.RT.Routine
{
    public interface IRoutine
    {
        Result Monitor();
        Result Start(params object[] objs);
        void Abort();
    }

    /// <summary>The spellings that name one result share its value.</summary>
    public enum Result { RUN, DONE, FAIL, TIMEOUT, ABORT, RUNNING = RUN, FAILED = FAIL, TMOUT = TIMEOUT }

    public class RoutineBreakException : Exception
    {
        public RoutineBreakException() { }
    }

    public class RoutineFaildException : Exception
    {
        public RoutineFaildException() { }
    }

    /// <summary>
    /// Step engine. A routine's Monitor calls its steps in order on every pass; each step id runs
    /// once. A step answers (true, RUN) while it is still pending, (true, FAIL/TIMEOUT) when it
    /// failed, and (false, DONE) once it is done, so the pass goes on to the next step.
    /// </summary>
    public class SeqenecRoutine
    {
        private readonly HashSet<int> _done = new HashSet<int>();
        private int _current = -1;
        private readonly System.Diagnostics.Stopwatch _watch = new System.Diagnostics.Stopwatch();

        public SeqenecRoutine() { }

        private static readonly Tuple<bool, Result> Done = Tuple.Create(false, Result.DONE);
        private static readonly Tuple<bool, Result> Pending = Tuple.Create(true, Result.RUN);

        /// <summary>Starts the step with this id unless it is the one already running; false when it is done.</summary>
        private bool Begin(int id, out bool started)
        {
            started = false;
            if (_done.Contains(id))
                return false;
            if (_current != id)
            {
                _current = id;
                _watch.Restart();
                started = true;
            }
            return true;
        }

        private Tuple<bool, Result> Finish(int id)
        {
            _done.Add(id);
            _current = -1;
            return Done;
        }

        protected Tuple<bool, Result> Check<T>(T id, Func<bool> check)
        {
            int key = Convert.ToInt32(id);
            if (!Begin(key, out _))
                return Done;
            if (!check())
                return Tuple.Create(true, Result.FAIL);
            _done.Add(key);
            _current = -1;
            return Pending;
        }

        protected Tuple<bool, Result> Delay<T>(T id, Func<bool> action, double delayMs)
        {
            int key = Convert.ToInt32(id);
            if (!Begin(key, out bool started))
                return Done;
            if (started && action != null && !action())
                return Tuple.Create(true, Result.FAIL);
            return _watch.Elapsed.TotalMilliseconds >= delayMs ? Finish(key) : Pending;
        }

        protected Tuple<bool, Result> Execute<T>(T id, Func<bool> execution)
        {
            int key = Convert.ToInt32(id);
            if (!Begin(key, out _))
                return Done;
            return execution() ? Finish(key) : Tuple.Create(true, Result.FAIL);
        }

        protected Tuple<bool, Result> ExecuteAndWait<T>(T id, Func<bool> execution, Func<bool?> check, double timeout)
        {
            int key = Convert.ToInt32(id);
            if (!Begin(key, out bool started))
                return Done;
            if (started && !execution())
                return Tuple.Create(true, Result.FAIL);
            bool? result = check();
            if (result == null)
                return Tuple.Create(true, Result.FAIL);
            if (result.Value)
                return Finish(key);
            return _watch.Elapsed.TotalMilliseconds >= timeout ? Tuple.Create(true, Result.TIMEOUT) : Pending;
        }

        protected Tuple<bool, Result> ExecuteAndWait<T>(T id, IRoutine routine)
        {
            int key = Convert.ToInt32(id);
            if (!Begin(key, out bool started))
                return Done;
            Result result = started ? routine.Start() : routine.Monitor();
            if (started && result == Result.DONE)
                result = Result.RUN;
            switch (result)
            {
                case Result.DONE:
                    return Finish(key);
                case Result.RUN:
                    return Pending;
                default:
                    return Tuple.Create(true, result);
            }
        }

        /// <summary>True while the step with this id is the one running.</summary>
        protected bool IsActived(int tokenId) { return tokenId >= 0 && tokenId == _current; }

        protected void Reset()
        {
            _done.Clear();
            _current = -1;
            _watch.Reset();
        }

        /// <summary>The id of the step now running (-1 when none is).</summary>
        protected int TokenId => _current;

        public virtual Result Monitor() { return Result.DONE; }

        public virtual Result Start(params object[] objs) { return Result.RUN; }
    }
}
