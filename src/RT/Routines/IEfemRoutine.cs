/*
 * Base routine contract with Start taking any arguments, Monitor, Initalize and Abort.
 */
using Aitex.Core.RT.Routine;

namespace EFEM.RT.Routines
{
    public interface IEfemRoutine : IRoutine
    {
        Aitex.Core.RT.Routine.Result Start(params object[] objs);
        Aitex.Core.RT.Routine.Result Monitor();
        bool Initalize();
        void Abort();
    }
}
