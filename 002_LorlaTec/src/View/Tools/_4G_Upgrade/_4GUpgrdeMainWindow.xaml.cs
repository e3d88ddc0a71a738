/*
 * Code-behind for another upgrade tool window; it only loads the XAML markup that defines it.
 */
using System.Windows;

namespace LorlaTec.View.Tools._4G_Upgrade
{
    /// <summary>
    /// _4GUpgrdeMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class _4GUpgrdeMainWindow : Window
    {
        public _4GUpgrdeMainWindow()
        {
            InitializeComponent();
        }
    }
}
