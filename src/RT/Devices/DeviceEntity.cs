/*
 * Binds the generic device entity base to this program's DeviceManager type.
 */
using Aitex.Core.RT.Device;

namespace EFEM.RT.Devices
{
    internal class DeviceEntity:DeviceEntityT<DeviceManager>
    {

    }
}
