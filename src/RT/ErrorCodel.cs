/*
 * Numbers all error checks in one sequence: values 0 to 13 match the bits of ErrorCheckList1, 14
 * to 29 the bits of ErrorCheckList2, and 30 to 41 the low twelve bits of ErrorCheckList3.
 */
namespace EFEM.RT
{
    public enum ErrorCodel
    {
        VAC = 0, //0
        AIR, // 1
        STALL, // 2
        TIMEOUT, // 3
        LIMIT, // 4
        SENSOR, // 5
        POSITION, // 6
        EMS,// 7
        COMM, //8
        COMM2, // 9
        VACON, // 10
        VACOFF, //11
        CLAMPON, //12
        CLAMPOF,//13

        RRTWAF, //14
        CRSWAF, //15
        THICKWAF, //16
        THINWAF,//17
        DBLWAF,//18
        BAOWAF,//19

        COMMAND, //20
        PODNG,//21
        PODMISMATCH,//22
        VAC_S,//23
        CLAMP_S,//24

        SAFTY,//25
        LOCKNG,//26
        UNLOCKNG, //27
        L_KEY_LK,//28
        L_KEY_UL,//29

        MAP_S,//30
        MAP_S1,//31
        MAP_S2, //32
        WAFLOST,//33

        ALIGNNG,//34
        DRIVER,//35
        DRPOWERDOWN,//36
        HARDWARE,// 37

        INTERNAL,//38
        E84_TIMEOUTx,//39
        E84_CS_VALID,//40
        READFAIL,//41

        /// <summary>
        /// UNDEFINITION (42) is the only code with no matching flag in any of the ErrorCheckList
        /// sets.
        /// </summary>
        UNDEFINITION,//42
    }
}
