/*
 * Protocol position selector with two members, UP (0) and DOWN (1).
 */
namespace Efem.Protocol
{
    public enum MovePosition
    {
        UP,
        DOWN,
    }
}
