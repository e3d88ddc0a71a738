using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// ParallerMonitoringUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ParallerMonitoringUserControl : UserControl
    {
        public ParallerMonitoringUserControl()
        {
            InitializeComponent();
        }
    }
}
