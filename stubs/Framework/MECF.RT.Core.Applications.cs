// Stand-in for the external equipment framework (MECF.Framework.RT.Core.Applications): the application
// runs the instance's loader.
using Aitex.Core.Util;

namespace MECF.Framework.RT.Core.Applications
{
    public interface IRtLoader
    {
        void Initialize();
        void Terminate();
    }

    public interface IRtInstance
    {
        IRtLoader Loader { get; }
    }

    public class RtApplication : Singleton<RtApplication>
    {
        private IRtInstance _instance;

        public void Initialize(IRtInstance instance)
        {
            _instance = instance;
            _instance.Loader.Initialize();
        }

        public void Terminate()
        {
            _instance?.Loader.Terminate();
            _instance = null;
        }
    }
}
