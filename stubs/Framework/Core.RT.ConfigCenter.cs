// Stand-in for the external equipment framework (Aitex.Core.RT.ConfigCenter): plain.
using Aitex.Core.Util;

namespace Aitex.Core.RT.ConfigCenter
{
    public class ConfigManager : Singleton<ConfigManager>
    {
        public void Initialize() { }
    }
}
