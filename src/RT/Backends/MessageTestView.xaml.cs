/*
 * WPF code-behind for a user control whose layout comes from its paired XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace EFEM.RT.Backends
{
    public partial class MessageTestView : UserControl
    {
        public MessageTestView()
        {
            // Loads the XAML content; named elements stay null until this runs.
            InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
        }
    }
}
