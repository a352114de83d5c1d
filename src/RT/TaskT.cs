/*
 * Wraps a newly constructed ITask implementation of type T so it can run as an EFEM command task.
 * Execute starts the implementation, stores the arguments and arms a timeout timer. Monitor then
 * polls the implementation with those stored arguments until it finishes or the timer expires.
 * Replies are formatted as CAN, ACK, INF or ABS strings carrying the command text. Execute must
 * succeed before Monitor is polled, because Monitor relies on the arguments and timer set there.
 */
using System;
using System.Collections.Generic;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Efem.Protocol;

namespace EFEM.RT
{
    /// <summary>
    ///  支持任何任务的执行, 每次可根据需要实例化不同的实现类
    /// </summary>
    public class TaskT<T> : ITaskT, ICloneable where T : ITask, new()
    {
        private string _cmd;
        private string[] _args;
        private EfemCommandType _commandType;
        private EfemCommand _commandName;

        private T _imp = default(T);

        //新增命令静默timeout，解决EFEM卡命令，没有超时
        private double _deley = Convert.ToDouble(SC.GetValue<int>("System.TimeLimitEfemComandDelay"));
        private DeviceTimer _timer = new DeviceTimer();

        #region ITask
        public TaskT(EfemCommandType type, EfemCommand cmd)
        {
            _commandType = type;
            _commandName = cmd;
            _imp = new T();
        }

        /// <summary>
        /// 曾未有用到该功能
        /// </summary>
        public bool Ack(EfemCommandType type, EfemCommand cmd, params string[] args)
        {
            return true;
        }

        public bool HasInfoMessage { get { return _imp.HasInfoMessage; } set { } }
        public bool IsAcked { get { return true; } }
        public bool IsWaitAck { get { return false; } }

        public bool Execute(out string result, string cmd, params string[] args)
        {
            result = string.Empty;

            // Drops the first four characters of cmd, so cmd needs at least four; the remainder is
            // echoed in every reply.
            _cmd = cmd.Substring(4);
            if (!_imp.Execute(out result, args))
            {
                result = string.Format("CAN:{0}|{1}", _cmd, result);
                return false;
            }
            // Arguments are copied only after a successful start, so a refused command leaves the
            // previous _args in place for Monitor.
            _args = new string[args.Length];
            args.CopyTo(_args, 0);
            // The configured delay is multiplied by 1000, e.g. 30 becomes 30000, before arming the
            // timer.
            _timer.Start(_deley * 1000);

            result = string.Format("ACK:{0}", _cmd);
            return true;
        }

        public bool? Monitor(out string result, params string[] args)
        {
            result = string.Empty;
            var r = _imp.Monitor(out result, _args);

            // Null means still running; only then is the timeout checked, and expiry stops the
            // timer and ends the task with false.
            if (r == null)
            {
                if (_timer.IsTimeout())
                {
                    _timer.Stop();
                    result = string.Format("ABS:{0}|ERROR/{1}/{2}", _cmd, "TIMEOUT", "TIMEOUT");//增加TIMEOUT超时异常
                    return false;
                }
                return null;
            }
            _timer.Stop();
            if (r.Value)
            {
                if (string.IsNullOrEmpty(result))
                    result = string.Format("INF:{0}", _cmd);
                else
                    result = string.Format("INF:{0}/{1}", _cmd, result);

                return true;
            }
            else
            {
                // A failure reported by the implementation still returns true, with the ABS text
                // carrying its message.
                result = string.Format("ABS:{0}|ERROR/{1}/{2}", _cmd, result,""); //EFEM内部不生成报错代码
                return true;
            }
        }
        #endregion

        public object Clone()
        {
            // Shallow copy: the clone shares the same implementation instance and timer.
            return this.MemberwiseClone();
        }

        public EfemCommandType CommandType
        {
            get { return this._commandType; }
        }

        public EfemCommand CommandName
        {
            get { return this._commandName; }
        }

        public string CommandData { get; set; }
    }
}
