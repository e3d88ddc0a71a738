using LorlaTec.Service;
using LorlaTec.ViewModel;
using System.Windows;

namespace LorlaTec
{
    /// <summary>
    /// Shows MainViewModel's tabs: they are built when the window has loaded, and MainViewModel's close
    /// handler runs when the window closes.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var main = BootStrapper.Resolve<MainViewModel>();
            Loaded += (sender, e) => main.LoadedCommand.Execute(null);
            Closing += (sender, e) => main.Closed.Execute(null);
        }
    }
}
