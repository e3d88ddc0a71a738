/*
 * Code-behind for a user control that only loads its XAML markup, which defines it.
 */
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// MesDataCheckControl.xaml 的交互逻辑
    /// </summary>
    public partial class MesDataCheckControl : UserControl
    {
        public MesDataCheckControl()
        {
            InitializeComponent();
        }
    }
}
