using LorlaTec.Model;
using LorlaTec.Service;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// CommunicationConfigSettingControl.xaml 的交互逻辑
    /// </summary>
    public partial class CommunicationConfigSettingControl : UserControl
    {
        public CommunicationConfigSettingControl()
        {
            InitializeComponent();
        }

        private static ConfigManager ConfigManager => BootStrapper.Resolve<ConfigManager>();

        /// <summary>
        /// One row per writable setting of SysConfig, named after its property.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            object sysConfig = ConfigManager.SysConfig;
            ConfigGrid.ItemsSource = sysConfig.GetType().GetProperties()
                .Where(p => p.CanRead && p.CanWrite)
                .Select(p => new CommunicationConfigPropertyChange(p.Name, p.GetValue(sysConfig), p.PropertyType.Name))
                .ToList();
        }

        /// <summary>
        /// Sets each changed value (ConfigManager.SetSetting: converted to its property's type, a
        /// password encrypted) and saves the settings file. A value that does not convert stops the
        /// write and is named in the message.
        /// </summary>
        private void Write_OnClick(object sender, RoutedEventArgs e)
        {
            ConfigGrid.CommitEdit(DataGridEditingUnit.Row, true);
            foreach (CommunicationConfigPropertyChange change in ConfigGrid.Items)
            {
                if (Equals(change.NewValue, change.OldValue))
                {
                    continue;
                }
                try
                {
                    ConfigManager.SetSetting(change.Title, (object)change.NewValue);
                }
                catch (Exception)
                {
                    MessageBox.Show($"{change.Title}: {change.NewValue}");
                    return;
                }
            }
            ConfigManager.Save(false);
            OnLoaded(sender, e);
        }
    }
}
