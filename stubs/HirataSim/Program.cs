// Stand-in for the Hirata load port hardware at the far end of HirataLoadPort's serial line
// (src/EfemRT/Devices/LoadPorts/Hirata/HirataLoadPort.cs). Run it on one end of a pty pair and give
// the other end to the runtime as LoadPort.LP3.PortName:
//   socat -d -d pty,raw,echo=0,link=/tmp/efem-lp3 pty,raw,echo=0,link=/tmp/efem-lp3-sim &
//   mono HirataSim.exe /tmp/efem-lp3-sim [--map <one char per slot>] [--no-carrier]
//
// The line carries ASCII frames: an optional 0x01 byte, the address "0000", "TYPE:NAME[/param];",
// two hex digits of checksum (the low byte of the sum of the character codes from the address on)
// and "\r". The simulator answers each frame the way the driver parses it:
//   - a checksum that does not add up: "01" error; an unknown command: "02"; a motion while
//     another runs: "06" (the error code replaces the first two digits of the address, e.g.
//     "0600MOV:FCCL;..");
//   - a motion (MOV:ORGN home, FPML load and map, FPMU unload, FCCL clamp, FCOP unclamp) is
//     acknowledged at once ("0000MOV:FPML;..") and reports its end after its run time
//     ("0000INF:FPML;.."); a motion whose interlock fails is refused with the interlock named after
//     a slash ("0000MOV:FPML/NOFOUP;..");
//   - SET:RSET answers "0000SET:RSET;..";
//   - GET:STAS answers "0000GET:STAS/<status>;.." and GET:MAPR "0000GET:MAPR/<map>;..".
// Status string, one character each: 0 homed (1/0), 1 carrier placed (1/0), 2 operating (1/0),
// 3 '0', 4-5 error code ("00" none), 6 '0', 7 clamp (1 closed, 0 open), 8 docked position
// of the stage (1/0), 9 '0', 10 door (1 closed, 0 open), 11 protrusion beam (1 lit, 0 shaded),
// 12 '0', 13 dock (1 docked, 0 undocked); the driver reads 4, 5, 7, 10, 11 and 13.
// Map string, one character per slot from slot 1: '0' empty, '1' wafer, '2' crossed; a carrier that
// is not loaded maps as all '0'.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace HirataSim
{
    internal class Program
    {
        private const string DefaultMap = "1111111111111111111111110";

        private readonly object _locker = new object();
        private readonly Stream _in;
        private readonly Stream _out;
        private readonly string _map;
        private readonly bool _carrier;

        private bool _homed;
        private string _motion;
        private bool _clamped;
        private bool _docked;
        private bool _doorOpen;

        private Program(string portName, string map, bool carrier)
        {
            _map = map;
            _carrier = carrier;
            // A pseudo-terminal has no modem lines, which Mono's SerialPort insists on setting, so
            // the line is read and written as a byte stream (socat has put it in raw mode).
            _in = new FileStream(portName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            _out = new FileStream(portName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
        }

        private static int Main(string[] args)
        {
            string portName = "/tmp/efem-lp3-sim";
            string map = DefaultMap;
            bool carrier = true;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--map" && i + 1 < args.Length)
                    map = args[++i];
                else if (args[i] == "--no-carrier")
                    carrier = false;
                else
                    portName = args[i];
            }
            if (map.Any(c => c != '0' && c != '1' && c != '2'))
            {
                Console.Error.WriteLine("--map takes one character per slot: 0 empty, 1 wafer, 2 crossed");
                return 2;
            }

            var sim = new Program(portName, map, carrier);
            Console.WriteLine($"HirataSim on {portName}, carrier {(carrier ? map : "none")}");
            sim.Run();
            return 0;
        }

        private void Run()
        {
            var line = new StringBuilder();
            var buffer = new byte[256];
            while (true)
            {
                int count = _in.Read(buffer, 0, buffer.Length);
                if (count <= 0)
                {
                    Thread.Sleep(50);
                    continue;
                }
                for (int i = 0; i < count; i++)
                {
                    char c = (char)buffer[i];
                    if (c == '\r')
                    {
                        Handle(line.ToString());
                        line.Clear();
                    }
                    else if (c != '\x01' && c != '\n')
                    {
                        line.Append(c);
                    }
                }
            }
        }

        /// <summary>
        /// frame: "0000" + "TYPE:NAME;" + two checksum digits.
        /// </summary>
        private void Handle(string frame)
        {
            Console.WriteLine("<- " + frame);
            if (frame.Length < 8 || !frame.StartsWith("0000"))
                return;
            string body = frame.Substring(0, frame.Length - 2);
            string command = body.Substring(4);
            if (Checksum(body) != frame.Substring(frame.Length - 2))
            {
                Reply("01", command);
                return;
            }

            lock (_locker)
            {
                switch (command)
                {
                    case "GET:STAS;":
                        Reply("00", "GET:STAS/" + Status() + ";");
                        break;
                    case "GET:MAPR;":
                        Reply("00", "GET:MAPR/" + (_carrier && _docked ? _map : new string('0', _map.Length)) + ";");
                        break;
                    case "SET:RSET;":
                        Reply("00", command);
                        break;
                    case "MOV:ORGN;":
                        StartMotion("ORGN", null, 1000, () =>
                        {
                            _doorOpen = false;
                            _docked = false;
                            _homed = true;
                        });
                        break;
                    case "MOV:FCCL;":
                        StartMotion("FCCL", _carrier ? null : "NOFOUP", 500, () => _clamped = true);
                        break;
                    case "MOV:FCOP;":
                        StartMotion("FCOP", _docked ? "DOCKED" : null, 500, () => _clamped = false);
                        break;
                    case "MOV:FPML;":
                        StartMotion("FPML", !_carrier ? "NOFOUP" : !_homed ? "NOTHOME" : null, 1500, () =>
                        {
                            _clamped = true;
                            _docked = true;
                            _doorOpen = true;
                        });
                        break;
                    case "MOV:FPMU;":
                        StartMotion("FPMU", !_homed ? "NOTHOME" : null, 1500, () =>
                        {
                            _doorOpen = false;
                            _docked = false;
                            _clamped = false;
                        });
                        break;
                    default:
                        Reply("02", command);
                        break;
                }
            }
        }

        private void StartMotion(string name, string interlock, int runTime, Action done)
        {
            string command = "MOV:" + name + ";";
            if (_motion != null)
            {
                Reply("06", command);
                return;
            }
            if (interlock != null)
            {
                Reply("00", "MOV:" + name + "/" + interlock + ";");
                return;
            }

            _motion = name;
            Reply("00", command);
            new Thread(() =>
            {
                Thread.Sleep(runTime);
                lock (_locker)
                {
                    done();
                    _motion = null;
                    Reply("00", "INF:" + name + ";");
                }
            }) { IsBackground = true }.Start();
        }

        private string Status()
        {
            var s = new StringBuilder("00000000000000");
            s[0] = _homed ? '1' : '0';
            s[1] = _carrier ? '1' : '0';
            s[2] = _motion != null ? '1' : '0';
            s[7] = _clamped ? '1' : '0';
            s[8] = _docked ? '1' : '0';
            s[10] = _doorOpen ? '0' : '1';
            s[11] = '1';
            s[13] = _docked ? '1' : '0';
            return s.ToString();
        }

        /// <summary>
        /// code "00" for a normal answer, otherwise the error code in place of the address' first
        /// two digits.
        /// </summary>
        private void Reply(string code, string message)
        {
            string body = code + "00" + message;
            string frame = body + Checksum(body) + "\r";
            Console.WriteLine("-> " + frame.TrimEnd('\r'));
            byte[] bytes = Encoding.ASCII.GetBytes(frame);
            _out.Write(bytes, 0, bytes.Length);
            _out.Flush();
        }

        private static string Checksum(string text)
        {
            int sum = text.Sum(c => (int)c);
            return (sum & 0xFF).ToString("X2");
        }
    }
}
