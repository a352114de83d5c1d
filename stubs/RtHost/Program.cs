// Stand-in for the WPF shell (App.xaml) on machines without WPF: it creates the RtInstance and runs its
// loader as RtApplication does, less ToolLoader.InitBackend (the WPF backend views can't load here).
// It runs until Enter or the end of input, then terminates the loader.
using System;
using System.Reflection;
using EFEM.RT.Systems;
using MECF.Framework.RT.Core.Applications;

namespace RtHost
{
    public static class Program
    {
        public static IRtLoader Start()
        {
            IRtLoader loader = new RtInstance().Loader;
            foreach (string step in new[] { "InitCommonModules", "InitSystemModules" })
                loader.GetType().GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(loader, null);
            return loader;
        }

        public static int Main()
        {
            IRtLoader loader = Start();
            Console.WriteLine("EFEM RT started; press Enter to stop.");
            Console.ReadLine();
            loader.Terminate();
            return 0;
        }
    }
}
