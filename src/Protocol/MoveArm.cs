/*
 * Protocol arm selector with two members, ARM1 (0) and ARM2 (1).
 */
namespace Efem.Protocol
{
    public enum MoveArm
    {
        ARM1,
        ARM2,
    }
}
