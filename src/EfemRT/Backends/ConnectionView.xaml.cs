/*
 * Code-behind for a user control that builds its own ConnectionViewModel as DataContext and ties
 * that view model's timer to visibility: each time IsVisible changes, the new value is passed to
 * EnableTimer.
 */
using Aitex.Core.UI.MVVM;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EfemRT.Backends
{
    public partial class ConnectionView : UserControl
    {
        public ConnectionView()
        {
            InitializeComponent();
            this.DataContext = new ConnectionViewModel();
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(IOView_IsVisibleChanged);
        }

        private void IOView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (this.DataContext as TimerViewModelBase).EnableTimer((bool)e.NewValue);
        }
    }
}
