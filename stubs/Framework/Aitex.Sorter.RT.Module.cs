// Stand-in for the external equipment framework (Aitex.Sorter.RT.Module): the members the EFEM RT code calls.
namespace Aitex.Sorter.RT.Module
{
    public interface IModuleEntity
    {
    }

    public interface IMoveManager
    {
        bool IsPaused { get; }
    }

    /// <summary>What a move manager reports through OnMoveError: the module and the message.</summary>
    public class MoveErrorArgument
    {
        public MoveErrorArgument(string module, string message)
        {
            Module = module;
            Message = message;
        }

        public string Module { get; }
        public string Message { get; }
    }

    public enum RtState { Cycle, Error, Idle, Init, Initializing, Maintenance, Mapping, Pick, PickExtend, Place, PlaceExtend, SettingSpeed, Transferring }
}
