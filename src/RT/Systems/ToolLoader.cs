/*
 * Starts the EFEM runtime and supplies helpers that read robot teach data from XML. ToolLoader, as
 * an IRtLoader, runs Initialize in three stages. The first starts the shared services: logging,
 * config, database, events, WCF, system config, device definitions, IO providers, wafers, devices,
 * data collection and carriers. The second registers the backend views, and the third starts
 * RouteManager and EfemEntity. Most configuration paths are built from PathManager.GetCfgDir()
 * plus the System.DeviceType setting, so that setting picks the folder of device and IO files to
 * load. Terminate shuts the singletons down from the route and entity layer first to the log and
 * database managers last, and XmlConfig reads RobotTeachStation.xml into ModuleName-keyed
 * dictionaries.
 */
using Aitex.Common.Util;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using EFEM.RT.Backends;
using EFEM.RT.Devices;
using EFEM.RT.Modules;
using EfemRT.Backends;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.Core.Applications;
using MECF.Framework.RT.Core.Backend;
using MECF.Framework.RT.Core.IoProviders;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.ATMRobots;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robots.RobotBase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using MECF.Framework.Common.SCCore;
using MECF.Framework.Common.SubstrateTrackings;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts.LoadPortBase;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robot;
using System.Xml.Linq;
using System.Linq;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.Account;
using Aitex.Core.WCF;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.ConfigCenter;
using Aitex.Core.RT.DBCore;
using Aitex.Core.RT.SCCore;
using Aitex.Core.RT.DataCollection;
using Aitex.Core.RT.Fsm;
using System.Configuration;
namespace EFEM.RT.Systems
{
    /// <summary>
    /// Holds no state of its own; every service it starts or stops is reached through
    /// Singleton&lt;T&gt;.Instance, so the same instances are seen by the rest of the runtime.
    /// </summary>
    class ToolLoader : IRtLoader
    {
        /// <summary>
        /// The three stages run in a fixed order, so RouteManager and EfemEntity are started only
        /// after configuration, IO providers and devices are set up and the backend views are
        /// registered.
        /// </summary>
        public void Initialize()
        {
            InitCommonModules();
            InitBackend();
            InitSystemModules();
        }

        private void InitSystemModules()
        {
            // RouteManager is initialized before EfemEntity, and EfemEntity gets SetEfemData
            // before its own Initialize.
            Singleton<RouteManager>.Instance.Initialize();
            Singleton<EfemEntity>.Instance.SetEfemData();
            Singleton<EfemEntity>.Instance.Initialize();
        }


        private void InitCommonModules()
        {
            // Log and config managers start first. The database is then opened with the
            // "PostgreSQL" connection string from the application config file, the "efemdb" name
            // and the DBModel.sql script from the config directory, so the application config must
            // define that connection string.
            Singleton<LogManager>.Instance.Initialize();
            Singleton<ConfigManager>.Instance.Initialize();
            Singleton<DatabaseManager>.Instance.Initialize(ConfigurationManager.ConnectionStrings["PostgreSQL"].ConnectionString, "efemdb", PathManager.GetCfgDir() + "DBModel.sql");
            Singleton<EventManager>.Instance.Initialize(PathManager.GetCfgDir() + "EventDefine.xml");
            Singleton<OperationManager>.Instance.Initialize();
            Singleton<DataManager>.Instance.Initialize();
            // AccountService is the only service type handed to the WCF manager.
            Singleton<WcfServiceManager>.Instance.Initialize(new[] { typeof(AccountService) });
            Singleton<SystemConfigManager>.Instance.Initialize(PathManager.GetCfgDir() + "Efem.sccfg");
            // First read of System.DeviceType, placed after Efem.sccfg is handed to
            // SystemConfigManager on the previous line; the device definitions come from
            // DeviceDefine.xml inside the folder named by that value.
            Singleton<DeviceDefineManager>.Instance.Initialize(PathManager.GetCfgDir() + SC.GetStringValue("System.DeviceType") + @"\DeviceDefine.xml");

            //init IoProviderManager
            string topConfig = PathManager.GetCfgDir() + SC.GetStringValue("System.DeviceType") + @"\IoProviderConfig.xml";
            // Maps a provider name to a table of int keys and IO definition file paths; its
            // content is chosen by the IoCardQuantity value read from the device definitions.
            Dictionary<string, Dictionary<int, string>> cardDeviceMap;
            // Each count from 2 to 7 gives N entries named System.dio000 up to System.dio00(N-1),
            // each with key 0 pointing at _ioDefineCard1.xml up to _ioDefineCardN.xml; for example
            // 3 yields dio000 to Card1, dio001 to Card2 and dio002 to Card3.
            switch (Singleton<DeviceDefineManager>.Instance.GetValue<int>("IoCardQuantity"))
            {
                // A count of one is the only case that also registers System.Super, whose four
                // files are stored under keys 256, 512, 1001 and 2001 as written.
                case 1:
                    cardDeviceMap = new Dictionary<string, Dictionary<int, string>>
                        {
                            { "System.dio000", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard1.xml"}
                                } 
                            },
                            { "System.Super", new Dictionary<int, string>
                                { 
                                    { 256, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\" + "_diDefineSuper.xml"}, 
                                    { 512, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\" + "_doDefineSuper.xml"},
                                    { 1001, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+@"\" + "_aiDefineSuper.xml"}, 
                                    { 2001, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\" + "_aoDefineSuper.xml"}
                                } 
                            }
                        };
                    break;
                case 2:
                    cardDeviceMap = new Dictionary<string, Dictionary<int, string>>
                        {
                            { "System.dio000", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard1.xml"}
                                } 
                            },
                            { "System.dio001", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard2.xml"}
                                } 
                            }
                        };
                    break;
                case 3:
                    cardDeviceMap = new Dictionary<string, Dictionary<int, string>>
                        {
                            { "System.dio000", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard1.xml"}
                                } 
                            },
                            { "System.dio001", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard2.xml"}
                                } 
                            },
                            { "System.dio002", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard3.xml"}
                                } 
                            }
                        };
                    break;
                case 4:
                    cardDeviceMap = new Dictionary<string, Dictionary<int, string>>
                        {
                            { "System.dio000", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard1.xml"}
                                } 
                            },
                            { "System.dio001", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard2.xml"}
                                } 
                            },
                            { "System.dio002", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard3.xml"}
                                } 
                            },
                            { "System.dio003", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard4.xml"}
                                } 
                            }
                        };
                    break;
                case 5:
                    cardDeviceMap = new Dictionary<string, Dictionary<int, string>>
                        {
                            { "System.dio000", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard1.xml"}
                                } 
                            },
                            { "System.dio001", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard2.xml"}
                                } 
                            },
                            { "System.dio002", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard3.xml"}
                                } 
                            },
                            { "System.dio003", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard4.xml"}
                                } 
                            },
                            { "System.dio004", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard5.xml"}
                                } 
                            }
                        };
                    break;
                case 6:
                    cardDeviceMap = new Dictionary<string, Dictionary<int, string>>
                        {
                            { "System.dio000", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard1.xml"}
                                } 
                            },
                            { "System.dio001", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard2.xml"}
                                } 
                            },
                            { "System.dio002", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard3.xml"}
                                } 
                            },
                            { "System.dio003", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard4.xml"}
                                } 
                            },
                            { "System.dio004", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard5.xml"}
                                } 
                            },
                            { "System.dio005", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard6.xml"}
                                } 
                            }
                        };
                    break;
                case 7:
                    cardDeviceMap = new Dictionary<string, Dictionary<int, string>>
                        {
                            { "System.dio000", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard1.xml"}
                                } 
                            },
                            { "System.dio001", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard2.xml"}
                                } 
                            },
                            { "System.dio002", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard3.xml"}
                                } 
                            },
                            { "System.dio003", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard4.xml"}
                                } 
                            },
                            { "System.dio004", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard5.xml"}
                                } 
                            },
                            { "System.dio005", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard6.xml"}
                                } 
                            },
                            { "System.dio006", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineCard7.xml"}
                                } 
                            }
                        };
                    break;
                // Any other value, including 0, a negative count or more than 7, falls back to a
                // single System.dio000 entry that uses _ioDefine.xml rather than the numbered card
                // files.
                default:
                    cardDeviceMap = new Dictionary<string, Dictionary<int, string>>
                        {
                            { "System.dio000", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefine.xml"}
                                }
                            }
                        };
                    break;
            }

            // The optional providers are added after the switch with Dictionary.Add; their names
            // never match a System.dioNNN or System.Super key, so Add never meets a duplicate
            // here.
            if (Singleton<DeviceDefineManager>.Instance.GetValue<bool>("MotionAxisInstalled") == true)
            {
                cardDeviceMap.Add("System.MotionAxis", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineMotionAxis.xml"}
                                }
                    );
            }
            if (Singleton<DeviceDefineManager>.Instance.GetValue<bool>("PLCIoInstalled") == true)
            {
                cardDeviceMap.Add("System.MainPlc", new Dictionary<int, string>
                                {
                                    {0, PathManager.GetCfgDir() +SC.GetStringValue("System.DeviceType")+ @"\_ioDefineMainPlc.xml"}
                                }
                    );
            }

            // topConfig points at IoProviderConfig.xml in the device-type folder; the manager
            // receives it together with the finished map, so every provider must be in the map
            // before this call.
            Singleton<IoProviderManager>.Instance.Initialize(topConfig, cardDeviceMap);
            Singleton<WaferManager>.Instance.Initialize();


            // Unlike the other paths, this one is built from the application base directory plus
            // Config\<DeviceType>\DeviceModel.xml rather than from PathManager.GetCfgDir();
            // devices are loaded as "EFEM" with ModuleName.Undefine.
            Singleton<DeviceManager>.Instance.Initialize(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\" + SC.GetStringValue("System.DeviceType") + @"\", "DeviceModel.xml"), "EFEM", ModuleName.Undefine);

            Singleton<DataCollectionManager>.Instance.Initialize("efemdb");
            // Subscribes InstanceOnOnEvent, whose body is empty, so fired events reach this class
            // without any action being taken here.
            Singleton<EventManager>.Instance.FireEvent += InstanceOnOnEvent;
            Singleton<CarrierConfigurationManager>.Instance.Initialize(16);
            Singleton<DeviceEntity>.Instance.Initialize();
        }

        private void InstanceOnOnEvent(EventItem obj)
        {
        }



        /// <summary>
        /// Registers three backend views under the names "Connection", "IO" and "SC" with
        /// RtSystemManager; Initialize runs this between the common and system stages.
        /// </summary>
        private void InitBackend()
        {
            Singleton<RtSystemManager>.Instance.AddCustomBackend("Connection", new ConnectionView());
            Singleton<RtSystemManager>.Instance.AddCustomBackend("IO", new IOView());
            Singleton<RtSystemManager>.Instance.AddCustomBackend("SC", new BackendSCConfigView());
        }



        /// <summary>
        /// Stops the route and EFEM entity layer first, then devices and IO, then system config,
        /// data collection, WCF and events, with LogManager and DatabaseManager last.
        /// </summary>
        public void Terminate()
        {
            Singleton<RouteManager>.Instance.Terminate();
            Singleton<EfemEntity>.Instance.Terminate();
            Singleton<DeviceEntity>.Instance.Terminate();
            Singleton<DeviceManager>.Instance.Terminate();
            Singleton<IoProviderManager>.Instance.Terminate();
            Singleton<SystemConfigManager>.Instance.Terminate();
            Singleton<DataCollectionManager>.Instance.Terminate();
            Singleton<WcfServiceManager>.Instance.Terminate();
            Singleton<EventManager>.Instance.Terminate();
            Singleton<LogManager>.Instance.Terminate();
            Singleton<DatabaseManager>.Instance.Terminate();
        }
    }

    /// <summary>
    /// Three static loaders over the same RobotTeachStation.xml in the device-type folder; they
    /// differ only in which attribute of each root child becomes the value.
    /// </summary>
    public static class XmlConfig
    {
        /// <summary>
        /// Returns null when the file does not exist. Otherwise each child element of the root adds
        /// one entry, with the key from ModuleHelper.Converter on its Module attribute and the
        /// value from its Station attribute, so a child with Module="A" and Station="B" gives
        /// Converter("A") mapped to "B". Two children whose Module values convert to the same
        /// ModuleName make Dictionary.Add throw ArgumentException. A child lacking either attribute
        /// throws on .Value, and malformed XML makes XDocument.Load throw.
        /// </summary>
        public static Dictionary<ModuleName, string> LoadRobotTeachStation()
        {
            Dictionary<ModuleName, string> teachStation;
            var fileName = PathManager.GetCfgDir() + SC.GetStringValue("System.DeviceType") + @"\RobotTeachStation.xml";
            if (!File.Exists(fileName))
                return null;

            teachStation = new Dictionary<ModuleName, string>();
            var doc = XDocument.Load(fileName);
            if (doc == null)
                return null;

            var elements = doc.Root.Elements();
            if (elements == null)
                return null;

            elements.ToList().ForEach(x => teachStation.Add(ModuleHelper.Converter(x.Attribute("Module").Value),
                        x.Attribute("Station").Value));

            return teachStation;
        }

        /// <summary>
        /// Same reading as LoadRobotTeachStation, except the value comes from the Slot2Slot
        /// attribute, so every child must carry Slot2Slot as well as Module.
        /// </summary>
        public static Dictionary<ModuleName, string> LoadRobotSlotToSlot()
        {
            Dictionary<ModuleName, string> slot2Slot;
            var fileName = PathManager.GetCfgDir() + SC.GetStringValue("System.DeviceType") + @"\RobotTeachStation.xml";
            if (!File.Exists(fileName))
                return null;

            slot2Slot = new Dictionary<ModuleName, string>();
            var doc = XDocument.Load(fileName);
            if (doc == null)
                return null;

            var elements = doc.Root.Elements();
            if (elements == null)
                return null;

            elements.ToList().ForEach(x => slot2Slot.Add(ModuleHelper.Converter(x.Attribute("Module").Value),
                x.Attribute("Slot2Slot").Value));

            return slot2Slot;
        }


        /// <summary>
        /// Same reading again with the MotionAxisStation attribute as the value; the file path and
        /// all the failure cases match the other two loaders.
        /// </summary>
        public static Dictionary<ModuleName, string> LoadMotionAxisTeachStation()
        {
            Dictionary<ModuleName, string> teachStation;
            var fileName = PathManager.GetCfgDir() + SC.GetStringValue("System.DeviceType") + @"\RobotTeachStation.xml";
            if (!File.Exists(fileName))
                return null;

            teachStation = new Dictionary<ModuleName, string>();
            var doc = XDocument.Load(fileName);
            if (doc == null)
                return null;

            var elements = doc.Root.Elements();
            if (elements == null)
                return null;

            elements.ToList().ForEach(x => teachStation.Add(ModuleHelper.Converter(x.Attribute("Module").Value)
                , x.Attribute("MotionAxisStation").Value));

            return teachStation;
        }
    }
}
