// Stand-in for the external equipment framework (MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts): the members the EFEM RT code calls.
using System.Collections.Generic;
using System.Linq;
using Aitex.Core.Common;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Log;
using Aitex.Sorter.Common;

namespace MECF.Framework.RT.EquipmentLibrary.HardwareUnits.LoadPorts
{
    public enum EnumLoadPortType { BufferStage }

    public enum Indicator { LOAD }

    /// <summary>
    /// A load port that answers at once: a state query reads its lamps, a lamp is set at once.
    /// </summary>
    public class LoadPort : BaseDevice
    {
        private readonly Dictionary<Indicator, IndicatorState> _indicators = new Dictionary<Indicator, IndicatorState>();

        public bool IsBusy { get; private set; }
        public bool IsIdle => !IsBusy;

        public bool QueryState(out string reason)
        {
            reason = string.Empty;
            LOG.Info($"[{Name}] lamps: " + string.Join(", ", _indicators.Select(pair => $"{pair.Key} {pair.Value}")));
            return true;
        }

        public bool SetIndicator(Indicator light, IndicatorState state, out string reason)
        {
            reason = string.Empty;
            _indicators[light] = state;
            return true;
        }
    }

    /// <summary>
    /// An open stage that holds one wafer size.
    /// </summary>
    public class OpenStageWithWaferSizeLoadPort : BaseDevice
    {
        public WaferSize Size { get; set; }
        public WaferSize WaferSize => Size;
    }
}
