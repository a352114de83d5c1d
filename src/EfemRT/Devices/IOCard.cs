/*
 * Drives a combined digital input and output device through separate Advantech input and output
 * controllers, both selected by the same device description string. Unlike the single-direction
 * wrappers, the port count comes from the constructor argument rather than the driver. Reads and
 * writes both go bit by bit, with reads landing in a buffer of eight bytes per port. Disp releases
 * both controllers at the end.
 */
using System;
using Automation.BDaq;
using System.ComponentModel;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;

namespace EfemRT.Devices
{
    public class IOCard
    {
        #region Private Fields
        private int _portCount;
        private byte[] _buff = null;
        private R_TRIG _trigError = new R_TRIG();
        private InstantDoCtrl _doCtrl = new InstantDoCtrl();
        private InstantDiCtrl _diCtrl = new InstantDiCtrl();
        private bool init = false;
        private string cardName = "N/A";
        #endregion

        #region Constructor
        /// <summary>
        /// If device selection throws, init stays false, and the card name keeps its default value.
        /// </summary>
        public IOCard(string deviceNum, int port)
        {
            try
            {
                // The description string, not a numeric device index, selects the device for both
                // controllers.
                _diCtrl.SelectedDevice = new DeviceInformation(deviceNum);
                _doCtrl.SelectedDevice = new DeviceInformation(deviceNum);
                init = true;
                LOG.Write("IO Card selected");
            }
            catch (Exception)
            {
                init = false;
            }

            if (init)
                cardName = _diCtrl.SelectedDevice.Description;
            // With port 0 the buffer is empty, and Read and Write loop over no bits.
            this._portCount = port;
            this._buff = new byte[this._portCount * 8];
        } 
        #endregion

        #region IIOCard Members

        public string Name { get; set; }
        public bool Init { get { return this.init; } }
        public string CardName { get { return this.cardName; } }

        public bool Write(byte[] buffer)
        {
            if (!_doCtrl.Initialized)
                return false;

            ErrorCode err = ErrorCode.Success;
            for (int i = 0; i < this._portCount; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    // Bits beyond the input buffer are skipped, and err keeps the last failed
                    // write result.
                    if (i * 8 + j < buffer.Length)
                    {
                        ErrorCode bitErr = _doCtrl.WriteBit(i, j, (byte)buffer[i * 8 + j]);
                        if (bitErr != ErrorCode.Success)
                            err = bitErr;
                    }
                    _trigError.CLK = (err != ErrorCode.Success);
                    // The break leaves only the inner loop, so the remaining ports are still
                    // written.
                    if (_trigError.Q)
                    {                       
                        LOG.Write(string.Format("{0} : write error: {1}", this.Name, err));         
                        break;                      
                    }
                }
            }
            // This second check runs after all bits, feeding the outcome of the whole pass to the
            // trigger once more. The return value is then decided by err alone.
            _trigError.CLK = (err != ErrorCode.Success);
            if (_trigError.Q)
            {                
                LOG.Write("Write DO failed.");
            }

            if (err != ErrorCode.Success)
                return false;

            return true;
        }

        public bool Read(out byte[] buffer)
        {
            if (!_diCtrl.Initialized)
            {
                LOG.Write(this.Name + " : not initialized");
                buffer = null;
                return false;
            }

            ErrorCode err = ErrorCode.Success;
            for (int i = 0; i < this._portCount; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    byte state;
                    ErrorCode bitErr = _diCtrl.ReadBit(i, j, out state);
                    if (bitErr != ErrorCode.Success)
                        err = bitErr;
                    this._buff[i * 8 + j] = state;                   
                    _trigError.CLK = (err != ErrorCode.Success);
                    if (_trigError.Q)
                    {                       
                        LOG.Write(string.Format("{0} : read error: {1}", this.Name, err));
                        break;
                    }
                }
            }

            // Success is decided by _trigError.M, not by checking err directly.
            if (_trigError.M)
            {
                buffer = null;
                return false;
            }

            // Hands back a reference to _buff, not a copy, so the caller's array is overwritten by
            // the next Read.
            buffer = _buff;
            return true;
        }
        /// <summary>
        /// Calls Cleanup on each controller before Dispose, starting with the output controller.
        /// </summary>
        public void Disp()
        {
            _doCtrl.Cleanup();
            _diCtrl.Cleanup();
            _doCtrl.Dispose(); // 자신이 속한 메모리를 free 
            _diCtrl.Dispose();
        }
        #endregion
    }
}
