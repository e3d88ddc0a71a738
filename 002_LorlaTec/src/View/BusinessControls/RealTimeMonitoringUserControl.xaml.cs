/*
 * Code-behind for the real-time monitoring user control; it only loads the XAML markup that
 * defines it.
 */
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// RealTimeMonitoringUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class RealTimeMonitoringUserControl : UserControl
    {
        public RealTimeMonitoringUserControl()
        {
            InitializeComponent();
        }
    }
}
