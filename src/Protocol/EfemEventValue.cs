/*
 * Event switch values with ON as 0 and OFF as 1.
 */
namespace Efem.Protocol
{
    public enum EfemEventValue
    {
        ON = 0,//"ON";
        OFF = 1,// "OFF";
    }
}
