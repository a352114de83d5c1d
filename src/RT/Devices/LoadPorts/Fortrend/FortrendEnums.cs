/*
 * Defines the load port's remote command codes, its function, readiness, collision, lock and wafer
 * seater states, and the delegate shapes for its error, event, alarm and status callbacks.
 */
namespace EFEM.RT.Devices.LoadPorts.Fortrend
{
    /// <summary>
    /// Codes are explicit and do not follow member order: HostToLockPort is 12 and HostToUnlockPort
    /// is 13, so only the listed values carry meaning.
    /// </summary>
    internal enum FortrendSMIFRCMDEnum
    {
        StartLoad = 9, //接着执行cassette获取
        StartUnload = 10, //接着执行cassette放置
        GoHome = 11,//丢失指令或状态查询执行
        HostToUnlockPort = 13,
        HostToLockPort = 12
    }

    public enum FunctionEnum
    {
        Idle,
        Load,
        Unload
    }


    public enum PortReadyStatusEnum
    {
        NotReady,
        ReadyToLoad,
        ReadyToUnload,
        ReadyToLoadUnload
    }

    public enum CollisionStatusEnum//F
    {
        NoCollision,//正常
        Collision,//碰撞
        Impropersquatduringcassettepickupduringload,//负载时不正确地使用夹具
        Impropersquatduringcassetteplacementduringload,
        Impropersquatduringcassettepickupduringunload,//卸载时不正确地使用夹具

        Impropersquatduringcassetteplacementduringunload,
        Improperwaferseating,//不正确的晶片座椅
        Cassettedetectedduringunload//在卸载过程中检测到机箱 
    }

    public enum PortStateEnum
    {
        Unlock,
        Lock,
        Other
    }

    public enum WaferSeaterStateEnum//H
    {
        SeaterAtHome,//底座式原点E
        SeaterOut,//底座位置上
        None //默认
    }

    public delegate void OnErrorEventHandler(string alarmcode, string alarmdecri, string alarmtext);
    public delegate void OnEventArrivedEventHandler(string message);
    public delegate void OnAlarmArrivedEventHandler(string message);
    /// <summary>
    /// Passes four flags in the order isplace, home, alarm, isbusy; because all four are bool, the
    /// compiler cannot catch swapped arguments.
    /// </summary>
    public delegate void OnStatusdEventHandler(bool isplace, bool home, bool alarm, bool isbusy);
}
