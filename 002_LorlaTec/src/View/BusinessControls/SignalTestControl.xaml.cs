/*
 * Code-behind for a signal test user control that only loads the XAML markup defining it.
 */
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// SignalTestControl.xaml 的交互逻辑
    /// </summary>
    public partial class SignalTestControl : UserControl
    {
        public SignalTestControl()
        {
            InitializeComponent();
        }
    }
}
