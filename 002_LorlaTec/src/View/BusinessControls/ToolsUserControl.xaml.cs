/*
 * Code-behind for the tools user control that only loads the XAML markup defining it.
 */
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// ToolsUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ToolsUserControl : UserControl
    {
        public ToolsUserControl()
        {
            InitializeComponent();
        }
    }
}
