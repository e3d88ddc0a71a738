/*
 * Gives views one object whose properties each return a view model or shared model by asking the
 * BootStrapper container for it at the moment the property is read. No instance is kept here, so
 * the container's registration for each type decides whether a read yields a new or a shared
 * object. The communication link is looked up by the protocol name held by the configuration
 * manager rather than by type alone.
 */
namespace LorlaTec.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// 总界面
        /// </summary>
        public MainViewModel Main
        {
            // Resolution runs on every read of this getter, not once, so a binding that re-reads
            // Main gets whatever the container's registration yields at that time.
            get
            {
                return LorlaTec.Service.BootStrapper.Resolve<MainViewModel>();
            }
        }
        /// <summary>
        /// 升级助手
        /// </summary>
        public LorlaTec.ViewModel.Tools.LS_Upgrade.LSUpgradeViewModel LSUpgrade
        {
            get
            {
                return LorlaTec.Service.BootStrapper.Resolve<LorlaTec.ViewModel.Tools.LS_Upgrade.LSUpgradeViewModel>();
            }
        }

        /// <summary>
        /// The leading underscore lets the type and property names start after a digit, which C#
        /// identifiers cannot do, so bindings must use _4GUpgrade exactly.
        /// </summary>
        public LorlaTec.ViewModel.Tools._4G_Upgrade._4GUpgradeViewModel _4GUpgrade
        {
            get
            {
                return LorlaTec.Service.BootStrapper.Resolve<LorlaTec.ViewModel.Tools._4G_Upgrade._4GUpgradeViewModel>();
            }
        }
        /// <summary>
        /// 串口连接页面
        /// </summary>
        public LorlaTec.ViewModel.Monitoring.SerialConnectViewModel SerialConnect
        {
            get
            {
                return LorlaTec.Service.BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SerialConnectViewModel>();
            }
        }

        /// <summary>
        /// BMS开关机控制
        /// </summary>
        public LorlaTec.ViewModel.Monitoring.SwitchControlViewModel SwitchControl
        {
            get
            {
                return LorlaTec.Service.BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SwitchControlViewModel>();
            }
        }

        /// <summary>
        /// This type is not namespace-qualified and no using directives exist, so it is found in
        /// LorlaTec.ViewModel or a parent namespace, as are the other unqualified types below.
        /// </summary>
        public CommunicationSettingViewModel CommunicationSetting
        {
            get
            {
                return LorlaTec.Service.BootStrapper.Resolve<CommunicationSettingViewModel>();
            }
        }

        /// <summary>
        /// BMS切换控制
        /// </summary>
        public LorlaTec.ViewModel.Monitoring.BMSChoiceViewModel ChoiceViewModel
        {
            get
            {
                return LorlaTec.Service.BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.BMSChoiceViewModel>();
            }
        }

        public ParallerMonitoringViewModel ParallerMonitoring
        {
            get
            {
                return LorlaTec.Service.BootStrapper.Resolve<ParallerMonitoringViewModel>();
            }
        }

        /// <summary>
        /// ParallerMonitoringViewModel and NewParallerMonitoringViewModel are distinct types, each
        /// resolved on its own, so a view can bind to either.
        /// </summary>
        public NewParallerMonitoringViewModel NewParallerMonitoring
        {
            get
            {
                return LorlaTec.Service.BootStrapper.Resolve<NewParallerMonitoringViewModel>();
            }
        }

        public SaveRecordsViewModel SaveRecords
        {
            get
            {
                return LorlaTec.Service.BootStrapper.Resolve<SaveRecordsViewModel>();
            }
        }


        public SpecialSaveRecordsViewModel SpecialSaveRecords
        {
            get
            {
                return LorlaTec.Service.BootStrapper.Resolve<SpecialSaveRecordsViewModel>();
            }
        }

        public ModelTestInfoRecordsViewModel ModelTestInfoRecords
        {
            get
            {
                return LorlaTec.Service.BootStrapper.Resolve<ModelTestInfoRecordsViewModel>();
            }
        }

        public MesHistoryInfoViewModel MesHistoryInfo
        {
            get
            {
                return LorlaTec.Service.BootStrapper.Resolve<MesHistoryInfoViewModel>();
            }
        }


        public ExportRecordsViewModel ExportRecords
        {
            get
            {
                return LorlaTec.Service.BootStrapper.Resolve<ExportRecordsViewModel>();
            }
        }

        /// <summary>
        /// Exposes the BMS model itself, not a view model; the lowercase name is the binding path
        /// views must use.
        /// </summary>
        public LorlaTec.Model.BMS bms
        {
            get { return LorlaTec.Service.BootStrapper.Resolve<LorlaTec.Model.BMS>(); }
        }
        /// <summary>
        /// Communication reads this property, so the ConfigManager is resolved again each time the
        /// link is requested.
        /// </summary>
        public LorlaTec.Model.ConfigManager CfgManager
        {
            get { return LorlaTec.Service.BootStrapper.Resolve<LorlaTec.Model.ConfigManager>(); }
        }

        public LorlaTec.Abstract.CommunicationLink Communication
        {
            // The lookup is keyed by SelectedProtocolName, so changing that name switches which
            // registered CommunicationLink the next read returns; a name with no registration
            // leaves the outcome to the container.
            get { return LorlaTec.Service.BootStrapper.Resolve<LorlaTec.Abstract.CommunicationLink>(CfgManager.SelectedProtocolName); }
        }
    }
}
