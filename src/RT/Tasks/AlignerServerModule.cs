/*
 * Wraps the device registered as "Aligner" as a server module. Its status properties read straight
 * from that device, and Init, Home and Align forward to it. SetAlign parses a target into the
 * stored angle that the next Align call passes on, so SetAlign must come before Align for any
 * angle other than 0.
 */
using Aitex.Core.RT.Event;
using Aitex.Core.RT.SCCore;
using Aitex.Core.Util;
using Efem.Protocol;
using EFEM.RT.Devices;
using EFEM.RT.Modules;
using EFEM.RT.Robots;
using MECF.Framework.Common.Equipment.Interfaces.Device;
using MECF.Framework.Common.Wafer;
using MECF.Framework.RT.EquipmentLibrary.HardwareUnits.Robot;
using System;
using Aitex.Core.RT.Device;

namespace EFEM.RT.Tasks
{
    public class AlignerServerModule : IServerModule, IData, IFunction
    {
        /// <summary>
        /// Reports false when no Aligner device was found or when its Communication flag is not
        /// true.
        /// </summary>
        public bool IsLinkOk
        {
            get { return _aligner != null && _aligner.Communication == true; }
        }
        public bool Busy
        {
            get { return _aligner.Busy ; }
        }

        public bool Moving
        {
            get { return _aligner.Moving; }
        }
        public bool Error
        {
            get { return _aligner.Error; }
        }
        public string Name { get; set; }
        public bool Disabled { get; set; }
        public bool Initialized { get; set; }
        public bool OriginSearched { get; set; }
        public bool InUsed { get; set; }

        public Aligner GetDevice()
        {
            return _aligner;
        }

        protected Aligner _aligner = null;

        //for align function
        private double _angle = 0;

        public AlignerServerModule(string name)
        {
            Name = name;
            _aligner = DEVICE.GetDevice<Aligner>("Aligner");
        }

        public bool Init(out string reason)
        {
            return _aligner.Init(out reason);
        }

        public bool Home(out string reason)
        {
            return _aligner.Home(out reason);
        }

        public bool Align(out string reason)
        {
            return _aligner.Align(_angle, out reason);
        }

        /// <summary>
        /// Targets beginning with P1 to P4, LLA or LLB all set the angle to 0. Any other string has
        /// every "D" removed and is parsed as a double, so "D90" gives 90 and "D-12.5" gives -12.5.
        /// If parsing fails, TryParse leaves _angle at 0 and false is returned. reason stays empty
        /// in every case.
        /// </summary>
        public bool SetAlign(string target, out string reason)
        {
            reason = string.Empty;
            //解析开始
            if (target.StartsWith("P1"))
            { _angle = 0; }
            else if (target.StartsWith("P2"))
            { _angle = 0; }
            else if (target.StartsWith("P3"))
            { _angle = 0; }
            else if (target.StartsWith("P4"))
            { _angle = 0; }
            else if (target.StartsWith("LLA"))
            { _angle = 0; }
            else if (target.StartsWith("LLB"))
            { _angle = 0; }
            else
            {
                target = target.Replace("D", "");
                if (!double.TryParse(target, out _angle))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Explicit IFunction implementation that only reports success; it never reaches the
        /// aligner.
        /// </summary>
        bool IFunction.Reset(out string reason)
        {
            reason = string.Empty;
            return true;
        }
    }
}
