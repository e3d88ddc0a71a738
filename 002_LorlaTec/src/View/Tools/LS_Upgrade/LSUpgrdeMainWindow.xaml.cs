/*
 * Code-behind for an upgrade tool window that only loads the XAML markup defining it.
 */
using System.Windows;

namespace LorlaTec.View.Tools.LS_Upgrade
{
    /// <summary>
    /// LSUpgrdeMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LSUpgrdeMainWindow : Window
    {
        public LSUpgrdeMainWindow()
        {
            InitializeComponent();
        }
    }
}
