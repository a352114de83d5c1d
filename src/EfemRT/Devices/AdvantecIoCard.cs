/*
 * Bridges Advantech DAQ hardware to the IoProvider framework. SetParameter reads the XML node and,
 * based on its type attribute, builds one of three card wrappers: a DI card, a DO card or a
 * combined DIO card. On each timer tick, OnTimer reads every DI block section through ReadDi into
 * the shared buffer for _source. It then pushes every pending DO entry from that buffer through
 * WriteDo. The _type string chosen at setup decides which wrapper each read or write reaches; any
 * other type leaves all three wrappers null, so reads return null and writes do nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MECF.Framework.RT.Core.IoProviders;
using Automation.BDaq;
using Aitex.Core.RT.Log;
using Aitex.Core.Util;

namespace EfemRT.Devices
{
    public class AdvantecIoCard : IoProvider
    {
        private DICard _diCard;
        private DOCard _doCard;
        private IOCard _ioCard;
        private string _type;
        protected override void SetParameter(XmlElement nodeParameter)
        {
            // Only the dio type parses the port attribute. The di and do cards take their port
            // count from the driver in Open, and the dio card is selected by its description
            // rather than device_id, although device_id is still parsed for every type.
            string name = nodeParameter.GetAttribute("name");
            int deviceID = int.Parse(nodeParameter.GetAttribute("device_id"));
            _type = nodeParameter.GetAttribute("type");
            string desc = nodeParameter.GetAttribute("description");
            int port = _type == "dio" ? int.Parse(nodeParameter.GetAttribute("port")) : 0;

            if (_type == "di")
            {
                _diCard = new DICard(name, deviceID);
                _diCard.Open();
            }
            else if (_type == "do")
            {
                _doCard = new DOCard(name, deviceID);
                _doCard.Open();
            }
            else if (_type == "dio")
            {
                _ioCard = new IOCard(desc, port);
            }
        }
        protected override bool OnTimer()
        {
            try
            {
                // Only Di sections are read here; other section types are skipped, and a null read
                // leaves that section's buffer untouched.
                foreach (IoBlockItem section in _blockSections)
                {
                    if (section.Type == IoType.Di)
                    {
                        bool[] buffer = this.ReadDi(section.Offset, (int)section.Size);
                        if (buffer != null)
                        {
                            _buffer.SetDiBuffer(_source, section.Offset, buffer);
                        }
                    }
                }

                Dictionary<int, bool[]> writeDig = _buffer.GetDoBuffer(_source);
                if (writeDig != null)
                {
                    foreach (var item in writeDig)
                    {
                        this.WriteDo(item.Key, item.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends this tick's remaining reads and writes, but the method still
                // returns true.
                LOG.Write(ex);
                this.Close();
            }
            return true;
        }

        protected override void Open()
        {

        }
        protected override void Close()
        {

        }

        protected override bool[] ReadDi(int offset, int size)
        {
          
            if (_type== "dio")
            {
                if (_ioCard == null)
                    return null;

                byte[] buffer;
                if (_ioCard.Read(out buffer))
                {
                    // A source byte maps to true only when it equals 1. If size is 16 and the card
                    // gives 8 bytes, entries 8 to 15 stay false.
                    bool[] data = new bool[size];
                    for (int i = 0; i < size && i < buffer.Length; i++)
                    {
                        data[i] = (buffer[i] == 1);
                    }
                    return data;
                }
                else
                    return null;
            }
            else if (_type == "di")
            {
                if (_diCard == null)
                    return null;

                if (!_diCard.Read())
                    return null;

                byte[] buffer = _diCard.DI;
                if (buffer == null || buffer.Length == 0)
                    return null;

                bool[] data = new bool[size];
                for (int i = 0; i < size && i < buffer.Length; i++)
                {
                    data[i] = (buffer[i] == 1);
                }
                return data;
            }
            else
                return null;
        }

        protected override short[] ReadAi(int offset, int size)
        {

            return null;
        }

        protected override void WriteDo(int offset, bool[] buffer)
        {
            if (_type == "dio")
            {
                if (_ioCard == null)
                    return;

                if (buffer == null || buffer.Length == 0)
                    return;

                // The bools become 0/1 bytes, and the whole array goes to the card in one call.
                _ioCard.Write(Array.ConvertAll<bool, byte>(buffer, x => x ? (byte)1 : (byte)0));
            }
            else if (_type == "do")
            {
                if (_doCard == null)
                    return;

                if (buffer == null || buffer.Length == 0)
                    return;

                _doCard.Write(Array.ConvertAll<bool, byte>(buffer, x => x ? (byte)1 : (byte)0));
            }
        }

        protected override void WriteAo(int offset, short[] buffer)
        {
        }
    }
}
