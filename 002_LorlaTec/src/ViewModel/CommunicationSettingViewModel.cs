using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Model;
using LorlaTec.Service;
using System.Collections.Generic;

namespace LorlaTec.ViewModel
{
    /// <summary>
    /// Host settings page: the protocol the program talks (the link registered under that name)
    /// and the program's own settings, kept by ConfigManager.
    /// </summary>
    public class CommunicationSettingViewModel : ViewModelBase
    {
        public CommunicationSettingViewModel(ConfigManager configManager)
        {
            ConfigManager = configManager;
        }

        public ConfigManager ConfigManager { get; }

        public IReadOnlyList<string> ProtocolNames => BootStrapper.ProtocolNames;

        /// <summary>
        /// Choosing another protocol saves it and rebuilds that protocol's pages.
        /// </summary>
        public string SelectedProtocolName
        {
            get { return ConfigManager.SelectedProtocolName; }
            set
            {
                if (value == null || value == ConfigManager.SelectedProtocolName)
                {
                    return;
                }
                ConfigManager.SelectedProtocolName = value;
                ConfigManager.Save(true);
                RaisePropertyChanged(() => SelectedProtocolName);
            }
        }

        /// <summary>
        /// Logging of frames (and the tabs shown with it), saved as soon as it is switched.
        /// </summary>
        public bool Log
        {
            get { return ConfigManager.SysConfig.Log; }
            set
            {
                ConfigManager.SysConfig.Log = value;
                ConfigManager.Save(false);
                RaisePropertyChanged(() => Log);
            }
        }

        /// <summary>
        /// Each click counts towards revealing the configuration file tab (from the fifth on).
        /// </summary>
        public RelayCommand ConfigClickCommand => new RelayCommand(() => ConfigManager.ConfigClickCount++);
    }
}
