/*
 * Code-behind for the parameter setting user control, which loads its XAML markup and exposes one
 * bindable collection of setting packs for that markup to show.
 */
using LorlaTec.Model.Setting;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace LorlaTec.View.BusinessControls
{
    /// <summary>
    /// ParameterSettingUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ParameterSettingUserControl : UserControl
    {
        public ParameterSettingUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The collection is a dependency property, so it can be the target of a binding set from
        /// outside the control. Its default is null, so until something sets it the control has no
        /// packs to show.
        /// </summary>
        public static readonly DependencyProperty BMSConfigArrayProperty =
            DependencyProperty.Register("BMSConfigArray", typeof(ObservableCollection<BMSSettingPack>), typeof(ParameterSettingUserControl), new PropertyMetadata(null));

        /// <summary>
        /// The setting packs shown; MainViewModel sets them again whenever BMS.BmsCfgs is replaced.
        /// </summary>
        public ObservableCollection<BMSSettingPack> BMSConfigArray
        {
            get => (ObservableCollection<BMSSettingPack>)GetValue(BMSConfigArrayProperty);
            set => SetValue(BMSConfigArrayProperty, value);
        }
    }
}
