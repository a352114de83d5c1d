/*
 * Byte-backed IO status with two states, stored as 0 and 1.
 */
namespace EfemRT.Devices
{
    public enum IOStatus : byte
    {
        关闭 = 0,
        打开 = 1
    }
}
