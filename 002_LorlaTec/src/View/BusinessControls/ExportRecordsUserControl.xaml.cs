/*
 * Code-behind for the export records user control; it only loads the XAML markup that defines it.
 */
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// ExportRecordsUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ExportRecordsUserControl : UserControl
    {
        public ExportRecordsUserControl()
        {
            InitializeComponent();
        }
    }
}
