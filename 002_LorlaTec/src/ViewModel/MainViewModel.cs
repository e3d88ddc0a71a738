/*
 * Main window view model: it builds the tab set when the view loads, keeps each tab's visibility
 * in step with flags on the shared BMS object and the configuration, and exposes commands that
 * send frames to the connected device. Many device commands follow one sequence on a background
 * task. They stop the shared TaskManager's polling and abort if that fails, then clear its
 * Analysed flag. Next they enqueue frames built by the CommunicationLink resolved for
 * ConfigManager.SelectedProtocolName, wait fixed times, show a notice on the UI thread and resume
 * polling. Password checks, parameter files and launching external tools are handled locally, with
 * role and check results written back into the BMS object.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using Panuon.UI.Silver.Core;
using LorlaTec.Common;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.View.BusinessControls;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using LorlaTec.Abstract;
using LorlaTec.View.Tools.LS_Upgrade;
using LorlaTec.View.Tools._4G_Upgrade;
using Microsoft.Win32;

namespace LorlaTec.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field of the ConfigManager property. ClearParameter calls through this field
        /// directly, so it sees the same instance the property returns.
        /// </summary>
        private ConfigManager configmanager;
        /// <summary>
        /// Set once in the constructor and used as the transfer queue and polling controller by the
        /// device commands. Several steps instead set Analysed through
        /// BootStrapper.Resolve&lt;TaskManager&gt;(), which is the same object only when the
        /// container hands out the instance given here.
        /// </summary>
        private TaskManager taskManager;

        /// <summary>
        /// Resolved again on every read by the selected protocol name, so changing
        /// SelectedProtocolName switches the link at the next access. The commands below do not use
        /// this property; each resolves the link the same way on its own.
        /// </summary>
        public CommunicationLink CommunicationLink => BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);

        /// <summary>
        /// 程序关闭事件
        /// </summary>
        private void ClosedHandler()
        {
            // BootStrapper.Stop must run first, because Environment.Exit ends the process with
            // exit code 0 and nothing after it executes.
            BootStrapper.Stop();
            Environment.Exit(0);
        }

        /// <summary>
        /// The only selection flag that starts as true; all the others start false.
        /// </summary>
        private bool _isRealMonitorSelected = true;
        public bool IsRealMonitorSelected
        {
            get { return _isRealMonitorSelected; }
            set
            {
                _isRealMonitorSelected = value;
                RaisePropertyChanged("IsRealMonitorSelected");
            }
        }

        private bool isParallerMonitorSelected = false;

        public bool IsParallerMonitorSelected
        {
            get { return isParallerMonitorSelected; }
            set
            {
                isParallerMonitorSelected = value;
                RaisePropertyChanged("IsParallerMonitorSelected");
            }
        }

        private bool isExportRecordsSelected = false;

        public bool IsExportRecordsSelected
        {
            get { return isExportRecordsSelected; }
            set
            {
                isExportRecordsSelected = value;
                // Loaded runs on every assignment of true, including one that repeats the current
                // value, so each selection of the export tab reloads its data.
                if (value)
                {
                    BootStrapper.Resolve<ExportRecordsViewModel>().Loaded();
                }
                RaisePropertyChanged("IsExportRecordsSelected");
            }
        }

        private bool isSaveRecordsSelected = false;

        public bool IsSaveRecordsSelected
        {
            get { return isSaveRecordsSelected; }
            set
            {
                isSaveRecordsSelected = value;
                RaisePropertyChanged("IsSaveRecordsSelected");
            }
        }

        private bool isParameterSettingSelected = false;

        public bool IsParameterSettingSelected
        {
            get { return isParameterSettingSelected; }
            set
            {
                isParameterSettingSelected = value;
                RaisePropertyChanged("IsParameterSettingSelected");
            }
        }

        private bool isSystemSettingSelected = false;

        public bool IsSystemSettingSelected
        {
            get { return isSystemSettingSelected; }
            set
            {
                isSystemSettingSelected = value;
                RaisePropertyChanged("IsSystemSettingSelected");
            }
        }

        private bool isCommunicationSettingSelected = false;

        public bool IsCommunicationSettingSelected
        {
            get { return isCommunicationSettingSelected; }
            set
            {
                isCommunicationSettingSelected = value;
                if (value)
                {
                    // GetPortNames gives only the ports present at this moment, so a port plugged
                    // in later shows up only when the communication tab is selected again.
                    BootStrapper.Resolve<SerialConnectViewModel>().SerialPortNames =
                        new List<string>(SerialPort.GetPortNames());
                }
                RaisePropertyChanged("IsCommunicationSettingSelected");
            }
        }

        private bool isHardwareTestSelected = false;

        public bool IsHardwareTestSelected
        {
            get { return isHardwareTestSelected; }
            set
            {
                isHardwareTestSelected = value;
                RaisePropertyChanged("IsHardwareTestSelected");
            }
        }

        private bool isAppletsSelected = false;

        public bool IsAppletsSelected
        {
            get { return isAppletsSelected; }
            set
            {
                isAppletsSelected = value;
                RaisePropertyChanged("IsAppletsSelected");
            }
        }

        /// <summary>
        /// Get-only and filled by InitializeStaticTabs and TabItemsAddItems. The visibility
        /// handlers find entries in it by the type of their Content.
        /// </summary>
        public ObservableCollection<TabItemModel> TabItems { get; } = new ObservableCollection<TabItemModel>();

        private TabItemModel _selectTab = null;
        public TabItemModel SelectedTab
        {
            get { return _selectTab; }
            set
            {
                // Set raises the change before the two flags are updated. Both flags are
                // reassigned on every selection, so moving to any other tab, or to null, turns
                // them false, and returning turns them true again, which reruns their refresh.
                Set(ref _selectTab, value);
                // Opening these tabs refreshes their lists.
                IsCommunicationSettingSelected = value?.Content is CommunicationSettingUserControl;
                IsExportRecordsSelected = value?.Content is ExportRecordsUserControl;
            }
        }

        /// <summary>
        /// Backing field of BmsInstance. The 31572 commands and MesReadCommand read this field
        /// directly instead of the property.
        /// </summary>
        private BMS bmsInstance = null;
        /// <summary>
        /// BMS示例
        /// </summary>
        public BMS BmsInstance
        {
            get
            {
                return bmsInstance;
            }
            set
            {
                bmsInstance = value;
                RaisePropertyChanged("BmsInstance");
            }
        }

        /// <summary>
        /// 读取MCU信息命令
        /// </summary>
        public RelayCommand ReadMCUInfoCommand { get; set; }
        /// <summary>
        /// 读取参数
        /// </summary>
        public RelayCommand ReadParameterCommand { get; set; }
        /// <summary>
        /// 写入参数
        /// </summary>
        public RelayCommand WriteParameterCommand { get; set; }
        /// <summary>
        /// 复位参数
        /// </summary>
        public RelayCommand ResetParameterCommand { get; set; }
        /// <summary>
        /// 清空参数
        /// </summary>
        public RelayCommand ClearParameterCommand { get; set; }
        /// <summary>
        /// 写入逆变器协议
        /// </summary>
        public RelayCommand WriteProtocol { get; set; }
        /// <summary>
        /// 读取逆变器协议
        /// </summary>
        public RelayCommand ReadProtocol { get; set; }

        public RelayCommand CloseFangDaoCommand { get; set; }

        public RelayCommand ReadFangDaoPasswordCommand { get; set; }

        public RelayCommand SettingTestModel { get; set; }

        public RelayCommand SettingTestWatchdog { get; set; }

        /// <summary>
        /// 导出参数
        /// </summary>
        public RelayCommand ExportParameterCommand { get; set; }
        /// <summary>
        /// 导入参数
        /// </summary>
        public RelayCommand IncludeParameterCommand { get; set; }

        /// <summary>
        /// 通过指令名称获取介质任务列表具体功能函数
        /// </summary>
        public RelayCommand<string> C_0xAllHCommand
        {
            get
            {
                // Each read of the property builds a new command. Its string argument is taken as
                // the name of a method on the resolved link's runtime type.
                return new RelayCommand<string>(o =>
                {
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);

                    // 使用反射获取方法
                    var methodInfo = communicationLink.GetType().GetMethod(o);

                    if (methodInfo != null)
                    {
                        try
                        {
                            // 检查方法签名 - 是否需要参数
                            var parameters = methodInfo.GetParameters();

                            if (parameters.Length == 1)
                            {
                                // 有参数方法
                                var arg1 = new[] { null as object };
                                // Whatever the method returns is handed to
                                // CheckConnect2TransferEnqueue with 0 as its second argument. The
                                // zero-parameter branch below does the same.
                                GlobalMaster.CheckConnect2TransferEnqueue(methodInfo.Invoke(communicationLink, arg1), 0);
                            }
                            else if (parameters.Length == 0)
                            {
                                // 无参数方法
                                GlobalMaster.CheckConnect2TransferEnqueue(methodInfo.Invoke(communicationLink, null), 0);
                            }
                            else
                            {
                                // This is thrown inside the try, so, like any exception the
                                // invoked method raises, it is only written to the console and no
                                // frame is enqueued.
                                throw new InvalidOperationException($"方法 {o} 需要 {parameters.Length} 个参数，但当前实现只支持 0 或 1 个参数");
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// 通过指令名称获取特殊任务列表具体功能函数
        /// </summary>
        public RelayCommand<string> C_0xFFHCommand
        {
            get
            {
                return new RelayCommand<string>(o =>
                {
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                    // The argument is read as hexadecimal, so "E2" gives 0xE2 (226). Text that is
                    // not hexadecimal throws FormatException, and a value above FF, such as "1FF",
                    // throws OverflowException, both outside any try.
                    var cmd = Convert.ToByte(o, 16);
                    // 0xE2 and 0xE3 are preceded by a 0xE1 frame, and 0xEC and 0xED by a 0xEB
                    // frame. Every other value goes straight to the final enqueue. For "EC" the
                    // trace is: 0xEB enqueued, TakeRunStatus waits 800 ms then 600 ms, then 0xEC
                    // enqueued. These sleeps run on the thread executing the command, since no
                    // task is started here.
                    switch (cmd)
                    {
                        case 0xE2:
                        case 0xE3:
                            GlobalMaster.CheckConnect2TransferEnqueue(communicationLink.C_0xFFH(0xE1));
                            TakeRunStatus(800);
                            TakeRunStatus(600);
                            break;
                        case 0xEC:
                        case 0xED:
                            GlobalMaster.CheckConnect2TransferEnqueue(communicationLink.C_0xFFH(0xEB));
                            TakeRunStatus(800);
                            TakeRunStatus(600);
                            break;
                    }

                    // Runs for every value after the switch, so each code is sent exactly once
                    // itself, whether or not a preceding frame was sent.
                    GlobalMaster.CheckConnect2TransferEnqueue(communicationLink.C_0xFFH(cmd));
                });
            }
        }

        /// <summary>
        /// 设置系统高压下电允许参数
        /// </summary>
        public RelayCommand SetSystemLockOffCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (BmsInstance.IsConnect)
                    {
                        // The work runs on a background task so that the Thread.Sleep waits below
                        // do not block the caller. When the device is not connected, the command
                        // silently does nothing.
                        Task.Factory.StartNew(() =>
                        {
                            // If polling cannot be stopped, the task ends at once: nothing is
                            // sent, no notice appears and ContinuePolling is not called here.
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }

                            BootStrapper.Resolve<TaskManager>().Analysed = false;

                            CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                            SendPack command = communicationLink.SetHighBatteryCutOffParameters(BmsInstance);
                            // A Cmd of 0 is treated as "no frame": the enqueue and its 800 ms wait
                            // are skipped, but the 600 ms wait and the success notice still
                            // follow.
                            if (command.Cmd != 0)
                            {
                                taskManager.Transfer_Enqueue(command);
                                Thread.Sleep(800);
                            }
                            Thread.Sleep(600);
                            // Notice is a UI element, so it is posted to the dispatcher from the
                            // background task instead of being shown directly.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                            });

                            // Polling resumes only after the waits and the notice have been
                            // posted, so regular polling frames do not interleave with the one
                            // just sent.
                            taskManager.ContinuePolling();
                        });
                    }
                });
            }
        }

        /// <summary>
        /// 设置系统锁定允许参数
        /// </summary>
        public RelayCommand SetSystemLockOnCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (BmsInstance.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }

                            BootStrapper.Resolve<TaskManager>().Analysed = false;

                            CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                            // Same sequence as the command above, except that the frame comes from
                            // SetCalibrationParameters and is built from the whole BMS object.
                            SendPack command = communicationLink.SetCalibrationParameters(BmsInstance);
                            if (command.Cmd != 0)
                            {
                                taskManager.Transfer_Enqueue(command);
                                Thread.Sleep(800);
                            }
                            Thread.Sleep(600);
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                            });

                            taskManager.ContinuePolling();
                        });
                    }
                });
            }
        }

        /// <summary>
        /// 获取系统锁定与高压解锁参数
        /// </summary>
        public RelayCommand GetSystemLockAllStatusCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (BmsInstance.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }

                            BootStrapper.Resolve<TaskManager>().Analysed = false;

                            CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                            // Two read frames are sent one after the other, each only when its Cmd
                            // is not 0 and each followed by 800 ms. With both sent, the task waits
                            // 2.2 s in total before the notice.
                            SendPack command = communicationLink.GetHighBatteryCutOffParameters(BmsInstance.Adr);
                            if (command.Cmd != 0)
                            {
                                taskManager.Transfer_Enqueue(command);
                                Thread.Sleep(800);
                            }

                            command = communicationLink.GetCalibrationParameters(BmsInstance.Adr);
                            if (command.Cmd != 0)
                            {
                                taskManager.Transfer_Enqueue(command);
                                Thread.Sleep(800);
                            }
                            Thread.Sleep(600);
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                            });

                            taskManager.ContinuePolling();
                        });
                    }
                });
            }
        }

        #region MES

        /// <summary>
        /// MES_获取MES数据报文命令
        /// </summary>
        public RelayCommand MesReadCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (BmsInstance.IsConnect)
                    {
                        // The link is resolved on the calling thread before the task starts, and
                        // the task captures that instance.
                        CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);

                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }

                            BootStrapper.Resolve<TaskManager>().Analysed = false;

                            // A full parameter read is queued, then five TakeRunStatus(600) calls
                            // wait 3 s in total while resetting the selected pack's counters
                            // between waits.
                            taskManager.ReadParameter();
                            TakeRunStatus(600);
                            TakeRunStatus(600);
                            TakeRunStatus(600);
                            TakeRunStatus(600);
                            TakeRunStatus(600);


                            //读取充放电数据报文
                            SendPack command = communicationLink.GetPACKCapacityInfo(bmsInstance.Adr);
                            taskManager.Transfer_Enqueue(command);
                            TakeRunStatus(600);
                            // Polling resumes before GetMesReadInfo runs, so that call happens
                            // while regular polling is active again. Its return value is not used
                            // here.
                            taskManager.ContinuePolling();

                            communicationLink.GetMesReadInfo(BmsInstance.Adr);

                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("ReadParameter"), 3, MessageBoxIcon.Success);
                            });
                        });
                    }
                });
            }
        }

        /// <summary>
        /// MES_上传MES数据
        /// </summary>
        public RelayCommand MesUpLoadCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (BmsInstance.IsConnect)
                    {

                        // Unlike the read command, this one does not stop polling; it only calls
                        // GetMesUpLoadInfo on a background task and shows no notice.
                        Task.Factory.StartNew(() =>
                       {
                           CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                           communicationLink.GetMesUpLoadInfo(BmsInstance.Adr);
                       });
                    }
                });
            }
        }
        #endregion




        public RelayCommand<string> Switch { get; set; }

        /// <summary>
        /// Assigned in the constructor after the commands are created. InitializeStaticTabs
        /// attaches handlers to the instance present at load time.
        /// </summary>
        public ConfigManager ConfigManager
        {
            get { return configmanager; }
            set
            {
                configmanager = value;
                RaisePropertyChanged("ConfigManager");
            }
        }

        /// <summary>
        /// 程序关闭命令
        /// </summary>
        public RelayCommand Closed { get; }

        /// <summary>
        /// 界面加载命令
        /// </summary>
        public RelayCommand LoadedCommand => new RelayCommand(InitializeStaticTabs);

        /// <summary>
        /// Resolved on every access. Its SelectPack value is used as the index into the TaskManager
        /// communication and TimeOutTimes arrays.
        /// </summary>
        private SerialConnectViewModel serialConnectViewModel => BootStrapper.Resolve<SerialConnectViewModel>();

        /// <summary>
        /// Password field backgrounds start white and turn green only when PasswordChange or
        /// cPasswordChange matches a stored password.
        /// </summary>
        private Brush passwordBackground = new SolidColorBrush(Colors.White);
        private Brush cpasswordBackground = new SolidColorBrush(Colors.White);
        private string newPassword = string.Empty;
        private string newcPassword = string.Empty;

        /// <summary>
        /// 初始化标签栏
        /// </summary>
        private void InitializeStaticTabs()
        {
            // Tabs appear in the order they are added here. Each starting visibility is read from
            // a BMS flag at load time, and the handlers attached at the end of this method keep it
            // updated afterwards.
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "RealTimeMonitoring" },
                Content = new RealTimeMonitoringUserControl(),
                Visibility = BmsInstance.ShowRealTimePage ? Visibility.Visible : Visibility.Collapsed
            });
            // This tab and the next both use the "SummaryData" key, as do the two
            // "ParameterSetting" tabs and the two "SystemSetting" tabs. Which member of a pair
            // shows depends on its flag. TabItemsAddItems, which matches by key, only ever finds
            // the first tab of each pair.
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "SummaryData" },
                Content = new BSSummaryDataUserControl(),
                Visibility = BmsInstance.ShowBSSummaryPage ? Visibility.Visible : Visibility.Collapsed
            });
            // 添加摘要页面
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "SummaryData" },
                Content = new SummaryDataUserControl(),
                Visibility = BmsInstance.ShowSummaryPage ? Visibility.Visible : Visibility.Collapsed
            });

            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "ParallerMonitoring" },
                Content = new ParallerMonitoringUserControl(),
                Visibility = BmsInstance.ShowParallerPage ? Visibility.Visible : Visibility.Collapsed
            });
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "SaveRecord" },
                Content = new SaveRecordsUserControl(),
                Visibility = BmsInstance.ShowHistoryPage ? Visibility.Visible : Visibility.Collapsed
            });
            // Visibility here comes from the configuration's Log setting, not from a BMS flag, and
            // it is updated by the ConfigManager and SysConfig handlers below.
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "ModelRecord" },
                Content = new ModelTestInfoRecordsUserControl(),
                Visibility = ConfigManager.SysConfig.Log ? Visibility.Visible : Visibility.Collapsed
            });
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "ExportRecord" },
                Content = new ExportRecordsUserControl(),
                Visibility = BmsInstance.ShowExportPage ? Visibility.Visible : Visibility.Collapsed
            });
            // The control receives the BmsCfgs array held at load time. When BMS raises a change
            // for BmsCfgs, the handler below passes the new array in.
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "ParameterSetting" },
                Content = new ParameterSettingUserControl() { BMSConfigArray = BmsInstance.BmsCfgs },
                Visibility = BmsInstance.ShowParaSettingPage ? Visibility.Visible : Visibility.Collapsed
            });
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "ParameterSetting" },
                Content = new ParameterSetting2UserControl(),
                Visibility = BmsInstance.ShowParaSetting2Page ? Visibility.Visible : Visibility.Collapsed
            });
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "SystemSetting" },
                Content = new SystemSettingUserControl() { SystemConfigArray = BmsInstance.SystemCfgs },
                Visibility = BmsInstance.ShowSysSettingPage ? Visibility.Visible : Visibility.Collapsed
            });
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "SystemSetting" },
                Content = new ModbusSystemSettingTab(),
                Visibility = BmsInstance.ShowModbusSysSettingPage ? Visibility.Visible : Visibility.Collapsed
            });
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "SignalTest" },
                Content = new SignalTestControl(),
                Visibility = BmsInstance.ShowSignalTest ? Visibility.Visible : Visibility.Collapsed
            });
            // No Visibility is set here or on the language tab, so both keep TabItemModel's
            // default, and no handler below changes them.
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "upperSetting" },
                Content = new CommunicationSettingUserControl(),
            });

            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "Tools" },
                Content = new ToolsUserControl(),
                Visibility = BmsInstance.ShowTool ? Visibility.Visible : Visibility.Collapsed
            });
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "LanguageSetting" },
                Content = new LanguageTab(),
            });
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "Test" },
                Content = new View.项目._31572.CheckDataUserControl(),
                Visibility = BmsInstance.ShowTest ? Visibility.Visible : Visibility.Collapsed
            });
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "Encryption" },
                Content = new PortCommunicationControl(),
                Visibility = BmsInstance.ShowEncryption ? Visibility.Visible : Visibility.Collapsed
            });
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "MES" },
                Content = new MesDataCheckControl(),
                Visibility = BmsInstance.ShowMesPage ? Visibility.Visible : Visibility.Collapsed
            });
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "MesHistory" },
                Content = new MesHistoryInfoUserControl(),
                Visibility = BmsInstance.ShowMesPage ? Visibility.Visible : Visibility.Collapsed
            });
            // Shown only when both the BMS flag and the Log setting are true. All three handlers
            // that touch this tab recompute the same condition.
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "特殊存储信息" },
                Content = new SpecialSaveRecordsUserControl(),
                Visibility = BmsInstance.ShowSpecialHistory && ConfigManager.SysConfig.Log == true ? Visibility.Visible : Visibility.Collapsed
            });
            // Shown once the click counter passes 4, so a count of 5 shows it and 4 keeps it
            // collapsed.
            TabItems.Add(new TabItemModel
            {
                ResourceKey = new[] { "修改文件" },
                Content = new CommunicationConfigSettingControl(),
                Visibility = ConfigManager.ConfigClickCount > 4 ? Visibility.Visible : Visibility.Collapsed
            });

            // Maps a BMS property name to the tab whose Content has the matching control type. The
            // lookups use First, so each of those control types must still be present in TabItems
            // when the event fires. All of them are added above.
            BmsInstance.PropertyChanged += (_,e) =>
            {
                switch (e.PropertyName)
                {
                    // The two configuration arrays are passed into their controls as new
                    // references instead of changing visibility. The lookup uses FirstOrDefault,
                    // but the result is still dereferenced.
                    case nameof(BMS.SystemCfgs):
                        (TabItems.FirstOrDefault(t => t.Content is LorlaTec.View.BusinessControls.SystemSettingUserControl)?.Content as LorlaTec.View.BusinessControls.SystemSettingUserControl).SystemConfigArray = BmsInstance.SystemCfgs;
                        break;
                    case nameof(BMS.BmsCfgs):
                        (TabItems.FirstOrDefault(t => t.Content is LorlaTec.View.BusinessControls.ParameterSettingUserControl)?.Content as LorlaTec.View.BusinessControls.ParameterSettingUserControl).BMSConfigArray =BmsInstance.BmsCfgs;
                        break;
                    case nameof(BMS.ShowSummaryPage):
                        TabItems.First(t => t.Content is LorlaTec.View.BusinessControls.SummaryDataUserControl).Visibility =
                            BmsInstance.ShowSummaryPage ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case nameof(BMS.ShowBSSummaryPage):
                        TabItems.First(t => t.Content is LorlaTec.View.BusinessControls.BSSummaryDataUserControl).Visibility =
                            BmsInstance.ShowBSSummaryPage ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case nameof(BMS.ShowParallerPage):
                        TabItems.First(t => t.Content is LorlaTec.View.BusinessControls.ParallerMonitoringUserControl).Visibility =
                            BmsInstance.ShowParallerPage ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case nameof(BMS.ShowHistoryPage):
                        TabItems.First(t => t.Content is LorlaTec.View.BusinessControls.SaveRecordsUserControl).Visibility =
                            BmsInstance.ShowHistoryPage ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case nameof(BMS.ShowExportPage):
                        TabItems.First(t => t.Content is LorlaTec.View.BusinessControls.ExportRecordsUserControl).Visibility =
                            BmsInstance.ShowExportPage ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case nameof(BMS.ShowParaSettingPage):
                        TabItems.First(t => t.Content is LorlaTec.View.BusinessControls.ParameterSettingUserControl).Visibility =
                            BmsInstance.ShowParaSettingPage ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case nameof(BMS.ShowParaSetting2Page):
                        TabItems.First(t => t.Content is LorlaTec.View.BusinessControls.ParameterSetting2UserControl).Visibility =
                            BmsInstance.ShowParaSetting2Page ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case nameof(BMS.ShowSysSettingPage):
                        TabItems.First(t => t.Content is LorlaTec.View.BusinessControls.SystemSettingUserControl).Visibility =
                            BmsInstance.ShowSysSettingPage ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case nameof(BMS.ShowModbusSysSettingPage):
                        TabItems.First(t => t.Content is LorlaTec.View.BusinessControls.ModbusSystemSettingTab).Visibility =
                            BmsInstance.ShowModbusSysSettingPage ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case nameof(BMS.ShowSignalTest):
                        TabItems.First(t => t.Content is LorlaTec.View.BusinessControls.SignalTestControl).Visibility =
                            BmsInstance.ShowSignalTest ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case nameof(BMS.ShowTool):
                        TabItems.First(t => t.Content is LorlaTec.View.BusinessControls.ToolsUserControl).Visibility =
                            BmsInstance.ShowTool ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case nameof(BMS.ShowTest):
                        TabItems.First(t => t.Content is LorlaTec.View.项目._31572.CheckDataUserControl).Visibility =
                            BmsInstance.ShowTest ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case nameof(BMS.ShowEncryption):
                        TabItems.First(t => t.Content is LorlaTec.View.BusinessControls.PortCommunicationControl).Visibility =
                            BmsInstance.ShowEncryption ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case nameof(BMS.ShowSpecialHistory):
                        TabItems.First(t => t.Content is LorlaTec.View.BusinessControls.SpecialSaveRecordsUserControl).Visibility =
                            BmsInstance.ShowSpecialHistory && ConfigManager.SysConfig.Log == true ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    // One flag drives both MES tabs, so they always show or hide together.
                    case nameof(BMS.ShowMesPage):
                        TabItems.First(t => t.Content is LorlaTec.View.BusinessControls.MesDataCheckControl).Visibility =
                            BmsInstance.ShowMesPage ? Visibility.Visible : Visibility.Collapsed;
                        TabItems.First(t => t.Content is LorlaTec.View.BusinessControls.MesHistoryInfoUserControl).Visibility =
                            BmsInstance.ShowMesPage ? Visibility.Visible : Visibility.Collapsed;
                        break;
                }
            };

            // Reacts to Log as well as to ConfigClickCount. Together with the SysConfig handler
            // below, this means a Log change raised by either object refreshes the log and special
            // history tabs.
            ConfigManager.PropertyChanged += (_,e) =>
            {
                switch (e.PropertyName)
                {
                    case nameof(SystemSetting.Log):
                        TabItems.First(t => t.Content is ModelTestInfoRecordsUserControl).Visibility =
                            ConfigManager.SysConfig.Log ? Visibility.Visible : Visibility.Collapsed;
                        TabItems.First(t => t.Content is SpecialSaveRecordsUserControl).Visibility =
                            BmsInstance.ShowSpecialHistory && ConfigManager.SysConfig.Log == true ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case nameof(LorlaTec.Model.ConfigManager.ConfigClickCount):
                        TabItems.First(t => t.Content is CommunicationConfigSettingControl).Visibility =
                            ConfigManager.ConfigClickCount > 4 ? Visibility.Visible : Visibility.Collapsed;
                        break;
                }
            };
            // Attached to the SysConfig instance that exists at load time. If
            // ConfigManager.SysConfig is later replaced, the new instance has no handler here.
            ConfigManager.SysConfig.PropertyChanged += (_,e) =>
            {
                if (e.PropertyName == nameof(SystemSetting.Log))
                    {
                        TabItems.First(t => t.Content is ModelTestInfoRecordsUserControl).Visibility =
                            ConfigManager.SysConfig.Log ? Visibility.Visible : Visibility.Collapsed;
                        TabItems.First(t => t.Content is SpecialSaveRecordsUserControl).Visibility =
                            BmsInstance.ShowSpecialHistory && ConfigManager.SysConfig.Log == true ? Visibility.Visible : Visibility.Collapsed;
                    }
            };
            // Called after all handlers are attached, so any property changes this refresh raises
            // on the BMS or configuration objects already update the tabs.
            BootStrapper.Resolve<ConfigManager>().RefreshInterfaceControls();
        }

        /// <summary>
        /// 添加标签栏元素
        /// </summary>
        /// <param name="items"></param>
        public void TabItemsAddItems(ObservableCollection<TabItemModel> items)
        {
            // An empty TabItems means InitializeStaticTabs has not run yet. Items passed in before
            // then are ignored rather than stored, and a null list is ignored too.
            if (items == null || TabItems.Count == 0)
            {
                return;
            }

            foreach (TabItemModel item in items)
            {
                // Keys match when their string arrays are equal element by element, and the first
                // match in the current order is taken.
                TabItemModel temp = TabItems.FirstOrDefault(c => c.ResourceKey.SequenceEqual(item.ResourceKey));

                if (temp == null)
                {
                    TabItems.Add(item);
                }
                else
                {
                    // Replacing removes the old entry and appends the new one, so the tab moves to
                    // the end. For example, an item keyed "Tools" leaves its old position and
                    // becomes the last tab.
                    TabItems.Remove(temp);
                    TabItems.Add(item);
                }
            }
        }

        public void OnLanguageChanged()
        {
            foreach (var tabItem in TabItems)
            {
                // Each tab rebuilds its header text, presumably from its ResourceKey, after the
                // language has switched.
                tabItem.RefreshHeader();
            }
        }
        public MainViewModel(BMS bms, ConfigManager configManager, TaskManager task)
        {
            // BmsInstance is set first because the monitoring-data loop at the end of the
            // constructor writes into it.
            BmsInstance = bms;
            ReadMCUInfoCommand = new RelayCommand(ReadMCUInfo);
            ReadParameterCommand = new RelayCommand(ReadParameter);
            WriteParameterCommand = new RelayCommand(WriteParameter);
            ResetParameterCommand = new RelayCommand(ResetParameter);
            ClearParameterCommand = new RelayCommand(ClearParameter);
            ExportParameterCommand = new RelayCommand(ExportParameter);
            IncludeParameterCommand = new RelayCommand(IncludeParameter);
            Open105Upgrade = new RelayCommand(Open105UpgradeCommand);
            OpenLSUpgrade=new RelayCommand(OpenLSUpgradeCommand);
            Open4GUpgrade = new RelayCommand(Open4GUpgradeCommand);
            OpenFangDao = new RelayCommand(OpenFangDaoCommand);
            OpenCPFangDao = new RelayCommand(OpenCPFangDaoCommand);
            OpenGsensorTool = new RelayCommand(OpenGsensorToolCommand);
            OpenTsensorTool = new RelayCommand(OpenTsensorToolCommand);
            ReadProtocol = new RelayCommand(ReadProtocolMethod);
            CloseFangDaoCommand = new RelayCommand(CloseFangDao);
            SettingTestModel = new RelayCommand(SettingTestModelMethod);
            SettingTestWatchdog = new RelayCommand(SettingTestWatchdogMethod);
            WriteProtocol = new RelayCommand(WriteProtocolMethod);
            ReadFangDaoPasswordCommand = new RelayCommand(ReadFangDaoPassword);
            SetPWDCommand = new RelayCommand(SetPWD);
            SetCPWDCommand = new RelayCommand(SetcPWD);
            Closed = new RelayCommand(ClosedHandler);
            // Messages sent with the tokens "CheckLink", "PwdChange", "cPwdChange" and
            // "cPwdChangeCheck" are routed to the handlers registered here. Only registrations
            // with the same token and payload type receive them.
            Messenger.Default.Register<CheckLinkPack>(this, "CheckLink", SetCheckLink);
            ConfigManager = configManager;
            taskManager = task;
            Messenger.Default.Register<string>(this, "PwdChange", PasswordChange);
            Messenger.Default.Register<string>(this, "cPwdChange", cPasswordChange);
            Messenger.Default.Register<string>(this, "cPwdChangeCheck", cPwdChangeCheck);
            //初始化电池数据显示
            for (int i = 0; i < 64; i++)
            {
                // Fills slots 0 to 63 with fresh monitoring objects, replacing anything already
                // there, so MonitoringData must accept indices up to 63.
                BmsInstance.MonitoringData[i] = new BMSMonitoringData();
            }
            // Scans the SoftWare folder under the application base directory once, at
            // construction; executables added later are not listed.
            LoadExeButtons();
        }

        public MainViewModel()
            : this(BootStrapper.Resolve<BMS>(), BootStrapper.Resolve<ConfigManager>(), BootStrapper.Resolve<TaskManager>())
        {
            // Runs after the chained constructor has finished, so the view model is fully set up
            // before old logs are cleaned.
            LogHelper.CleanOldLogs();
        }

        private void OpenCPFangDaoCommand()
        {
            try
            {
                // The tool path is built from the application base directory. Any exception, such
                // as a missing executable, is swallowed, so a failed launch shows nothing.
                Process.Start(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\SoftWare\\TalteniaTools-CPFD-V1.0.0\\FangDao.exe");
            }
            catch
            {
            }
        }

        /// <summary>
        /// The frame sent here is the one built by GetSatelliteNumOfBoard. The sequence follows the
        /// other device commands but shows no notice.
        /// </summary>
        private void CloseFangDao()
        {
            if (BmsInstance.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                    {
                        return;
                    }

                    BootStrapper.Resolve<TaskManager>().Analysed = false;

                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                    SendPack command = communicationLink.GetSatelliteNumOfBoard(BmsInstance.Adr);
                    if (command.Cmd != 0)
                    {
                        taskManager.Transfer_Enqueue(command);
                        Thread.Sleep(800);
                    }
                    Thread.Sleep(600);
                    taskManager.ContinuePolling();
                });
            }
        }

        /// <summary>
        /// The frame sent here is the one built by GetMileage, followed by the usual waits and a
        /// success notice.
        /// </summary>
        private void ReadFangDaoPassword()
        {
            if (BmsInstance.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                    {
                        return;
                    }

                    BootStrapper.Resolve<TaskManager>().Analysed = false;

                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                    SendPack command = communicationLink.GetMileage(BmsInstance.Adr);
                    if (command.Cmd != 0)
                    {
                        taskManager.Transfer_Enqueue(command);
                        Thread.Sleep(800);
                    }
                    Thread.Sleep(600);
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        Notice.Show(ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Success);
                    });

                    taskManager.ContinuePolling();
                });
            }
        }

        private void OpenFangDaoCommand()
        {
            try
            {
                Process.Start(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\SoftWare\\TalteniaTools-FD-V1.0.0\\FangDao.exe");
            }
            catch
            {
            }
        }

        private void OpenGsensorToolCommand()
        {
            try
            {
                // Like the other launchers, the path is fixed relative to the application
                // directory and failures are silently ignored.
                Process.Start(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\SoftWare\\GsensorTools GH4-1\\GsensorTools.exe");
            }
            catch
            {
            }
        }

        private void OpenTsensorToolCommand()
        {
            try
            {
                Process.Start(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\SoftWare\\TsensorTools TH4-1\\TsensorTools.exe");
            }
            catch
            {
            }
        }

        private void Open105UpgradeCommand()
        {
            try
            {
                Process.Start(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\SoftWare\\BMS Upgrade V1.1.0\\BMS Upgrade V1.1.0.exe");
            }
            catch
            {
            }
        }

        private void OpenLSUpgradeCommand()
        {
            try
            {
                // ShowDialog is modal, so the command does not return until the upgrade window
                // closes. Exceptions from creating or showing it are swallowed.
                LSUpgrdeMainWindow window = new LSUpgrdeMainWindow();
                window.ShowDialog();
            }
            catch
            {
            }
        }

        private void Open4GUpgradeCommand()
        {
            try
            {
                _4GUpgrdeMainWindow window = new _4GUpgrdeMainWindow();
                window.ShowDialog();
            }
            catch
            {
            }
        }

        public RelayCommand OpenFangDao { get; set; }

        public RelayCommand OpenCPFangDao { get; set; }

        public RelayCommand OpenGsensorTool { get; set; }

        public RelayCommand OpenTsensorTool { get; set; }

        public RelayCommand Open105Upgrade { get; set; }

        public RelayCommand OpenLSModbusUpgrade { get; set; }

        public RelayCommand OpenLSUpgrade { get; set; }

        public RelayCommand Open4GUpgrade { get; set; }

        /// <summary>
        /// 读取MCU信息
        /// </summary>
        private void ReadMCUInfo()
        {
            // Requires the link to be running and no polling in progress. Each failed condition
            // shows its own warning instead of sending anything.
            if (BmsInstance.IsRun == RunStatusEnum.RUNNING)
            {
                if (!BmsInstance.IsPolling)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        try
                        {
                            // Both flags are cleared before the enqueue so that the answer to this
                            // frame is awaited and analysed fresh.
                            taskManager.Analysed = false;
                            taskManager.waitingForResponse = false;
                            CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                            taskManager.Transfer_Enqueue(communicationLink.GetMCUInfo(BmsInstance.Adr));
                        }
                        catch (Exception)
                        {
                            // On failure, ShowUnSup is held true for 2 s while the selected pack's
                            // communication counter is set to 0 before and after the wait, then
                            // cleared again.
                            BmsInstance.ShowUnSup = true;
                            taskManager.communication[serialConnectViewModel.SelectPack] = 0;
                            Thread.Sleep(2000);
                            taskManager.communication[serialConnectViewModel.SelectPack] = 0;
                            BmsInstance.ShowUnSup = false;
                        }
                        // This runs after success and after the catch alike, so polling always
                        // resumes once polling has actually been stopped.
                        Thread.Sleep(1000);
                        taskManager.ContinuePolling();
                    });
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ReadParameterWithPolling"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Warning);
                }
            }
            else
            {
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("CheckCommunicationStatu"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// 设置当前角色密码
        /// </summary>
        private void SetPWD()
        {
            // Accepts 6 to 15 characters of any kind except a line break. "abc12" (5 characters)
            // fails with the warning, while "abc123" passes.
            if (Regex.IsMatch(NewPassword, "^.{6,15}$"))
            {
                // Operators store into Password and administrators into APassword, both encrypted.
                // Any other role matches neither branch, so nothing is saved and no notice
                // appears.
                if (BmsInstance.CurrentRole == RoleEnum.Operator)
                {
                    ConfigManager.SysConfig.Password = StrEncrypt.Encrypt(NewPassword);
                    ConfigManager.Save(false);
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("SetPwdSuccesss"), ResourceManager.Current.GetStringResourceByKey("SetPwd"), 3, MessageBoxIcon.Success);
                }
                else if (BmsInstance.CurrentRole == RoleEnum.Administrator)
                {
                    ConfigManager.SysConfig.APassword = StrEncrypt.Encrypt(NewPassword);
                    ConfigManager.Save(false);
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("SetPwdSuccesss"), ResourceManager.Current.GetStringResourceByKey("SetPwd"), 3, MessageBoxIcon.Success);
                }
            }
            else
            {
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SetPwdFail"), ResourceManager.Current.GetStringResourceByKey("SetPwd"), 3, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// 设置校验密码
        /// </summary>
        private void SetcPWD()
        {
            // Unlike SetPWD, this does not check the current role; any role can set the check
            // password once the length test passes.
            if (Regex.IsMatch(NewcPassword, "^.{6,15}$"))
            {
                ConfigManager.SysConfig.cPassword = StrEncrypt.Encrypt(NewcPassword);
                ConfigManager.Save(false);
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SetPwdSuccesss"), ResourceManager.Current.GetStringResourceByKey("SetPwd"), 3, MessageBoxIcon.Success);
            }
            else
            {
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SetPwdFail"), ResourceManager.Current.GetStringResourceByKey("SetPwd"), 3, MessageBoxIcon.Warning);
            }
        }

        public Brush PasswordBackground
        {
            get { return passwordBackground; }
            set
            {
                passwordBackground = value;
                RaisePropertyChanged("PasswordBackground");
            }
        }

        public Brush CPasswordBackground
        {
            get { return cpasswordBackground; }
            set
            {
                cpasswordBackground = value;
                RaisePropertyChanged("CPasswordBackground");
            }
        }

        /// <summary>
        /// 输入密码后切换角色
        /// </summary>
        /// <param name="o"></param>
        private void PasswordChange(string o)
        {
            // The input is encrypted and compared with the stored encrypted values. Password is
            // checked before APassword, so if both hold the same value, the operator role wins.
            if (StrEncrypt.Encrypt(o) == ConfigManager.SysConfig.Password)
            {
                PasswordBackground = new SolidColorBrush(Colors.Green);
                BmsInstance.CurrentRole = RoleEnum.Operator;
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SwitchPermissionSuccessful"), ResourceManager.Current.GetStringResourceByKey("PwdForm"), 3, MessageBoxIcon.Success);
            }
            else if (StrEncrypt.Encrypt(o) == ConfigManager.SysConfig.APassword)
            {
                PasswordBackground = new SolidColorBrush(Colors.Green);
                BmsInstance.CurrentRole = RoleEnum.Administrator;
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SwitchPermissionSuccessful"), ResourceManager.Current.GetStringResourceByKey("PwdForm"), 3, MessageBoxIcon.Success);
            }
            else
            {
                // A mismatch falls back to the User role and a white background without a notice.
                PasswordBackground = new SolidColorBrush(Colors.White);
                BmsInstance.CurrentRole = RoleEnum.User;
            }
        }

        private void cPasswordChange(string o)
        {
            // Sets PwdCheck and colours the field green on a match, or white with PwdCheck false
            // otherwise. No warning is shown on a mismatch.
            if (StrEncrypt.Encrypt(o) == ConfigManager.SysConfig.cPassword)
            {
                CPasswordBackground = new SolidColorBrush(Colors.Green);
                BmsInstance.PwdCheck = true;
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SwitchPermissionSuccessful"), ResourceManager.Current.GetStringResourceByKey("PwdForm"), 3, MessageBoxIcon.Success);
            }
            else
            {
                CPasswordBackground = new SolidColorBrush(Colors.White);
                BmsInstance.PwdCheck = false;
            }
        }

        private void cPwdChangeCheck(string o)
        {
            // Same comparison as cPasswordChange, but it leaves the background alone and does show
            // a warning when the password does not match.
            if (StrEncrypt.Encrypt(o) == ConfigManager.SysConfig.cPassword)
            {
                BmsInstance.PwdCheck = true;
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SwitchPermissionSuccessful"), ResourceManager.Current.GetStringResourceByKey("PwdForm"), 3, MessageBoxIcon.Success);
            }
            else
            {
                BmsInstance.PwdCheck = false;
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SwitchPermissionFault"), ResourceManager.Current.GetStringResourceByKey("PwdForm"), 3, MessageBoxIcon.Warning);
            }
        }

        public void SetCheckLink(CheckLinkPack link)
        {
            // A negative Link is ignored. Any other value is used directly as an index into
            // FormCfg2.
            if (link.Link >= 0)
            {
                BmsInstance.FormCfg2[link.Link].UpdateEnable(link.Check);
            }
        }

        public RelayCommand SetPWDCommand { get; }

        public RelayCommand SetCPWDCommand { get; }

        public string NewPassword
        {
            get { return newPassword; }
            set
            {
                newPassword = value;
                RaisePropertyChanged("NewPassword");
            }
        }

        public string NewcPassword
        {
            get { return newcPassword; }
            set
            {
                newcPassword = value;
                RaisePropertyChanged("NewcPassword");
            }
        }

        /// <summary>
        /// 写入逆变器协议命令
        /// </summary>
        private void WriteProtocolMethod()
        {
            if (BmsInstance.IsConnect)
            {
                // Both selections must be set: CanProtocol at least -5 and RS485Protocol at least
                // 0. For example, an RS485Protocol of -1 shows the write fault warning and sends
                // nothing.
                if (BmsInstance.ProtocolSetting.CanProtocol >= -5 && BmsInstance.ProtocolSetting.RS485Protocol >= 0)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        taskManager.Analysed = false;
                        taskManager.waitingForResponse = false;
                        CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                        SendPack command = communicationLink.SetInverterProtocal(BmsInstance);
                        taskManager.Transfer_Enqueue(command);
                        // Polling resumes right after the enqueue, with no wait and no success
                        // notice.
                        taskManager.ContinuePolling();
                    });
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterFault"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// 读取逆变器协议命令
        /// </summary>
        public void ReadProtocolMethod()
        {
            if (BmsInstance.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                    {
                        return;
                    }

                    BootStrapper.Resolve<TaskManager>().Analysed = false;

                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                    // A Cmd of 0 leaves both lists uncleared, so the page counts below come from
                    // whatever the lists already held.
                    SendPack command = communicationLink.GetProtocolSerials(BmsInstance.Adr);
                    if (command.Cmd != 0)
                    {
                        BmsInstance.CANProtocolList.Clear();
                        BmsInstance.RS485ProtocolList.Clear();

                        taskManager.waitingForResponse = false;
                        taskManager.Transfer_Enqueue(command);

                        Thread.Sleep(800);
                    }

                    // The name requests are split into pages of 10 entries, based on the list size
                    // found after the 800 ms wait. With 23 entries that gives two full pages
                    // (start 0 and start 10, 10 each) plus a final request for start 20 with 3
                    // entries.
                    var total = BmsInstance.RS485ProtocolList.Count;
                    var fullPages = total / 10;
                    var remainingItems = total % 10;
                    if (fullPages == 0)
                    {
                        // With fewer than 10 entries, a single request asks for start 0 with the
                        // remainder count, so 7 entries ask for 7 and an empty list asks for 0.
                        SendPack receive = communicationLink.GetProtocolNames((LanguageTypeEnum)ConfigManager.SysConfig.Language, ProtocolTypeEnum._485, BmsInstance.Adr, 0,
                            remainingItems);
                        if (receive.Cmd != 0)
                        {
                            taskManager.Transfer_Enqueue(receive);
                            Thread.Sleep(600);
                        }
                    }
                    else
                    {
                        for (var i = 0; i < fullPages; i++)
                        {
                            SendPack receive = communicationLink.GetProtocolNames((LanguageTypeEnum)ConfigManager.SysConfig.Language, ProtocolTypeEnum._485, BmsInstance.Adr, i * 10,
                                10);
                            if (receive.Cmd != 0)
                            {
                                taskManager.Transfer_Enqueue(receive);
                                Thread.Sleep(600);
                            }
                        }

                        // The last request is always sent after the full pages. With exactly 20
                        // entries the remainder is 0, so it asks for start 20 with a count of 0.
                        SendPack last = communicationLink.GetProtocolNames((LanguageTypeEnum)ConfigManager.SysConfig.Language, ProtocolTypeEnum._485, BmsInstance.Adr, fullPages * 10,
                            remainingItems);
                        if (last.Cmd != 0)
                        {
                            taskManager.Transfer_Enqueue(last);
                            Thread.Sleep(600);
                        }
                    }

                    // The CAN list is paged the same way as the RS485 list above, using its own
                    // count.
                    var total2 = BmsInstance.CANProtocolList.Count;
                    var fullpages2 = total2 / 10;
                    var remainingItems2 = total2 % 10;
                    if (fullpages2 == 0)
                    {
                        SendPack receive = communicationLink.GetProtocolNames((LanguageTypeEnum)ConfigManager.SysConfig.Language, ProtocolTypeEnum.CAN, BmsInstance.Adr, 0,remainingItems2);

                        if (receive.Cmd != 0)
                        {
                            taskManager.Transfer_Enqueue(receive);
                            Thread.Sleep(600);
                        }
                    }
                    else
                    {
                        for (var i = 0; i < fullpages2; i++)
                        {
                            SendPack receive = communicationLink.GetProtocolNames((LanguageTypeEnum)ConfigManager.SysConfig.Language, ProtocolTypeEnum.CAN, BmsInstance.Adr, i * 10, 10);
                            if (receive.Cmd != 0)
                            {
                                taskManager.Transfer_Enqueue(receive);
                                Thread.Sleep(600);
                            }
                        }

                        SendPack last = communicationLink.GetProtocolNames((LanguageTypeEnum)ConfigManager.SysConfig.Language, ProtocolTypeEnum.CAN, BmsInstance.Adr, fullpages2 * 10,
                            remainingItems2);
                        if (last.Cmd != 0)
                        {
                            taskManager.Transfer_Enqueue(last);
                            Thread.Sleep(600);
                        }
                    }

                    if (command.Cmd != 0)
                    {
                        // This blocks, checking every 10 ms, until at least one of the two lists
                        // has an entry or 3 s pass. It runs only when the serials frame was sent.
                        var waitWatch = Stopwatch.StartNew();
                        while (BmsInstance.RS485ProtocolList.Count == 0 && BmsInstance.CANProtocolList.Count == 0
                            && waitWatch.ElapsedMilliseconds < 3000)
                        {
                            Thread.Sleep(10);
                        }

                        // Only names that are neither null nor empty are copied into the displayed
                        // collections, which are rebuilt from scratch each time.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            BmsInstance.RS485Protocols.Clear();
                            foreach (var protocol in BmsInstance.RS485ProtocolList)
                            {
                                if (protocol.ProtocolName != null&& protocol.ProtocolName!=string.Empty)
                                {
                                    BmsInstance.RS485Protocols.Add(protocol.ProtocolName);
                                }
                            }
                            BmsInstance.CanProtocols.Clear();
                            foreach (var protocol in BmsInstance.CANProtocolList)
                            {
                                if (protocol.ProtocolName != null && protocol.ProtocolName != string.Empty)
                                {
                                    BmsInstance.CanProtocols.Add(protocol.ProtocolName);
                                }
                            }
                        });
                    }

                    
                    // After another 600 ms, the currently set inverter protocol is read. This
                    // frame is enqueued without checking its Cmd.
                    Thread.Sleep(600);
                    SendPack command2 = communicationLink.ReadInverterProtocal(BmsInstance.Adr);
                    taskManager.Transfer_Enqueue(command2);

                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        Notice.Show(ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Success);
                    });

                    taskManager.ContinuePolling();
                });
            }
        }

        /// <summary>
        /// 设置测试模式命令
        /// </summary>
        private void SettingTestModelMethod()
        {
            if (BmsInstance.IsConnect)
            {
                // This command does not stop polling first, yet it calls ContinuePolling right
                // after the enqueue and shows the success notice without waiting.
                Task.Factory.StartNew(() =>
                {
                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                    SendPack command = communicationLink.TestMode(BmsInstance.Adr);
                    taskManager.Transfer_Enqueue(command);
                    taskManager.ContinuePolling();

                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Success);
                    });
                });
            }
        }

        /// <summary>
        /// 设置取消喂狗模式
        /// </summary>
        private void SettingTestWatchdogMethod()
        {
            if (BmsInstance.IsConnect)
            {
                Task.Factory.StartNew(() =>
                {
                    // The frame is assembled directly with GenCommand from a one-byte payload, the
                    // BMS address and 0xFF, and Cmd is set to match, instead of coming from the
                    // protocol link.
                    SendPack command = new SendPack();
                    command.Command = GlobalMaster.GenCommand(new byte[] { 0x01 }, BmsInstance.Adr, 0xFF);
                    command.Cmd = 0xFF;
                    taskManager.Transfer_Enqueue(command);
                    // Five TakeRunStatus(600) calls wait 3 s in total, resetting the selected
                    // pack's counters between waits, before polling resumes and the notice is
                    // shown.
                    TakeRunStatus(600);
                    TakeRunStatus(600);
                    TakeRunStatus(600);
                    TakeRunStatus(600);
                    TakeRunStatus(600);
                    taskManager.ContinuePolling();

                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Success);
                    });
                });
            }
        }

        /// <summary>
        /// 复位参数命令
        /// </summary>
        private void ResetParameter()
        {
            // The reset only runs after the user answers Yes in the confirmation box; Cancel or
            // closing it does nothing. No connection check is made here.
            if (Panuon.UI.Silver.MessageBoxX.Show(ResourceManager.Current.GetStringResourceByKey("ConfirmReset"), ResourceManager.Current.GetStringResourceByKey("告警"), Application.Current.MainWindow, MessageBoxButton.YesNo, new MessageBoxXConfigurations()
            {
                MessageBoxIcon = MessageBoxIcon.Error,
                ButtonBrush = "#F1C825".ToColor().ToBrush(),
                YesButton = ResourceManager.Current.GetStringResourceByKey("Yes"),
                NoButton = ResourceManager.Current.GetStringResourceByKey("Cancel")
            }) == MessageBoxResult.Yes)
            {
                Task.Factory.StartNew(() =>
                {
                    if (!taskManager.StopPolling())
                    {
                        return;
                    }

                    taskManager.Analysed = false;
                    taskManager.waitingForResponse = false;

                    CommunicationLink communicationLink = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName);
                    // After the reset frame, 3 s pass in five TakeRunStatus steps, then a full
                    // parameter read is queued so the displayed values reflect the device's new
                    // state.
                    SendPack command = communicationLink.ResetDefault(BmsInstance.Adr);
                    taskManager.Transfer_Enqueue(command);
                    TakeRunStatus(600);
                    TakeRunStatus(600);
                    TakeRunStatus(600);
                    TakeRunStatus(600);
                    TakeRunStatus(600);
                    taskManager.ReadParameter();
                    taskManager.ContinuePolling(false);
                });
            }
        }

        /// <summary>
        /// 呼唤从机状态
        /// </summary>
        /// <param name="sleepTime"></param>
        private void TakeRunStatus(int sleepTime = 0)
        {
            // Each call sleeps first, then zeroes the selected pack's communication and timeout
            // counters, marks the link as running and stamps lastSendTime. Calling it between
            // waits keeps these values fresh while a long command runs.
            Thread.Sleep(sleepTime);
            //根据当前接口找到对应的串口对象
            taskManager.communication[serialConnectViewModel.SelectPack] = 0;
            taskManager.TimeOutTimes[serialConnectViewModel.SelectPack] = 0;
            BootStrapper.Resolve<TaskManager>().Analysed = true;
            BmsInstance.IsRun = RunStatusEnum.RUNNING;
            taskManager.lastSendTime = DateTime.Now;
        }

        /// <summary>
        /// 清空参数命令
        /// </summary>
        private void ClearParameter()
        {
            // Like reset, this only runs after a Yes in the confirmation box.
            if (Panuon.UI.Silver.MessageBoxX.Show(ResourceManager.Current.GetStringResourceByKey("ConfirmClear"), ResourceManager.Current.GetStringResourceByKey("告警"), Application.Current.MainWindow, MessageBoxButton.YesNo, new MessageBoxXConfigurations()
            {
                MessageBoxIcon = MessageBoxIcon.Error,
                ButtonBrush = "#F1C825".ToColor().ToBrush(),
                YesButton = ResourceManager.Current.GetStringResourceByKey("Yes"),
                NoButton = ResourceManager.Current.GetStringResourceByKey("Cancel")
            }) == MessageBoxResult.Yes)
            {
                // Only the configuration's stored setting parameters are updated here; no frame is
                // sent to the device by this method.
                configmanager.UpdateSettingParameters();

                Notice.Show(ResourceManager.Current.GetStringResourceByKey("ClearParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("清空参数"), 3, MessageBoxIcon.Success);

            }
        }

        /// <summary>
        /// 读取参数命令
        /// </summary>
        private void ReadParameter()
        {
            // Uses the same three outcomes as ReadMCUInfo: a queued read, a warning that polling
            // is active, or a warning to check the communication status.
            if (BmsInstance.IsRun == RunStatusEnum.RUNNING)
            {
                if (!BmsInstance.IsPolling)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        taskManager.Analysed = false;
                        taskManager.waitingForResponse = false;
                        taskManager.ReadParameter();
                        Thread.Sleep(1000);
                    // Waits 1 s after queueing the read before polling resumes.
                    taskManager.ContinuePolling(false);
                    });
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ReadParameterWithPolling"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Warning);
                }
            }
            else
            {
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("CheckCommunicationStatu"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// 导出参数命令
        /// </summary>
        private void ExportParameter()
        {
            // If the user cancels the dialog, nothing is written and no notice appears.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = ResourceManager.Current.GetStringResourceByKey("导出参数");
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.AddExtension = true;
            saveFileDialog.DefaultExt = "xml";
            saveFileDialog.Filter = "XML File|*.xml";
            // The suggested file name is today's date, such as 2024-05-31.xml, and overwriting an
            // existing file asks for confirmation.
            saveFileDialog.FileName = DateTime.Now.ToString("yyyy-MM-dd") + ".xml";
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    String filepath = saveFileDialog.FileName;
                    ExportConfigFile config = new ExportConfigFile();
                    config.FormCfg1 = BmsInstance.FormCfg1;
                    config.FormCfg2 = BmsInstance.FormCfg2;
                    config.BmsCfgs = BmsInstance.BmsCfgs;
                    // Only FormCfg1, FormCfg2 and BmsCfgs are written. Any exception while
                    // creating the file or serializing turns into the fault notice.
                    XmlSerializer xml = new XmlSerializer(typeof(ExportConfigFile));
                    using (StreamWriter sw = new StreamWriter(filepath))
                    {
                        xml.Serialize(sw, config);
                        Notice.Show(ResourceManager.Current.GetStringResourceByKey("导出参数")+ResourceManager.Current.GetStringResourceByKey("Successful"), ResourceManager.Current.GetStringResourceByKey("导出参数"), 3, MessageBoxIcon.Success);
                    }
                }
                catch (Exception)
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("导出参数") + ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("导出参数"), 3, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// 导入参数命令
        /// </summary>
        public void IncludeParameter()
        {
            // Opens an existing XML file and restores the same three arrays that ExportParameter
            // writes.
            OpenFileDialog saveFileDialog = new OpenFileDialog();
            saveFileDialog.Title = ResourceManager.Current.GetStringResourceByKey("导入参数");
            saveFileDialog.AddExtension = true;
            saveFileDialog.DefaultExt = "xml";
            saveFileDialog.Filter = "XML File|*.xml";
            saveFileDialog.FileName = DateTime.Now.ToString("yyyy-MM-dd") + ".xml";
            ExportConfigFile config = new ExportConfigFile();
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    String filepath = saveFileDialog.FileName;
                    // A path that no longer exists shows the fault notice instead of throwing.
                    if (File.Exists(filepath))
                    {
                        XmlSerializer xml = new XmlSerializer(typeof(ExportConfigFile));

                        using (FileStream fs = new FileStream(filepath, FileMode.Open))
                        {
                            // Deserialize runs before any assignment, so a file that fails to
                            // parse leaves all three arrays on BmsInstance unchanged and only
                            // shows the fault notice.
                            config = (ExportConfigFile)xml.Deserialize(fs);
                            BmsInstance.FormCfg1 = config.FormCfg1;
                            BmsInstance.FormCfg2 = config.FormCfg2;
                            BmsInstance.BmsCfgs = config.BmsCfgs;
                            Notice.Show(ResourceManager.Current.GetStringResourceByKey("导入参数") + ResourceManager.Current.GetStringResourceByKey("Successful"), ResourceManager.Current.GetStringResourceByKey("导入参数"), 3, MessageBoxIcon.Success);
                        }
                    }
                    else
                    {
                        Notice.Show(ResourceManager.Current.GetStringResourceByKey("导入参数") + ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("导入参数"), 3, MessageBoxIcon.Warning);
                    }
                }
                catch (Exception)
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("导入参数") + ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("导入参数"), 3, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// 写入参数命令
        /// </summary>
        private void WriteParameter()
        {
            // Writing needs the link running, no polling in progress and CheckParameter to pass.
            // Each failure shows a warning and sends nothing.
            if (BmsInstance.IsRun == RunStatusEnum.RUNNING)
            {
                if (!BmsInstance.IsPolling)
                {
                    if (CheckParameter())
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // The background thread switches to en-US before
                            // TaskManager.WriteParameter runs, so any number formatting on this
                            // thread uses a dot as the decimal separator whatever the UI culture
                            // is.
                            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                            if (!taskManager.StopPolling())
                            {
                                return;
                            }
                            taskManager.Analysed = false;
                            taskManager.waitingForResponse = false;
                            taskManager.WriteParameter();
                            Thread.Sleep(1000);
                            taskManager.ContinuePolling(false);
                        });
                    }
                    else
                    {
                        Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterError1"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ReadParameterWithPolling"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Warning);
                }
            }
            else
            {
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("CheckCommunicationStatu"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// 检查窗口参数是否符合要求
        /// </summary>
        /// <returns></returns>
        public bool CheckParameter()
        {
            // Returns true only when every row passes and at least one row exists, so empty lists
            // give false. With CheckMethod false, the protect value must be above the recovery
            // value (4.2 over 4.0 passes). With true, it must be below. Equal values fail, and
            // text that is not a number fails.
            bool flag = false;
            foreach (BMSFormConfig1 currFormConfig1 in BmsInstance.FormCfg1)
            {
                if (currFormConfig1.CheckMethod == false)
                {
                    if (ParseCheckValue(currFormConfig1.ProtectValue) > ParseCheckValue(currFormConfig1.ProtectionRecoveryValue))
                        flag = true;
                    else return false;
                }
                else
                {
                    if (ParseCheckValue(currFormConfig1.ProtectValue) < ParseCheckValue(currFormConfig1.ProtectionRecoveryValue))
                    {
                        flag = true;
                    }
                    else
                        return false;
                }
            }
            // Rows are checked in order, and the first failing row in either list ends the check
            // with false.
            foreach (BMSFormConfig2 currFormConfig2 in BmsInstance.FormCfg2)
            {
                if (currFormConfig2.CheckMethod == false)
                {
                    if (ParseCheckValue(currFormConfig2.ProtectValue) > ParseCheckValue(currFormConfig2.ProtectionRecoveryValue))
                        flag = true;
                    else return false;
                }
                else
                {
                    if (ParseCheckValue(currFormConfig2.ProtectValue) < ParseCheckValue(currFormConfig2.ProtectionRecoveryValue))
                        flag = true;
                    else return false;
                }
            }
            return flag;
        }

        private static double ParseCheckValue(string text)
        {
            double value;
            // Tries the current culture first, then the invariant culture. With German as the
            // current culture, "4,2" parses as 4.2 and "4.2" fails there but succeeds in the
            // second attempt. Null or non-numeric text gives NaN, which makes every comparison in
            // CheckParameter false.
            return Double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out value)
                || Double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : Double.NaN;
        }

        /// <summary>
        /// Backing list for the launcher buttons, filled once by LoadExeButtons at construction.
        /// </summary>
        private ObservableCollection<ExeButtonInfo> _exeButtons = new ObservableCollection<ExeButtonInfo>();

        /// <summary>
        /// 导出Excel_31572
        /// </summary>
        public RelayCommand ExportExcel_31572
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Each read of the property builds a new command that just calls the BMS
                    // export method on the UI thread.
                    bmsInstance.ExportToExcel_31572();
                });
            }
        }

        /// <summary>
        /// 测试指令模板表格
        /// </summary>
        public RelayCommand ExportCheck_31572
        {
            get
            {
                return new RelayCommand(() =>
                {
                    bmsInstance.ExportCheck_31572();
                });
            }
        }

        /// <summary>
        /// 一键执行
        /// </summary>
        public RelayCommand OneClickExecution_31572
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Task.Factory.StartNew(() =>

                    {
                        // The message carries an empty object; only the token selects which
                        // registered handler receives it. It is sent from a background task.
                        Messenger.Default.Send(new object(), "SaveRecordsViewModelOneClickExecution");
                    });
                });
            }
        }

        /// <summary>
        /// 0x68H命令
        /// </summary>
        public RelayCommand<Object> C_0x68HCommand
        {
            get
            {
                return new RelayCommand<Object>((o) =>
                {
                    Task.Factory.StartNew(() =>

                    {
                        // The parameter is read as a hexadecimal number, so "1A" gives 26. The
                        // frame this returns is enqueued with 20 as the second argument. No
                        // connection check is made here.
                        var e = BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName)
                            .C_0x68H(Convert.ToInt32(o.ToString(), 16));

                        GlobalMaster.CheckConnect2TransferEnqueue(e, 20);
                    });
                });
            }
        }

        /// <summary>
        /// 0x69H命令
        /// </summary>
        public RelayCommand<Object> C_0x69HCommand
        {
            get
            {
                return new RelayCommand<Object>((o) =>
                {
                    if (BmsInstance.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // The value is parsed as hexadecimal, as for 0x68H, but the link's
                            // return value is not enqueued by this command.
                            BootStrapper.Resolve<CommunicationLink>(ConfigManager.SelectedProtocolName).C_0x69H(Convert
                                .ToInt32(o.ToString(), 16));
                        });
                    }
                });
            }
        }

        public void CreatePath()
        {
            // Lists the distinct names of the folders that hold executables anywhere under
            // SoftWare and writes them to the console. Errors are written there too instead of
            // being thrown.
            string rootPath = AppDomain.CurrentDomain.BaseDirectory + "SoftWare";

            try
            {
                // 枚举所有EXE文件并获取它们的父文件夹路径
                var parentFolders = Directory.EnumerateFiles(rootPath, "*.exe", SearchOption.AllDirectories)
                    .Select(file => Path.GetFileName(Path.GetDirectoryName(file))) // 获取父文件夹的名称
                    .Distinct(); // 去重，确保每个文件夹路径只显示一次

                // 打印或处理父文件夹路径
                foreach (var folder in parentFolders)
                {
                    Console.WriteLine(folder);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Console.WriteLine("权限错误: " + ex.Message);
            }
            catch (DirectoryNotFoundException ex)
            {
                Console.WriteLine("目录不存在: " + ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("发生错误: " + ex.Message);
            }
        }

        private void LoadExeButtons()
        {
            // Every executable under SoftWare, at any depth, is paired with the name of the folder
            // that directly holds it.
            var exeFiles = Directory.EnumerateFiles(AppDomain.CurrentDomain.BaseDirectory + "SoftWare", "*.exe", SearchOption.AllDirectories)
                                    .Select(file => new
                                    {
                                        ParentFolder = Path.GetFileName(Path.GetDirectoryName(file)).Split(Path.DirectorySeparatorChar)[0],
                                        // 获取直接父文件夹的名字
                                        Path = file // 保存完整的文件路径
                                    })
                                    .GroupBy(x => x.ParentFolder)
                                    .Select(g => g.First());

            foreach (var exeFile in exeFiles)
            {
                ExeButtons.Add(new ExeButtonInfo
                {
                    ParentFolderName = exeFile.ParentFolder,
                    ExePath = exeFile.Path
                });
            }
        }

        /// <summary>
        /// Set raises a change only when a different collection is assigned. Adding buttons to the
        /// current collection notifies through the collection itself.
        /// </summary>
        public ObservableCollection<ExeButtonInfo> ExeButtons
        {
            get { return _exeButtons; }
            set { Set(ref _exeButtons, value); }
        }

        public RelayCommand<string> OpenExeCommand
        {
            get
            {
                // Each read builds a new command whose string argument is the full executable path
                // stored on a button.
                return new RelayCommand<string>(OpenExe);
            }
        }

        private void OpenExe(string exePath)
        {
            try
            {
                // Unlike the fixed tool launchers, a failure here is not swallowed: the full
                // exception text is shown in a message box.
                Process.Start(exePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
    }
}
