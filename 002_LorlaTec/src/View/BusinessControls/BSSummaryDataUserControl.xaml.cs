/*
 * Code-behind for a user control that only loads its XAML markup; its content and behaviour come
 * from that markup.
 */
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// BSSummaryDataUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class BSSummaryDataUserControl : UserControl
    {
        public BSSummaryDataUserControl()
        {
            InitializeComponent();
        }
    }
}
