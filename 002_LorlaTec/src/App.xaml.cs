using GalaSoft.MvvmLight.Threading;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Windows;

namespace LorlaTec
{
    /// <summary>
    /// Builds the container, loads the language dictionary of the saved language
    /// (Assets/Languages/EN_US.xaml or ZH_CN.xaml, named after LanguageTypeEnum) and opens the main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DispatcherHelper.Initialize();
            BootStrapper.Start();
            var language = (LanguageTypeEnum)BootStrapper.Resolve<ConfigManager>().SysConfig.Language;
            ResourceManager.Current.LanguageSource = new Uri($"pack://application:,,,/LorlaTec;component/src/Assets/Languages/{language}.xaml", UriKind.Absolute);
            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
