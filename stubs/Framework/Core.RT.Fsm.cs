// Stand-in for the external equipment framework (Aitex.Core.RT.Fsm): the members the EFEM RT code calls.
using System;
using System.Collections.Generic;

namespace Aitex.Core.RT.Fsm
{
    public delegate bool FsmFunc(object[] param);

    /// <summary>
    /// An entity owns a state machine and a thread: messages posted to it are handled one at a time
    /// on that thread, and the machine's timer message arrives every interval.
    /// </summary>
    public class Entity
    {
        protected IStateMachine fsm;
        private System.Threading.Thread _thread;
        private volatile bool _terminated;

        public Entity() { }

        public bool Running { get; set; }

        protected void AnyStateTransition<TS, TM>(TM msg, FsmFunc handler, TS next)
        {
            fsm.AnyStates[Convert.ToInt32(msg)] = new IStateMachine.Target(handler, Convert.ToInt32(next));
        }

        protected void EnterExitTransition<TS, TM>(TS state, FsmFunc enter, TM msg, FsmFunc exit = null)
        {
            fsm.EnterExit[Convert.ToInt32(state)] = Tuple.Create(enter, exit);
        }

        protected void Transition<TS, TM>(TS state, TM msg, FsmFunc handler, TS next)
        {
            fsm.Transitions[Tuple.Create(Convert.ToInt32(state), Convert.ToInt32(msg))] = new IStateMachine.Target(handler, Convert.ToInt32(next));
        }

        public bool Initialize()
        {
            if (!Init())
                return false;
            if (fsm == null)
                return true;
            _terminated = false;
            _thread = new System.Threading.Thread(() => fsm.Run(() => _terminated)) { IsBackground = true, Name = fsm.Name };
            _thread.Start();
            return true;
        }

        public bool PostMsg<T>(T msg, params object[] args)
        {
            fsm?.Post(Convert.ToInt32(msg), args);
            return true;
        }

        public void Terminate()
        {
            _terminated = true;
            fsm?.Wake();
            Term();
        }

        protected virtual bool Init() { return true; }

        protected virtual void Term() { }
    }

    /// <summary>Framework messages; their numbers stay clear of the entities' own messages.</summary>
    public enum FSM_MSG { TIMER = 0x7FFF0000, NONE, ALARM }

    /// <summary>SAME as a transition's next state: stay in the current state.</summary>
    public enum FSM_STATE { SAME = 0x7FFF0000 }

    public interface IEntity
    {
    }

    public class IStateMachine
    {
        internal class Target
        {
            public readonly FsmFunc Handler;
            public readonly int Next;

            public Target(FsmFunc handler, int next)
            {
                Handler = handler;
                Next = next;
            }
        }

        internal readonly Dictionary<Tuple<int, int>, Target> Transitions = new Dictionary<Tuple<int, int>, Target>();
        internal readonly Dictionary<int, Target> AnyStates = new Dictionary<int, Target>();
        internal readonly Dictionary<int, Tuple<FsmFunc, FsmFunc>> EnterExit = new Dictionary<int, Tuple<FsmFunc, FsmFunc>>();
        private readonly Queue<Tuple<int, object[]>> _queue = new Queue<Tuple<int, object[]>>();
        private readonly Dictionary<int, int> _pending = new Dictionary<int, int>();
        private readonly int _interval;

        internal IStateMachine(string name, int initState, int interval)
        {
            Name = name;
            State = initState;
            _interval = interval;
        }

        internal string Name { get; }

        public int State { get; private set; }

        /// <summary>True when no message of this kind is queued or being handled.</summary>
        public bool CheckExecuted(int msg)
        {
            lock (_queue)
                return !_pending.TryGetValue(msg, out int count) || count == 0;
        }

        public bool FindTransition(int state, int msg)
        {
            return Transitions.ContainsKey(Tuple.Create(state, msg)) || AnyStates.ContainsKey(msg);
        }

        internal void Post(int msg, object[] args)
        {
            lock (_queue)
            {
                _queue.Enqueue(Tuple.Create(msg, args));
                _pending[msg] = (_pending.TryGetValue(msg, out int count) ? count : 0) + 1;
                System.Threading.Monitor.Pulse(_queue);
            }
        }

        internal void Wake()
        {
            lock (_queue)
                System.Threading.Monitor.Pulse(_queue);
        }

        internal void Run(Func<bool> terminated)
        {
            Enter(State, new object[0]);
            var timer = System.Diagnostics.Stopwatch.StartNew();
            while (!terminated())
            {
                Tuple<int, object[]> item = null;
                lock (_queue)
                {
                    int wait = Math.Max(0, _interval - (int)timer.ElapsedMilliseconds);
                    if (_queue.Count == 0 && wait > 0)
                        System.Threading.Monitor.Wait(_queue, wait);
                    if (_queue.Count > 0)
                        item = _queue.Dequeue();
                }

                if (item != null)
                {
                    Dispatch(item.Item1, item.Item2);
                    lock (_queue)
                        _pending[item.Item1]--;
                }
                else if (timer.ElapsedMilliseconds >= _interval)
                {
                    timer.Restart();
                    Dispatch((int)FSM_MSG.TIMER, new object[0]);
                }
            }
        }

        private void Dispatch(int msg, object[] args)
        {
            if (!Transitions.TryGetValue(Tuple.Create(State, msg), out Target target) && !AnyStates.TryGetValue(msg, out target))
                return;
            try
            {
                if (target.Handler != null && !target.Handler(args))
                    return;
                int next = target.Next == (int)FSM_STATE.SAME ? State : target.Next;
                if (next == State)
                    return;
                if (EnterExit.TryGetValue(State, out var old) && old.Item2 != null)
                    old.Item2(args);
                State = next;
                Enter(next, args);
            }
            catch (Exception ex)
            {
                Aitex.Core.RT.Log.LOG.Write(ex);
            }
        }

        private void Enter(int state, object[] args)
        {
            if (EnterExit.TryGetValue(state, out var actions) && actions.Item1 != null)
                actions.Item1(args);
        }
    }

    public class StateMachine<T> : IStateMachine
    {
        public StateMachine(string name, int initState, int interval) : base(name, initState, interval) { }
    }
}
