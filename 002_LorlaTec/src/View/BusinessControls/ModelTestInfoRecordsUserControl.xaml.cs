/*
 * Code-behind for the model test records user control; it only loads the XAML markup that defines
 * it.
 */
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// ModelTestInfoRecordsUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ModelTestInfoRecordsUserControl : UserControl
    {
        public ModelTestInfoRecordsUserControl()
        {
            InitializeComponent();
        }
    }
}
