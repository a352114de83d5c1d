// Stand-in for the external equipment framework (Aitex.Common.Util): where the configuration files are.
using System;
using System.IO;

namespace Aitex.Common.Util
{
    public static class PathManager
    {
        public static string GetCfgDir() { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config") + "\\"; }
    }
}
