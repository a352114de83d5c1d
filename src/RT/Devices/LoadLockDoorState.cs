/*
 * Three load lock door states: Opened, Closed and Unknown, numbered 0 to 2.
 */
namespace EFEM.RT.Devices
{
    public enum LoadLockDoorState
    {
        Opened,
        Closed,
        Unknown
    }
}
