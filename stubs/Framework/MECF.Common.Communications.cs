// Stand-in for the external equipment framework (MECF.Framework.Common.Communications): the members the EFEM RT code calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.IO.Ports;
using Aitex.Core.Util;

namespace MECF.Framework.Common.Communications
{
    /// <summary>
    /// Serial line through System.IO.Ports. A background thread reads the port (Mono raises no
    /// SerialPort.DataReceived): every chunk goes to OnBinaryDataChanged, and in ASCII mode every
    /// complete line, with its newline, to OnDataChanged.
    /// Mono's SerialPort sets the DTR line when it opens a port; a pseudo-terminal (the far end of a
    /// simulated device) has no modem lines and refuses that. Such a port, a device file that
    /// SerialPort can not open, is opened as a raw byte stream instead.
    /// </summary>
    public class AsyncSerialPort
    {
        private readonly SerialPort _port;
        private readonly string _newLine;
        private readonly bool _isAsciiMode;
        private readonly StringBuilder _text = new StringBuilder();
        private Stream _readStream;
        private Stream _writeStream;
        private Thread _reader;

        public AsyncSerialPort(string port, int baudRate, int dataBits, Parity parity, StopBits stopBits, string newLine, bool isAsciiMode)
        {
            _newLine = newLine;
            _isAsciiMode = isAsciiMode;
            _port = new SerialPort(port, baudRate, parity, dataBits, stopBits)
            {
                ReadTimeout = SerialPort.InfiniteTimeout,
                WriteTimeout = 2000,
                Encoding = Encoding.Default,
            };
        }

        public event Action<byte[]> OnBinaryDataChanged;
        public event Action<string> OnDataChanged;
        public event Action<string> OnErrorHappened;

        public bool IsOpen()
        {
            return _readStream != null;
        }

        public bool Open()
        {
            if (_readStream != null)
                return true;
            try
            {
                try
                {
                    _port.Open();
                    _readStream = _port.BaseStream;
                    _writeStream = _port.BaseStream;
                }
                catch (IOException) when (File.Exists(_port.PortName))
                {
                    _readStream = new FileStream(_port.PortName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
                    _writeStream = new FileStream(_port.PortName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
                }
                _reader = new Thread(ReadLoop) { IsBackground = true, Name = "Serial " + _port.PortName };
                _reader.Start();
                return true;
            }
            catch (Exception ex)
            {
                _readStream = null;
                OnErrorHappened?.Invoke(_port.PortName + ": " + ex.Message);
                return false;
            }
        }

        public bool Write(byte[] data)
        {
            try
            {
                lock (_port)
                {
                    _writeStream.Write(data, 0, data.Length);
                    _writeStream.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                OnErrorHappened?.Invoke(_port.PortName + ": " + ex.Message);
                return false;
            }
        }

        private void ReadLoop()
        {
            var buffer = new byte[1024];
            while (true)
            {
                int count;
                try
                {
                    count = _readStream.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception ex)
                {
                    OnErrorHappened?.Invoke(_port.PortName + ": " + ex.Message);
                    Thread.Sleep(500);
                    continue;
                }
                if (count <= 0)
                {
                    Thread.Sleep(50);
                    continue;
                }

                var chunk = new byte[count];
                Array.Copy(buffer, chunk, count);
                OnBinaryDataChanged?.Invoke(chunk);
                if (_isAsciiMode)
                    SplitLines(_port.Encoding.GetString(chunk));
            }
        }

        private void SplitLines(string text)
        {
            _text.Append(text);
            if (string.IsNullOrEmpty(_newLine))
            {
                OnDataChanged?.Invoke(_text.ToString());
                _text.Clear();
                return;
            }
            string all = _text.ToString();
            int start = 0;
            int end;
            while ((end = all.IndexOf(_newLine, start, StringComparison.Ordinal)) >= 0)
            {
                OnDataChanged?.Invoke(all.Substring(start, end - start + _newLine.Length));
                start = end + _newLine.Length;
            }
            _text.Clear();
            _text.Append(all.Substring(start));
        }
    }

    /// <summary>
    /// Registry of the open connections by name.
    /// </summary>
    public class ConnectionManager : Singleton<ConnectionManager>
    {
        private readonly Dictionary<string, IConnection> _connections = new Dictionary<string, IConnection>();

        public void Subscribe(string name, IConnection connection)
        {
            lock (_connections)
                _connections[name] = connection;
        }
    }

    public interface IConnection
    {
    }
}
