// Stand-in for the external equipment framework (MECF.Framework.Common.SCCore): plain; carrier types are not configured here.
using Aitex.Core.Util;

namespace MECF.Framework.Common.SCCore
{
    public class CarrierConfigurationManager : Singleton<CarrierConfigurationManager>
    {
        public void Initialize(int carrierCount) { }
    }
}
