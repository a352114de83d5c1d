/*
 * Gate checks for incoming commands. Each class implements IPolicy.Check(device, out reason) and
 * returns true to let the command through, or false with a short reason code such as "BUSY",
 * "NOLINK" or "AIR". The checks keep no state of their own. At call time they read the EfemEntity
 * and RouteManager singletons, module entities from GetEntity, devices from DEVICE and settings
 * from SC. Some checks judge the whole tool and ignore the device name; others look up the named
 * module, and several pass the SignalTower device straight away. Which checks run for a command,
 * and in what order, is up to the caller.
 */
using System;
using Aitex.Core.RT.SCCore;
using EFEM.RT.Modules;
using MECF.Framework.Common.Equipment;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Sorter.Common;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using Aitex.Core.Util;
using Aitex.Core.RT.Log;

namespace EFEM.RT
{
    /// <summary>
    /// Passes only while EfemEntity reports communication OK. The device argument is never read, so
    /// every device gets the same answer.
    /// </summary>
    public class InitNoReadyPolicy : CheckImp, IPolicy
    {
        public InitNoReadyPolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            // An out parameter must be set before any return, so reason starts empty and the
            // passing path returns it that way.
            reason = string.Empty;

            bool isReady = Singleton<EfemEntity>.Instance.IsCommunicationOk;


            if (!isReady)
            {
                reason = "NOREADY";
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Same test as InitNoReadyPolicy: "NOREADY" whenever EfemEntity.IsCommunicationOk is false,
    /// whatever the device.
    /// </summary>
    public class NoReadyPolicy : CheckImp, IPolicy
    {
        public NoReadyPolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            bool isReady = Singleton<EfemEntity>.Instance.IsCommunicationOk;


            if (!isReady)
            {
                reason = "NOREADY";
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Fails with "NOINITCMPL" only for a module whose entity exists and has not finished
    /// initializing.
    /// </summary>
    public class NoInitCompletedPolicy : CheckImp, IPolicy
    {
        public NoInitCompletedPolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;


            if (device == ModuleName.SignalTower.ToString())
            { return true; }

            Tasks.IServerModule worker = GetEntity(device);
            // A device with no entity is let through rather than refused, so this check only gates
            // modules that GetEntity knows.
            if (worker == null)
            {
                return true;
            }
            if (!worker.Initialized)
            {
                reason = "NOINITCMPL";
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Same shape as NoInitCompletedPolicy, but tests OriginSearched and reports "NOORGCMPL". There
    /// is no SignalTower shortcut here, so the SignalTower's result depends on whether GetEntity
    /// finds an entity for it.
    /// </summary>
    public class NoOriginCompletedPolicy : CheckImp, IPolicy
    {
        public NoOriginCompletedPolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;


            Tasks.IServerModule worker = GetEntity(device);
            if (worker == null)
            {
                return true;
            }
            if (!worker.OriginSearched)
            {
                reason = "NOORGCMPL";
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Passes every device with an empty reason; nothing is read.
    /// </summary>
    public class VacPolicy : CheckImp, IPolicy
    {
        public VacPolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }
    public class AirPolicy : CheckImp, IPolicy
    {
        public AirPolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            if (device == ModuleName.SignalTower.ToString())
            { return true; }

            ModuleName key;
            // Enum.TryParse is case-sensitive here and also accepts a numeric string, which parses
            // to that number whether or not a member has it. Any other unknown name fails with
            // PARAM_NG.
            if (!Enum.TryParse(device, out key))
            {
                reason = PARAM_NG;
                return false;
            }

            if (key.IsLoadPort())
            {
                // A missing sensor counts as a pass, and so does a true reading; only a sensor
                // that exists and reads false gives "AIR".
                var f = DEVICE.GetDevice<IoSensor>($"SensorAirPressureErrorForLoadport");
                if (f == null || f.Value)
                {
                    return true;
                }
                reason = "AIR";
                return false;
            }
            else if (key == ModuleName.Robot || key == ModuleName.RobotBack)
            {
                // Robot and RobotBack share one sensor. For example, device "Robot" with
                // SensorAirPressureErrorForRobot reading false returns false with "AIR".
                var f = DEVICE.GetDevice<IoSensor>($"SensorAirPressureErrorForRobot");
                if (f == null || f.Value)
                {
                    return true;
                }
                reason = "AIR";
                return false;
            }
            // Any module other than load ports, Robot and RobotBack passes without a sensor check.
            reason = "";
            return true;
        }
    }
    public class EMSPolicy : CheckImp, IPolicy
    {
        public EMSPolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            // This is a tool-wide test: while RouteManager reports an EMS stop, every device
            // fails, whatever its name.
            if (Singleton<RouteManager>.Instance.IsEMSStop)
            {
                reason = "EMS";
                return false;
            }
            return true;
        }
    }
    public class ErrorPolicy : CheckImp, IPolicy
    {
        public ErrorPolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            // Enum.Parse throws for a name that is not a ModuleName member, so this check has no
            // PARAM_NG path like AirPolicy's. After the cast the is-pattern always matches, so
            // IsLoadPort alone decides.
            if ((ModuleName)Enum.Parse(typeof(ModuleName), device) is ModuleName md && md.IsLoadPort())
            {
                // Only load ports are tested for their own Error flag. Other modules rely on the
                // tool-wide error test that follows.
                Tasks.IServerModule worker = GetEntity(device);
                if (worker.Error)
                {
                    reason = "ERROR";
                    return false;
                }
            }
            // RouteManager.IsError fails every device, load port or not, once the per-port test
            // has passed.
            if (Singleton<RouteManager>.Instance.IsError)
            {
                reason = "ERROR";
                return false;
            }

            return true;
        }
    }
    public class BusyPolicy : CheckImp, IPolicy
    {
        public BusyPolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            if (device == ModuleName.SignalTower.ToString())
            { return true; }

            Tasks.IServerModule worker = GetEntity(device);
            // Either flag is enough to refuse. Each flag that is set is logged on its own line, so
            // a module that is both busy and in use writes two lines.
            if (worker.Busy || worker.InUsed)
            {
                if (worker.Busy) LOG.Write($"BusyPolicy {device} is Busy");
                if (worker.InUsed) LOG.Write($"BusyPolicy {device} is InUsed");
                reason = "BUSY";
                return false;
            }

            return true;
        }
    }
    // 初始化检查忙碌，机械手出错时即使忙碌也允许再次初始化
    public class InitBusyPolicy : CheckImp, IPolicy
    {
        public InitBusyPolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            if (device == ModuleName.SignalTower.ToString())
            { return true; }

            Tasks.IServerModule worker = GetEntity(device);
            // For a RobotServerModule, Busy=true with Error=true passes, while Busy=true with
            // Error=false gives "BUSY". Every other module is refused when busy or in use,
            // whatever its error state.
            if (worker is Tasks.RobotServerModule)
            {
                if ((worker.Busy || worker.InUsed) && (!worker.Error))
                {
                    if (worker.Busy)
                    {
                        // The log text reuses the BusyPolicy prefix, so refusals from this class
                        // read the same in the log as those from BusyPolicy.
                        LOG.Write($"BusyPolicy {device} is Busy");
                    }
                    if (worker.InUsed)
                    {
                        LOG.Write($"BusyPolicy {device} is InUsed");
                    }
                    reason = "BUSY";
                    return false;
                }
            }
            else if (worker.Busy || worker.InUsed)
            {
                if (worker.Busy) LOG.Write($"BusyPolicy {device} is Busy");
                if (worker.InUsed) LOG.Write($"BusyPolicy {device} is InUsed");
                reason = "BUSY";
                return false;
            }

            return true;
        }
    }
    public class LinkPolicy : CheckImp, IPolicy
    {
        public LinkPolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            if (device == ModuleName.SignalTower.ToString())
            { return true; }

            Tasks.IServerModule worker = GetEntity(device);
            // Fails with "NOLINK" when the module entity reports its link is not OK; the
            // SignalTower is passed before any link test.
            if (!worker.IsLinkOk)
            {
                reason = "NOLINK";
                return false;
            }
            return true;
        }
    }
    public class RemovePolicy : CheckImp, IPolicy
    {
        public RemovePolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            if (device == ModuleName.SignalTower.ToString())
            { return true; }

            if ((ModuleName)Enum.Parse(typeof(ModuleName), device) is ModuleName md && md.IsLoadPort())
            {
                // The pattern takes the first run of digits that starts with 1 to 9, so leading
                // zeros are skipped and multi-digit numbers stay whole. For example, with
                // LoadPortQuantity 4, a name holding "12" yields 12 > 4 and "REMOVE". A load port
                // name with no such digit leaves the match empty, and int.Parse then throws
                // FormatException.
                string pattern = "[1-9]\\d*";
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(pattern);
                int result = int.Parse(reg.Match(device).ToString());   //提取数字部分
                if (result > LoadPortQuantity)
                {
                    reason = "REMOVE";
                    return false;
                }
            }
            Tasks.IServerModule worker = GetEntity(device);
            // After the port-count test, every module must have an entity that is not Disabled.
            // Here a missing entity is refused, whereas the initialization checks pass it.
            if (worker == null || worker.Disabled)
            {
                reason = "REMOVE";
                return false;
            }
            return true;
        }
    }
    public class CMPLPolicy : CheckImp, IPolicy
    {
        public CMPLPolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            Tasks.IServerModule worker = GetEntity(device);
            // Inverted busy test: passes only while the module is busy, and fails with "CMPL" once
            // it is not.
            if (!worker.Busy)
            {
                reason = "CMPL";
                return false;
            }
            return true;
        }
    }
    public class ClosePolicy : CheckImp, IPolicy
    {
        public ClosePolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            // Only load ports are tested. One whose dock state is Close fails with "CLOSE"; every
            // other state or module passes.
            if (ModuleHelper.Converter(device).IsLoadPort())
            {
                var lp = DEVICE.GetDevice<LoadPortBaseDevice>(device);
                if (lp.DockState == FoupDockState.Close)
                {
                    reason = "CLOSE";
                    return false;
                }
            }
            return true;
        }
    }
    public class DisablePolicy : CheckImp, IPolicy
    {
        public DisablePolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            // The key is built from the device name, so device X reads "System.XDisable". A device
            // with no such item is never refused by this check.
            if (SC.ContainsItem($"System.{device}Disable"))
            {
                if (SC.GetValue<bool>($"System.{device}Disable"))
                {
                    reason = "Disable";
                    return false;
                }
            }
            return true;
        }
    }
    public class NoWaferMappingCompletedPolicy : CheckImp, IPolicy
    {
        public NoWaferMappingCompletedPolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            // A load port must report IsMapped, or the check fails with "NOMAPCMPL".
            if (ModuleHelper.Converter(device).IsLoadPort())
            {
                var lp = DEVICE.GetDevice<LoadPortBaseDevice>(device);
                if (!lp.IsMapped)
                {
                    reason = "NOMAPCMPL";
                    return false;
                }
            }
            if (ModuleHelper.Converter(device).IsBuffer())
            {
                var buffer = DEVICE.GetDevice<MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations.BufferStation>(device);
                // A buffer is held to mapping only when it reports IsNeedMap; otherwise it passes
                // whatever its IsMapped value.
                if (buffer.IsNeedMap)
                {
                    if (!buffer.IsMapped)
                    {
                        reason = "NOMAPCMPL";
                        return false;
                    }
                }
            }
            return true;
        }
    }
    public class NoPodPolicy : CheckImp, IPolicy
    {
        public NoPodPolicy()
        {

        }
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;

            if (device == ModuleName.SignalTower.ToString())
            { return true; }



            if (ModuleHelper.Converter(device).IsLoadPort())
            {
                var lp = DEVICE.GetDevice<LoadPortBaseDevice>(device);
                // A load port passes only when both IsPresent and IsPlacement are true; either one
                // false gives "NONPOD". Modules that are not load ports pass.
                if (!lp.IsPresent || !lp.IsPlacement)
                {
                    reason = "NONPOD";
                    return false;
                }
            }
            return true;
        }
    }
}
