// Stand-in for the external equipment framework (Aitex.Core.RT.IOCore): the IO map. Each point is one
// index in its source's buffer (a source is one IO provider, e.g. System.dio000).
using System.Collections.Generic;
using System.Linq;
using MECF.Framework.RT.Core.IoProviders;

namespace Aitex.Core.RT.IOCore
{
    public class IoAccessor
    {
        internal IoAccessor(string name, string source, int index, string addr, string description)
        {
            Name = name;
            Source = source;
            Index = index;
            Addr = addr;
            Description = description;
        }

        public string Addr { get; }
        public string Description { get; }
        public int Index { get; }
        public string Name { get; }
        internal string Source { get; }
    }

    public class DIAccessor : IoAccessor
    {
        internal DIAccessor(string name, string source, int index, string addr, string description) : base(name, source, index, addr, description) { }

        public bool Value => IoBuffer.Instance.GetDi(Source, Index);
    }

    public class DOAccessor : IoAccessor
    {
        internal DOAccessor(string name, string source, int index, string addr, string description) : base(name, source, index, addr, description) { }

        public bool Value
        {
            get { return IoBuffer.Instance.GetDo(Source, Index); }
            set { IoBuffer.Instance.SetDo(Source, Index, value); }
        }

        public bool SetValue(bool value, out string reason)
        {
            reason = string.Empty;
            Value = value;
            return true;
        }
    }

    public class AIAccessor : IoAccessor
    {
        internal AIAccessor(string name, string source, int index, string addr, string description) : base(name, source, index, addr, description) { }

        public short Value => IoBuffer.Instance.GetAi(Source, Index);
    }

    public class AOAccessor : IoAccessor
    {
        internal AOAccessor(string name, string source, int index, string addr, string description) : base(name, source, index, addr, description) { }

        public short Value
        {
            get { return IoBuffer.Instance.GetAo(Source, Index); }
            set { IoBuffer.Instance.SetAo(Source, Index, value); }
        }
    }

    public static class IO
    {
        public static Dictionary<string, DIAccessor> DI { get; } = new Dictionary<string, DIAccessor>();
        public static Dictionary<string, DOAccessor> DO { get; } = new Dictionary<string, DOAccessor>();
        internal static Dictionary<string, AIAccessor> AI { get; } = new Dictionary<string, AIAccessor>();
        internal static Dictionary<string, AOAccessor> AO { get; } = new Dictionary<string, AOAccessor>();

        public static List<AIAccessor> GetAiList(string source) { return List(AI, source); }
        public static List<AOAccessor> GetAoList(string source) { return List(AO, source); }
        public static List<DIAccessor> GetDiList(string source) { return List(DI, source); }
        public static List<DOAccessor> GetDoList(string source) { return List(DO, source); }

        internal static DIAccessor FindDi(string name) { return DI.TryGetValue(name, out DIAccessor io) ? io : null; }
        internal static DOAccessor FindDo(string name) { return DO.TryGetValue(name, out DOAccessor io) ? io : null; }

        private static List<T> List<T>(Dictionary<string, T> points, string source) where T : IoAccessor
        {
            var list = points.Values.Where(x => x.Source == source).OrderBy(x => x.Index).ToList();
            return list.Count == 0 ? null : list;
        }
    }
}
