/*
 * Code-behind for a parameter setting user control that only loads its XAML markup, which defines
 * it.
 */
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// ParameterSetting2UserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ParameterSetting2UserControl : UserControl
    {
        public ParameterSetting2UserControl()
        {
            InitializeComponent();
        }
    }
}
