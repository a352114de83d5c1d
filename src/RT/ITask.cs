/*
 * Task with an Execute call and a tri-state Monitor, each returning a result string.
 */
namespace EFEM.RT
{
    public interface ITask
    {
        bool HasInfoMessage { get; set; }

        bool Execute(out string result, params string[] args);
        bool? Monitor(out string result, params string[] args);
    }
}
