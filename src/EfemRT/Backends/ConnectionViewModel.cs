/*
 * Poll copies four data-center values into the properties and only then notifies a change for
 * each, so a bound view that reacts to the first notice already finds all four updated.
 */
using Aitex.Core.RT.DataCenter;
using Aitex.Core.UI.MVVM;

namespace EfemRT.Backends
{
    /// <summary>
    /// Host connection data that EfemEntity publishes, refreshed while the view is visible.
    /// </summary>
    public class ConnectionViewModel : TimerViewModelBase
    {
        public bool IsCommunicationReady { get; set; }
        public string ServerStatus { get; set; }
        public bool IsOnlineMode { get; set; }
        public bool IsHold { get; set; }

        public ConnectionViewModel() : base("ConnectionViewModel")
        {
        }

        protected override void Poll()
        {
            // Each bool cast unboxes: a null or a non-bool value throws, ending this Poll before
            // any notification.
            IsCommunicationReady = (bool)DATA.Poll("Efem.IsCommunicationReady");
            ServerStatus = (string)DATA.Poll("System.ServerStatus");
            IsOnlineMode = (bool)DATA.Poll("System.IsOnlineMode");
            IsHold = (bool)DATA.Poll("System.IsHold");
            InvokePropertyChanged(nameof(IsCommunicationReady));
            InvokePropertyChanged(nameof(ServerStatus));
            InvokePropertyChanged(nameof(IsOnlineMode));
            InvokePropertyChanged(nameof(IsHold));
        }
    }
}
