/*
 * Policy check that always passes: Check sets the reason to an empty string and returns true
 * whatever device is named.
 */
using Aitex.Core.Common;
using Aitex.Core.Common.DeviceData;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;

namespace EFEM.RT.ABS
{
    public class POSITIONPolicy : CheckImp, IPolicy
    {
        public bool Check(string device, out string reason)
        {
            reason = string.Empty;
            bool value = false;
            return true;
        }
    }
}
