using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace EFEM.RT.Tests
{
    /// <summary>
    /// The runtime, started once as the headless start runs it, and a host connected to it over TCP
    /// that has done the READY/COMM handshake.
    /// </summary>
    public sealed class Runtime : IDisposable
    {
        private static readonly object _locker = new object();
        private static bool _started;

        /// <summary>A free port for this run, so that a runtime started by hand doesn't answer the tests.</summary>
        public static readonly int Port = FreePort();

        private static int FreePort()
        {
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static readonly List<System.Diagnostics.Process> _stubs = new List<System.Diagnostics.Process>();

        public Runtime()
        {
            lock (_locker)
            {
                if (_started)
                    return;
                StartHirataPort();
                RtHost.Program.Start(Port);
                _started = true;
            }
        }

        /// <summary>
        /// The Hirata port (LP3) at the far end of a pty pair of this run's own, as stubs/start.sh
        /// starts it; this run's configuration names the pty.
        /// </summary>
        private static void StartHirataPort()
        {
            string pty = Path.Combine(Path.GetTempPath(), "efem-test-" + Port);
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "Efem.sccfg");
            File.WriteAllText(config, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(config),
                "(name=\"PortName\" default=\")[^\"]*", "${1}" + pty));
            _stubs.Add(System.Diagnostics.Process.Start("socat", $"pty,raw,echo=0,link={pty} pty,raw,echo=0,link={pty}-sim"));
            for (int i = 0; i < 50 && !File.Exists(pty + "-sim"); i++)
                Thread.Sleep(100);
            _stubs.Add(System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", $"HirataSim.exe {pty}-sim")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            }));
        }

        public void Dispose()
        {
            foreach (var process in _stubs)
                process.Kill();
        }
    }

    [CollectionDefinition("Runtime")]
    public class RuntimeCollection : ICollectionFixture<Runtime> { }

    /// <summary>A host connection: frames end with ";\r" both ways.</summary>
    public sealed class HostClient : IDisposable
    {
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly StringBuilder _pending = new StringBuilder();

        public HostClient()
        {
            _client = new TcpClient("127.0.0.1", Runtime.Port);
            _stream = _client.GetStream();
        }

        public void Send(string message)
        {
            byte[] data = Encoding.ASCII.GetBytes(message + ";\r");
            _stream.Write(data, 0, data.Length);
        }

        /// <summary>The next frame, or null after the timeout.</summary>
        public string Read(int timeoutMs = 10000)
        {
            var deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            var buffer = new byte[4096];
            while (true)
            {
                string text = _pending.ToString();
                int index = text.IndexOf(";\r", StringComparison.Ordinal);
                if (index >= 0)
                {
                    _pending.Remove(0, index + 2);
                    return text.Substring(0, index);
                }
                int left = (int)(deadline - DateTime.Now).TotalMilliseconds;
                if (left <= 0)
                    return null;
                _client.ReceiveTimeout = left;
                try
                {
                    int count = _stream.Read(buffer, 0, buffer.Length);
                    Closed = count == 0;
                    if (Closed)
                        return null;
                    _pending.Append(Encoding.ASCII.GetString(buffer, 0, count));
                }
                catch (IOException)
                {
                    return null;
                }
            }
        }

        /// <summary>Reads frames until one starts with the prefix; the frames skipped are kept in Seen.</summary>
        public string ReadUntil(string prefix, int timeoutMs = 20000)
        {
            var deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < deadline)
            {
                string frame = Read((int)Math.Max(1, (deadline - DateTime.Now).TotalMilliseconds));
                if (frame == null)
                    return null;
                Seen.Add(frame);
                if (frame.StartsWith(prefix, StringComparison.Ordinal))
                    return frame;
            }
            return null;
        }

        public List<string> Seen { get; } = new List<string>();

        /// <summary>True once the runtime has closed this connection.</summary>
        public bool Closed { get; private set; }

        /// <summary>Answers the first INF:READY/COMM.</summary>
        public HostClient Handshake()
        {
            Assert.Equal("INF:READY/COMM", ReadUntil("INF:READY/COMM"));
            Send("ACK:READY/COMM");
            Thread.Sleep(200);
            return this;
        }

        /// <summary>Sends a command and returns its first answer (ACK, NAK or CAN).</summary>
        public string Command(string message)
        {
            Send(message);
            string body = message.Substring(4);
            while (true)
            {
                string frame = Read();
                if (frame == null)
                    return null;
                Seen.Add(frame);
                if ((frame.StartsWith("ACK:") || frame.StartsWith("NAK:") || frame.StartsWith("CAN:")) && frame.Substring(4).StartsWith(body.Split('/')[0]))
                    return frame;
            }
        }

        public void Dispose() { _client.Close(); }
    }
}
