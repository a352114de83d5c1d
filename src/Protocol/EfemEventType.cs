/*
 * Event categories with explicit codes; ALL is 0x1000, not an OR of the rest.
 */
namespace Efem.Protocol
{
    public enum EfemEventType
    {
        ALL = 0x1000,
        MAPDT = 0x01,
        TRANSREQ = 0x02,
        SYSTEM = 0x04,
        PORT = 0x08,
        PRS = 0x10,
        FFU = 0x20,
        CSTID = 0x21,
    }
}
