// Stand-in for the external equipment framework (Aitex.Core.RT.Log): a log file per day under Logs/.
using System;
using System.IO;
using Aitex.Core.Util;

namespace Aitex.Core.RT.Log
{
    public static class LOG
    {
        private static readonly object _locker = new object();

        public static void Error(string message) { Write("ERROR", message); }

        public static void Info(string message) { Write("INFO", message); }

        public static void Warning(string message) { Write("WARN", message); }

        public static void Write(Exception ex) { Write("ERROR", ex.ToString()); }

        public static void Write(string message, int level) { Write("L" + level, message); }

        public static void Write(string message) { Write("INFO", message); }

        private static void Write(string level, string message)
        {
            try
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                lock (_locker)
                {
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        $"{DateTime.Now:HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
                }
            }
            catch (IOException)
            {
            }
        }
    }

    public class LogManager : Singleton<LogManager>
    {
        public void Initialize() { LOG.Write("log started"); }

        public void Terminate() { LOG.Write("log stopped"); }
    }
}
