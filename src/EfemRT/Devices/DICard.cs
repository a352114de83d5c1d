/*
 * Wraps an Advantech instant digital-input controller for one device number, keeping one byte per
 * input bit. Open must succeed first, because it sizes the buffer from the controller's port
 * count. Read then fills that buffer bit by bit, and callers take the result through the DI
 * property.
 */
using Automation.BDaq;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using Aitex.Core.Common;

namespace EfemRT.Devices
{
    public class DICard
    {
        #region Public Properties
        public string Name { get; set; }

        public byte[] DI
        {
            get { return this._buff; }
        } 
        #endregion

        #region Private Fields
        private int _portCount;
        private byte[] _buff = null;
        private InstantDiCtrl _ctrl = null;
        private int _deviceNumber = -1;
        private R_TRIG _trigError = new R_TRIG();
        #endregion

        #region Constructor
        public DICard(string name, int deviceID)
        {
            this.Name = name;
            this._deviceNumber = deviceID;
            _ctrl = new InstantDiCtrl();
            _ctrl.SelectedDevice = new DeviceInformation(deviceID);
        }
        #endregion


        #region IIOCard Members

        public bool Open()
        {
            if (!_ctrl.Initialized)
            {
                LOG.Write(string.Format("{0} : {1} initialize failed", this.Name, this._deviceNumber));
                return false;
            }

            this._portCount = _ctrl.PortCount;
            // Eight bytes per port. Bit j of port i lands at index i*8+j, so port 2 bit 3 is index
            // 19.
            this._buff = new byte[this._portCount * 8];
            return true;
        }

        public bool Read()
        {
            if (!_ctrl.Initialized)
                return false;

            ErrorCode err = ErrorCode.Success;
            bool readFailed = false;
            // If Open never got past its check, _portCount is 0, so this loop does not run and
            // Read returns true with the buffer untouched.
            for (int i = 0; i < this._portCount; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    byte state;
                    err = _ctrl.ReadBit(i, j, out state);
                    this._buff[i * 8 + j] = state;
                    _trigError.CLK = (err != ErrorCode.Success);
                    readFailed |= (err != ErrorCode.Success);
                    // The break leaves only the inner bit loop, so the next port is still read.
                    if (_trigError.Q)
                    {                       
                        LOG.Write(string.Format("{0} : {1} read error: {2}", this.Name, this._deviceNumber, err));
                        break;
                    }
                }
            }

            // Fails if any bit read failed in this pass.
            if (readFailed)
                return false;

            return true;
        }

        /// <summary>
        /// Write, Reset and Close do nothing and always report success.
        /// </summary>
        public bool Write(byte[] buffer)
        {     
            return true;
        }

        public bool Reset()
        {
            return true;
        }

        public bool Close()
        {
            return true;
        }

        #endregion
    }
}
