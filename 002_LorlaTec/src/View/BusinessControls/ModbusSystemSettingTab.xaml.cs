/*
 * Code-behind for a settings tab user control that only loads the XAML markup defining it.
 */
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// ModbusSystemSettingTab.xaml 的交互逻辑
    /// </summary>
    public partial class ModbusSystemSettingTab : UserControl
    {
        public ModbusSystemSettingTab()
        {
            InitializeComponent();
        }
    }
}
