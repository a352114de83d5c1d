/*
 * Builds the front-end's devices at startup from configuration and routes operator operations to
 * them. The static fields read configuration once, when the class is first used: slot counts,
 * module quantities and disable flags. Initialize fills DeviceModel's fields, then builds the
 * robot, load ports with their carrier ID readers, aligners, FFUs, load locks and buffers,
 * registering each through AddCustomDevice, and then subscribes the operation handlers and the
 * robot's slot-map event. The handlers look devices up by name through DEVICE when they are
 * called, so they only find what Initialize registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Aitex.Common.Util;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Device.Unit;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.IOCore;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Aitex.Sorter.Common;
using EFEM.RT.Devices.Aligner;
using MECF.Framework.Common.Equipment;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.BufferStations;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.CarrierIDReaderBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.OmronBarcode;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.CarrierIdReaders.OmronRFID;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.FFUs.AAF;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using EFEM.RT.Devices.LoadPorts.Fortrend;
using System.Text.RegularExpressions;
using Buffer = EFEM.RT.Devices.Buffer;
using EFEM.RT.Devices.LoadPorts.JetOpenCst;
using EFEM.RT.Devices.LoadPorts.SmartTagReader;

namespace EFEM.RT.Devices
{
    public class DeviceManager : DeviceManagerBase
    {
        /// <summary>
        /// Slot counts fall back to 0 when the key is absent.
        /// </summary>
        private static readonly int Buffer1SlotCount = SC.ContainsItem("System.Buffer1SlotCount") ? SC.GetValue<int>("System.Buffer1SlotCount") : 0;
        private static readonly int Buffer2SlotCount = SC.ContainsItem("System.Buffer2SlotCount") ? SC.GetValue<int>("System.Buffer2SlotCount") : 0;
        /// <summary>
        /// Quantities come from the device definition, and a missing value counts as 0. These
        /// quantities limit how many entries the trimmed name properties below return.
        /// </summary>
        private static readonly int LoadPortQuantity = Singleton<DeviceDefineManager>.Instance.GetValue<int>("LoadPortQuantity") ?? 0;
        private static readonly int LoadLockQuantity = Singleton<DeviceDefineManager>.Instance.GetValue<int>("LoadLockQuantity") ?? 0;
        private static readonly int BufferQuantity = Singleton<DeviceDefineManager>.Instance.GetValue<int>("BufferQuantity") ?? 0;
        private static readonly int LoadLockSlot = Singleton<DeviceDefineManager>.Instance.GetValue<int>("LoadLockSlot") ?? 0;
        private static readonly bool LoadLockDoorControlByStation = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("LLDoorControlByStation") ?? false;
        private static readonly bool DisableSignalTower = Singleton<DeviceDefineManager>.Instance.GetValue<bool>("DisableSignalTower") ?? false;



        /// <summary>
        /// A missing disable key counts as disabled (true), so a module is only built when its key
        /// exists and holds false.
        /// </summary>
        private static readonly bool BufferIsDisable = SC.ContainsItem("System.BufferDisable") ? SC.GetValue<bool>("System.BufferDisable") : true;
        private static readonly bool Buffer1IsDisable = SC.ContainsItem("System.Buffer1Disable") ? SC.GetValue<bool>("System.Buffer1Disable") : true;
        private static readonly bool Buffer2IsDisable = SC.ContainsItem("System.Buffer2Disable") ? SC.GetValue<bool>("System.Buffer2Disable") : true;
        private static readonly bool Aligner1IsDisable = SC.ContainsItem("System.Aligner1Disable") ? SC.GetValue<bool>("System.Aligner1Disable") : true;
        private static readonly bool Aligner2IsDisable = SC.ContainsItem("System.Aligner2Disable") ? SC.GetValue<bool>("System.Aligner2Disable") : true;
        private static readonly bool PMAIsDisable = SC.ContainsItem("System.PMADisable") ? SC.GetValue<bool>("System.PMADisable") : true;
        private static readonly bool PMBIsDisable = SC.ContainsItem("System.PMBDisable") ? SC.GetValue<bool>("System.PMBDisable") : true;

        private static readonly bool CoolingBuffer1IsDisable = SC.ContainsItem("System.CoolingBuffer1Disable") ? SC.GetValue<bool>("System.CoolingBuffer1Disable") : true;
        private static readonly bool CoolingBuffer2IsDisable = SC.ContainsItem("System.CoolingBuffer2Disable") ? SC.GetValue<bool>("System.CoolingBuffer2Disable") : true;
        private static readonly bool LoadPort1IsDisable = SC.ContainsItem("LoadPort.LP1.Disable") ? SC.GetValue<bool>("LoadPort.LP1.Disable") : true;
        private static readonly bool LoadPort2IsDisable = SC.ContainsItem("LoadPort.LP2.Disable") ? SC.GetValue<bool>("LoadPort.LP2.Disable") : true;

        /// <summary>
        /// Falls back to "None" when the key is absent; Initialize builds the same robot class for
        /// every value, including "None".
        /// </summary>
        private static readonly string RobotType = SC.ContainsItem("Robot.RobotType") ? SC.GetStringValue("Robot.RobotType") : "None";
        /// <summary>
        /// Initialize only checks the LP1 to LP3 configuration keys, although the name arrays below
        /// hold ten load ports.
        /// </summary>
        private const int LoadPortMaxQuantity = 3;
        private const int PMSlot = 1;
        private char[] rfidInstallment;
        private char[] carrierIdInstallment;
        private char[] e84Support;

        /// <summary>
        /// Each property builds a new array from the first N entries. Take returns nothing for a
        /// quantity of 0 and never more than the array holds, so a quantity of 12 still yields ten
        /// reader names.
        /// </summary>
        public string[] CarrierIdReader => _carrierIdReader.Take(LoadPortQuantity).ToArray();
        public string[] CarrierRfidReader => _carrierRfidReader.Take(LoadPortQuantity).ToArray();
        public string[] BarcodeIdReaderName => _barcodeIdReaderName.Take(LoadPortQuantity).ToArray();
        public string[] BufferNames => _bufferNames.Take(BufferQuantity).ToArray();
        /// <summary>
        /// Not copied into an array: each enumeration reads _lpNames again through Take.
        /// </summary>
        public IEnumerable<ModuleName> LpNames => _lpNames.Take(LoadPortQuantity);


        private string[] CarrierIdReaderPortScName => _carrierIdReaderPortScName.Take(LoadPortQuantity).ToArray();
        public string[] LpPortNameSc => _lpPortNameSc.Take(LoadPortQuantity).ToArray();
        public string[] LLNames => _llNames.Take(LoadLockQuantity).ToArray();

        /// <summary>
        /// Entry i belongs to load port i + 1; every entry is the same child device name.
        /// </summary>
        private readonly string[] _carrierIdReader = { "CarrierIdReader", "CarrierIdReader", "CarrierIdReader", "CarrierIdReader", "CarrierIdReader", "CarrierIdReader", "CarrierIdReader", "CarrierIdReader", "CarrierIdReader", "CarrierIdReader" };
        private readonly string[] _carrierRfidReader = { "RFID", "RFID", "RFID", "RFID", "RFID", "RFID", "RFID", "RFID", "RFID", "RFID" };
        /// <summary>
        /// Eleven names; the entry at port number minus one is the reader for that port, e.g.
        /// "BarcodeReaderB" for port 2.
        /// </summary>
        private readonly string[] _barcodeIdReaderName = { "BarcodeReaderA", "BarcodeReaderB", "BarcodeReaderC", "BarcodeReaderD", "BarcodeReaderE", "BarcodeReaderF", "BarcodeReaderG", "BarcodeReaderH", "BarcodeReaderI", "BarcodeReaderJ", "BarcodeReaderK" };

        private readonly string[] _bufferNames = { "Buffer1", "Buffer2", "Buffer3", "Buffer4", "Buffer5" };

        private readonly ModuleName[] _lpNames = { ModuleName.LoadPort1, ModuleName.LoadPort2, ModuleName.LoadPort3, ModuleName.LoadPort4, ModuleName.LoadPort5, ModuleName.LoadPort6, ModuleName.LoadPort7, ModuleName.LoadPort8, ModuleName.LoadPort9, ModuleName.LoadPort10 };
        /// <summary>
        /// These arrays hold configuration key names, one per load port, not the configured values.
        /// </summary>
        private readonly string[] _carrierIdReaderPortScName =
        {
            "LoadPort.LoadPort1CarrierIdReaderPortName",
            "LoadPort.LoadPort2CarrierIdReaderPortName",
            "LoadPort.LoadPort3CarrierIdReaderPortName",
            "LoadPort.LoadPort4CarrierIdReaderPortName",
            "LoadPort.LoadPort5CarrierIdReaderPortName",
            "LoadPort.LoadPort6CarrierIdReaderPortName",
            "LoadPort.LoadPort7CarrierIdReaderPortName",
            "LoadPort.LoadPort8CarrierIdReaderPortName",
            "LoadPort.LoadPort9CarrierIdReaderPortName",
            "LoadPort.LoadPort10CarrierIdReaderPortName"
        };

        private readonly string[] _rfidReaderAddress =
        {
            "LoadPort.LoadPort1CarrierIdReaderAddress",
            "LoadPort.LoadPort2CarrierIdReaderAddress",
            "LoadPort.LoadPort3CarrierIdReaderAddress",
            "LoadPort.LoadPort4CarrierIdReaderAddress",
            "LoadPort.LoadPort5CarrierIdReaderAddress",
            "LoadPort.LoadPort6CarrierIdReaderAddress",
            "LoadPort.LoadPort7CarrierIdReaderAddress",
            "LoadPort.LoadPort8CarrierIdReaderAddress",
            "LoadPort.LoadPort9CarrierIdReaderAddress",
            "LoadPort.LoadPort10CarrierIdReaderAddress"
        };
        private readonly string[] _rfidReaderPages =
        {
            "LoadPort.LoadPort1CarrierIdReaderPage",
            "LoadPort.LoadPort2CarrierIdReaderPage",
            "LoadPort.LoadPort3CarrierIdReaderPage",
            "LoadPort.LoadPort4CarrierIdReaderPage",
            "LoadPort.LoadPort5CarrierIdReaderPage",
            "LoadPort.LoadPort6CarrierIdReaderPage",
            "LoadPort.LoadPort7CarrierIdReaderPage",
            "LoadPort.LoadPort8CarrierIdReaderPage",
            "LoadPort.LoadPort9CarrierIdReaderPage",
            "LoadPort.LoadPort10CarrierIdReaderPage"
        };

        private readonly string[] _rfidNames = { "RFIDReaderA", "RFIDReaderB", "RFIDReaderC", "RFIDReaderD", "RFIDReaderE", "RFIDReaderF", "RFIDReaderG", "RFIDReaderH", "RFIDReaderI", "RFIDReaderJ" };

        private readonly string[] _lpPortNameSc =
        {
            "LoadPort.LoadPort1PortName",
            "LoadPort.LoadPort2PortName",
            "LoadPort.LoadPort3PortName",
            "LoadPort.LoadPort4PortName",
            "LoadPort.LoadPort5PortName",
            "LoadPort.LoadPort6PortName",
            "LoadPort.LoadPort7PortName",
            "LoadPort.LoadPort8PortName",
            "LoadPort.LoadPort9PortName",
            "LoadPort.LoadPort10PortName"
        };
        /// <summary>
        /// Initialize gives LL1 to the PM A load lock and LL2 to the PM B load lock.
        /// </summary>
        private readonly string[] _llNames = { "LL1", "LL2", "LL3", "LL4", "LL5", "LL6", "LL7", "LL8" };


        /// <summary>
        /// True when at least one load port reports IsIdle; a port with no registered device gives
        /// null, and null == true is false, so it counts as not idle.
        /// </summary>
        public bool IsAnyLPIdle()
        {
            return LpNames.Any(moduleName => DEVICE.GetDevice<LoadPortBaseDevice>(moduleName.ToString())?.IsIdle == true);
        }

        public ModuleName[] GetAllLoadPortName()
        {
            return LpNames.ToArray();
        }

        /// <summary>
        /// The array has one entry per name in LpNames, and the entry is null for a port with no
        /// registered device, such as a disabled one.
        /// </summary>
        public LoadPortBaseDevice[] GetAllLoadPorts()
        {
            var lpList = LpNames.Select(lpName => DEVICE.GetDevice<LoadPortBaseDevice>(lpName.ToString())).ToList();
            return lpList.ToArray();
        }

        ///<summary>
        ///get carrier id
        /// for barcode reader
        ///</summary>
        public CIDReaderBaseDevice GetGeneralBarcodeReader(string lp)
        {
            // Takes the first run of digits that starts with 1 to 9, so "LoadPort2" gives 2 and
            // "LoadPort10" gives 10. A name with no such digit leaves an empty match, and
            // int.Parse throws FormatException.
            string pattern = "[1-9]\\d*";
            var reg = new Regex(pattern);
            var _port = int.Parse(reg.Match(lp).ToString());
            // Port 2 resolves to "CarrierIDReader.BarcodeReaderB", the module and name Initialize
            // registers barcode and smart tag readers under. A port above LoadPortQuantity gives
            // null.
            return _port > LoadPortQuantity ? null : DEVICE.GetDevice<CIDReaderBaseDevice>("CarrierIDReader." + _barcodeIdReaderName[_port - 1]);
        }


        //for Omron 31C barcode reader
        private OmronBarcodeReader GetBarcodeReader(string lp)
        {
            // lp must match one of LpNames. Otherwise IndexOf returns -1 and the array access
            // throws. The reader is looked up under lp + ".CarrierIdReader".
            var index = Array.IndexOf(LpNames.Select(moduleName => moduleName.ToString()).ToArray(), lp);
            return DEVICE.GetDevice<OmronBarcodeReader>(lp + "." + _carrierIdReader[index]);
        }

        public OmronRfidReader GetRfidReader(string lp)
        {
            string pattern = "[1-9]\\d*";
            var reg = new Regex(pattern);
            var _port = int.Parse(reg.Match(lp).ToString());
            // Uses the same digit parsing as GetGeneralBarcodeReader, but the RFID reader names
            // ("RFIDReaderA" for port 1) are looked up without any module prefix.
            return _port > LoadPortQuantity ? null : DEVICE.GetDevice<OmronRfidReader>(_rfidNames[_port - 1]);
        }


        // The load lock doors are driven through one set of IO points (LoadLockDevice keeps the
        // door accessors static, so every load lock shares them).
        private LoadLockDevice NewStationDoorLoadLock(string name, IoSensor sensorDoorOpen, IoSensor sensorArmExtendEnable)
        {
            // The station-door load lock always has one slot and takes its door outputs and inputs
            // by fixed IO names. The other load lock built in Initialize takes triggers instead.
            return new LoadLockDevice("System", name, 1, sensorDoorOpen, sensorArmExtendEnable, IO.DO["DO_LLAtmDoorOpen"], IO.DO["DO_LLAtmDoorClose"],
                IO.DI["DI_LLAtmDoorOpened"], IO.DI["DI_LLAtmDoorClosed"], IO.DO["DO_LLVtmDoorOpen"], IO.DO["DO_LLVtmDoorClose"],
                IO.DI["DI_LLVtmDoorOpened"], IO.DI["DI_LLVtmDoorClosed"]);
        }

        public override bool Initialize()
        {
            // Every public field of DeviceModel is set with a null target, so each must be static.
            // Each one gets the device registered under the field's own name. This step must come
            // first, because the sensor and trigger arrays below read these fields.
            FieldInfo[] fs = typeof(DeviceModel).GetFields();
            foreach (FieldInfo f in fs)
            {
                f.SetValue(null, GetDevice(f.Name));
            }

            //Sensor Definition
            IoSensor[] LL_PMA_Sensor = { DeviceModel.SensorPMASystemInterlock, DeviceModel.SensorPMBSystemInterlock };
           // Entry 0 of these paired arrays serves PM A or LP1, and entry 1 serves PM B or LP2.
           IoSensor[] LL_PMA_Sensor_1 = { DeviceModel.SensorRBNotExtendPMA, DeviceModel.SensorRBNotExtendPMB };
            IoTrigger[] IOTrigger_PMA = { DeviceModel.TrigSafetytoPMA, DeviceModel.TrigSafetytoPMB };
           IoTrigger[] IOTrigger_PMA_1 = { DeviceModel.TrigRBNotExtendPMA, DeviceModel.TrigRBNotExtendPMB };
            IoSensor[] LP_IOSensor = { DeviceModel.SensorSMIF1PODOPEN, DeviceModel.SensorSMIF2PODOPEN};
            IoSensor[] FPLP_IO_sensor = { DeviceModel.SensorRBNotExtendSIMF1, DeviceModel.SensorRBNotExtendSIMF2 };
            IoSensor[] OPENST_IO_sensor = { DeviceModel.SensorRBNotExtendSIMF1, DeviceModel.SensorRBNotExtendSIMF2 };
           IoTrigger[] OPENST_trigger = { DeviceModel.TrigSafetytoPMA, DeviceModel.TrigSafetytoPMB };
           // EARM_IOSensor and FFTrigger hold a single entry, for LP1. The CstType 1 branch
           // indexes them by lp, so only LP1 can take that branch. LP_IOSensor and FPLP_IO_sensor
           // cover LP1 and LP2 for CstType 0.
           IoSensor[][] EARM_IOSensor = {new[] { DeviceModel.Sensor4InchCstPresence, DeviceModel.Sensor4InchCstProtrusion1, DeviceModel.Sensor6InchCstPresence, DeviceModel.Sensor6InchCstProtrusion1,DeviceModel.Sensor8InchCstPresence, DeviceModel.Sensor8InchCstProtrusion1,DeviceModel.SensorCstDoorClosed,DeviceModel.SensorRBNotExtendSIMF1,DeviceModel.SensorRobotRemotetoEFEM }};
            // The same names as _barcodeIdReaderName, used here as the reader device names, one
            // per port index.
            string[] FP_barcode_CarrierIDReader = { "BarcodeReaderA", "BarcodeReaderB", "BarcodeReaderC", "BarcodeReaderD", "BarcodeReaderE", "BarcodeReaderF", "BarcodeReaderG", "BarcodeReaderH", "BarcodeReaderI", "BarcodeReaderJ", "BarcodeReaderK" };
            //Trigger Definition
            IoTrigger[][] FFTrigger = { new[] { DeviceModel.TrigSafetytoSMIF1 } };


            // The whole array goes to every Hirata load port, whichever port it is.
            IoTrigger[] HR_COMP_FPcmd = {DeviceModel.TrigSafetytoSMIF1,DeviceModel.TrigSafetytoSMIF2 };

            RobotBaseDevice robot;
            // Both branches build the same robot and register it as "Robot" under the "System"
            // module. Every load port below gets this robot, and the slot-map event is hooked to
            // it at the end.
            switch (RobotType)
            {
                case "NXC100":
                    robot = new EFEM.RT.Devices.Rorze751.RorzeRobot751(ModuleName.System.ToString(), "Robot", "Robot");
                    AddCustomDevice(robot, "Robot", robot.GetType());
                    break;
                default:
                    robot = new EFEM.RT.Devices.Rorze751.RorzeRobot751(ModuleName.System.ToString(), "Robot", "Robot");
                 
                    AddCustomDevice(robot, "Robot", robot.GetType());
                    break;
            }

            // A port is built only when its Disable key exists and is false. CstType then picks
            // the hardware: 0 a SMIF port, 1 an open stage with a barcode reader, 2 a Hirata port.
            // Any other value builds nothing for that port.
            for (int lp = 0; lp < LoadPortMaxQuantity; lp++)
            {
                if (!SC.ContainsItem($"LoadPort.LP{lp + 1}.Disable"))
                {
                    continue;
                }

                if (SC.GetValue<bool>($"LoadPort.LP{lp + 1}.Disable"))
                {
                    continue;
                }

                if (SC.GetValue<int>($"LoadPort.LP{lp + 1}.CstType") == 0)
                {
                    
                    // The device is named after _lpNames, e.g. "LoadPort1", which is the string
                    // that DEVICE lookups by ModuleName use.
                    var loadPort = new FortrendSmifPort("", _lpNames[lp].ToString(), "LoadPort", robot, FPLP_IO_sensor[lp], LP_IOSensor[lp]);
                    AddCustomDevice(loadPort, "LoadPort", typeof(LoadPortBaseDevice));

                    // The optional smart tag reader is registered under "CarrierIDReader" with the
                    // port's reader name, and is attached to the port's CIDReaders. InvokeScan
                    // calls ReadCarrierID for exactly this configuration.
                    if (SC.GetValue<bool>($"LoadPort.LP{lp + 1}.ExternalSmartTagReader"))
                    {
                        var cidReader = new SmartTagReader("CarrierIDReader", FP_barcode_CarrierIDReader[lp], "CarrierID", loadPort);
                        AddCustomDevice(cidReader, "BarcodeReader", typeof(CIDReaderBaseDevice));
                        loadPort.CIDReaders = new CIDReaderBaseDevice[] { cidReader };
                    }
                }
                else if (SC.GetValue<int>($"LoadPort.LP{lp + 1}.CstType") == 1)
                {
                    var loadPort = new OpenStageJet("", _lpNames[lp].ToString(), EARM_IOSensor[lp],FFTrigger[lp], robot);
                    AddCustomDevice(loadPort, "LoadPort", typeof(LoadPortBaseDevice));

                    // These strings are handed to the reader unchanged, each ending in a carriage
                    // return.
                    string onStr = "LON\r";
                    string offStr = "LOFF\r";

                    // Registered as "CarrierIDReader.BarcodeReaderA" for LP1, the name
                    // GetGeneralBarcodeReader resolves. It is also set as the port's only reader,
                    // so ReadCarrierIDByIndex with index 0 reaches it.
                    CIDReaderBaseDevice cidReader = new GeneralBarcodeReader("CarrierIDReader", FP_barcode_CarrierIDReader[lp], "CarrierID",onStr, true, loadPort, offStr,1);
                    AddCustomDevice(cidReader, "BarcodeReader", typeof(CIDReaderBaseDevice));
                    loadPort.CIDReaders = new[] { cidReader };
                }

                else if (SC.GetValue<int>($"LoadPort.LP{lp + 1}.CstType") == 2)
                {

                    // The Hirata port gets a null fourth argument where the other types get the
                    // robot, and no carrier ID reader.
                    AddCustomDevice(new EfemRT.Devices.LoadPorts.Hirata.HirataLoadPort(ModuleName.System.ToString(), _lpNames[lp].ToString(), "LoadPort", null,HR_COMP_FPcmd), "LoadPort", typeof(LoadPortBaseDevice));
                }
            }

            // An aligner is only registered for AlignerType 1; any other type leaves that aligner
            // unregistered even when it is enabled.
            if (!Aligner1IsDisable)
            {
                int alignertype = SC.GetValue<int>("Aligner.AlignerType");
                switch (alignertype)
                {
                    case 1:
                        AddCustomDevice(new MechanicalAligner(ModuleName.System, (ModuleName)18, 1), "Aligner1", typeof(MechanicalAligner));
                        break;
                }
            }
            if (!Aligner2IsDisable)
            {

                int alignertype = SC.GetValue<int>("Aligner.AlignerType");
                switch (alignertype)
                {
                    case 1:
                        AddCustomDevice(new MechanicalAligner(ModuleName.System, (ModuleName)19, 1), "Aligner2", typeof(MechanicalAligner));
                        break;
                }
                // This location is subscribed with one slot whenever Aligner2 is enabled, whatever
                // the aligner type.
                Singleton<WaferManager>.Instance.SubscribeLocation((ModuleName)19, 1);
            }

            // Only an explicit true enables this; a missing value compares unequal to true. Both
            // FFUs share one COM port and are told apart by the addresses "01" and "02".
            if (Singleton<DeviceDefineManager>.Instance.GetValue<bool>("FfuMemoBusControl") == true)
            {
                var ffuPort = SC.GetStringValue("System.FFUComPortName");
                var ffu = new Ffu("", "FFU1", "01", ffuPort);
                AddCustomDevice(ffu, "FFU", typeof(Ffu));
                var ffu2 = new Ffu("", "FFU2", "02", ffuPort);
                AddCustomDevice(ffu2, "FFU", typeof(Ffu));
            }

            if (!PMAIsDisable)
            {
                // The PM A load lock uses LL1 and the index 0 sensors and triggers.
                // LoadLockDoorControlByStation switches to the station-door variant, which keeps
                // the sensors and uses the shared door IO instead of the triggers.
                LoadLockDevice PM1LL = LoadLockDoorControlByStation ? NewStationDoorLoadLock(_llNames[0], LL_PMA_Sensor[0], LL_PMA_Sensor_1[0])
                    : new LoadLockDevice("System", _llNames[0], 1, LL_PMA_Sensor[0], LL_PMA_Sensor_1[0], IOTrigger_PMA[0], IOTrigger_PMA_1[0]);
                AddCustomDevice(PM1LL, "LoadLockDevice", PM1LL.GetType());
            }
            if (!PMBIsDisable)
            {
                LoadLockDevice PM2LL = LoadLockDoorControlByStation ? NewStationDoorLoadLock(_llNames[1], LL_PMA_Sensor[1], LL_PMA_Sensor_1[1])
                    : new LoadLockDevice("System", _llNames[1], 1, LL_PMA_Sensor[1], LL_PMA_Sensor_1[1],IOTrigger_PMA[1], IOTrigger_PMA_1[1]);
                AddCustomDevice(PM2LL, "LoadLockDevice", PM2LL.GetType());
            }
            if (!BufferIsDisable)
            {
                // The generic "Buffer" station and "Buffer1" both take Buffer1SlotCount and PM A's
                // interlock sensor. If both are enabled, two stations are registered with the same
                // slot count and sensor.
                BufferStation bufferStation = new Buffer("System", "Buffer", Buffer1SlotCount,LL_PMA_Sensor[0]);
                AddCustomDevice(bufferStation, "BufferStation", bufferStation.GetType());
            }
            if (!Buffer1IsDisable)
            {  
                BufferStation bufferStation = new Buffer("System", _bufferNames[0], Buffer1SlotCount,LL_PMA_Sensor[0]);
                AddCustomDevice(bufferStation, "BufferStation", bufferStation.GetType());
            }
            if (!Buffer2IsDisable)
            {
                BufferStation bufferStation = new Buffer("System", _bufferNames[1], Buffer2SlotCount, LL_PMA_Sensor[1]);
                AddCustomDevice(bufferStation, "BufferStation", bufferStation.GetType());
            }

            // When this flag is true, the signal tower is set up again from SignalTower.xml in the
            // configuration directory.
            if (DisableSignalTower)
            {
                DeviceModel.SignalTower.CustomSignalTower(PathManager.GetCfgDir() + "\\SignalTower.xml");
            }


            AddCustomDevice(new EquipmentMonitor(), "EquipmentMonitor", typeof(EquipmentMonitor));

            foreach (XmlNode node in ((XmlNode)base.DeviceModelNodes).ChildNodes)
            {
                XmlElement elem = node as XmlElement;
            }

            // This FFU is built and initialized here but not added through AddCustomDevice.
            var ffu_AAF = new FfuAAF("FFU", "FFU", "System");
            ffu_AAF.Initialize();
            // "Scan" and "ReadCarrierId" share one handler. "Write" and "WriteFoupRFID" both write
            // RFID and differ only in the source of their warning log.
            OP.Subscribe(OperationName.ResetDevice, InvokeResetDevice);
            OP.Subscribe("DeviceOperation", InvokeDeviceOperation);
            OP.Subscribe("SetManualScanCode", InvokeSetManualScanCode);
            OP.Subscribe("Scan", InvokeScan);
            OP.Subscribe("Write", InvokeWrite);
            OP.Subscribe("ReadCarrierId", InvokeScan);
            OP.Subscribe("ReadFoupRFID", InvokeReadRfid);
            OP.Subscribe("WriteFoupRFID", InvokeWriteRfid);
            // Hooked last, once the load ports and buffers the handler looks up have been
            // registered.
            robot.OnSlotMapRead += Robot_OnSlotMapRead;
            return true;
        }


        /// <summary>
        /// args[0] is the load port name and args[1] the data to write. A failure is logged as a
        /// warning under the port name and returns false.
        /// </summary>
        private bool InvokeWrite(string arg1, object[] args)
        {
            if (!GetRfidReader(args[0].ToString()).Write(args[1].ToString(), out var e))
            {
                EV.PostWarningLog(args[0].ToString(), "fail to write RFID, " + e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike InvokeWrite, a failure is logged under the operation name arg1, not under the
        /// port name.
        /// </summary>
        private bool InvokeWriteRfid(string arg1, object[] arg2)
        {
            if (!GetRfidReader(arg2[0].ToString()).Write(arg2[1].ToString(), out var e))
            {
                EV.PostWarningLog(arg1, "fail to write RFID, " + e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// arg2[0] names the load port. The reader returns its error text in e, and that text is
        /// logged.
        /// </summary>
        private bool InvokeReadRfid(string arg1, object[] arg2)
        {
            if (!GetRfidReader(arg2[0].ToString()).Read(out var e))
            {
                EV.PostWarningLog(arg1, "fail to read RFID, " + e);
                return false;
            }
            return true;
        }

        private bool InvokeScan(string arg1, object[] args)
        {
            // args[0] forms both the configuration key and the device name. A CstType 0 port with
            // an external smart tag reader uses ReadCarrierID. Every other port reads through its
            // carrier ID reader at index 0.
            if (SC.GetValue<bool>($"LoadPort.{args[0]}.ExternalSmartTagReader") && SC.GetValue<int>($"LoadPort.{args[0]}.CstType") == 0)
            {
                var loadport = DEVICE.GetDevice<LoadPortBaseDevice>(args[0].ToString());
                return loadport.ReadCarrierID();
            }
            else
            {
                var loadport = DEVICE.GetDevice<LoadPortBaseDevice>(args[0].ToString());
                return loadport.ReadCarrierIDByIndex(new object[] { 0 });
            }
           
        }
        private bool InvokeSetManualScanCode(string arg1, object[] args)
        {
            // Hands args[1] to the port as the carrier ID that was read, without using any reader,
            // and always reports success.
            var loadport = DEVICE.GetDevice<LoadPortBaseDevice>(args[0].ToString());
            loadport.OnCarrierIdRead(args[1].ToString());
            return true;
        }

        private bool InvokeOffline(string arg1, object[] arg2)
        {
            return true;
        }

        private void Robot_OnSlotMapRead(ModuleName module, string slotMap)
        {
            // The slot map goes to the load port or buffer registered under the module's name. The
            // null-conditional calls skip a module that has no registered device.
            if (module.IsLoadPort())
            {
                var lp = DEVICE.GetDevice<LoadPortBaseDevice>(module.ToString());
                lp?.OnSlotMapRead(slotMap);
            }

            if (module.IsBuffer())
            {
                var bf = DEVICE.GetDevice<BufferStation>(module.ToString());
                bf?.OnSlotMapRead(slotMap);
            }
        }

        /// <summary>
        /// args[0] is the device name, args[1] the command, and the rest are passed on as strings.
        /// Example: {"Robot", "Home", "1"} ends in DEVICE.Do("Robot.Home") with the argument "1".
        /// </summary>
        private bool InvokeDeviceOperation(string arg1, object[] args)
        {
            string name = "";
            string cmd = "";
            try
            {
                name = (string)args[0];
                cmd = (string)args[1];

                // In maintenance mode every device operation is refused with an event. If the
                // polled value is null, the cast throws, and the catch below reports invalid
                // parameters instead.
                if ((bool)DATA.Poll(ModuleName.System.ToString(), "IsMaintenanceMode"))
                {
                    EV.PostMessage(ModuleName.System.ToString(), (EventEnum)2053,
                        string.Format("System in maintenance, can not execute {0}{1}", name, cmd));
                    return false;
                }

                // Fewer than two arguments throw when args[1] is read, before this point, and end
                // in the catch below.
                var strArgs = new object[args.Length - 2];
                for (var i = 2; i < args.Length; i++)
                    strArgs[i - 2] = args[i].ToString();
                if (name == "SignalTower")
                {
                    // The signal tower is driven through its System-level operation, and any extra
                    // arguments are dropped.
                    OP.DoOperation("System.SignalTower." + cmd);
                    return true;
                }
                if (MECF.Framework.Common.Equipment.ModuleHelper.Converter(name).IsLoadPort())
                {
                    // Load ports take commands through the operation center under their own name;
                    // all other devices go straight to DEVICE.
                    OP.DoOperation(name + "." + cmd, strArgs);
                }
                else
                {
                    DeviceCmd(name, cmd, strArgs);
                }
            }
            catch (Exception e)
            {
                // Every exception here, such as a bad cast or a short argument list, is logged and
                // reported as invalid parameters, and the operation returns false.
                LOG.Write(e);
                EV.PostMessage(ModuleName.System.ToString(), (EventEnum)2053,
                    string.Format("Invalid parameters, can not execute {0}{1}", name, cmd));
                return false;
            }
            return true;
        }

        private bool InvokeResetDevice(string arg1, object[] arg2)
        {
            // Posts the reset message to the device entity and returns true without waiting for
            // the reset to finish.
            Singleton<DeviceEntity>.Instance.PostMsg(DeviceEntity.MSG.Error_Reset);
            return true;
        }

        private void DeviceCmd(string name, string cmd, params object[] args)
        {
            // Builds the operation name as "device.command", e.g. "Aligner1.Home", and passes the
            // remaining arguments through unchanged.
            DEVICE.Do($"{name}.{cmd}", 0, true, args);
        }
    }
}
