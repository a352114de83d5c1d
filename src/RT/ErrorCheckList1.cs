/*
 * Flags for error checks VAC to CLAMPOF, one bit each; bit n matches ErrorCodel value n, so VAC is
 * bit 0 and CLAMPOF is bit 13.
 */
using System;

namespace EFEM.RT
{
    [Flags]
    public enum ErrorCheckList1
    {
        VAC = 0x00000001,
        AIR = 0x00000002,
        STALL = 0x00000004,
        TIMEOUT = 0x00000008,
        LIMIT = 0x00000010,
        SENSOR = 0x00000020,
        POSITION = 0x00000040,
        EMS = 0x00000080,
        COMM = 0x00000100,
        COMM2 = 0x00000200,
        VACON = 0x00000400,
        VACOFF = 0x00000800,
        CLAMPON = 0x00001000,
        CLAMPOF = 0x00002000
    }
}
