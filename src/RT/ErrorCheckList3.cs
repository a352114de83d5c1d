/*
 * Third error flag set: bits 0 to 11, MAP_S to READFAIL, match ErrorCodel values 30 to 41, while
 * bits 12 to 15 repeat names that ErrorCheckList2 holds at bits 7 to 10.
 */
using System;

namespace EFEM.RT
{
    [Flags]
    public enum ErrorCheckList3
    {
        MAP_S = 0x00000001,
        MAP_S1 = 0x00000002,
        MAP_S2 = 0x00000004,

        WAFLOST = 0x00000008,

        ALIGNNG = 0x00000010,
        DRIVER = 0x00000020,
        DRPOWERDOWN = 0x00000040,
        HARDWARE = 0x00000080,

        INTERNAL = 0x00000100,
        E84_TIMEOUTx = 0x00000200,
        E84_CS_VALID = 0x00000400,
        READFAIL = 0x00000800,
        PODNG = 0x00001000,

        PODMISMATCH = 0x00002000,
        VAC_S = 0x00004000,
        CLAMP_S = 0x00008000
    }
}
