/*
 * Looks up robot X/Y/Z position offsets for a target module from system configuration. Each public
 * GetOffset first resolves a configuration key for the module, then rebuilds its offset table from
 * the configured offset items, and then looks up the triple in that table. Load-port offsets are
 * chosen by the cassette type configured for that port, while load-lock offsets are keyed directly
 * by module and motion. Because the tables are cleared and refilled on every call, configuration
 * edits take effect on the next lookup without a separate reload step.
 */
using System;
using System.Collections.Generic;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using MECF.Framework.Common.Equipment;

namespace EFEM.RT.Modules
{
    /// <summary>
    /// Shared single instance, so both offset tables are shared state that every GetOffset call
    /// overwrites.
    /// </summary>
    public class RobotOffsetConfig : Singleton<RobotOffsetConfig>
    {
        /// <summary>
        /// Enum member names are concatenated verbatim into load-lock config keys, so renaming a
        /// member changes which key is read.
        /// </summary>
        public enum MotionName
        {
            GET,
            PUT,
            EXCHANGE,
        }
        /// <summary>
        /// Each item is expected to hold "x,y,z" as three integers; the item name itself becomes
        /// the lookup key in the load-lock table.
        /// </summary>
        private string[] scOffsetsLoadLock = new string[] {
                                                            "Robot.OffsetForLL.LLAGET",
                                                            "Robot.OffsetForLL.LLAPUT",
                                                            "Robot.OffsetForLL.LLAEXCHANGE",
                                                            "Robot.OffsetForLL.LLBGET",
                                                            "Robot.OffsetForLL.LLBPUT",
                                                            "Robot.OffsetForLL.LLBEXCHANGE",
                                                            "Robot.OffsetForLL.LL1GET",
                                                            "Robot.OffsetForLL.LL1PUT",
                                                            "Robot.OffsetForLL.LL1EXCHANGE",
                                                            "Robot.OffsetForLL.LL2GET",
                                                            "Robot.OffsetForLL.LL2PUT",
                                                            "Robot.OffsetForLL.LL2EXCHANGE",
                                                            "Robot.OffsetForLL.LL3GET",
                                                            "Robot.OffsetForLL.LL3PUT",
                                                            "Robot.OffsetForLL.LL3EXCHANGE",
                                                            "Robot.OffsetForLL.LL4GET",
                                                            "Robot.OffsetForLL.LL4PUT",
                                                            "Robot.OffsetForLL.LL4EXCHANGE",
                                                            "Robot.OffsetForLL.LL5GET",
                                                            "Robot.OffsetForLL.LL5PUT",
                                                            "Robot.OffsetForLL.LL5EXCHANGE",
                                                            "Robot.OffsetForLL.LL6GET",
                                                            "Robot.OffsetForLL.LL6PUT",
                                                            "Robot.OffsetForLL.LL6EXCHANGE",
                                                            "Robot.OffsetForLL.LL7GET",
                                                            "Robot.OffsetForLL.LL7PUT",
                                                            "Robot.OffsetForLL.LL7EXCHANGE",
                                                            "Robot.OffsetForLL.LL8GET",
                                                            "Robot.OffsetForLL.LL8PUT",
                                                            "Robot.OffsetForLL.LL8EXCHANGE",
                                                       };
        /// <summary>
        /// Each item is expected to hold "name,x,y,z"; the first field is a cassette type name used
        /// as the lookup key, not the item name.
        /// </summary>
        private string[] scOffsets = new string[] {
                                                            "Robot.OffsetForLP.Type1",
                                                            "Robot.OffsetForLP.Type2",
                                                            "Robot.OffsetForLP.Type3",
                                                            "Robot.OffsetForLP.Type4",
                                                            "Robot.OffsetForLP.Type5",
                                                            "Robot.OffsetForLP.Type6",
                                                            "Robot.OffsetForLP.Type7",
                                                            "Robot.OffsetForLP.Type8",
                                                            "Robot.OffsetForLP.Type9",
                                                            "Robot.OffsetForLP.Type10",
                                                            "Robot.OffsetForLP.Type11",
                                                            "Robot.OffsetForLP.Type12",
                                                            "Robot.OffsetForLP.Type13",
                                                            "Robot.OffsetForLP.Type14",
                                                            "Robot.OffsetForLP.Type15",
                                                            "Robot.OffsetForLP.Type16",
                                                            "Robot.OffsetForLP.Type17",
                                                            "Robot.OffsetForLP.Type18",
                                                            "Robot.OffsetForLP.Type19",
                                                            "Robot.OffsetForLP.Type20"
                                                       };
        /// <summary>
        /// Keyed by full config item name, e.g. "Robot.OffsetForLL.LLAGET".
        /// </summary>
        private Dictionary<string, Tuple<int, int, int>> _offsetsForLoadLock = new Dictionary<string, Tuple<int, int, int>>();
        /// <summary>
        /// Keyed by cassette type name taken from the first field of each load-port offset item.
        /// </summary>
        private Dictionary<string, Tuple<int, int, int>> _offsetsForLoadPort = new Dictionary<string, Tuple<int, int, int>>();

        /// <summary>
        /// Load-port lookup; outputs are zeroed first so every failure path returns zeros alongside
        /// a reason.
        /// </summary>
        public bool GetOffset(ModuleName chamber, ref int x, ref int y, ref int z, out string reason)
        {
            x = 0;
            y = 0;
            z = 0;
            reason = "";

            // Any module that is not a load port gets a zero offset and success rather than an
            // error.
            if (!ModuleHelper.IsLoadPort(chamber))
                return true;

            // For example LP1 gives "LoadPort.LoadPort1CassetteType".
            string cassetteType = "LoadPort." + chamber.ToString().Replace("LP", "LoadPort") + "CassetteType";
            if (!SC.ContainsItem(cassetteType))
            {
                reason = string.Format("Not found {0} foup type system config item", chamber);
                return false;
            }

            string foupType = SC.GetStringValue(cassetteType);
            if (string.IsNullOrEmpty(foupType.Trim()))
            {
                reason = string.Format("{0} foup type system config can not be empty", chamber);
                return false;
            }

            // Table is rebuilt here so the lookup reflects current configuration values.
            UpdateOffsetConfigForLoadPort();         
            // The configured type must exactly match the first field of some valid offset item; no
            // trimming is applied to either side.
            if (!_offsetsForLoadPort.ContainsKey(foupType))
            {
                reason = string.Format("did not find {0} {1} type robot offset config", chamber, foupType);
                return false;
            }

            // With an item "T1, 10, -5, 0" and type "T1", this yields x=10, y=-5, z=0.
            x = _offsetsForLoadPort[foupType].Item1;
            y = _offsetsForLoadPort[foupType].Item2;
            z = _offsetsForLoadPort[foupType].Item3;
            return true;
        }

        /// <summary>
        /// Load-lock lookup keyed by module and motion, e.g. LLA with PUT reads
        /// "Robot.OffsetForLL.LLAPUT".
        /// </summary>
        public bool GetOffset(ModuleName chamber, MotionName ePutOrGet, ref int x, ref int y, ref int z, out string reason)
        {
            x = 0;
            y = 0;
            z = 0;
            reason = "";

            string cassetteType = "Robot.OffsetForLL." + chamber.ToString() + ePutOrGet.ToString();
            if (!SC.ContainsItem(cassetteType))
            {
                reason = string.Format("Not found {0} foup type system config item", chamber);
                return false;
            }

            string foupType = SC.GetStringValue(cassetteType);
            // This only rejects an empty item; its actual "x,y,z" content is parsed and validated
            // during the rebuild below.
            if (string.IsNullOrEmpty(foupType.Trim()))
            {
                reason = string.Format("{0} foup type system config can not be empty", chamber);
                return false;
            }

            // A key not listed in scOffsetsLoadLock never enters the table, so such modules fail
            // here even if the config item exists.
            UpdateOffsetConfigForLoadLock();
            // Lookup uses the config key itself, not the item's value, unlike the load-port path.
            if (!_offsetsForLoadLock.ContainsKey(cassetteType))
            {
                reason = string.Format("did not find {0} {1} type robot offset config", chamber, foupType);
                return false;
            }

            x = _offsetsForLoadLock[cassetteType].Item1;
            y = _offsetsForLoadLock[cassetteType].Item2;
            z = _offsetsForLoadLock[cassetteType].Item3;
            return true;
        }

        /// <summary>
        /// Items that are missing, malformed or out of range are silently skipped or warned about,
        /// so the table may end up with fewer entries than scOffsets lists.
        /// </summary>
        private void UpdateOffsetConfigForLoadPort()
        {
            _offsetsForLoadPort.Clear();
            foreach (var item in scOffsets)
            {
                // A missing item yields null and is skipped; any field count other than four is
                // also skipped.
                string[] value = SC.ContainsItem(item) ? SC.GetStringValue(item).Split(',') : null;
                if (value == null || value.Length != 4)
                {
                    continue;
                }

                // An empty type name is rejected, but whitespace around it is kept and becomes
                // part of the key.
                if (string.IsNullOrEmpty(value[0]))
                    continue;

                int x = 0;
                int y = 0;
                int z = 0;
                // Coordinates are trimmed before parsing, so "T1, 10, -5, 0" parses cleanly; any
                // non-integer field discards the whole item.
                if (!int.TryParse(value[1].Trim(), out x))
                    continue;

                if (!int.TryParse(value[2].Trim(), out y))
                    continue;

                if (!int.TryParse(value[3].Trim(), out z))
                    continue;

                // Bounds are inclusive and read from configuration on each item; with XMin=-100
                // and XMax=100, x=100 is accepted and x=101 is rejected.
                if ((x < SC.GetValue<int>("Robot.Offset.OffsetXMin")) || (x > SC.GetValue<int>("Robot.Offset.OffsetXMax")) ||
                    (y < SC.GetValue<int>("Robot.Offset.OffsetYMin")) || (y > SC.GetValue<int>("Robot.Offset.OffsetYMax")) ||
                    (z < SC.GetValue<int>("Robot.Offset.OffsetZMin")) || (z > SC.GetValue<int>("Robot.Offset.OffsetZMax")))
                {
                    // Out-of-range items are logged and left out, so the later lookup fails with a
                    // "did not find" reason.
                    EV.PostWarningLog("System", "Robot offset config " + item + " value out of range");
                }
                else
                    _offsetsForLoadPort[value[0]] = Tuple.Create(x, y, z);
            }
        }
        /// <summary>
        /// Same validation flow as the load-port rebuild, but values have three fields and the key
        /// is the item name.
        /// </summary>
        private void UpdateOffsetConfigForLoadLock()
        {
            _offsetsForLoadLock.Clear();
            foreach (var item in scOffsetsLoadLock)
            {
                string[] value = SC.ContainsItem(item) ? SC.GetStringValue(item).Split(',') : null;
                // Exactly three comma-separated fields are required; a value such as "1,2" or
                // "1,2,3,4" is ignored.
                if (value == null || value.Length != 3)
                {
                    continue;
                }

                int x = 0;
                int y = 0;
                int z = 0;
                if (!int.TryParse(value[0].Trim(), out x))
                    continue;

                if (!int.TryParse(value[1].Trim(), out y))
                    continue;

                if (!int.TryParse(value[2].Trim(), out z))
                    continue;

                // Uses the same inclusive X/Y/Z limits as load ports, so one pair of limit
                // settings governs both tables.
                if ((x < SC.GetValue<int>("Robot.Offset.OffsetXMin")) || (x > SC.GetValue<int>("Robot.Offset.OffsetXMax")) ||
                    (y < SC.GetValue<int>("Robot.Offset.OffsetYMin")) || (y > SC.GetValue<int>("Robot.Offset.OffsetYMax")) ||
                    (z < SC.GetValue<int>("Robot.Offset.OffsetZMin")) || (z > SC.GetValue<int>("Robot.Offset.OffsetZMax")))
                {
                    EV.PostWarningLog("System", "Robot offset config " + item + " value out of range");
                }
                else
                {
                    // Stored under the item name, matching the key built in the motion-based
                    // GetOffset.
                    _offsetsForLoadLock[item] = Tuple.Create(x, y, z);
                }
            }
        }

    }
}
