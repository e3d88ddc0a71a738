using LorlaTec.ViewModel;
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// SaveRecordsUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class SaveRecordsUserControl : UserControl
    {
        public SaveRecordsUserControl()
        {
            InitializeComponent();
            // The view model builds the grid's columns from the protocol's record layout.
            if (DataContext is SaveRecordsViewModel viewModel)
            {
                viewModel.RecordsGrid = RecordsGrid;
            }
        }
    }
}
