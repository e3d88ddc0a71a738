/*
 * Code-behind for the summary data user control; it only loads its XAML markup, which defines it.
 */
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// SummaryDataUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class SummaryDataUserControl : UserControl
    {
        public SummaryDataUserControl()
        {
            InitializeComponent();
        }
    }
}
