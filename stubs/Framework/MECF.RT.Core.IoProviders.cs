// Stand-in for the external equipment framework (MECF.Framework.RT.Core.IoProviders): builds the IO map
// from the definition files, creates the IO providers named in IoProviderConfig.xml and runs each one's
// timer, through which the provider copies its inputs into the buffer and writes the outputs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using Aitex.Core.RT.IOCore;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;

namespace MECF.Framework.RT.Core.IoProviders
{
    public class IoBlockItem
    {
        public int Offset { get; set; }
        public int Size { get; set; }
        public IoType Type { get; set; }
    }

    /// <summary>The value buffers of every source: DI and AI as the providers read them, DO and AO as the code sets them.</summary>
    public class IoBuffer
    {
        internal static readonly IoBuffer Instance = new IoBuffer();

        private readonly Dictionary<string, bool[]> _di = new Dictionary<string, bool[]>();
        private readonly Dictionary<string, bool[]> _do = new Dictionary<string, bool[]>();
        private readonly Dictionary<string, short[]> _ai = new Dictionary<string, short[]>();
        private readonly Dictionary<string, short[]> _ao = new Dictionary<string, short[]>();

        internal void Allocate(string source, int di, int dout, int ai, int ao)
        {
            lock (this)
            {
                _di[source] = new bool[di];
                _do[source] = new bool[dout];
                _ai[source] = new short[ai];
                _ao[source] = new short[ao];
            }
        }

        public Dictionary<int, bool[]> GetDoBuffer(string source)
        {
            lock (this)
                return _do.TryGetValue(source, out bool[] values) ? new Dictionary<int, bool[]> { { 0, (bool[])values.Clone() } } : null;
        }

        public void SetDiBuffer(string source, int offset, bool[] buffer)
        {
            lock (this)
            {
                if (_di.TryGetValue(source, out bool[] values))
                    Array.Copy(buffer, 0, values, offset, Math.Min(buffer.Length, values.Length - offset));
            }
        }

        internal bool GetDi(string source, int index) { lock (this) return Get(_di, source, index); }
        internal bool GetDo(string source, int index) { lock (this) return Get(_do, source, index); }
        internal short GetAi(string source, int index) { lock (this) return Get(_ai, source, index); }
        internal short GetAo(string source, int index) { lock (this) return Get(_ao, source, index); }
        internal void SetDo(string source, int index, bool value) { lock (this) _do[source][index] = value; }
        internal void SetAo(string source, int index, short value) { lock (this) _ao[source][index] = value; }

        private static T Get<T>(Dictionary<string, T[]> buffers, string source, int index)
        {
            return buffers.TryGetValue(source, out T[] values) && index < values.Length ? values[index] : default(T);
        }
    }

    public class IoProvider
    {
        protected List<IoBlockItem> _blockSections;
        protected IoBuffer _buffer;
        protected string _source;
        private Timer _timer;

        protected IoProvider() { }

        internal void Start(string source, List<IoBlockItem> blocks, XmlElement parameter)
        {
            _source = source;
            _blockSections = blocks;
            _buffer = IoBuffer.Instance;
            SetParameter(parameter);
            Open();
            _timer = new Timer(_ =>
            {
                lock (this)
                    OnTimer();
            }, null, 0, 50);
        }

        internal void Stop()
        {
            _timer?.Dispose();
            lock (this)
                Close();
        }

        protected virtual void Close() { }
        protected virtual bool OnTimer() { return true; }
        protected virtual void Open() { }
        protected virtual short[] ReadAi(int offset, int size) { return null; }
        protected virtual bool[] ReadDi(int offset, int size) { return null; }
        protected virtual void SetParameter(XmlElement nodeParameter) { }
        protected virtual void WriteAo(int offset, short[] buffer) { }
        protected virtual void WriteDo(int offset, bool[] buffer) { }
    }

    public class IoProviderManager : Singleton<IoProviderManager>
    {
        /// <summary>The source of each card, by the device description and the device id its parameters give.</summary>
        internal static readonly Dictionary<string, string> DeviceSources = new Dictionary<string, string>();

        private readonly List<IoProvider> _providers = new List<IoProvider>();

        public void Initialize(string topConfig, Dictionary<string, Dictionary<int, string>> cardDeviceMap)
        {
            foreach (var source in cardDeviceMap)
            {
                foreach (string file in source.Value.Values)
                    LoadDefinition(source.Key, file);
                IoBuffer.Instance.Allocate(source.Key, Size(IO.DI.Values, source.Key), Size(IO.DO.Values, source.Key),
                    Size(IO.AI.Values, source.Key), Size(IO.AO.Values, source.Key));
            }

            var doc = new XmlDocument();
            doc.Load(topConfig);
            foreach (XmlElement node in doc.DocumentElement.GetElementsByTagName("IoProvider"))
            {
                string source = node.GetAttribute("module") + "." + node.GetAttribute("name");
                if (!cardDeviceMap.ContainsKey(source))
                    continue;
                var parameter = (XmlElement)node.GetElementsByTagName("Parameter")[0];
                DeviceSources[parameter.GetAttribute("description")] = source;
                DeviceSources["#" + parameter.GetAttribute("device_id")] = source;
                var blocks = node.GetElementsByTagName("Block").OfType<XmlElement>().Select(x => new IoBlockItem
                {
                    Type = (IoType)Enum.Parse(typeof(IoType), x.GetAttribute("type")),
                    Offset = int.Parse(x.GetAttribute("offset")),
                    Size = int.Parse(x.GetAttribute("size")),
                }).ToList();
                var provider = (IoProvider)Assembly.Load(node.GetAttribute("assembly")).CreateInstance(node.GetAttribute("class"));
                try
                {
                    provider.Start(source, blocks, parameter);
                    _providers.Add(provider);
                }
                catch (Exception ex)
                {
                    LOG.Write(ex);
                }
            }
        }

        private static int Size<T>(IEnumerable<T> points, string source) where T : IoAccessor
        {
            return points.Where(x => x.Source == source).Select(x => x.Index + 1).DefaultIfEmpty(0).Max();
        }

        private static void LoadDefinition(string source, string file)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement item in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                foreach (XmlElement handler in item.ChildNodes.OfType<XmlElement>())
                {
                    string name = handler.GetAttribute("Name");
                    int index = int.Parse(handler.GetAttribute("Index"));
                    string addr = handler.GetAttribute("Addr");
                    string description = handler.GetAttribute("Description");
                    switch (item.Name)
                    {
                        case "DI_ITEM":
                            IO.DI[name] = new DIAccessor(name, source, index, addr, description);
                            break;
                        case "DO_ITEM":
                            IO.DO[name] = new DOAccessor(name, source, index, addr, description);
                            break;
                        case "AI_ITEM":
                            IO.AI[name] = new AIAccessor(name, source, index, addr, description);
                            break;
                        case "AO_ITEM":
                            IO.AO[name] = new AOAccessor(name, source, index, addr, description);
                            break;
                    }
                }
            }
        }

        internal static string DiName(string source, int index)
        {
            return IO.DI.Values.FirstOrDefault(x => x.Source == source && x.Index == index)?.Name;
        }

        public void Terminate()
        {
            foreach (IoProvider provider in _providers)
                provider.Stop();
            _providers.Clear();
        }
    }

    public enum IoType { Di, Do, Ai, Ao }
}
