// Stand-in support: the device-state file that plays the hardware's inputs on this machine.
// Config/DeviceState.txt holds "key=value" lines ('#' starts a comment): DI point names with 1 or 0, or
// with the DO point the input follows, for the IO cards, and carrier IDs by reader name. The file is read
// again whenever it changes, so a user can change an input (place a cassette) while the runtime runs.
using System;
using System.Collections.Generic;
using System.IO;
using Aitex.Core.RT.IOCore;

namespace Aitex.Core.RT.Device
{
    public static class DeviceStateFile
    {
        private static readonly object _locker = new object();
        private static Dictionary<string, string> _values = new Dictionary<string, string>();
        private static DateTime _stamp = DateTime.MinValue;

        public static string FileName => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "DeviceState.txt");

        public static string Get(string key)
        {
            lock (_locker)
            {
                Load();
                return _values.TryGetValue(key, out string value) ? value : null;
            }
        }

        public static bool GetBool(string key)
        {
            string value = Get(key);
            // An input wired to an output (DI_x=DO_y) reads what the output was last set to.
            if (value != null && IO.DO.TryGetValue(value, out DOAccessor output))
                return output.Value;
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static void Load()
        {
            DateTime stamp = File.Exists(FileName) ? File.GetLastWriteTimeUtc(FileName) : DateTime.MinValue;
            if (stamp == _stamp)
                return;
            _stamp = stamp;
            var values = new Dictionary<string, string>();
            if (stamp != DateTime.MinValue)
            {
                foreach (string raw in File.ReadAllLines(FileName))
                {
                    string line = raw.Split('#')[0].Trim();
                    int index = line.IndexOf('=');
                    if (index > 0)
                        values[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                }
            }
            _values = values;
        }
    }
}
