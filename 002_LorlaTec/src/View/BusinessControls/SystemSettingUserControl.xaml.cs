using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Model.Setting;
using LorlaTec.ViewModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// SystemSettingUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class SystemSettingUserControl : UserControl
    {
        public SystemSettingUserControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty SystemConfigArrayProperty =
            DependencyProperty.Register("SystemConfigArray", typeof(ObservableCollection<SystemSettingPack>), typeof(SystemSettingUserControl), new PropertyMetadata(null));

        /// <summary>
        /// The system setting packs shown; MainViewModel sets them again whenever BMS.SystemCfgs is
        /// replaced.
        /// </summary>
        public ObservableCollection<SystemSettingPack> SystemConfigArray
        {
            get => (ObservableCollection<SystemSettingPack>)GetValue(SystemConfigArrayProperty);
            set => SetValue(SystemConfigArrayProperty, value);
        }

        /// <summary>
        /// The password goes to BMS.Password, which hands it on under "PwdChange"; MainViewModel then
        /// switches the role.
        /// </summary>
        private void Password_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((MainViewModel)DataContext).BmsInstance.Password = ((PasswordBox)sender).Password;
        }

        /// <summary>
        /// Each keystroke goes to MainViewModel on the "cPwdChange" token, which sets BMS.PwdCheck
        /// when the text matches the check password.
        /// </summary>
        private void CheckPassword_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(((PasswordBox)sender).Password, "cPwdChange");
        }
    }
}
