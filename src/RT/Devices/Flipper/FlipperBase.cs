/*
 * Defines the flipper device contract as virtual members with defaults: every command succeeds
 * without doing anything and the state reads Init, so a derived device overrides only what its
 * hardware needs.
 */
using Aitex.Core.RT.Device;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.SCCore;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.Event;
using Aitex.Core.Util;
using Aitex.Core.Common;

namespace EFEM.RT.Devices.Flipper
{
    public class FlipperBase : BaseDevice, IDevice
    {

        /// <summary>
        /// These are getter-only auto properties with no setter anywhere, so in this base they
        /// always read false.
        /// </summary>
        public virtual bool IsBusy { get; }
        public virtual bool IsError { get; }
        public virtual bool IsReadyForRobot { get; }
        public virtual bool IsClampOpen { get; }
        public virtual bool IsClampClose { get; }
        public virtual FlipperState State { get { return FlipperState.Init; } }


        #region public method


        public virtual bool Initialize() { return true; }

        public virtual bool Home() { return true; }

        public virtual bool TurnOver() { return true; }

        public virtual bool Clamp(bool ClampOn) { return true; }

        public virtual void Monitor() { }

        public virtual void Reset() { }

        public virtual void Terminate() { }

        public virtual void ShowAction() { }
        #endregion
    }

}
