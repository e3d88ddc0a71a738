/*
 * Code-behind for the port communication user control; it only loads its XAML markup, which
 * defines it.
 */
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// PortCommunicationControl.xaml 的交互逻辑
    /// </summary>
    public partial class PortCommunicationControl : UserControl
    {
        public PortCommunicationControl()
        {
            InitializeComponent();
        }
    }
}
