/*
 * Presents the whole EFEM as a server module. Busy and Error come from RouteManager and link
 * status from EfemEntity. Reset, Init, Home and MapWafer post messages to RouteManager rather than
 * acting directly, and return reason "BUSY" when the post is refused. A per-event enable table
 * starts with every EfemEventType ON and is changed by SetEvent. Hold, Resume, Abort and Stop
 * report success without doing anything.
 */
using Aitex.Core.Util;
using Efem.Protocol;
using EFEM.RT.Devices;
using EFEM.RT.Modules;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using System;
using System.Collections.Generic;
using Aitex.Core.RT.Device;
using Aitex.Sorter.Common;

namespace EFEM.RT.Tasks
{
    public class SystemServerModule : IServerModule, IData, IFunction
    {
        public string Name { get; set; }
        public bool Busy
        {
            get { return Singleton<RouteManager>.Instance.IsRunning; }
        }
        public bool Moving
        {
            get; set;
        }

        public bool Error
        {
            get { return Singleton<RouteManager>.Instance.IsError; }
        }

        public bool IsLinkOk
        {
            get { return Singleton<EfemEntity>.Instance.IsCommunicationOk; }
        }



        public bool Disabled
        {
            get; set;
        }

        public bool Initialized
        {
            get; set;
        }

        public bool OriginSearched
        {
            get;
            set;
        }

        public bool InUsed
        {
            get;
            set;
        }

        /// <summary>
        /// Filled by the constructor with one entry per EfemEventType, so IsEventEnabled finds a
        /// key for any defined enum value.
        /// </summary>
        private Dictionary<EfemEventType, EfemEventValue> _dicEventStatus =
                    new Dictionary<EfemEventType, EfemEventValue>();

        public SystemServerModule(string name)
        {
            Name = name;
            //默认使能所有的事件
            foreach (var item in Enum.GetValues(typeof(EfemEventType)))
            {
                _dicEventStatus[(EfemEventType)item] = EfemEventValue.ON;
            }
        }




        public bool Reset(out string reason)
        {
            reason = string.Empty;
            // A false result from CheckToPostMsg is reported as "BUSY"; after a successful post
            // the method pauses 100 ms before returning.
            bool isOk = Singleton<RouteManager>.Instance.CheckToPostMsg(RouteManager.MSG.RESET);
            if (!isOk)
            {
                reason = "BUSY";
                return false;
            }

            //wait for busy assert, or not the "busy" and "done" state not sync
            System.Threading.Thread.Sleep(100);
            return true;
        }

        public bool Init(out string reason)
        {
            reason = string.Empty;
            // Posts HOME, the same message Home sends; Initialized is set once the message is
            // accepted, not when homing finishes.
            bool isOk = Singleton<RouteManager>.Instance.CheckToPostMsg(RouteManager.MSG.HOME);
            if (!isOk)
            {
                reason = "BUSY";
                return false;
            }

            //wait for busy assert, or not the "busy" and "done" state not sync
            System.Threading.Thread.Sleep(100);
            Initialized = true;
            return true;
        }

        /// <summary>
        /// Same as Init but without the 100 ms pause after posting.
        /// </summary>
        public bool Home(out string reason)
        {
            reason = string.Empty;

            bool isOk = Singleton<RouteManager>.Instance.CheckToPostMsg(RouteManager.MSG.HOME);
            if (!isOk)
            {
                reason = "BUSY";
                return false;
            }
            Initialized = true;
            return true;
        }

        public bool MapWafer(string device, out string reason)
        {
            reason = string.Empty;

            // The device name travels with the MapWafer message; the result only says whether the
            // message was accepted.
            bool isOk = Singleton<RouteManager>.Instance.CheckToPostMsg(RouteManager.MSG.MapWafer, device);
            if (!isOk)
            {
                reason = "BUSY";
                return false;
            }
            return true;
        }

        public bool SetEvent(EfemEventType type, EfemEventValue value)
        {
            _dicEventStatus[type] = value;
            return true;
        }

        public bool IsEventEnabled(EfemEventType type)
        {
            // A value cast from an integer outside EfemEventType has no entry, so the indexer
            // throws KeyNotFoundException.
            return _dicEventStatus[type] == EfemEventValue.ON;
        }

        public bool Hold()
        {
            return true;
        }

        public bool Resume()
        {
            return true;
        }

        public bool Abort()
        {
            return true;
        }

        public bool Stop()
        {
            return true;
        }

        public bool ClearError()
        {
            // The flag is set only if RouteManager is not in error and neither LP1 nor LP2 is in
            // DeviceState.Error. A load port that DEVICE does not return yields null through ?.,
            // which compares unequal to Error and so does not block the reset. True is returned
            // whether or not the flag was set.
            if (!Singleton<RouteManager>.Instance.IsError && (DEVICE.GetDevice<LoadPortBaseDevice>("LP1")?.State != DeviceState.Error) &&
                (DEVICE.GetDevice<LoadPortBaseDevice>("LP2")?.State != DeviceState.Error))
            {
                Singleton<RouteManager>.Instance.ClearEventLogEnable = true;
            }
            return true;
        }

        public string GetLastError()
        {
            return string.Empty;
        }
    }

}
