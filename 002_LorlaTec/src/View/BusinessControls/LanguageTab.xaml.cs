using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// LanguageTab.xaml 的交互逻辑
    /// </summary>
    public partial class LanguageTab : UserControl
    {
        public LanguageTab()
        {
            InitializeComponent();
            LanguageList.ItemsSource = languages;
            LanguageList.SelectedIndex = BootStrapper.Resolve<ConfigManager>().SysConfig.Language;
        }

        /// <summary>
        /// The language dictionaries, indexed by LanguageTypeEnum (EN_US 0, ZH_CN 1).
        /// </summary>
        private readonly List<LanguageLink> languages = new List<LanguageLink>
        {
            new LanguageLink("English", new Uri($"pack://application:,,,/LorlaTec;component/src/Assets/Languages/{LanguageTypeEnum.EN_US}.xaml")),
            new LanguageLink("简体中文", new Uri($"pack://application:,,,/LorlaTec;component/src/Assets/Languages/{LanguageTypeEnum.ZH_CN}.xaml")),
        };

        /// <summary>
        /// Loads the chosen dictionary, keeps the choice in the settings file, and has the tab headers
        /// and the parallel monitoring address list look their texts up again.
        /// </summary>
        private void LanguageList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();
            if (LanguageList.SelectedIndex < 0 || LanguageList.SelectedIndex == configManager.SysConfig.Language)
            {
                return;
            }

            ResourceManager.Current.SetLanguageSource(languages[LanguageList.SelectedIndex].Link);
            configManager.SysConfig.Language = LanguageList.SelectedIndex;
            configManager.Save(false);
            BootStrapper.Resolve<MainViewModel>().OnLanguageChanged();
            Messenger.Default.Send(new object(), "ChangeAdrs");
        }
    }
}
