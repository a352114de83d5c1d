/*
 * Maps each supported pair of command type and command to a factory lambda in one static table
 * shared by every TaskFactory, and builds a new task from it per request. UnSupport and Create
 * look up the same pair, so a caller asks UnSupport first and calls Create only for a supported
 * pair; the table is filled once when the type initializes and is not changed afterwards.
 */
using System;
using System.Collections.Generic;
using Efem.Protocol;
using EFEM.RT.Tasks;

namespace EFEM.RT
{
    /// <summary>
    /// Builds the task that serves a host command. A (type, command) pair without a task is
    /// unsupported, and the entity answers it with NAK.
    /// </summary>
    public class TaskFactory
    {
        /// <summary>
        /// The key is the pair, not the command alone, so one command can map to different tasks by
        /// type: GET ERROR builds QueryErrorTask, SET ERROR builds ClearErrorTask. Tuple keys
        /// compare by their items, so a Tuple built later by Key finds the entry. A duplicate pair
        /// in this initializer would throw when the type initializes, making every use of
        /// TaskFactory fail. Storing a lambda rather than a task gives each request its own task
        /// object.
        /// </summary>
        private static readonly Dictionary<Tuple<EfemCommandType, EfemCommand>, Func<EfemCommandType, EfemCommand, ITaskT>> _tasks =
            new Dictionary<Tuple<EfemCommandType, EfemCommand>, Func<EfemCommandType, EfemCommand, ITaskT>>
            {
                { Key(EfemCommandType.MOV, EfemCommand.INIT), (t, c) => new TaskT<InitTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.ORGSH), (t, c) => new TaskT<OrgshTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.LOCK), (t, c) => new TaskT<LockTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.UNLOCK), (t, c) => new TaskT<UnlockTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.DOCK), (t, c) => new TaskT<DockTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.UNDOCK), (t, c) => new TaskT<UnDockTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.OPEN), (t, c) => new TaskT<OpenTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.CLOSE), (t, c) => new TaskT<CloseDoorTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.WAFSH), (t, c) => new TaskT<WafshTask>(t, c) },
                { Key(EfemCommandType.GET, EfemCommand.MAPDT), (t, c) => new TaskT<QueryWaferMappingTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.LOAD), (t, c) => new TaskT<PickTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.UNLOAD), (t, c) => new TaskT<PlaceTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.GOTO), (t, c) => new TaskT<GotoTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.TRANS), (t, c) => new TaskT<TransferTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.CHANGE), (t, c) => new TaskT<ExchangeTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.MPNT), (t, c) => new TaskT<MpntTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.ALIGN), (t, c) => new TaskT<AlignTaskEx>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.ALIGN2), (t, c) => new TaskT<AlignTaskEx2>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.LIFT), (t, c) => new TaskT<LiftTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.HOME), (t, c) => new TaskT<HomeTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.HOLD), (t, c) => new TaskT<HoldTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.RESTR), (t, c) => new TaskT<RestrTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.ABORT), (t, c) => new TaskT<AbortTask>(t, c) },
                { Key(EfemCommandType.MOV, EfemCommand.EMS), (t, c) => new TaskT<EmsTask>(t, c) },
                { Key(EfemCommandType.GET, EfemCommand.ERROR), (t, c) => new TaskT<QueryErrorTask>(t, c) },
                { Key(EfemCommandType.SET, EfemCommand.ERROR), (t, c) => new TaskT<ClearErrorTask>(t, c) },
                { Key(EfemCommandType.GET, EfemCommand.CLAMP), (t, c) => new TaskT<GetClampTask>(t, c) },
                { Key(EfemCommandType.SET, EfemCommand.CLAMP), (t, c) => new TaskT<SetClampTask>(t, c) },
                { Key(EfemCommandType.GET, EfemCommand.STATE), (t, c) => new TaskT<QueryStateTask>(t, c) },
                { Key(EfemCommandType.GET, EfemCommand.MODE), (t, c) => new TaskT<QueryModeTask>(t, c) },
                { Key(EfemCommandType.SET, EfemCommand.MODE), (t, c) => new TaskT<SetModeTask>(t, c) },
                { Key(EfemCommandType.GET, EfemCommand.TRANSREQ), (t, c) => new TaskT<QueryTransferTask>(t, c) },
                { Key(EfemCommandType.SET, EfemCommand.TRANSREQ), (t, c) => new TaskT<SetTransferTask>(t, c) },
                { Key(EfemCommandType.SET, EfemCommand.SIGOUT), (t, c) => new TaskT<SigoutTask>(t, c) },
                { Key(EfemCommandType.GET, EfemCommand.SIGSTAT), (t, c) => new TaskT<SigStatTask>(t, c) },
                { Key(EfemCommandType.GET, EfemCommand.EVENT), (t, c) => new TaskT<QueryEventTask>(t, c) },
                { Key(EfemCommandType.SET, EfemCommand.EVENT), (t, c) => new TaskT<SetEventTask>(t, c) },
                { Key(EfemCommandType.GET, EfemCommand.CSTID), (t, c) => new TaskT<CstidTask>(t, c) },
                { Key(EfemCommandType.SET, EfemCommand.CSTID), (t, c) => new TaskT<SetCstidTask>(t, c) },
                { Key(EfemCommandType.SET, EfemCommand.USDEFINE), (t, c) => new TaskT<UserDefineTask>(t, c) },
                { Key(EfemCommandType.GET, EfemCommand.THICKNESS), (t, c) => new TaskT<GetThicknessTask>(t, c) },
                { Key(EfemCommandType.SET, EfemCommand.THICKNESS), (t, c) => new TaskT<ThicknessTask>(t, c) },
            };

        /// <summary>
        /// Both the table and the lookups build their keys here, so they always share one Tuple
        /// type and compare equal whenever type and command match.
        /// </summary>
        private static Tuple<EfemCommandType, EfemCommand> Key(EfemCommandType type, EfemCommand cmd)
        {
            return Tuple.Create(type, cmd);
        }

        public bool UnSupport(EfemCommandType type, EfemCommand cmd)
        {
            // True means no entry: a pair not in the table, such as GET with INIT or SET with
            // ALIGN, is unsupported.
            return !_tasks.ContainsKey(Key(type, cmd));
        }

        public ITaskT Create(EfemCommandType type, EfemCommand cmd)
        {
            // The indexer throws KeyNotFoundException for an unsupported pair, hence the UnSupport
            // check first. The lambda gets the type and command back, so Create(SET, MODE), for
            // example, returns a new TaskT<SetModeTask> constructed with SET and MODE.
            return _tasks[Key(type, cmd)](type, cmd);
        }
    }
}
