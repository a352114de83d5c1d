/*
 * Four protocol state items, VER, TRACK, PRS and FFU, numbered 0 to 3.
 */
namespace Efem.Protocol
{
    public enum StateItem
    {
        VER,
        TRACK,
        PRS,
        FFU,
    }
}
