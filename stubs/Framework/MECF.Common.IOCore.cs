// Stand-in for the external equipment framework (MECF.Framework.Common.IOCore): an IO point as the IO view shows it.
using System.ComponentModel;

namespace MECF.Framework.Common.IOCore
{
    public class NotifiableIoItem : INotifyPropertyChanged
    {
        public NotifiableIoItem() { }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Address { get; set; }
        public bool BoolValue { get; set; }
        public string Description { get; set; }
        public int Index { get; set; }
        public string Name { get; set; }
        public short ShortValue { get; set; }

        public void InvokePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
