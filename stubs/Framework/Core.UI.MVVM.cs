// Stand-in for the external equipment framework (Aitex.Core.UI.MVVM): a view model polled on a timer
// while it is enabled.
using System.ComponentModel;
using System.Threading;

namespace Aitex.Core.UI.MVVM
{
    public class TimerViewModelBase : INotifyPropertyChanged
    {
        private readonly Timer _timer;

        public TimerViewModelBase(string name)
        {
            _timer = new Timer(_ => Poll(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void EnableTimer(bool enable)
        {
            _timer.Change(enable ? 0 : Timeout.Infinite, enable ? 1000 : Timeout.Infinite);
        }

        public void InvokePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void Poll() { }
    }
}
