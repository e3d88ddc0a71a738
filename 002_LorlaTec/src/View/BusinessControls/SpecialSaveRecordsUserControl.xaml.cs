/*
 * Loads the control's XAML, then binds it to a new view model built from its grid and resolved
 * services.
 */
using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.ViewModel;
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// SpecialSaveRecordsUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class SpecialSaveRecordsUserControl : UserControl
    {
        public SpecialSaveRecordsUserControl()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which assigns BmsDataGrid; before that call the
            // field would be null.
            this.DataContext = new SpecialSaveRecordsViewModel(this.BmsDataGrid, BootStrapper.Resolve<BMS>(), BootStrapper.Resolve<TaskManager>(), BootStrapper.Resolve<ConfigManager>());
        }
    }
}
