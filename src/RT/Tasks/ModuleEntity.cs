/*
 * Wraps named equipment devices as IServerModule objects and resolves unit names to them. Each
 * module class looks up its device once in its constructor through DEVICE.GetDevice and forwards
 * commands to it, while keeping its own Disabled, Initialized, OriginSearched and InUsed flags.
 * EntityFactory creates one module per name up front, so GetEntity hands out the same object for a
 * name on every call, and flags set on it persist between tasks. GetEntity also hides load ports
 * beyond the configured quantity and picks between two aligner types from configuration.
 */
using System;

using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.TransferChambers;
using System.Text.RegularExpressions;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.SCCore;
using EFEM.RT.Devices.Aligner;

namespace EFEM.RT.Tasks
{
    /// <summary>
    /// Adapts a LoadPortBaseDevice to IServerModule by mapping the generic commands onto load-port
    /// calls: Lock goes to Clamp, Open to Load, Close to Unload, and both Init and Home go to Home.
    /// </summary>
    public class LoadPortServerModule : IServerModule
    {
        /// <summary>
        /// Reflects only whether the constructor's lookup returned a device.
        /// </summary>
        public bool IsLinkOk
        {
            get { return _loadport != null; }
        }
        /// <summary>
        /// Busy, Error, DockState and SlotMap read straight from the device on each access, with no
        /// caching.
        /// </summary>
        public bool Busy
        {
            get { return this._loadport.IsBusy; }
        }
        public bool Error
        {
            get { return this._loadport.IsError; }
        }
        public Aitex.Sorter.Common.FoupDockState DockState
        {
            get { return _loadport.DockState; }
        }
        /// <summary>
        /// These are plain stored flags, not backed by the device, and they change only when
        /// something assigns them.
        /// </summary>
        public bool Disabled
        { get; set; }
        public bool Initialized
        { get; set; }
        public bool OriginSearched
        { get; set; }
        public bool InUsed { get; set; }
        public string Name
        { get; set; }
        public string SlotMap
        {
            get { return _loadport.SlotMap; }
        }
        #region Device Port

        /// <summary>
        /// Set once by the constructor and exposed to derived classes and through GetDevice.
        /// </summary>
        protected LoadPortBaseDevice _loadport = null;

        public LoadPortBaseDevice GetDevice()
        {
            return _loadport;
        }
        #endregion

        /// <summary>
        /// The module name is also the device key, so Name "LP3" wraps the device registered as
        /// LP3.
        /// </summary>
        public LoadPortServerModule(string name)
        {
            Name = name;
            _loadport = DEVICE.GetDevice<LoadPortBaseDevice>(name);
        }
        #region IFunction 成员

        public bool Reset(out string reason)
        {
            return _loadport.LoadportReset(out reason);
        }
        /// <summary>
        /// For a load port, Init and Home issue the same device call.
        /// </summary>
        public bool Init(out string reason)
        {
            return _loadport.Home(out reason);
        }
        public bool Home(out string reason)
        {
            return _loadport.Home(out reason);
        }
        public bool Lock(out string reason)
        {
            return _loadport.Clamp(out reason);
        }
        public bool Unlock(out string reason)
        {
            return _loadport.Unclamp(out reason);
        }
        public bool Dock(out string reason)
        {
            return _loadport.Dock(out reason);
        }
        public bool Undock(out string reason)
        {
            return _loadport.Undock(out reason);
        }
        public bool OpenDoor(out string reason)
        {
            return _loadport.OpenDoor(out reason);
        }
        public bool CloseDoor(out string reason)
        {
            return _loadport.CloseDoor(out reason);
        }
        public bool Open(out string reason)
        {
            return _loadport.Load(out reason);
        }
        /// <summary>
        /// Reads the carrier ID through the overload that takes 0 and 16. reason is always null, so
        /// a failure shows only in the return value.
        /// </summary>
        public bool Read(out string reason)
        {
            reason = null;
            return _loadport.ReadCarrierID(0, 16);
        }

        public bool Read()
        {
            return _loadport.ReadCarrierID();
        }

        /// <summary>
        /// The file depends on type: "CID" reads CARRIER.TXT, while "LID" and any other value,
        /// including null, fall back to LCDFILE.TXT. reason is always null.
        /// </summary>
        public bool Read(string type, out string reason)
        {
            reason = null;

            string filename = "LCDFILE.TXT";
            if (type == "LID")
                filename = "LCDFILE.TXT";
            if (type == "CID")
                filename = "CARRIER.TXT";
            return _loadport.ReadCarrierID(filename);
        }


        /// <summary>
        /// Writes with an empty trailing argument and discards the device's reason text.
        /// </summary>
        public bool Write(string cid)
        {
            string reason;
            return _loadport.WriteCarrierID(cid, 0, 16, "", out reason);
        }

        public bool Write(string cid, out string reason)
        {
            reason = null;
            // When the System.OnlyLotId setting is true, the ID goes through the index-based write
            // with index 0; otherwise the plain write is used. reason stays null on both paths.
            if (SC.GetValue<bool>("System.OnlyLotId"))
            {
                return _loadport.WriteCarrierIDByIndex(cid, 0, 16, 0);
            }
            return _loadport.WriteCarrierID(cid, 0, 16);
        }

        public bool Close(out string reason)
        {
            return _loadport.Unload(out reason);
        }

        public bool QueryWaferMap(out string reason)
        {
            return _loadport.QueryWaferMap(out reason);
        }
        #endregion
    }

    /// <summary>
    /// Adapts an IoCoolingBuffer to IServerModule. It serves the cooling buffers and, depending on
    /// configuration, the aligners, and turns lift and align into Move calls that carry a wafer
    /// size and a direction flag.
    /// </summary>
    public class BufferServerModule : IServerModule
    {
        public bool IsLinkOk
        {
            get { return _buffer != null; }
        }
        public bool Busy
        {
            get { return this._buffer.Busy; }
        }
        public bool Error
        {
            get { return this._buffer.Error; }
        }
        public bool Disabled
        { get; set; }
        public bool Initialized
        { get; set; }
        public bool OriginSearched
        { get; set; }
        public bool InUsed { get; set; }
        public string Name
        { get; set; }
        #region Device Buffer
        protected Aitex.Core.RT.Device.Unit.IoCoolingBuffer _buffer = null;

        public Aitex.Core.RT.Device.Unit.IoCoolingBuffer GetDevice()
        {
            return _buffer;
        }
        #endregion

        public BufferServerModule(string name)
        {
            Name = name;
            _buffer = DEVICE.GetDevice<Aitex.Core.RT.Device.Unit.IoCoolingBuffer>(name);
        }

        #region IFunction 成员
        public bool Init(out string reason)
        {
            return _buffer.Home(out reason);
        }

        public bool Home(out string reason)
        {
            return _buffer.Home(out reason);
        }

        /// <summary>
        /// LiftUp passes true and LiftDown passes false as Move's direction flag.
        /// </summary>
        public bool LiftUp(Aitex.Core.Common.WaferSize size, out string reason)
        {
            return this._buffer.Move(size, true, out reason);
        }

        public bool LiftDown(Aitex.Core.Common.WaferSize size, out string reason)
        {
            return this._buffer.Move(size, false, out reason);
        }

        /// <summary>
        /// Align sends exactly the same call as LiftDown.
        /// </summary>
        public bool Align(Aitex.Core.Common.WaferSize size, out string reason)
        {
            return this._buffer.Move(size, false, out reason);
        }

        /// <summary>
        /// Reset does not touch the device and always succeeds with an empty reason.
        /// </summary>
        public bool Reset(out string reason)
        {
            reason = string.Empty;
            return true;
        }
        #endregion
    }
    /// <summary>
    /// Module for a passive buffer station. It never reports busy or error, and Init, Home and
    /// Reset succeed at once without calling the device.
    /// </summary>
    public class BufferStationServerModule : IServerModule
    {
        public bool IsLinkOk
        {
            get { return _buffer != null; }
        }
        public bool Busy
        {
            get { return false; }
        }
        public bool Error
        {
            get { return false; }
        }
        public bool Disabled
        { get; set; }
        public bool Initialized
        { get; set; }
        public bool OriginSearched
        { get; set; }
        public bool InUsed { get; set; }
        public string Name
        { get; set; }
        #region Device Buffer
        protected BufferStation _buffer = null;

        public BufferStation GetDevice()
        {
            return _buffer;
        }
        #endregion

        /// <summary>
        /// Init and Home do nothing here, so Initialized and OriginSearched start as already done.
        /// </summary>
        public BufferStationServerModule(string name)
        {
            OriginSearched = true;
            Initialized = true;
            Name = name;
            _buffer = DEVICE.GetDevice<BufferStation>(name);
        }

        #region IFunction 成员
        public bool Init(out string reason)
        {
            reason = string.Empty;
            return true;
        }

        public bool Home(out string reason)
        {
            reason = string.Empty;
            return true;
        }

        public bool Reset(out string reason)
        {
            reason = string.Empty;
            return true;
        }
        #endregion
    }

	/// <summary>
	/// Follows the same pattern for a mechanical aligner: a stored device, Busy and Error fixed at
	/// false, and commands that do nothing.
	/// </summary>
	public class MechanicalAlignerServerModule : IServerModule
    {
        public bool IsLinkOk
        {
            get { return _mechanicalAligner != null; }
        }
        public bool Busy
        {
            get { return false; }
        }
        public bool Error
        {
            get { return false; }
        }
        public bool Disabled
        { get; set; }
        public bool Initialized
        { get; set; }
        public bool OriginSearched
        { get; set; }
        public bool InUsed { get; set; }
        public string Name
        { get; set; }
        #region Device Buffer
        protected MechanicalAligner _mechanicalAligner = null;

        public MechanicalAligner GetDevice()
        {
            return _mechanicalAligner;
        }
        #endregion

        /// <summary>
        /// Like the buffer station, this module starts as initialized and origin-searched.
        /// </summary>
        public MechanicalAlignerServerModule(string name)
        {
            OriginSearched = true;
            Initialized = true;
            Name = name;
            _mechanicalAligner = DEVICE.GetDevice<MechanicalAligner>(name);
        }

        #region IFunction 成员
        public bool Init(out string reason)
        {
            reason = string.Empty;
            return true;
        }

        public bool Home(out string reason)
        {
            reason = string.Empty;
            return true;
        }

        public bool Reset(out string reason)
        {
            reason = string.Empty;
            return true;
        }
        #endregion
    }
    /// <summary>
    /// Builds every module once and maps unit names to them. The set of names and modules is fixed
    /// here, and configuration only affects which of them GetEntity returns.
    /// </summary>
    public class EntityFactory
    {
        private SystemServerModule _system = null;
        private AlignerServerModule _aligner = null;
        private RobotServerModule _robot = null;

        private LoadPortServerModule _loadportA = null;
        private LoadPortServerModule _loadportB = null;
        private LoadPortServerModule _loadportC = null;
        private LoadPortServerModule _loadportD = null;
        private LoadPortServerModule _loadportE = null;
        private LoadPortServerModule _loadportF = null;
        private LoadPortServerModule _loadportG = null;
        private LoadPortServerModule _loadportH = null;
        private LoadPortServerModule _loadportI = null;
        private LoadPortServerModule _loadportJ = null;

        private BufferServerModule _buffer1 = null;
        private BufferServerModule _buffer2 = null;

        /// <summary>
        /// These buffer-type wrappers for Aligner1 and Aligner2 sit alongside the mechanical
        /// wrappers of the same names, and GetEntity returns one or the other for each name.
        /// </summary>
        private BufferServerModule _aligner1 = null;
        private BufferServerModule _aligner2 = null;

        private MechanicalAlignerServerModule _mechanicalAligner1 = null;
        private MechanicalAlignerServerModule _mechanicalAligner2 = null;

        private BufferStationServerModule _bufferStation = null;
        private BufferStationServerModule _bufferStation1 = null;
        private BufferStationServerModule _bufferStation2 = null;


        public EntityFactory()
        {
            _system = new SystemServerModule("System");
            _aligner = new AlignerServerModule("Aligner");
            _robot = new RobotServerModule("Robot");

            _loadportA = new LoadPortServerModule("LP1");
            _loadportB = new LoadPortServerModule("LP2");
            _loadportC = new LoadPortServerModule("LP3");
            _loadportD = new LoadPortServerModule("LP4");
            _loadportE = new LoadPortServerModule("LP5");
            _loadportF = new LoadPortServerModule("LP6");
            _loadportG = new LoadPortServerModule("LP7");
            _loadportH = new LoadPortServerModule("LP8");
            _loadportI = new LoadPortServerModule("LP9");
            _loadportJ = new LoadPortServerModule("LP10");

            _aligner1 = new BufferServerModule("Aligner1");
            _aligner2 = new BufferServerModule("Aligner2");

            // Both wrappers for each aligner name are built whatever the configuration, and each
            // looks up the device under that name with its own device type.
            _mechanicalAligner1 = new MechanicalAlignerServerModule("Aligner1");
            _mechanicalAligner2 = new MechanicalAlignerServerModule("Aligner2");

            _buffer1 = new BufferServerModule("CoolingBuffer1");
            _buffer2 = new BufferServerModule("CoolingBuffer2");

            _bufferStation = new BufferStationServerModule("Buffer");
            _bufferStation1 = new BufferStationServerModule("Buffer1");
            _bufferStation2 = new BufferStationServerModule("Buffer2");

        }

        /// <summary>
        /// Returns null for a null or empty name, for a load port above the configured quantity,
        /// and for a name with no case below.
        /// </summary>
        public IServerModule GetEntity(string name)
        {
            if (String.IsNullOrEmpty(name))
                return null;

            // The name is parsed as a ModuleName before the switch, so a string that is not a
            // member of that enum makes Enum.Parse throw ArgumentException instead of returning
            // null.
            if (ModuleHelper.IsLoadPort((ModuleName)Enum.Parse(typeof(ModuleName), name)))
            {
                // The pattern takes the first run of digits that does not start with 0, so "LP10"
                // gives 10 and "LP3" gives 3. With LoadPortQuantity set to 4, LP5 through LP10
                // return null, while LP1 to LP4 go on to the switch.
                string rex = "[1-9]\\d*";
                Regex re = new Regex(rex);
                int index = int.Parse(re.Match(name).ToString());
                int port = index;

                if (port > Aitex.Core.Util.Singleton<DeviceDefineManager>.Instance.GetValue<int>("LoadPortQuantity"))
                {
                    return null;
                }
            }

            switch (name)
            {
                case "System":
                    return _system;
                case "Aligner":
                    return _aligner;

                case "Robot":
                    return _robot;
                case "LP1":
                    return _loadportA;
                case "LP2":
                    return _loadportB;
                case "LP3":
                    return _loadportC;
                case "LP4":
                    return _loadportD;
                case "LP5":
                    return _loadportE;
                case "LP6":
                    return _loadportF;
                case "LP7":
                    return _loadportG;
                case "LP8":
                    return _loadportH;
                case "LP9":
                    return _loadportI;
                case "LP10":
                    return _loadportJ;

                case "Aligner1":
                    // An AlignerType setting of 1 selects the buffer-type aligner. If the setting
                    // is absent or holds any other value, the mechanical aligner is returned.
                    if (SC.ContainsItem("Aligner.AlignerType") && SC.GetValue<int>("Aligner.AlignerType") == 1)
                    {
                        return _aligner1;
                    }
                    return _mechanicalAligner1;
                case "Aligner2":
                    if (SC.ContainsItem("Aligner.AlignerType") && SC.GetValue<int>("Aligner.AlignerType") == 1)
                    {
                        return _aligner2;
                    }
                    return _mechanicalAligner2;

                // Aligner3 and Aligner4 always return the buffer-type modules built for Aligner1
                // and Aligner2, whatever AlignerType says, so two names can share one object and
                // its flags.
                case "Aligner3"://独立化设置
                    return _aligner1;

                case "Aligner4"://独立化设置
                    return _aligner2;

                case "CoolingBuffer1":
                    return _buffer1;
                case "CoolingBuffer2":
                    return _buffer2;

                // The Buffer names map to passive station modules, while the CoolingBuffer names
                // above map to IoCoolingBuffer modules.
                case "Buffer1":
                    return _bufferStation1;
                case "Buffer2":
                    return _bufferStation2;

                case "Buffer":
                    return _bufferStation;

                default:
                    return null;
            }
        }
    }
}
