/*
 * Pick routine contract: along with Start, Monitor, Initalize and Abort, it holds a settable
 * source module, slot and blade hand.
 */
using Aitex.Sorter.Common;
using MECF.Framework.Common.Equipment;

namespace EFEM.RT.Routines
{
    public interface IEfemPickRoutine : Aitex.Core.RT.Routine.IRoutine
    {
        Aitex.Core.RT.Routine.Result Start(params object[] objs);
        Aitex.Core.RT.Routine.Result Monitor();
        bool Initalize();
        void Abort();

        ModuleName Source { get; set; }
        int Slot { get; set; }
        Hand Blade { get; set; }
    }
}
