/*
 * Four protocol message kinds, MOV, GET, SET and ACK, numbered 0 to 3.
 */
namespace Efem.Protocol
{
    public enum EfemCommandType
    {
        MOV,
        GET,
        SET,
        ACK,
    }
}
