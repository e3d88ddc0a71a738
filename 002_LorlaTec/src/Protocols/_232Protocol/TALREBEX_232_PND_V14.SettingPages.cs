/*
 * Builds this protocol's settings screens: a voltage form with four command-coded rows, and an
 * ordered list of system setting packs covering voltage and current calibration, battery count,
 * start-up current limit, intermittent charge, capacity, cycle count, product info, hidden module
 * packs and SOC thresholds. Most buttons follow one pattern. When the BMS is connected, a
 * background task stops polling, builds one SendPack, enqueues it on the TaskManager and resumes
 * polling. The SendPack comes either from the CommunicationLink registered under the selected
 * protocol name or directly from GenCommand. Handlers read their inputs back from bms.SystemCfgs
 * by pack and row position, so the order of every Add call matters. One write stores module test
 * values in a local SQLite table instead of sending a frame.
 */
using System;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Aspose.Cells;
using Autofac;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.View;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_PND_V14 : RS232Protocal
    {
        /// <summary>
        /// 电压行：0xD3 为 VolOverCharge（过压），0xD5 为 VolCharge（未给高低，检查同 base）；0xD1 与 0xD7 同名（uCellProtect），按命令码称呼。
        /// </summary>
        public override System.Collections.ObjectModel.ObservableCollection<BMSFormConfig1> GenFormConfig1()
        {
            // Rows come out in command order 0xD1, 0xD3, 0xD5, 0xD7; only the 0xD5 row passes true
            // as its flag. The extra strings given to GroupTitle for 0xD3 and 0xD5 are the only
            // thing telling their titles apart from the plain ones.
            return VoltageRows((GroupTitle(0xD1, 0), false), (GroupTitle(0xD3, 0, "OVP"), false), (GroupTitle(0xD5, 0, "Charge", "Voltage"), true),
                (GroupTitle(0xD7, 0), false));
        }

        /// <summary>
        /// Returns a fresh collection on every call. The position of each pack in it, and of each
        /// config within a pack, is what the handlers below index through
        /// bms.SystemCfgs[n].Configs[m]: packs 0 to 12 run voltage, current, battery count,
        /// start-up current, intermittent charge, capacity, cycle count, product info, module test,
        /// SN, Bluetooth, Wi-Fi and SOC threshold.
        /// </summary>
        public override System.Collections.ObjectModel.ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Each SystemSettingPack added here becomes one titled group; the same BmsInstance is
            // handed to every pack and config so they bind to one BMS model.
            System.Collections.ObjectModel.ObservableCollection<SystemSettingPack> result =
                new System.Collections.ObjectModel.ObservableCollection<SystemSettingPack>();

            #region 系统电压设置

            SystemSettingPack vSystemSettingPack = new SystemSettingPack(BmsInstance);
            vSystemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage");

            // Pack 0, row 0: calibration only, with no read or write command, so the text box
            // supplies the value the calibration frame uses.
            SystemConfig sysconfig_VInternal = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            sysconfig_VInternal.IsTextBox = true;
            sysconfig_VInternal.CanCalibration = true;
            // Services are resolved when the button is pressed, not when the page is built, so a
            // protocol switch in ConfigManager between build and click is honoured.
            sysconfig_VInternal.Calibration =
                new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    BMS bms = BootStrapper.Resolve<BMS>();
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    // The link is a keyed registration; SelectedProtocolName chooses which
                    // CommunicationLink implementation encodes the frame.
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    // When the BMS is not connected the click does nothing and shows no message.
                    if (bms.IsConnect)
                    {
                        // The work runs off the UI thread because StopPolling may block while the
                        // current poll finishes.
                        Task.Factory.StartNew(() =>
                        {
                            // When polling cannot be stopped the handler returns before enqueuing,
                            // and ContinuePolling is not called, leaving polling in whatever state
                            // TaskManager reports.
                            if (!taskManager.StopPolling())
                                return;
                            // The link reads the entered value from bms itself, so the handler
                            // passes the whole model rather than a number.
                            SendPack sendPack = link.CalibrationReferenceVoltage(bms);
                            taskManager.Transfer_Enqueue(sendPack);
                            // Polling resumes right after the frame is queued; the handler does
                            // not wait for the device's reply.
                            taskManager.ContinuePolling();
                        });

                    }
                }
            );
            vSystemSettingPack.Configs.Add(sysconfig_VInternal);

            // Pack 0, row 1: same calibration flow as the base voltage row, but the frame comes
            // from CalibrationTotalVoltage.
            SystemConfig sysconfig_VExternal = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            sysconfig_VExternal.IsTextBox = true;
            sysconfig_VExternal.CanCalibration = true;
            sysconfig_VExternal.Calibration =
                 new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                 {
                     BMS bms = BootStrapper.Resolve<BMS>();
                     ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                     TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                     CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                     if (bms.IsConnect)
                     {
                         Task.Factory.StartNew(() =>
                         {
                             if (!taskManager.StopPolling())
                                 return;
                             SendPack sendPack = link.CalibrationTotalVoltage(bms);
                             taskManager.Transfer_Enqueue(sendPack);
                             taskManager.ContinuePolling();
                         });

                     }
                 }
             );
            vSystemSettingPack.Configs.Add(sysconfig_VExternal);

            result.Add(vSystemSettingPack);
            #endregion

            #region 系统电流设置

            // Pack 1. Row order is charge (0), zero (1), discharge (2), and the reset handlers
            // below hard-code rows 0 and 2, so inserting a row here shifts them.
            SystemSettingPack iSystemSettingPack = new SystemSettingPack(BmsInstance);
            iSystemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Current");

            // Offers both calibration and reset; reset reuses the calibration frame with a zeroed
            // target.
            SystemConfig sysconfig_ChargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            sysconfig_ChargeCurrent.CanCalibration = true;
            sysconfig_ChargeCurrent.IsTextBox = true;
            sysconfig_ChargeCurrent.Calibration =
              new GalaSoft.MvvmLight.Command.RelayCommand(() =>
              {
                  BMS bms = BootStrapper.Resolve<BMS>();
                  ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                  TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                  CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                  if (bms.IsConnect)
                  {
                      Task.Factory.StartNew(() =>
                      {
                          if (!taskManager.StopPolling())
                              return;
                          SendPack sendPack = link.CalibrationChargingCurrent(bms);
                          taskManager.Transfer_Enqueue(sendPack);
                          taskManager.ContinuePolling();
                      });

                  }
              }
            );
            // Reset runs the same StopPolling / enqueue / ContinuePolling sequence as calibration.
            sysconfig_ChargeCurrent.CanReset = true;
            sysconfig_ChargeCurrent.Reset =
              new GalaSoft.MvvmLight.Command.RelayCommand(() =>
              {
                  BMS bms = BootStrapper.Resolve<BMS>();
                  ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                  TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                  CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                  if (bms.IsConnect)
                  {
                      Task.Factory.StartNew(() =>
                      {
                          if (!taskManager.StopPolling())
                              return;
                          // Row 0 of pack 1 is this charge-current config. Zeroing it must happen
                          // before CalibrationChargingCurrent builds the frame, because the link
                          // reads SetValue from bms; the entered value is overwritten and is not
                          // restored afterwards.
                          bms.SystemCfgs[1].Configs[0].SetValue = 0;
                          SendPack sendPack = link.CalibrationChargingCurrent(bms);
                          taskManager.Transfer_Enqueue(sendPack);
                          taskManager.ContinuePolling();
                      });

                  }

              }
            );
            iSystemSettingPack.Configs.Add(sysconfig_ChargeCurrent);

            // Pack 1, row 1: zero-point calibration has no reset, since CurrentZeroCalibration
            // carries no user target.
            SystemConfig sysconfig_ZeroCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            sysconfig_ZeroCurrent.IsTextBox = true;
            sysconfig_ZeroCurrent.CanCalibration = true;
            sysconfig_ZeroCurrent.Calibration =
              new GalaSoft.MvvmLight.Command.RelayCommand(() =>
              {
                  BMS bms = BootStrapper.Resolve<BMS>();
                  ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                  TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                  CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                  if (bms.IsConnect)
                  {
                      Task.Factory.StartNew(() =>
                      {
                          if (!taskManager.StopPolling())
                              return;
                          SendPack sendPack = link.CurrentZeroCalibration(bms);
                          taskManager.Transfer_Enqueue(sendPack);
                          taskManager.ContinuePolling();
                      });

                  }
              }
            );
            iSystemSettingPack.Configs.Add(sysconfig_ZeroCurrent);

            // Pack 1, row 2: discharge counterpart of the charge-current row, with the same
            // calibrate and reset pair.
            SystemConfig sysconfig_DisChargeCurrent = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent"), 0, BmsInstance);
            sysconfig_DisChargeCurrent.CanCalibration = true;
            sysconfig_DisChargeCurrent.IsTextBox = true;
            sysconfig_DisChargeCurrent.Calibration =
             new GalaSoft.MvvmLight.Command.RelayCommand(() =>
             {
                 BMS bms = BootStrapper.Resolve<BMS>();
                 ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                 TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                 CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                 if (bms.IsConnect)
                 {
                     Task.Factory.StartNew(() =>
                     {
                         if (!taskManager.StopPolling())
                             return;
                         SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                         taskManager.Transfer_Enqueue(sendPack);
                         taskManager.ContinuePolling();
                     });

                 }
             }
            );

            sysconfig_DisChargeCurrent.CanReset = true;
            sysconfig_DisChargeCurrent.Reset =
             new GalaSoft.MvvmLight.Command.RelayCommand(() =>
             {
                 BMS bms = BootStrapper.Resolve<BMS>();
                 ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                 TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                 CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                 if (bms.IsConnect)
                 {
                     Task.Factory.StartNew(() =>
                     {
                         if (!taskManager.StopPolling())
                             return;
                         // Index 2 is the discharge row because zero current sits between it and
                         // charge current; the zero is written before the frame is built, as in
                         // the charge reset.
                         bms.SystemCfgs[1].Configs[2].SetValue = 0;
                         SendPack sendPack = link.CalibrationDisChargingCurrent(bms);
                         taskManager.Transfer_Enqueue(sendPack);
                         taskManager.ContinuePolling();
                     });

                 }
             }
            );
            iSystemSettingPack.Configs.Add(sysconfig_DisChargeCurrent);
            result.Add(iSystemSettingPack);
            #endregion

            #region 系统配置设置
            // Pack 2 holds a single writable battery-count row with no read command, so the box
            // shows only what the user typed or what polling fills in.
            SystemSettingPack BMSSetting = new SystemSettingPack(BmsInstance);
            BMSSetting.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting");

            SystemConfig sysconfig_BMSNUM_Setting = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            sysconfig_BMSNUM_Setting.IsTextBox = true;
            sysconfig_BMSNUM_Setting.CanWrite = true;
            sysconfig_BMSNUM_Setting.Write =
            new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // SetNumberOfBattery takes the count from bms, so the typed value must
                        // already be bound into the model when Write fires.
                        SendPack rec = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });

                }
            }
            );
            BMSSetting.Configs.Add(sysconfig_BMSNUM_Setting);
           
            result.Add(BMSSetting);


            // Pack 3 has two rows: a numeric start-up current limit and a check box that switches
            // limiting on or off.
            SystemSettingPack iSSP = new SystemSettingPack(BmsInstance);
            iSSP.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting");

            SystemConfig StartUPCurrentLimit = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            // Range setup for the numeric row; the values 1, 1 and 350 are passed straight to
            // SetItemSource.
            StartUPCurrentLimit.SetItemSource(1, 1, 350);
            StartUPCurrentLimit.CanWrite = true;
            StartUPCurrentLimit.IsTextBox = true;
            StartUPCurrentLimit.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // The write is encoded by the link from the model; the read below
                        // addresses only bms.SelectPack.
                        SendPack com = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(com);
                        taskManager.ContinuePolling();
                    });
                }
            });
            StartUPCurrentLimit.CanRead = true;
            StartUPCurrentLimit.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // The read request carries only the selected pack; the reply is handled by
                        // the receive path, not here.
                        SendPack address = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(address);
                        taskManager.ContinuePolling();
                    });

                }
            });
            iSSP.Configs.Add(StartUPCurrentLimit);

            // Unlike the other rows, this one is built through GlobalMaster with the key
            // "0x99_0809", and the write handler looks it up again by that key.
            SystemConfig LimitGear = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            LimitGear.SetItemSource(5, 1, 100);
            LimitGear.IsCheckBox = true;
            LimitGear.CanWrite = true;
            // This write uses the protocol's own ControlCommand instead of a CommunicationLink, so
            // it resolves only BMS and TaskManager.
            LimitGear.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
              {
                  BMS bms = BootStrapper.Resolve<BMS>();
                  TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                  if (bms.IsConnect)
                  {
                      Task.Factory.StartNew(() =>
                      {
                          if (!taskManager.StopPolling())
                              return;
                          // The check box state (BValue) picks the control category: checked sends
                          // 限流开启, unchecked sends 限流关闭, both addressed to bms.SelectPack.
                          SendPack address = ControlCommand((GlobalMaster.GetSystemConfig("0x99_0809").BValue ? ControlCategory.限流开启 : ControlCategory.限流关闭), bms.SelectPack);
                          taskManager.Transfer_Enqueue(address);
                          taskManager.ContinuePolling();
                      });

                  }
              });
            LimitGear.CanRead = true;
            // Read sends no frame and does not touch polling.
            LimitGear.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Setting DefaultStatus is the only effect of this read; it happens on a
                        // pool thread, not the UI thread.
                        DefaultStatus = true;
                    });
                }
            });
            iSSP.Configs.Add(LimitGear);
            result.Add(iSSP);

            // Pack 4: a single combo-box row whose choices are set by SetItemSource(75, 1, 96).
            SystemSettingPack iCS = new SystemSettingPack(BmsInstance);
            iCS.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting");

            SystemConfig CapacityReleasePercentage = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            CapacityReleasePercentage.IsComboBox = true;
            CapacityReleasePercentage.SetItemSource(75, 1, 96);
            CapacityReleasePercentage.CanWrite = true;
            CapacityReleasePercentage.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // SetCapacityReleasePercentage takes the chosen entry from bms; there is
                        // no read command for this row.
                        SendPack rec = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });

                }
            }
               );
            iCS.Configs.Add(CapacityReleasePercentage);
            result.Add(iCS);
            #endregion

            #region 电量信息

            // Pack 5 groups three capacity boxes under one pack-level Read and Write, so a single
            // button sends or fetches all three values together.
            SystemSettingPack powerSystemSettingPack = new SystemSettingPack(BmsInstance);
            powerSystemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity");

            SystemConfig sysconfig_RemainingCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            sysconfig_RemainingCapacity.IsTextBox = true;
            powerSystemSettingPack.Configs.Add(sysconfig_RemainingCapacity);

            SystemConfig sysconfig_FullyCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            sysconfig_FullyCapacity.IsTextBox = true;
            powerSystemSettingPack.Configs.Add(sysconfig_FullyCapacity);

            SystemConfig sysconfig_DesignCapacity = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            sysconfig_DesignCapacity.IsTextBox = true;
            powerSystemSettingPack.Configs.Add(sysconfig_DesignCapacity);

            // HasRead and HasWrite enable the pack-level buttons; the individual rows carry no
            // commands of their own.
            powerSystemSettingPack.HasRead = true;
            powerSystemSettingPack.HasWrite = true;
            powerSystemSettingPack.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // One frame carries all three capacities taken from bms, so all three
                        // boxes need values before writing.
                        SendPack rec = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });

                }
            }
           );
            powerSystemSettingPack.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // Read addresses only the selected pack; the reply fills the three rows
                        // through the receive path.
                        SendPack send = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(send);
                        taskManager.ContinuePolling();
                    });

                }
            }
            );
            result.Add(powerSystemSettingPack);

            #endregion

            #region 循环次数

            // Pack 6 is read by index 6 in its write handler, so its position in the result list
            // must not change.
            SystemSettingPack recordsSP = new SystemSettingPack(BmsInstance);
            recordsSP.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle");

            SystemConfig cyclenums = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            // The arguments 0, 1 and 65535 are passed to SetItemSource as given; the write handler
            // applies its own bounds check below.
            cyclenums.SetItemSource(0, 1, 65535);
            cyclenums.IsTextBox = true;
            cyclenums.CanWrite = true;
            cyclenums.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                // Only values from 0 to 65534 pass. For example, 65535 or -1 skips everything
                // below, with no frame and no message. The check runs before any service other
                // than BMS is resolved.
                if (bms.SystemCfgs[6].Configs[0].SetValue < 65535 && bms.SystemCfgs[6].Configs[0].SetValue >= 0)
                {
                    ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                    TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                    if (bms.IsConnect)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            if (!taskManager.StopPolling())
                                return;
                            // SetNumberOfCharges encodes the value that has just passed the bounds
                            // check, reading it again from bms.
                            SendPack rec = link.SetNumberOfCharges(bms);
                            taskManager.Transfer_Enqueue(rec);
                            taskManager.ContinuePolling();
                        });

                    }
                }
            }
            );
            recordsSP.Configs.Add(cyclenums);
            result.Add(recordsSP);

            #endregion

            #region 产品信息

            // Pack 7 has two free-text rows, each with its own write and no read.
            SystemSettingPack pSystemSettingPack = new SystemSettingPack(BmsInstance);
            pSystemSettingPack.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo");

            SystemConfig sysconfig_BMSProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"), 0, BmsInstance);
            sysconfig_BMSProductInfo.IsText = true;
            sysconfig_BMSProductInfo.IsTextBox = true;
            sysconfig_BMSProductInfo.CanWrite = true;
            // IsText together with IsTextBox makes the row hold a string (SetStrValue) rather than
            // a number; the links read that string from bms.
            sysconfig_BMSProductInfo.Write =
            new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        SendPack rec = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });

                }
            }
          );
            pSystemSettingPack.Configs.Add(sysconfig_BMSProductInfo);
            SystemConfig sysconfig_PACKProductInfo = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0, BmsInstance);
            sysconfig_PACKProductInfo.IsText = true;
            sysconfig_PACKProductInfo.IsTextBox = true;
            sysconfig_PACKProductInfo.CanWrite = true;
            // The flag is assigned twice with the same value, so the row behaves the same as the
            // BMS product row.
            sysconfig_PACKProductInfo.CanWrite = true;
            sysconfig_PACKProductInfo.Write =
            new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // Each product-info row has its own command: this one uses
                        // SetPACKProductInformation, the row above SetBMSProductInformation.
                        SendPack rec = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });

                }
            }
          );
            pSystemSettingPack.Configs.Add(sysconfig_PACKProductInfo);
            result.Add(pSystemSettingPack);

            #endregion

            #region 设备扩展
            ConfigManager config_model = BootStrapper.Resolve<ConfigManager>();
            //单体模测试命令
            #region HS-PACE-232-APP V1.0
            SystemSettingPack syscon_ModelTestInfo = new SystemSettingPack(BmsInstance);
            // Hidden pack 8 still takes position 8 in the list. Row order MCS (0), MAC (1),
            // firmware (2), license (3), rssi (4), ssid (5), password (6) is what the SQL insert
            // below relies on.
            syscon_ModelTestInfo.IsHide = true;
            syscon_ModelTestInfo.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo");

            // Row 0 is displayed but left out of the database insert, which starts at row 1.
            SystemConfig MCS = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"), 0, BmsInstance);
            MCS.IsText = true;
            MCS.IsTextBox = true;
            syscon_ModelTestInfo.Configs.Add(MCS);

            SystemConfig MACAddress = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("MACAddress"), 0, BmsInstance);
            MACAddress.IsText = true;
            MACAddress.IsTextBox = true;
            syscon_ModelTestInfo.Configs.Add(MACAddress);

            SystemConfig FirmwareVersion = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            FirmwareVersion.IsText = true;
            FirmwareVersion.IsTextBox = true;
            syscon_ModelTestInfo.Configs.Add(FirmwareVersion);

            // These rows pass fixed strings as their titles instead of resource keys.
            SystemConfig License = new SystemConfig("license", 0, BmsInstance);
            License.IsText = true;
            License.IsTextBox = true;
            syscon_ModelTestInfo.Configs.Add(License);

            SystemConfig rssi = new SystemConfig("rssi", 0, BmsInstance);
            rssi.IsText = true;
            rssi.IsTextBox = true;
            syscon_ModelTestInfo.Configs.Add(rssi);

            SystemConfig ssid = new SystemConfig("ssid", 0, BmsInstance);
            ssid.IsText = true;
            ssid.IsTextBox = true;
            syscon_ModelTestInfo.Configs.Add(ssid);

            SystemConfig password = new SystemConfig("password", 0, BmsInstance);
            password.IsText = true;
            password.IsTextBox = true;
            syscon_ModelTestInfo.Configs.Add(password);

            // Read asks the device for the module values; Write does not go to the device at all
            // but records the displayed values locally.
            syscon_ModelTestInfo.HasRead = true;
            syscon_ModelTestInfo.HasWrite = true;
            syscon_ModelTestInfo.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        // GetSpecialPara addresses the selected pack; the reply is expected to
                        // fill rows 0 to 6 of this pack.
                        SendPack sendPack = link.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            }
           );

            // Runs on the calling thread without a connection check or polling pause, since it
            // only touches the local database; it reads BmsInstance rather than the resolved BMS.
            syscon_ModelTestInfo.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                StringBuilder sbu = new StringBuilder();
                // The table is created on first use, so the insert below works on a fresh
                // database; an existing table is left as is.
                sbu.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                sbu.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                sbu.AppendLine("`date_time` DATE NOT NULL,");
                sbu.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                sbu.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                sbu.AppendLine("`License` VARCHAR(80) NOT NULL,");
                sbu.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                sbu.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                sbu.AppendLine("`Password` VARCHAR(80) NOT NULL");
                sbu.AppendLine(");");
                // The return value of the CREATE statement is not used; only the insert result
                // decides which notice is shown.
                SQLiteHelper.ExecuteNonQuery(sbu.ToString());

                // Column order in the INSERT matches the value lines below: timestamp, then rows 1
                // to 6 of pack 8.
                StringBuilder insertSql = new StringBuilder();
                insertSql.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp is formatted as local time in a sortable text form, for example
                // 2024-01-31 08:05:09 style, inside quotes.
                insertSql.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Each value is placed between single quotes after EscapeSqlText doubles embedded
                // quotes, so a value like it's becomes 'it''s' and stays one SQL literal.
                insertSql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                insertSql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                insertSql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                insertSql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                insertSql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                insertSql.AppendLine("'" + EscapeSqlText(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                insertSql.AppendLine(");");
                // ExecuteNonQuery returns the affected row count; one inserted row gives 1.
                int res = SQLiteHelper.ExecuteNonQuery(insertSql.ToString());

                // A count above zero counts as success; zero or a negative result shows the error
                // notice with the same title.
                if (res > 0)
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Success);
                else
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3, MessageBoxIcon.Error);

            }
            );

            result.Add(syscon_ModelTestInfo);
            #endregion

            #region HS-PACE-BT-PND V1.4
            SystemSettingPack SNCodeInfo = new SystemSettingPack(BmsInstance);
            // Hidden pack 9 holds a single string row that both Read and Write use; Write checks
            // its length before sending.
            SNCodeInfo.IsHide = true;
            SNCodeInfo.Title = ResourceManager.Current.GetStringResourceByKey("B35ModuleSN");

            SystemConfig CloudKey = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            CloudKey.IsText = true;
            CloudKey.IsTextBox = true;
            SNCodeInfo.Configs.Add(CloudKey);

            SNCodeInfo.HasRead = true;
            // Read fetches the stored key from the selected pack; the reply is handled elsewhere.
            SNCodeInfo.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        SendPack sendPack = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            }
           );

            SNCodeInfo.HasWrite = true;
            // Write validates the entered string before touching polling, so a rejected value
            // leaves polling running.
            SNCodeInfo.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Lengths up to 13 characters are sent. A 14-character value is rejected
                        // and nothing is sent.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            // The notice is marshalled to the UI thread because this code runs
                            // inside a pool task.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        // StopPolling is checked only after validation, so a failed length check
                        // never pauses polling.
                        if (!taskManager.StopPolling())
                            return;
                        SendPack sendPack = link.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            }
           );

            result.Add(SNCodeInfo);

            // Hidden pack 10: row 0 is the Bluetooth name the user types, and row 1 is the rssi
            // box. Read sends the typed name to the device, so its frame is built here, not in the
            // link.
            SystemSettingPack BlueToothInfo = new SystemSettingPack(BmsInstance);
            BlueToothInfo.IsHide = true;
            BlueToothInfo.Title = ResourceManager.Current.GetStringResourceByKey("ForBlueToothName");

            SystemConfig BlueToothName = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            BlueToothName.IsText = true;
            BlueToothName.IsTextBox = true;
            BlueToothInfo.Configs.Add(BlueToothName);
            SystemConfig rssi_BlueToothNameInfo = new SystemConfig("rssi", 0, BmsInstance);
            rssi_BlueToothNameInfo.IsText = true;
            rssi_BlueToothNameInfo.IsTextBox = true;
            BlueToothInfo.Configs.Add(rssi_BlueToothNameInfo);
            BlueToothInfo.HasRead = true;
            // Only the selected BMS address (bms.Adr) and the typed name go into the frame; the
            // link is resolved here but does not build it.
            BlueToothInfo.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty or null name stops the read with a notice; nothing is sent and
                        // polling is untouched.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        // Here the result of StopPolling is not checked, so the frame is queued
                        // even when polling did not stop.
                        taskManager.StopPolling();
                        SendPack sendPack = new SendPack();
                        // Command byte 0x67 is used by both the Bluetooth and Wi-Fi reads; only
                        // the number given to GenB35CMD differs.
                        byte cmd = 0x67;
                        byte[] data = Encoding.ASCII.GetBytes(bms.SystemCfgs[10].Configs[0].SetStrValue);
                        // The payload is one length byte followed by the ASCII bytes; for "ABC" it
                        // is {3, 0x41, 0x42, 0x43}, four bytes in all.
                        byte[] transfer = new byte[data.Length + 1];
                        // The prefix counts characters, which equals the ASCII byte count because
                        // Encoding.ASCII maps every char to one byte. It is cast to byte, so a
                        // name over 255 characters wraps, for example 300 gives 44.
                        transfer[0] = (byte)bms.SystemCfgs[10].Configs[0].SetStrValue.Length;
                        byte[] trans = Encoding.ASCII.GetBytes(bms.SystemCfgs[10].Configs[0].SetStrValue);
                        // data and trans are encoded from the same string, so they have the same
                        // length and the copy exactly fills transfer from index 1 onward.
                        Array.Copy(trans, 0, transfer, 1, trans.Length);
                        // GenB35CMD wraps the length-prefixed name with 3844; the Wi-Fi read uses
                        // 3845 at the same step.
                        byte[] load = GenB35CMD(transfer, 3844);
                        // GenCommand adds the address and command byte around the inner payload to
                        // form the frame that is actually sent.
                        byte[] reqPack = GenCommand(load, bms.Adr, cmd);
                        sendPack.Command = reqPack;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        // Polling stays paused for three seconds after the frame is queued,
                        // blocking this pool thread, before it resumes.
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling();
                    });
                }
            }
           );

            result.Add(BlueToothInfo);

            // Hidden pack 11 mirrors pack 10 for the SSID, reading row 0 of index 11 and using
            // 3845 as the inner code.
            SystemSettingPack WifiInfo = new SystemSettingPack(BmsInstance);
            WifiInfo.IsHide = true;
            WifiInfo.Title = ResourceManager.Current.GetStringResourceByKey("ForSSID");

            SystemConfig BLESSID = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            BLESSID.IsText = true;
            BLESSID.IsTextBox = true;
            WifiInfo.Configs.Add(BLESSID);
            SystemConfig rssi_SSIDInfo = new SystemConfig("rssi", 0, BmsInstance);
            rssi_SSIDInfo.IsText = true;
            rssi_SSIDInfo.IsTextBox = true;
            WifiInfo.Configs.Add(rssi_SSIDInfo);
            WifiInfo.HasRead = true;
            // Same flow as the Bluetooth read: reject empty input, stop polling without a result
            // check, send a length-prefixed ASCII frame, wait three seconds, resume.
            WifiInfo.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Index 11 must stay the position of this Wi-Fi pack; an empty SSID stops
                        // here with a notice.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        taskManager.StopPolling();
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x67;
                        byte[] data = Encoding.ASCII.GetBytes(bms.SystemCfgs[11].Configs[0].SetStrValue);
                        byte[] transfer = new byte[data.Length + 1];
                        transfer[0] = (byte)bms.SystemCfgs[11].Configs[0].SetStrValue.Length;
                        byte[] trans = Encoding.ASCII.GetBytes(bms.SystemCfgs[11].Configs[0].SetStrValue);
                        Array.Copy(trans, 0, transfer, 1, trans.Length);
                        // The SSID frame differs from the Bluetooth one only in this code and in
                        // the source string.
                        byte[] load = GenB35CMD(transfer, 3845);
                        byte[] reqPack = GenCommand(load, bms.Adr, cmd);
                        sendPack.Command = reqPack;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        System.Threading.Thread.Sleep(3000);
                        taskManager.ContinuePolling();
                    });
                }
            }
           );

            result.Add(WifiInfo);
            #endregion

            #region HS-PACE-232-PND V1.4A
            //高低SOC阈值
            SystemSettingPack sspWiFiInfo = new SystemSettingPack(BmsInstance);
            // Pack 12 has low (row 0) and high (row 1) thresholds; each row has its own read and
            // write command bytes built directly with GenCommand.
            sspWiFiInfo.Title = ResourceManager.Current.GetStringResourceByKey("SysConfig_SOCThreshold");
            // Low threshold: read uses 0x92 and write uses 0x93.
            SystemConfig LowPower = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_LowSOCThreshold"), 0, BmsInstance);
            LowPower.IsTextBox = true;
            LowPower.CanRead = true;
            LowPower.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x92;
                        // A read carries an empty payload, so the frame holds only address and
                        // command.
                        byte[] reqPack = GenCommand(new byte[] { }, bms.Adr, cmd);
                        sendPack.Command = reqPack;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            }
           );
            LowPower.CanWrite = true;
            LowPower.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x93;
                        // The value is sent as one byte, so only whole numbers 0 to 255 fit. For
                        // example, 20 is sent as 0x14.
                        byte[] reqPack = GenCommand(new byte[] { (byte)bms.SystemCfgs[12].Configs[0].SetValue }, bms.Adr, cmd);
                        sendPack.Command = reqPack;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            }
           );
            sspWiFiInfo.Configs.Add(LowPower);
            // High threshold: read uses 0x94 and write uses 0x95, mirroring the low row.
            SystemConfig HighPower = new SystemConfig(ResourceManager.Current.GetStringResourceByKey("SysConfig_HighSOCThreshold"), 0, BmsInstance);
            HighPower.IsTextBox = true;
            HighPower.CanRead = true;
            HighPower.Read = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x94;
                        byte[] reqPack = GenCommand(new byte[] { }, bms.Adr, cmd);
                        sendPack.Command = reqPack;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            }
           );
            HighPower.CanWrite = true;
            HighPower.Write = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
            {
                BMS bms = BootStrapper.Resolve<BMS>();
                ConfigManager config = BootStrapper.Resolve<ConfigManager>();
                TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(config.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                            return;
                        SendPack sendPack = new SendPack();
                        byte cmd = 0x95;
                        // Same one-byte encoding as the low threshold, taken from row 1 of pack
                        // 12.
                        byte[] reqPack = GenCommand(new byte[] { (byte)bms.SystemCfgs[12].Configs[1].SetValue }, bms.Adr, cmd);
                        sendPack.Command = reqPack;
                        sendPack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(sendPack);
                        taskManager.ContinuePolling();
                    });
                }
            }
           );
            sspWiFiInfo.Configs.Add(HighPower);
            result.Add(sspWiFiInfo);
            #endregion
            #endregion

            // The caller receives the packs in the order added; the index-based lookups in the
            // handlers above depend on that order.
            return result;
        }

        /// <summary>
        /// Makes a string fit inside a single-quoted SQL literal by doubling each quote; null
        /// becomes an empty string, so the insert stores '' rather than failing.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

    }
}
