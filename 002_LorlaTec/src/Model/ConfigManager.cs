using GalaSoft.MvvmLight;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Service;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;

namespace LorlaTec.Model
{
    /// <summary>
    /// Holds the program's settings (SysConfig) and the selected protocol, and keeps them in
    /// SystemSetting.json beside the program.
    /// </summary>
    public class ConfigManager : ObservableObject
    {
        public static readonly string DefaultSettingFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SystemSetting.json");

        private readonly string settingFile;

        public ConfigManager() : this(DefaultSettingFile)
        {
        }

        /// <summary>
        /// Loads the settings file when there is one; otherwise starts from the defaults.
        /// </summary>
        public ConfigManager(string settingFile)
        {
            this.settingFile = settingFile;
            if (File.Exists(settingFile))
            {
                SysConfig = JsonConvert.DeserializeObject<SystemSetting>(File.ReadAllText(settingFile)) ?? new SystemSetting();
            }
        }

        private SystemSetting sysConfig = new SystemSetting();
        public SystemSetting SysConfig
        {
            get { return sysConfig; }
            set { Set(nameof(SysConfig), ref sysConfig, value); }
        }

        /// <summary>
        /// The protocol enum member name the link is registered under. Empty in a new settings file,
        /// where the first protocol in the build is taken.
        /// </summary>
        public string SelectedProtocolName
        {
            get
            {
                if (string.IsNullOrEmpty(SysConfig.ProtocolName))
                {
                    SysConfig.ProtocolName = BootStrapper.ProtocolNames.FirstOrDefault() ?? string.Empty;
                }
                return SysConfig.ProtocolName;
            }
            set
            {
                SysConfig.ProtocolName = value;
                RaisePropertyChanged(nameof(SelectedProtocolName));
            }
        }

        private int configClickCount;
        /// <summary>
        /// Counts the clicks that reveal the configuration file tab (from the fifth on).
        /// </summary>
        public int ConfigClickCount
        {
            get { return configClickCount; }
            set { Set(nameof(ConfigClickCount), ref configClickCount, value); }
        }

        /// <summary>
        /// Writes the settings file. With refreshInterface the selected protocol's pages are rebuilt
        /// afterwards, as after a protocol change.
        /// </summary>
        public void Save(bool refreshInterface = false)
        {
            File.WriteAllText(settingFile, JsonConvert.SerializeObject(SysConfig, Formatting.Indented));
            if (refreshInterface)
            {
                RefreshInterfaceControls();
            }
        }

        /// <summary>
        /// Rebuilds the parameter and system setting pages of the selected protocol with empty values.
        /// Nothing is sent to the pack.
        /// </summary>
        public void UpdateSettingParameters()
        {
            if (!BootStrapper.IsRegistered<CommunicationLink>(SelectedProtocolName))
            {
                return;
            }
            CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(SelectedProtocolName);
            BMS bms = BootStrapper.Resolve<BMS>();
            bms.FormCfg1 = link.GenFormConfig1();
            bms.FormCfg2 = link.GenFormConfig2();
            bms.BmsCfgs = link.GenSettingPack();
            bms.SystemCfgs = link.GenSystemSettingPack();
        }

        /// <summary>
        /// Shows the selected protocol's pages: the pages and pack states it shows (InitMonitoringData),
        /// its setting pages, then whatever the link itself refreshes (monitoring entries).
        /// </summary>
        public void RefreshInterfaceControls()
        {
            if (!BootStrapper.IsRegistered<CommunicationLink>(SelectedProtocolName))
            {
                return;
            }
            BootStrapper.Resolve<CommunicationLink>(SelectedProtocolName).InitMonitoringData();
            UpdateSettingParameters();
            BootStrapper.Resolve<CommunicationLink>(SelectedProtocolName).RefreshInterfaceControls();
        }

        /// <summary>
        /// Sets the setting of that property name to the value typed in the configuration file tab,
        /// converted to the property's type. A password is stored as StrEncrypt.Encrypt gives it, the
        /// form the role switch compares the typed password with; an empty one stays empty (no
        /// password, no role).
        /// </summary>
        public void SetSetting(string name, object value)
        {
            var property = SysConfig.GetType().GetProperty(name);
            object converted = Convert.ChangeType(value, property.PropertyType);
            if (name.EndsWith("Password") && !string.IsNullOrEmpty((string)converted))
            {
                converted = StrEncrypt.Encrypt((string)converted);
            }
            property.SetValue(SysConfig, converted);
        }
    }
}
