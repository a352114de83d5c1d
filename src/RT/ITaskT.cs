/*
 * Task bound to a protocol command: it exposes the command's type, name and data, its
 * acknowledgement state and an Ack call, alongside Execute and a tri-state Monitor.
 */
using Efem.Protocol;

namespace EFEM.RT
{
    public interface ITaskT
    {
        bool HasInfoMessage { get; }
        bool IsAcked { get; }
        bool IsWaitAck { get; }
        bool Ack(EfemCommandType type, EfemCommand cmd, params string[] args);

        bool Execute(out string result, string cmd, params string[] args);
        bool? Monitor(out string result, params string[] args);

        EfemCommandType CommandType { get; }
        EfemCommand CommandName { get; }
        string CommandData { get; set; }
    }
}
