/*
 * Place routine contract shaped like the pick one, except that the module property is Station
 * rather than Source; slot and blade hand are also settable.
 */
using Aitex.Sorter.Common;
using MECF.Framework.Common.Equipment;

namespace EFEM.RT.Routines
{
    public interface IEfemPlaceRoutine : Aitex.Core.RT.Routine.IRoutine
    {
        Aitex.Core.RT.Routine.Result Start(params object[] objs);
        Aitex.Core.RT.Routine.Result Monitor();
        bool Initalize();
        void Abort();

        ModuleName Station { get; set; }
        int Slot { get; set; }
        Hand Blade { get; set; }
    }
}
