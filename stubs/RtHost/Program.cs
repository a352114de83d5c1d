// Stand-in for the WPF shell (App.xaml) on machines without WPF: it creates the RtInstance and runs its
// loader as RtApplication does, less ToolLoader.InitBackend (the WPF backend views can't load here).
// It runs until Enter or the end of input, then terminates the loader. An optional argument gives the host port.
using System;
using System.Reflection;
using Aitex.Core.RT.SCCore;
using EFEM.RT.Systems;
using MECF.Framework.RT.Core.Applications;

namespace RtHost
{
    public static class Program
    {
        /// <summary>Runs the loader; a port given here replaces System.EfemPortNumber for this run.</summary>
        public static IRtLoader Start(int port = 0)
        {
            IRtLoader loader = new RtInstance().Loader;
            Invoke(loader, "InitCommonModules");
            if (port > 0)
                SC.SetItemValue("System.EfemPortNumber", port);
            Invoke(loader, "InitSystemModules");
            return loader;
        }

        private static void Invoke(IRtLoader loader, string step)
        {
            loader.GetType().GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(loader, null);
        }

        public static int Main(string[] args)
        {
            IRtLoader loader = Start(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine("EFEM RT started; press Enter to stop.");
            Console.ReadLine();
            loader.Terminate();
            return 0;
        }
    }
}
