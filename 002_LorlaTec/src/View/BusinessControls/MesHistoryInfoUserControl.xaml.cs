/*
 * Code-behind for the MES history user control; it only loads its XAML markup, which defines it.
 */
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// MesHistoryInfoUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class MesHistoryInfoUserControl : UserControl
    {
        public MesHistoryInfoUserControl()
        {
            InitializeComponent();
        }
    }
}
