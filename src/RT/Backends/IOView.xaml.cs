/*
 * Creates the I/O monitor view model on first load or first visibility change, then turns its
 * timer on while the view is visible and off while it is hidden.
 */
using System.Windows;
using System.Windows.Controls;
using Aitex.Core.UI.MVVM;

namespace EFEM.RT.Backends
{
    /// <summary>
    /// Interaction logic for IOMonitorView.xaml
    /// </summary>
    public partial class IOView : UserControl
    {
        public IOView()
        {
            InitializeComponent();
            this.Loaded += IOView_Loaded;
            this.IsVisibleChanged+= new DependencyPropertyChangedEventHandler(IOView_IsVisibleChanged);
        }

        void IOView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Either event may come first, so both handlers create the view model only when none
            // is set.
            if (this.DataContext == null)
            {
                this.DataContext = new IOMonitorViewModel();
            }

            (this.DataContext as TimerViewModelBase).EnableTimer(this.IsVisible);
        }
        void IOView_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext == null)
            {
                this.DataContext = new IOMonitorViewModel();
            }
        }
    }
}
