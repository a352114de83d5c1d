// Stand-in for the external equipment framework (Aitex.Core.RT.Event): events defined in EventDefine.xml,
// posted to the log, the database and the subscribers; alarms are kept until cleared.
using System;
using System.Collections.Generic;
using System.Xml;
using Aitex.Core.Common;
using Aitex.Core.RT.DBCore;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;

namespace Aitex.Core.RT.Event
{
    public static class EV
    {
        private static readonly List<EventItem> _alarms = new List<EventItem>();

        public static void ClearAlarmEvent()
        {
            lock (_alarms)
                _alarms.Clear();
        }

        public static List<EventItem> GetAlarmEvent()
        {
            lock (_alarms)
                return new List<EventItem>(_alarms);
        }

        public static void PostAlarmLog(string module, string message, int id = 0) { Post(module, "DefaultAlarm", EventLevel.Alarm, message); }

        public static void PostAlarmLog(string module, string message, SubsystemType subsystem) { Post(module, "DefaultAlarm", EventLevel.Alarm, message); }

        public static void PostInfoLog(string module, string message) { Post(module, "DefaultInformation", EventLevel.Information, message); }

        public static void PostMessage<T>(string module, T eventEnum, params object[] args) where T : struct
        {
            string name = eventEnum.ToString();
            Singleton<EventManager>.Instance.Definitions.TryGetValue(name, out var definition);
            string text = definition?.Item2 ?? name;
            try
            {
                text = string.Format(text, args ?? new object[0]);
            }
            catch (FormatException)
            {
                text = text + " " + string.Join(" ", args);
            }
            Post(module, name, definition?.Item1 ?? EventLevel.Information, text);
        }

        public static void PostWarningLog(string module, string message) { Post(module, "DefaultWarning", EventLevel.Warning, message); }

        private static void Post(string module, string name, EventLevel level, string description)
        {
            var item = new EventItem { Source = module, EventEnum = name, Level = level, Description = description, DVID = new Dictionary<string, string>() };
            if (level == EventLevel.Alarm)
            {
                lock (_alarms)
                    _alarms.Add(item);
            }
            Singleton<EventManager>.Instance.Post(item);
        }
    }

    public enum EventCodeEnum { PICK_INTERLOCK_BREAK = 1000, PICK_WAFER_NG, PICK_ALGINER_NG, PICK_WAFER_DISAPPEAR }

    public enum EventEnum { ChamberHomingEnd, ChamberHomingFailed, ChamberHomingStart, CreateWafer, DefaultAlarm, DefaultHomeComplete, DefaultInformation, DefaultInit, DefaultMessage, DefaultNormal, DefaultNotify, DefaultNotifyLog, DefaultOPMove, DefaultRoutineFailAlarm, DefaultWarning, DeleteWafer, EV_ONLY_ALARM, FoupAlign, FoupAlignComplete, GeneralInfo, HomeDONE, HomeFailed, HomeStart, InterLock, InterlockFailed, LoadFoupEnd, LoadFoupFailed, LoadFoupStart, NotExistTargetPlace, PickComplete, PickingWafer, PlaceFailed, PlaceStart, Read1stSNFail, RobotAbortForBelowUpSlot, RobotAbortForCheckMapping, RobotAbortForInterlock, RobotAbortForTargetWafer, RobotBladeNoWafer, RobotFailEvent, RobotPickBegin, RobotPickEnd, RobotPlaceFailWithMessage, RobotPlaceWaferFail, RobotPlaceWaferInvalid, RouteAlignBeginEvent, RouteAlignCompletedEvent, StillExistsAfterPlace, SwapBladeHasWafer, SwapBladeNotEmptyAfterSwap, SwapBladeNoWafer, SwapBladeNoWaferAfterSwap, SwapInterlockFailed, SwapTargetNoWafer, UnloadFoupEnd, UnloadFoupFailed, UnloadFoupStart, UserAlarmMessage, UserAlarmReset, WaferAbsentInSource, WaferAbsentOnBlade, WaferAlreadyTeachedTargetPlace, WaferPresentOnBlade, WarnningStateChange, PICK_INTERLOCK_BREAK = EventCodeEnum.PICK_INTERLOCK_BREAK, PICK_WAFER_NG, PICK_ALGINER_NG, PICK_WAFER_DISAPPEAR }

    public class EventItem
    {
        public string Description { get; set; }
        public Dictionary<string, string> DVID { get; set; }
        public string EventEnum { get; set; }
        public EventLevel Level { get; set; }
        public string Source { get; set; }
        public DateTime OccuringTime { get; } = DateTime.Now;
    }

    public enum EventLevel { Information, Warning, Alarm }

    public class EventManager : Singleton<EventManager>
    {
        internal readonly Dictionary<string, Tuple<EventLevel, string>> Definitions = new Dictionary<string, Tuple<EventLevel, string>>();

        public event Action<EventItem> FireEvent;
        public event Action<EventItem> OnAlarmEvent;
        public event Action<EventItem> OnEvent;

        public void Initialize(string eventDefineFile)
        {
            var doc = new XmlDocument();
            doc.Load(eventDefineFile);
            foreach (XmlElement element in doc.DocumentElement.GetElementsByTagName("Event"))
            {
                Enum.TryParse(element.GetAttribute("level"), out EventLevel level);
                Definitions[element.GetAttribute("name")] = Tuple.Create(level, element.GetAttribute("description"));
            }
        }

        /// <summary>Logs and stores the event, then hands it to the subscribers.</summary>
        internal void Post(EventItem item)
        {
            LOG.Write($"{item.Level} {item.Source} {item.EventEnum} {item.Description}");
            Singleton<DatabaseManager>.Instance.Execute(
                "INSERT INTO event_data (event_enum, level, source, description, occur_time) VALUES (@p0, @p1, @p2, @p3, @p4)",
                item.EventEnum, item.Level.ToString(), item.Source ?? "", item.Description ?? "", item.OccuringTime);
            OnEvent?.Invoke(item);
            FireEvent?.Invoke(item);
            if (item.Level == EventLevel.Alarm)
                OnAlarmEvent?.Invoke(item);
        }

        public void Terminate() { }
    }
}
