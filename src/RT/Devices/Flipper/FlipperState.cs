/*
 * Flipper device states numbered 0 to 13 by declaration order, so inserting a member renumbers
 * every member after it.
 */
namespace EFEM.RT.Devices.Flipper
{
    public enum FlipperState
    {
        Init,
        Idle,
        Gripping,
        UnGripping,
        Turning,
        Homing,
        Error,
        UnKnown,
        Clampping,
        StartTransfer,
        TransferState,
        EndTransfer,
        TurnOverJog,
        TurnOverJogStop
    }
}
