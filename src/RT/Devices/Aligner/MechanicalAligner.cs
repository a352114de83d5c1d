/*
 * Represents a mechanical aligner as a device whose lifecycle members all do nothing. Its only
 * real work is in the constructor, which records the module and device names and registers the
 * device with the wafer tracker for the given number of slots.
 */
using System.Threading;
using MECF.Framework.Common.Equipment;
using MECF.Framework.RT.EquipmentLibrary.CognexProVAligner;
using Aitex.Core.RT.Device;
using MECF.Framework.Common.CommonData;
using Aitex.Core.RT.DataCenter;
using Aitex.Core.RT.Log;
using Aitex.Core.RT.Event;
using Aitex.Core.Util;
using MECF.Framework.Common.DBCore;
using Aitex.Core.RT.RecipeCenter;
using Aitex.Core.RT.OperationCenter;
using MECF.Framework.Common.Utilities;
using Aitex.Core.RT.Routine;
using Aitex.Core.RT.IOCore;
using MECF.Framework.Common.Rework;
using MECF.Framework.Common.Persistent.HWConfig;
using MECF.Framework.Common.SubstrateTrackings;

namespace EFEM.RT.Devices.Aligner
{
    public class MechanicalAligner : BaseDevice, IDevice
    {
        public enum AlignerMsg
        {
            Init,
            Initialize,
            Error,
            Abort,
        }

        public enum AlignerState
        {
            Undefined,
            Init,
            Initializing,
            Error,            
            Idle,
        }

        public int SlotCount { get; private set; }
       
        public MechanicalAligner(ModuleName moduleName, ModuleName name, int slotCount)
        {
            this.Module = moduleName.ToString();
            this.Name = name.ToString();

            SlotCount = slotCount;

            // Registers the location under the device name, not the module name, with slotCount
            // slots.
            WaferManager.Instance.SubscribeLocation(name, slotCount);
        }

        public void Monitor()
        {
        }

        #region IDevice Member

        public bool Initialize()
        {         
            return true;
        }

        public void Terminate()
        {
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Returns true for any parameters, including null.
        /// </summary>
        public bool NullFunc(object[] param)
        {
            return true;
        }

        #endregion
    }
}
