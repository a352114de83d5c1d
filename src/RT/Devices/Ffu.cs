/*
 * Controls a device over a serial line by sending Modbus RTU requests, written as space-separated
 * hex byte text that ends in CR, and by parsing replies in the same form. Initialize subscribes
 * the device to the connection manager, starts a background connect loop and registers the
 * SetSpeed and CheckSpeed operations, which build frames through StartAndSetSpeed or QuerySpeed.
 * Replies come in on the port's DataReceived event and are buffered until a CR arrives. They are
 * then checked with the same CRC routine and either logged as a speed reading or used to set the
 * static SpeedSet1/SpeedSet2 flags. One lock guards the port and the receive buffer across caller
 * threads and the event thread.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Aitex.Core.RT.Device;
using Aitex.Core.RT.Event;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.OperationCenter;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using MECF.Framework.Common.Communications;

namespace EFEM.RT.Devices
{
    public class Ffu : BaseDevice, IDevice, IConnection
    {
        private static SerialPort _port;
        /// <summary>
        /// Serializes writes, open/close and receive-buffer access, because DataReceived runs on a
        /// different thread from the callers.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// Keeps partial text between DataReceived events until a CR completes a frame.
        /// </summary>
        private readonly StringBuilder _rxBuffer = new StringBuilder();

        public Ffu(string module, string name, string station, string port) : base(module, name, name, "")
        {
            _port = new SerialPort
            {
                PortName = port,
                BaudRate = 9600,
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One,
                RtsEnable = false,
                DtrEnable = false,
                ReadTimeout = 1000,
                WriteTimeout = 1000,
                NewLine = "\r",
                Handshake = Handshake.None,
            };
            _port.DataReceived += OnDataChanged;
            _port.ErrorReceived += OnErrorHandler;
            Initalized = false;
            Station = station;
            Address = port;

        }

        /// <summary>
        /// Cleared when a speed write is sent from station "01" or "02", and set when that
        /// station's function-10 reply passes the CRC check.
        /// </summary>
        public static bool SpeedSet1 { get; private set; }
        public static bool SpeedSet2 { get; private set; }

        public string Station { get; }
        public bool Initalized { get; set; }


        public string Address { get; }

        public bool IsConnected => _port.IsOpen;

        public bool Connect()
        {
            // The loop runs on a background task, so Connect always returns true at once and
            // reports success or failure only through the event log.
            Task.Factory.StartNew(() =>
            {
                var retryLimit = SC.ContainsItem("System.ComPortRetryCount")
                    ? SC.GetValue<int>("System.ComPortRetryCount")
                    : 3;
                var delaySeconds = SC.ContainsItem("System.ComPortRetryDelayTime")
                    ? SC.GetValue<int>("System.ComPortRetryDelayTime")
                    : 2;
                // Delays outside 1..10 seconds fall back to 2 seconds.
                if (delaySeconds <= 0 || delaySeconds > 10)
                    delaySeconds = 2;

                var retryTimes = 0;
                while (true)
                {
                    if (Open())
                    {
                        EV.PostInfoLog(Module, $"Connected with {Module}.{Name} .");
                        break;
                    }

                    // The post-increment lets several attempts through: with a limit of 3, the
                    // check sees 0, 1, 2, 3 and then 4, so Open is tried five times before giving
                    // up. A limit of 0 or less retries forever.
                    if (retryLimit > 0 && retryTimes++ > retryLimit)
                    {
                        LOG.Write($"Retry connect {Module}.{Name} stop retry.");
                        EV.PostAlarmLog(Module, $"Can't connect to {Module}.{Name}.");
                        break;
                    }

                    Thread.Sleep(delaySeconds * 1000);
                    LOG.Write($"Retry connect {Module}.{Name} for the {retryTimes + 1} time.");
                }
            });
            return true;
        }


        public bool Disconnect()
        {
            return true;
        }

        public bool Initialize()
        {
            // A null Name subscribes under an empty key.
            Singleton<ConnectionManager>.Instance.Subscribe(Name ?? "", this);
            Connect();
            RegisterOperation();
            return true;
        }
        public void Monitor()
        {
        }

        public void Terminate()
        {
            Close();
        }
        public void Reset()
        {
        }

        private void OnDataChanged(object sender, SerialDataReceivedEventArgs serialDataReceivedEventArgs)
        {
            try
            {
                lock (_locker)
                {
                    if (_port.IsOpen)
                    {
                        // Received text is collected until a CR ends the frame. If there are fewer
                        // than two tokens, indexing throws and the catch below logs it.
                        _rxBuffer.Append(_port.ReadExisting());
                        var text = _rxBuffer.ToString();
                        // Only the first complete frame is handled per event, and any text after
                        // its CR stays in _rxBuffer for the next event.
                        var end = text.IndexOf('\r');
                        if (end < 0) return;
                        var buffer = text.Substring(0, end).Trim();
                        _rxBuffer.Remove(0, end + 1);
                        var buffers = buffer.Split(' ');

                        // Token 0 is the station address and token 1 is the function code. Other
                        // codes are only logged below.
                        switch (buffers[1])
                        {
                            case "03":
                                // A read reply has address, function, byte count, ten data bytes
                                // (five registers) and two CRC bytes, which is 15 tokens.
                                if (buffers.Length > 14)
                                    if (CheckCrc(buffers))
                                    {
                                        // Tokens 9 and 10 are the fourth register read. For
                                        // example, "05" and "DC" join to "05DC", which parses as
                                        // 1500.
                                        var val = string.Join("", buffers.Skip(9).Take(2).ToArray());
                                        var speed = Convert.ToInt32(val, 16);
                                        EV.PostInfoLog(Module, $"{Name} speed query result: {speed}");
                                    }

                                break;
                            case "10":

                                if (CheckCrc(buffers))
                                {
                                    switch (buffers[0])
                                    {
                                        case "01":
                                            EV.PostInfoLog(Module, $"FFU1 : Command had been executed.");
                                            SpeedSet1 = true;
                                            break;
                                        case "02":
                                            EV.PostInfoLog(Module, $"FFU2 : Command had been executed.");
                                            SpeedSet2 = true;
                                            break;
                                    }
                                }
                                break;
                        }

                        // Every complete frame is logged, including ones whose CRC failed or whose
                        // function code was not matched.
                        LOG.Info($@"Communication {_port.PortName} Receive {buffer}.");
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Write($" {Name} has exception：{ex.Message}");
            }
        }

        private void OnErrorHandler(object sender, SerialErrorReceivedEventArgs serialErrorReceivedEventArgs)
        {
            // A port error marks the device as not initialized. Nothing here sets it back to true.
            Initalized = false;
            EV.PostAlarmLog(Module, $"{Display} Communication error, {serialErrorReceivedEventArgs}");
        }
        private void RegisterOperation()
        {
            OP.Subscribe($"{Name}.SetSpeed", (cmd, param) =>
            {
                // A non-numeric parameter is rejected before anything is written to the port.
                if (!int.TryParse((string)param[0], out var speed))
                {
                    EV.PostWarningLog(Module, "invalid speed.");
                    return false;
                }

                StartAndSetSpeed(speed);
                EV.PostInfoLog(Module, $"{Name} speed set to {speed}");
                return true;
            });
            OP.Subscribe($"{Name}.CheckSpeed", (cmd, param) =>
            {
                QuerySpeed();
                EV.PostInfoLog(Module, $"Query {Name} speed");
                return true;
            });
        }
        public void StartAndSetSpeed(int speed)
        {
            lock (_locker)
            {
                // Only the flag of this device's own station is reset. For other station values,
                // both flags keep their state.
                switch (Station)
                {
                    case "01":
                        SpeedSet1 = false;
                        break;
                    case "02":
                        SpeedSet2 = false;
                        break;
                }

                // Function 0x10 writes 2 registers starting at 0x0001, with 4 data bytes: 0x0009
                // for the first register, then the two speed bytes.
                var cmds = new List<string>
                {
                    Station,
                    "10",
                    "00",
                    "01",
                    "00",
                    "02",
                    "04",
                    "00",
                    "09"
                };
                cmds.AddRange(ParseSpeed(speed));
                var buffer = cmds.ToArray();
                var crc = ModRTU_CRC(buffer);

                // The CRC pair follows the data, low byte first, and a CR ends the frame. The
                // reply is handled later in OnDataChanged.
                _port.Write(string.Join(" ", buffer) + " " + string.Join(" ", crc) + "\r");
            }
        }
        public void QuerySpeed()
        {
            lock (_locker)
            {
                // Function 0x03 reads 5 registers starting at 0x0020. The 15-token reply is parsed
                // in OnDataChanged.
                var cmds = new List<string>
                {
                    Station,
                    "03",
                    "00",
                    "20",
                    "00",
                    "05"
                };
                var buffer = cmds.ToArray();
                var crc = ModRTU_CRC(buffer);

                _port.Write(string.Join(" ", buffer) + " " + string.Join(" ", crc) + "\r");
            }
        }
        public static string[] ParseSpeed(int speed)
        {
            // On little-endian platforms, byte 0 is the low byte, so 1500 (0x05DC) gives ["05",
            // "DC"]. Bits above the low 16 are dropped, so 70000 gives ["11", "70"].
            var buffer = BitConverter.GetBytes(speed);
            return new[]
            {
                buffer[1].ToString("X").Length < 2 ? $"0{buffer[1]:X}" : $"{buffer[1]:X}",
                buffer[0].ToString("X").Length < 2 ? $"0{buffer[0]:X}" : $"{buffer[0]:X}"
            };
        }

        private bool Open()
        {
            lock (_locker)
            {
                // Reopening an already open port closes it first, so a retry always starts from a
                // fresh handle.
                if (_port.IsOpen) Close();
                try
                {
                    _port.Open();
                    // Stale bytes in both directions and any partial text in _rxBuffer are
                    // dropped, so the first frame is parsed from a clean start.
                    _port.DiscardInBuffer();
                    _port.DiscardOutBuffer();
                    _rxBuffer.Clear();
                }
                catch (Exception ex)
                {
                    var msg = _port.PortName + " port open failed，please check configuration。" + ex.Message;
                    LOG.Write(msg);
                    return false;
                }
            }

            return true;
        }

        private bool Close()
        {
            lock (_locker)
            {
                if (_port.IsOpen)
                {
                    try
                    {
                        _port.Close();
                    }
                    catch (Exception ex)
                    {
                        var msg = _port.PortName + " port close failed。" + ex.Message;
                        // A failed close is logged and reported as false, but the port's state is
                        // left as it was.
                        EV.PostInfoLog(Module, msg);
                        return false;
                    }
                }
            }

            return true;
        }

        private static bool CheckCrc(string[] buffer)
        {
            // The CRC is recomputed over all but the last two tokens and compared as text. Because
            // the CRC is formatted in uppercase, a reply with lowercase hex fails the check.
            var res = string.Join("", ModRTU_CRC(buffer.Take(buffer.Length - 2).ToArray()));
            return res == string.Join("", buffer.Skip(buffer.Length - 2).ToArray());
        }
        private static string[] ModRTU_CRC(string[] buffer)
        {
            ushort crc = 0xFFFF;
            // Each token is parsed as hex. A non-hex token throws, which OnDataChanged catches and
            // logs.
            var srcBytes = Array.ConvertAll(buffer.ToArray(), input => Convert.ToByte(input, 16));
            var length = buffer.Length;

            for (var i = 0; i < length; i++)
            {
                crc ^= srcBytes[i];
                // This is the reflected CRC-16 used by Modbus: init 0xFFFF, polynomial 0xA001,
                // eight shifts per byte.
                for (var j = 8; j != 0; j--)
                    if ((crc & 0x0001) != 0)
                    {
                        crc >>= 1;
                        crc ^= 0xA001;
                    }
                    else
                    {
                        crc >>= 1;
                    }
            }

            // GetBytes puts the low byte first on little-endian platforms, which is the order
            // Modbus RTU sends the CRC in. Each byte is padded to two uppercase hex digits.
            var buff = BitConverter.GetBytes(crc);
            var res = new string[buff.Length];
            for (var i = 0; i < res.Length; i++)
            {
                res[i] = buff[i].ToString("X").Length < 2 ? $"0{buff[i]:X}" : buff[i].ToString("X");
            }
            return res;
        }
    }
}
