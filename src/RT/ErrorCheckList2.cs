/*
 * Second flag set of sixteen error checks in bits 0 to 15; bit n matches ErrorCodel value n+14, so
 * RRTWAF (bit 0) is code 14 and L_KEY_UL (bit 15) is code 29.
 */
using System;

namespace EFEM.RT
{
    [Flags]
    public enum ErrorCheckList2
    {
        RRTWAF = 0x00000001,
        CRSWAF = 0x00000002,
        THICKWAF = 0x00000004,
        THINWAF = 0x00000008,
        DBLWAF = 0x00000010,
        BAOWAF = 0x00000020,

        COMMAND = 0x00000040,
        PODNG = 0x00000080,
        PODMISMATCH = 0x00000100,
        VAC_S = 0x00000200,
        CLAMP_S = 0x00000400,

        SAFTY = 0x00000800,
        LOCKNG = 0x00001000,
        UNLOCKNG = 0x00002000,
        L_KEY_LK = 0x00004000,
        L_KEY_UL = 0x00008000
    }
}
