/*
 * Builds a server module from status flags (IData) and Reset, Init and Home operations
 * (IFunction), each with an out reason string; IServerModule joins the two and adds a settable
 * Name.
 */
using System;

namespace EFEM.RT.Tasks
{
    public interface IData
    {
        bool Error { get; }
        bool IsLinkOk { get; }
        bool Busy { get; }

        bool Disabled { get; set; }

        bool Initialized { get; set; }

        bool OriginSearched { get; set; }
        bool InUsed { get; set; }
    }

    public interface IFunction
    {
        bool Reset(out string reason);

        bool Init(out string reason);

        bool Home(out string reason);
    }

    public interface IServerModule : IData, IFunction
    {
        String Name { get; set; }
    }
}
