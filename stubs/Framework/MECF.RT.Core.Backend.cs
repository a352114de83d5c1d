// Stand-in for the external equipment framework (MECF.Framework.RT.Core.Backend): the backend views by name,
// and a plain configuration view.
using System.Collections.Generic;
using System.Windows.Controls;
using Aitex.Core.Util;

namespace MECF.Framework.RT.Core.Backend
{
    public class BackendSCConfigView : UserControl
    {
        public BackendSCConfigView() { }
    }

    public class RtSystemManager : Singleton<RtSystemManager>
    {
        internal readonly Dictionary<string, UserControl> Backends = new Dictionary<string, UserControl>();

        public void AddCustomBackend(string name, UserControl view) { Backends[name] = view; }
    }
}
