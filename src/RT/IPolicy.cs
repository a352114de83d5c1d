/*
 * Checks a device name and returns a bool with a reason string.
 */
namespace EFEM.RT
{
    public interface IPolicy
    {
        bool Check(string device, out string reason);
    }
}
