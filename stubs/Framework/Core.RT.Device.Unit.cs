// Stand-in for the external equipment framework (Aitex.Core.RT.Device.Unit): sensors, triggers and the
// signal tower on the IO map, declared in DeviceModel.xml.
using System;
using System.Collections.Generic;
using System.Xml;
using Aitex.Core.RT.IOCore;

namespace Aitex.Core.RT.Device.Unit
{
    /// <summary>One DI point (attribute di); OnSignalChanged fires when the device loop sees it change.</summary>
    public class IoSensor : BaseDevice
    {
        private readonly DIAccessor _di;
        private bool? _last;

        public IoSensor(string module, XmlElement node, string ioModule)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("id"))
        {
            _di = ParseDiNode("di", node, ioModule);
        }

        public event Action<IoSensor, bool> OnSignalChanged;

        public bool Value => _di != null && _di.Value;

        public override void Monitor()
        {
            bool value = Value;
            bool changed = _last.HasValue && _last.Value != value;
            _last = value;
            if (changed)
                OnSignalChanged?.Invoke(this, value);
        }
    }

    /// <summary>One DO point (attribute do).</summary>
    public class IoTrigger : BaseDevice
    {
        private readonly DOAccessor _do;

        public IoTrigger(string module, XmlElement node, string ioModule)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("id"))
        {
            _do = ParseDoNode("do", node, ioModule);
        }

        public bool Value => _do != null && _do.Value;

        public bool SetTrigger(bool value, out string reason)
        {
            if (_do == null)
            {
                reason = $"{Name} has no output";
                return false;
            }
            return _do.SetValue(value, out reason);
        }
    }

    /// <summary>
    /// Lights and buzzers on DO points (doRed, doYellow, doGreen, doBlue, doWhite, doBuzzer1, doBuzzer2).
    /// Each light's set point drives its output; a blinking light toggles at its interval.
    /// </summary>
    public class IoSignalTower : BaseDevice
    {
        private readonly Dictionary<LightType, SignalLight> _lights = new Dictionary<LightType, SignalLight>();

        public IoSignalTower(string module, XmlElement node, string ioModule)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("id"))
        {
            Red = new SignalLight(ParseDoNode("doRed", node, ioModule));
            Yellow = new SignalLight(ParseDoNode("doYellow", node, ioModule));
            Green = new SignalLight(ParseDoNode("doGreen", node, ioModule));
            Blue = new SignalLight(ParseDoNode("doBlue", node, ioModule));
            White = new SignalLight(ParseDoNode("doWhite", node, ioModule));
            Buzzer1 = new SignalLight(ParseDoNode("doBuzzer1", node, ioModule));
            Buzzer2 = new SignalLight(ParseDoNode("doBuzzer2", node, ioModule));
            _lights[LightType.LightRed] = Red;
            _lights[LightType.LightYellow] = Yellow;
            _lights[LightType.LightGreen] = Green;
            _lights[LightType.LightBlue] = Blue;
            _lights[LightType.LightBuzzer1] = Buzzer1;
            Aitex.Core.RT.OperationCenter.OP.Subscribe($"{Module}.{Name}.Reset", (op, args) => { Reset(); return true; });
        }

        public SignalLight Red { get; }
        public SignalLight Yellow { get; }
        public SignalLight Green { get; }
        public SignalLight Blue { get; }
        public SignalLight White { get; }
        public SignalLight Buzzer1 { get; }
        public SignalLight Buzzer2 { get; }

        public bool HostControl { get; set; }

        /// <summary>Applies the set points of a pattern file: &lt;Light type="LightRed" state="LightOn" interval="500"/&gt;.</summary>
        public void CustomSignalTower(string configFile)
        {
            var doc = new XmlDocument();
            doc.Load(configFile);
            foreach (XmlElement light in doc.DocumentElement.GetElementsByTagName("Light"))
            {
                int.TryParse(light.GetAttribute("interval"), out int interval);
                SetLight((LightType)Enum.Parse(typeof(LightType), light.GetAttribute("type")),
                    (LightState)Enum.Parse(typeof(LightState), light.GetAttribute("state")), interval);
            }
        }

        public bool SetLight(LightType light, LightState state, int blinkInterval)
        {
            SignalLight target = _lights[light];
            target.Interval = blinkInterval > 0 ? blinkInterval : 500;
            target.StateSetPoint = state == LightState.LightOn ? TowerLightStatus.On : state == LightState.LightBlink ? TowerLightStatus.Blink : TowerLightStatus.Off;
            return true;
        }

        public override void Monitor()
        {
            foreach (SignalLight light in new[] { Red, Yellow, Green, Blue, White, Buzzer1, Buzzer2 })
                light.Update();
        }

        /// <summary>Silences the buzzers.</summary>
        public override void Reset()
        {
            Buzzer1.StateSetPoint = TowerLightStatus.Off;
            Buzzer2.StateSetPoint = TowerLightStatus.Off;
        }
    }

    public enum LightState { LightBlink, LightOff, LightOn }

    public enum LightType { LightBlue, LightBuzzer1, LightGreen, LightRed, LightYellow }

    public class SignalLight
    {
        private readonly DOAccessor _do;
        private readonly System.Diagnostics.Stopwatch _blink = System.Diagnostics.Stopwatch.StartNew();

        internal SignalLight(DOAccessor output) { _do = output; }

        internal int Interval { get; set; } = 500;

        public TowerLightStatus StateSetPoint { get; set; } = TowerLightStatus.Off;

        internal void Update()
        {
            if (_do == null)
                return;
            bool on = StateSetPoint == TowerLightStatus.On
                || (StateSetPoint == TowerLightStatus.Blink && (_blink.ElapsedMilliseconds / Interval) % 2 == 0);
            if (_do.Value != on)
                _do.Value = on;
        }
    }

    public enum TowerLightStatus { Off, On, Blink }
}
