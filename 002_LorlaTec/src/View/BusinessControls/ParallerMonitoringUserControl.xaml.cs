using LorlaTec.Service;
using LorlaTec.ViewModel;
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
            // NewParallerMonitoringViewModel builds this grid's columns ("GenColumn") and scrolls it to each new row ("ScrollLast").
            BootStrapper.Resolve<NewParallerMonitoringViewModel>().DataGrid = ParallerDataGrid;
        }
    }
}
