/*
 * Builds the list of setting pages for this protocol. Each page is a SystemSettingPack that holds
 * SystemConfig fields, and each button is a RelayCommand closure. Most commands follow one
 * sequence: resolve the BMS, the TaskManager and the CommunicationLink named by the selected
 * protocol; do nothing if disconnected; otherwise, on a thread-pool task, stop polling, enqueue
 * one packet and resume polling. Several handlers read user input back through
 * bms.SystemCfgs[n].Configs[m], with positions that line up with the order the pages and fields
 * are added here, so reordering any Add call shifts those indices. The B35 pages build their
 * frames inline, and one of them writes to a local SQLite table instead of to the device.
 */
using System;
using System.Threading.Tasks;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using LorlaTec.Interface;

namespace LorlaTec.Protocols._232Protocol
{
   public partial class HS013_PC_232_BP_HC_DATA_V11 : RS232Protocal
    {
        /// <summary>
        /// Every call returns a new collection. Building it sends nothing to the device; the
        /// closures act only when their buttons are pressed.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // 参数设置相关
            ObservableCollection<SystemSettingPack> _SystemSettingViews = new ObservableCollection<SystemSettingPack>();

            #region  电压校准相关

            // Voltage calibration page. It is added first, so it is index 0 in the returned
            // collection.
            SystemSettingPack VoltageCali = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage"),
            };
            // 电芯电压精度校准
            SystemConfig baseVoltageCali = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Services are resolved each time the command runs, not when the page is
                    // built, so the link matches whichever protocol is selected at click time.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bmsconfig = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    // The link is resolved by name, keyed on the protocol name currently held by
                    // ConfigManager.
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(bmsconfig.SelectedProtocolName);
                    // When the BMS is disconnected, the click does nothing and shows no message.
                    if (bms.IsConnect)
                    {

                        // Moves the exchange off the UI thread. The task is neither awaited nor
                        // observed, so the command returns immediately.
                        Task.Factory.StartNew(() =>
                        {
                            // If polling cannot be stopped, the handler returns without building a
                            // packet and without calling ContinuePolling.
                            if (!taskManager.StopPolling(true))
                            {
                                return;
                            }

                            // The link builds the packet from the whole bms object rather than
                            // from a single value passed in.
                            var sendPack = link.CalibrationReferenceVoltage(bms);
                            // The packet goes through the task manager's transfer queue rather
                            // than straight to the port. Polling is resumed right after it is
                            // queued.
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),

            };
            // 总电压精度校准
            SystemConfig totalVoltageCali = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    // Same sequence as the cell-voltage handler above; only the link method
                    // differs.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bmsconfig = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(bmsconfig.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) { return; }
                            // Builds the total-voltage calibration packet from the bms state.
                            var sendPack = link.CalibrationTotalVoltage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
            };

            // Field order here fixes Configs[0] and Configs[1] of this page.
            VoltageCali.Configs.Add(baseVoltageCali);
            VoltageCali.Configs.Add(totalVoltageCali);

            // Adding it now places the voltage page at index 0.
            _SystemSettingViews.Add(VoltageCali);

            #endregion

            #region  电流校准相关

            // Current calibration page, index 1. Both Reset handlers below address it as
            // SystemCfgs[1].
            SystemSettingPack CurrentCali = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current"),
            };

            // 充电电流精度校准
            SystemConfig chargeCurrentCali = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager bmsconfig = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(bmsconfig.SelectedProtocolName);
                    if (bms.IsConnect)
                    {

                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) { return; }
                            // Calibration sends whatever value the user has entered. The Reset
                            // command below reuses this same packet builder.
                            var sendPack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    // Reset uses the same resolve, connect-check and polling sequence as
                    // Calibration.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager psw = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(psw.SelectedProtocolName);
                    if (bms.IsConnect)
                    {

                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) { return; }
                            // Reset means "calibrate with zero". SystemCfgs[1].Configs[0] is
                            // chargeCurrentCali (page 1, first field added). Its value is zeroed
                            // after polling has stopped and before the packet is built, so the
                            // packet carries 0.
                            bms.SystemCfgs[1].Configs[0].SetValue = 0;
                            // Uses the same builder as Calibration, so the zeroed value is what
                            // gets sent.
                            var sendPack = link.CalibrationChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
            };
            // 零电流精度校准
            SystemConfig zeroCurrentCali = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanCalibration = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager pwd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(pwd.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) { return; }
                            // Zero-current calibration has no Reset command, only Calibration.
                            var sendPack = link.CurrentZeroCalibration(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
            };
            // 放电电流精度校准
            SystemConfig discharCur = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance)
            {
                CanCalibration = true,
                IsTextBox = true,
                Calibration = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager pwd = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(pwd.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) { return; }
                            // Discharge calibration uses its own link method and is separate from
                            // the charge path.
                            var sendPack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
                CanReset = true,
                Reset = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager psw = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(psw.SelectedProtocolName);
                    if (bms.IsConnect)
                    {

                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) { return; }
                            // SystemCfgs[1].Configs[2] is discharCur, because zeroCurrentCali is
                            // added between it and chargeCurrentCali. The value is zeroed, then
                            // sent through the normal discharge calibration packet.
                            bms.SystemCfgs[1].Configs[2].SetValue = 0;
                            var sendPack = link.CalibrationDisChargingCurrent(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
            };
            // These three Add calls fix positions 0, 1 and 2. The Reset handlers' hard-coded
            // indices depend on this order.
            CurrentCali.Configs.Add(chargeCurrentCali);
            CurrentCali.Configs.Add(zeroCurrentCali);
            CurrentCali.Configs.Add(discharCur);

            _SystemSettingViews.Add(CurrentCali);
            #endregion
          
            #region  BMS电池数量设置
            // Battery-count page, index 2. Its single field is write-only.
            SystemSettingPack batterNum = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting"),
            };
            // 电池电压量测路数设置
            SystemConfig batNumSetting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance)
            {
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager tcs = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(tcs.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) { return; }
                            // The link reads the entered count from the bms object when it builds
                            // the packet.
                            var sendPack = link.SetNumberOfBattery(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
            };
            batterNum.Configs.Add(batNumSetting);
            // Registers the battery-count page at index 2.
            _SystemSettingViews.Add(batterNum);
            #endregion

            #region  软件启动设置

            // Start-up current page, index 3. Unlike the pages above, its fields are configured
            // with property assignments after construction.
            SystemSettingPack systemSet = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting"),
            };
            // 允许启动电流设置
            SystemConfig SetAlloCurr = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // The item-source range is set before the field is added to the page.
            SetAlloCurr.SetItemSource(1, 1, 350);
            SetAlloCurr.CanWrite = true;
            SetAlloCurr.IsTextBox = true;
            SetAlloCurr.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager psw = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(psw.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) { return; }
                        // Write and Read address the same current-limit parameter group. Write
                        // passes the whole bms; Read passes only the selected pack.
                        var sendPack = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            SetAlloCurr.CanRead = true;
            SetAlloCurr.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager psw = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(psw.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) { return; }
                        // Read is only a request packet. It does not wait for or process the
                        // reply; polling resumes immediately.
                        var sendPack = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            // 启动电流档位设置
            SystemConfig currentGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            // This field is built with a string key and a GlobalMaster resource, not with
            // BmsInstance. The Write handler finds it again through the key "0x99_0809".
            currentGear.SetItemSource(5, 1, 100);
            currentGear.IsCheckBox = true;
            currentGear.CanWrite = true;
            currentGear.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                // This Write needs no CommunicationLink, because the packet comes from this
                // class's own ControlCommand.
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) { return; }
                        // The checkbox state picks the command: BValue true sends Level_5_Current,
                        // and false sends Level_4_Current. The lookup uses the same key passed to
                        // the constructor above.
                        var sendPack = ControlCommand(GlobalMaster.GetSystemConfig("0x99_0809").BValue == true ? ControlCategory.Level_5_Current : ControlCategory.Level_4_Current, bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            currentGear.CanRead = true;
            // Read sends nothing to the device. It does not stop polling either; it only sets
            // DefaultStatus to true on a worker thread when connected.
            currentGear.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        DefaultStatus = true;
                    });
                }
            });
            // The start-up page holds SetAlloCurr at position 0 and currentGear at position 1.
            systemSet.Configs.Add(SetAlloCurr);
            systemSet.Configs.Add(currentGear);

            _SystemSettingViews.Add(systemSet);
            #endregion

            #region  充放电循环设置
            // 充放电循环设置
            SystemSettingPack chargDis = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting"),
            };

            // 间歇放电容量百分比设置
            SystemConfig capRelease = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance)
            {
                IsComboBox = true,
            };
            // The combo box gets its choices from SetItemSource before the field's write command
            // is attached.
            capRelease.SetItemSource(75, 1, 96);
            capRelease.CanWrite = true;
            capRelease.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager filled = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(filled.SelectedProtocolName);
                if (bms.IsConnect)
                {

                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) { return; }
                        // One packet carries the selected capacity-release percentage, read by the
                        // link from the bms state.
                        var sendPack = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            chargDis.Configs.Add(capRelease);

            // Registers the charge/discharge cycle page at index 4.
            _SystemSettingViews.Add(chargDis);
            #endregion

            #region 电量设置
            // Capacity page, index 5. It has no per-field buttons; reading and writing happen at
            // page level.
            SystemSettingPack electrSet = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity"),
            };

            SystemConfig surplusCap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            electrSet.Configs.Add(surplusCap);

            SystemConfig fullyCap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            electrSet.Configs.Add(fullyCap);
            SystemConfig designCap = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance)
            {
                IsTextBox = true,
            };
            electrSet.Configs.Add(designCap);

            // With HasRead and HasWrite on the pack itself, a single button pair covers the
            // remaining, full and design capacity fields together.
            electrSet.HasRead = true;
            electrSet.HasWrite = true;

            electrSet.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager filled = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(filled.SelectedProtocolName);
                if (bms.IsConnect)
                {

                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) { return; }
                        // A single packet writes all capacity fields of this page.
                        var sendPack = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });

            electrSet.Read = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager filled = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(filled.SelectedProtocolName);
                if (bms.IsConnect)
                {

                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling(true)) { return; }
                        // The read request targets only bms.SelectPack, matching the other Read
                        // handlers in this method.
                        var sendPack = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling(true);
                    });
                }
            });
            _SystemSettingViews.Add(electrSet);
            #endregion

            #region  完全充电圈数校准设置
            // Cycle-count page, index 6. The Write handler reads its value back as
            // SystemCfgs[6].Configs[0].
            SystemSettingPack circleSet = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle"),
            };

            // 容量检测圈数
            SystemConfig circleNum = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            circleNum.SetItemSource(0, 1, 65535);
            circleNum.IsTextBox = true;
            circleNum.CanWrite = true;
            circleNum.Write = new RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // Only values from 0 to 65534 are sent, so 65535 or a negative value makes the
                // click do nothing, with no message. This check runs before the connection check.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager filled = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(filled.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) { return; }
                            // Sent only after the range check and the connection check have both
                            // passed.
                            var sendPack = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }
            });
            circleSet.Configs.Add(circleNum);

            // Registers the cycle page at index 6.
            _SystemSettingViews.Add(circleSet);
            #endregion

            #region  产品信息的读写
            // 对于信息配置读写
            SystemSettingPack productInfo = new SystemSettingPack(BmsInstance)
            {
                Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo"),
            };

            // BMS产品信息
            SystemConfig bmsInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    // Both product-information fields use the same write-only sequence, each with
                    // its own link method.
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager filled = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(filled.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) { return; }
                            // The BMS product information is taken from the bms object, not from
                            // this closure's field.
                            var sendPack = link.SetBMSProductInformation(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                })
            };
            productInfo.Configs.Add(bmsInfo);

            // PACK产品信息
            SystemConfig packProInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance)
            {
                IsText = true,
                IsTextBox = true,
                CanWrite = true,
                Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager filled = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(filled.SelectedProtocolName);
                    if (bms.IsConnect)
                    {

                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) { return; }
                            // The PACK information goes in its own packet, separate from the BMS
                            // information write.
                            var sendPack = link.SetPACKProductInformation(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                }),
            };

            productInfo.Configs.Add(packProInfo);
            // Product information becomes page index 7.
            _SystemSettingViews.Add(productInfo);
            BootStrapper.Resolve<ConfigManager>();
            #endregion

            #region B35相关配置读取
                // B35 module page, index 8. IsHide marks it hidden, like every page after it.
                SystemSettingPack B35_Model = new SystemSettingPack(BmsInstance)
                {
                    IsHide = true,
                    Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo"),
                };
                // Field 0 (module status) is displayed but not stored by the Write handler below,
                // which starts at Configs[1].
                SystemConfig current =  new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                };
                B35_Model.Configs.Add(current);

                // MAC
                SystemConfig mac = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                };
                B35_Model.Configs.Add(mac);
                // 软件固件版本
                SystemConfig ROMVersion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                };
                B35_Model.Configs.Add(ROMVersion);
                SystemConfig license = new SystemConfig("license", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                };
                B35_Model.Configs.Add(license);
                SystemConfig rssi = new SystemConfig("rssi", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                };
                B35_Model.Configs.Add(rssi);
                SystemConfig ssid = new SystemConfig("ssid", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                };
                B35_Model.Configs.Add(ssid);
                SystemConfig password = new SystemConfig("password", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                };
                B35_Model.Configs.Add(password);
                
                // Read and Write act on the page as a whole. Read queries the device; Write only
                // stores the fields locally.
                B35_Model.HasRead = true;
                B35_Model.HasWrite = true;

                B35_Model.Read = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager filled = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(filled.SelectedProtocolName);

                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) { return; }
                            // One request for the selected pack covers the whole page.
                            var sendPack = link.GetSpecialPara(bms.SelectPack);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                 
                });
                // Write does not talk to the device. It runs synchronously on the calling (UI)
                // thread, skips the IsConnect check, and saves the current field values to a local
                // SQLite table.
                B35_Model.Write = new RelayCommand(() =>
                {
                    // 先存储到临时数据库中 便于下一次读取
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    // IF NOT EXISTS lets every Write run this statement. The first run creates the
                    // table and later runs leave it as it is.
                    sb.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                    sb.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                    sb.AppendLine("`date_time` DATE NOT NULL,");
                    sb.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                    sb.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                    sb.AppendLine("`License` VARCHAR(80) NOT NULL,");
                    sb.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                    sb.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                    // Every column is NOT NULL, and date_time is filled from the clock rather than
                    // from a field.
                    sb.AppendLine("`Password` VARCHAR(80) NOT NULL");
                    sb.AppendLine(");");

                    // The result of CREATE is not checked. Only the INSERT result below decides
                    // which notice appears.
                    SQLiteHelper.ExecuteNonQuery(sb.ToString());

                    // Each quote is doubled so it stays inside the SQL literal; for example, ab'c
                    // becomes ab''c. A null value gives null here, which interpolates as empty, so
                    // the column receives ''.
                    Func<string, string> escape = s => s?.Replace("'", "''");
                    System.Text.StringBuilder sb1 = new System.Text.StringBuilder();

                    sb1.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                    // Local time in 24-hour yyyy-MM-dd HH:mm:ss form, quoted as a text literal.
                    sb1.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                    // Configs[1] through [6] are mac, ROMVersion, license, rssi, ssid and
                    // password, in the order they were added above. They match the column list of
                    // the INSERT.
                    sb1.AppendLine($"'{escape(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue)}',");
                    sb1.AppendLine($"'{escape(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue)}',");
                    sb1.AppendLine($"'{escape(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue)}',");
                    sb1.AppendLine($"'{escape(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue)}',");
                    sb1.AppendLine($"'{escape(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue)}',");
                    sb1.AppendLine($"'{escape(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue)}'");
                    sb1.AppendLine(");");

                    // A positive affected-row count means the row was inserted and gets the
                    // success notice. Zero or a negative count shows the fault notice.
                    if (SQLiteHelper.ExecuteNonQuery(sb1.ToString()) > 0)
                    {
                        Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful")
                               , ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                    }
                    else
                    {
                        Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault")
                               , ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                    }
                 });
                // 断开网络连接相关配置
                B35_Model.HasConnect = true;
                // The page's Connect button is labelled "Reset", but it sends the B35_Wifi_Disable
                // control command.
                B35_Model.ConnectTitle = "Reset";
                B35_Model.Connect = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager filled = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(filled.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) { return; }
                            // The control command is built by the link for the selected pack only.
                            var sendPack = link.ControlCommand(ControlCategory.B35_Wifi_Disable, bms.SelectPack);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                 
                });
                // Registers the B35 module page at index 8.
                _SystemSettingViews.Add(B35_Model);

                // 对于B35 的SN进行设置
                SystemSettingPack b35_Sn = new SystemSettingPack(BmsInstance)
                {
                    IsHide = true,
                    Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"),
                };
                // SN page, index 9. Its single text field is read back as
                // SystemCfgs[9].Configs[0].
                SystemConfig snItem =  new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                };
                b35_Sn.Configs.Add(snItem);
                b35_Sn.HasRead = true;
                b35_Sn.Read = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager filled = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(filled.SelectedProtocolName);
                    if (bms.IsConnect)
                    {

                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling(true)) { return; }
                            // Reads the cloud key of the selected pack.
                            var sendPack = link.GetCloudKey(bms.SelectPack);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                b35_Sn.HasWrite = true;
                b35_Sn.Write = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager filled = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(filled.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // Entries longer than 13 characters are rejected and exactly 13 is
                            // accepted. The check runs before StopPolling, so a rejected entry
                            // leaves polling running.
                            if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                            {
                                // The handler is on a worker thread, so the notice is marshalled
                                // to the UI dispatcher.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr")
                                                       , ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                });
                                return;
                            }
                            if (!taskManager.StopPolling(true)) { return; }
                            // The link builds the SN packet from the bms object, which holds the
                            // text just validated.
                            var sendPack = link.SetCloudKey(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                // Registers the SN page at index 9.
                _SystemSettingViews.Add(b35_Sn);
                
                // 蓝牙名称设置 以及蓝牙信号强度的读取信息
                SystemSettingPack bluetoothConfig = new SystemSettingPack(BmsInstance)
                {
                    IsHide = true,
                    Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName"),
                };
                // Bluetooth page, index 10. Its Read button sends the entered name to the module
                // rather than only fetching values.
                SystemConfig blueName =  new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                };
                bluetoothConfig.Configs.Add(blueName);
                SystemConfig bluerssi =  new SystemConfig("rssi", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                };
                bluetoothConfig.Configs.Add(bluerssi);
                bluetoothConfig.HasRead = true;
                bluetoothConfig.Read = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager filled = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(filled.SelectedProtocolName);
                    if (bms.IsConnect)
                    {

                        Task.Factory.StartNew(() =>
                        {
                            // An empty or null name shows a prompt and stops before polling is
                            // touched.
                            if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                            {
                                 GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName")
                                                       , ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                });
                                return;
                            }
                            if (!taskManager.StopPolling(true)) return;
                            // 写死发送请求 发送报文
                            var command = new SendPack();
                            // 0x67 is used both inside the frame and as SendPack.Cmd, so the queue
                            // entry carries the same command byte as the frame.
                            byte cmd = 0x67;
                            string blueStr = bms.SystemCfgs[10].Configs[0].SetStrValue;
                            // The payload is length-prefixed. For example, "AB" becomes {0x02,
                            // 0x41, 0x42}. The cast keeps only the low 8 bits, so a 300-character
                            // name would give a prefix of 44.
                            byte[] length_str = new byte[blueStr.Length + 1];
                            length_str[0] = (byte)blueStr.Length;
                            // ASCII encoding turns each non-ASCII character into one '?' byte. The
                            // byte count therefore equals blueStr.Length, and the copy exactly
                            // fills the buffer after the prefix.
                            byte[] valueByte = System.Text.Encoding.ASCII.GetBytes(blueStr);
                            Array.Copy(valueByte, 0, length_str, 1, valueByte.Length);
                            // The payload is wrapped with sub-code 0x0f04. The SSID page uses
                            // 0x0f05 and the network page 0x0f03 with the same wrapping.
                            byte[] usefulCmd = GenB35CMD(length_str, 0x0f04);
                            // The outer frame is addressed with bms.Adr and command byte 0x67.
                            byte[] reallCmd = GenCommand(usefulCmd, bms.Adr, cmd);
                            command.Command = reallCmd;
                            command.Cmd = cmd;
                            taskManager.Transfer_Enqueue(command);
                            // Unlike the link-based handlers, polling stays stopped for three
                            // seconds after this frame is queued, and only then resumes.
                            System.Threading.Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                _SystemSettingViews.Add(bluetoothConfig);
                #endregion

                // 连接网络

                // 添加SSID
                SystemSettingPack ssidConfig = new SystemSettingPack(BmsInstance)
                {
                    IsHide = true,
                    Title = ResourceManager.Current.GetStringResourceByKey("ForSSID"),
                };

                // SSID page, index 11. Its Read handler frames the text the same way as the
                // Bluetooth page.
                SystemConfig ssidName = new SystemConfig( ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                };
                ssidConfig.Configs.Add(ssidName);
                SystemConfig ssidrssi =  new SystemConfig("rssi", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                };
                ssidConfig.Configs.Add(ssidrssi);

                ssidConfig.HasRead = true;
                ssidConfig.Read = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager filled = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(filled.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // An empty or null SSID shows a prompt and nothing is sent.
                            if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                            {
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID")
                                                       , ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                });
                                return;
                            }
                            if (!taskManager.StopPolling(true)) return;
                            // 写死发送请求 发送报文
                            var command = new SendPack();
                            byte cmd = 0x67;
                            string blueStr = bms.SystemCfgs[11].Configs[0].SetStrValue;
                            // Same length-prefixed layout as the Bluetooth name: one count byte,
                            // then the ASCII bytes.
                            byte[] length_str = new byte[blueStr.Length + 1];
                            length_str[0] = (byte)blueStr.Length;
                            byte[] valueByte = System.Text.Encoding.ASCII.GetBytes(blueStr);
                            Array.Copy(valueByte, 0, length_str, 1, valueByte.Length);
                            // Differs from the Bluetooth frame only in sub-code 0x0f05 and the
                            // source field.
                            byte[] usefulCmd = GenB35CMD(length_str, 0x0f05);
                            byte[] reallCmd = GenCommand(usefulCmd, bms.Adr, cmd);
                            command.Command = reallCmd;
                            command.Cmd = cmd;
                            taskManager.Transfer_Enqueue(command);
                            // The same three-second hold as the Bluetooth read applies before
                            // polling resumes.
                            System.Threading.Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                _SystemSettingViews.Add(ssidConfig);

                // Network page, index 12. Its Connect button reads SystemCfgs[12].Configs[0] as
                // the ssid and Configs[1] as the password.
                SystemSettingPack networkConfig = new SystemSettingPack(BmsInstance)
                {
                    IsHide = true,
                    Title = "Connect Network",
                };
                SystemConfig netSsid = new SystemConfig("ssid", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                };
                networkConfig.Configs.Add(netSsid);
                SystemConfig pass = new SystemConfig("password", 0, BmsInstance)
                {
                    IsText = true,
                    IsTextBox = true,
                };
                networkConfig.Configs.Add(pass);
                networkConfig.HasConnect = true;
                networkConfig.Connect = new RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager filled = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(filled.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // The SSID is checked first. If both values are empty, only the SSID
                            // prompt appears.
                            if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                            {
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid"
                                                       , "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                });
                                return;
                            }
                            // The password must also be non-empty. Both checks run before polling
                            // is stopped.
                            if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                            {
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password"
                                                       , "Connect Network", 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                });
                                return;
                            }
                            if (!taskManager.StopPolling(true)) return;
                            // 写死发送请求 发送报文
                            var command = new SendPack();
                            byte cmd = 0x67;
                            // 前面是ssid
                            // 后面是password
                            string ssidStr = bms.SystemCfgs[12].Configs[0].SetStrValue;
                            string passStr = bms.SystemCfgs[12].Configs[1].SetStrValue;
                            // The buffer holds two length-prefixed strings back to back. With ssid
                            // "ab" and password "xyz" it is 7 bytes: {2,'a','b',3,'x','y','z'}.
                            byte[] strCmd = new byte[ssidStr.Length + passStr.Length+2];
                            strCmd[0] = (byte)ssidStr.Length;
                            byte[] ssid_value = System.Text.Encoding.ASCII.GetBytes(ssidStr);
                            Array.Copy(ssid_value, 0, strCmd, 1, ssid_value.Length);
                            // The password's count byte follows the SSID bytes directly: index 3
                            // in the example above, with the password copied from index 4.
                            strCmd[ssidStr.Length+1] = (byte)passStr.Length;
                            byte[] pass_value = System.Text.Encoding.ASCII.GetBytes(passStr);
                            Array.Copy(pass_value, 0, strCmd, ssidStr.Length+2, pass_value.Length);

                            // The combined payload is wrapped with sub-code 0x0f03, then framed
                            // with the address and 0x67 like the other B35 requests.
                            byte[] usefulCmd = GenB35CMD(strCmd, 0x0f03);
                            byte[] reallCmd = GenCommand(usefulCmd, bms.Adr, cmd);
                            command.Command = reallCmd;
                            command.Cmd = cmd;
                            taskManager.Transfer_Enqueue(command);
                            // Polling stays paused for three seconds after the connect frame is
                            // queued.
                            System.Threading.Thread.Sleep(3000);
                            taskManager.ContinuePolling(true);
                        });
                    }
                });
                // The network page is added last, as index 12.
                _SystemSettingViews.Add(networkConfig);

            // The returned order (pages 0 through 12) is the order the SystemCfgs index lookups
            // above rely on.
            return _SystemSettingViews;
        }
    }
}
