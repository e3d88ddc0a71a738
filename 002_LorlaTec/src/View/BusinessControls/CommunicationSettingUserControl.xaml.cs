/*
 * Code-behind for the communication settings user control; it only loads its XAML markup, which
 * defines the page.
 */
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// CommunicationSettingUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class CommunicationSettingUserControl : UserControl
    {
        public CommunicationSettingUserControl()
        {
            InitializeComponent();
        }
    }
}
