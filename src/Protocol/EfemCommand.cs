/*
 * Lists every command word of the protocol. Values are implicit and counted from zero (READY is 0,
 * WAFERSIZE is 37), so member order fixes each numeric form.
 */
namespace Efem.Protocol
{
    public enum EfemCommand
    {
        READY,
        INIT,
        ORGSH,
        LOCK,
        UNLOCK,
        DOCK,
        UNDOCK,
        OPEN,
        CLOSE,
        WAFSH,
        MAPDT,
        LOAD,
        UNLOAD,
        GOTO,
        TRANS,
        CHANGE,
        MPNT,
        ALIGN,
        ALIGN2,
        LIFT,
        HOME,
        HOLD,
        RESTR,
        ABORT,
        EMS,
        ERROR,
        CLAMP,
        STATE,
        MODE,

        TRANSREQ,

        SIGOUT,
        SIGSTAT,
        EVENT,

        CSTID,

        USDEFINE,
        THICKNESS,
        SLOTSNUM,
        WAFERSIZE,
    }
}
