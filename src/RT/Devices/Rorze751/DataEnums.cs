/*
 * Robot operation modes and motion statuses, each numbered from zero by declaration order.
 */
namespace EFEM.RT.Devices.Rorze751
{
    //RORZE751机器人专用部分 的ENUM类型定义

    public enum RROpModeEnum
    {
        Initializing,
        Remote,
        Maitanance,
        Recovery
    }

    public enum RROpStatusEnum
    {
        Stop,
        Moving,
        TempStop
    }
}
