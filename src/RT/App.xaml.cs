/*
 * Hooks the WPF application lifecycle into the shared RtApplication singleton: startup initializes
 * it with a new RtInstance after base startup runs, and exit terminates it before base exit
 * handling.
 */
using Aitex.Core.Util;
using MECF.Framework.Common.EquipmentBasic;
using MECF.Framework.RT.Core.Applications;
using System.Windows;
using System.Windows.Automation.Peers;

namespace EFEM.RT
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            //实例化模块
            Singleton<RtApplication>.Instance.Initialize(new EFEM.RT.Systems.RtInstance());
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Singleton<RtApplication>.Instance.Terminate();
            base.OnExit(e);
        }
    }
}
