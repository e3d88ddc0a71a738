/*
 * Code-behind for a data check user control that only loads the XAML markup defining it.
 */
using System.Windows.Controls;

namespace LorlaTec.View.项目._31572
{
    /// <summary>
    /// CheckDataUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class CheckDataUserControl : UserControl
    {
        public CheckDataUserControl()
        {
            InitializeComponent();
        }
    }
}
