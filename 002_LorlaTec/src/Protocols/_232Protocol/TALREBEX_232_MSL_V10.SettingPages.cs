/*
 * Builds the settings pages for this RS232 battery protocol: two lists of form-row titles for
 * voltage and temperature, and an ordered list of fourteen setting packs whose SystemConfig rows
 * carry read, write, calibrate, reset or connect commands. Most commands follow one path: on click
 * they resolve BMS, TaskManager and, where needed, the CommunicationLink for the selected
 * protocol; they do nothing while the BMS is disconnected; otherwise a worker task pauses polling,
 * enqueues one SendPack and resumes polling. Frames come from the link or are built here with
 * GenCommand, sometimes first wrapped by GenB35CMD. Handlers read their inputs back as
 * bms.SystemCfgs[pack].Configs[row], so those indices follow the order in which packs and rows are
 * added. One pack saves its rows to a local SQLite table instead of sending them to the device.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using Panuon.UI.Silver;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_MSL_V10 : RS232Protocal
    {
        /// <summary>
        /// 电压行：0xD1~0xD7 的名字为 g1…Dianya（电压）、soc、acin、charge（均未给高低，检查同 base）。
        /// </summary>
        public override ObservableCollection<BMSFormConfig1> GenFormConfig1()
        {
            // Four (title, flag) pairs in the order the summary lists them. Only the SOC and ACin
            // pairs pass true; Voltage and Charge pass false.
            return VoltageRows((Text("Voltage"), false), (Text("SOC"), true), (Text("ACin"), true), (Text("Charge"), false));
        }

        /// <summary>
        /// 温度行：0xDD、0xDF 的第一组为 mos…、第二组为 env…，0xE1 为 env1…（均未给高低，检查同 base），0xE7 的第一组为
        /// …EnvT，第二组为 …EnvHighT（高温）。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // Seven pairs. GroupTitle gets a code, a group index (1 or 2, or 0 for the single 0xE1
            // entry) and a header key. Only the two 0xDF titles pass true. The high-temperature
            // guard row uses plain Text rather than GroupTitle.
            return TemperatureRows((GroupTitle(0xDD, 1, "MOSTemperatureHeader"), false), (GroupTitle(0xDF, 1, "MOSTemperatureHeader"), true),
                (GroupTitle(0xDD, 2, "ENVTemperatureHeader"), false), (GroupTitle(0xDF, 2, "ENVTemperatureHeader"), true),
                (GroupTitle(0xE1, 0, "ENVTemperatureHeader"), false), (Text("ENVIR_HIGH_TEMP_GUARD"), false), (GroupTitle(0xE7, 1, "ENVTemperatureHeader"), false));
        }

        /// <summary>
        /// Returns fourteen packs in this order: voltage, current, battery count, start-up current,
        /// intermittent charge, capacity, cycle count, product info, module info, module SN,
        /// Bluetooth name, SSID, network connect, balance. Handlers below reach their inputs as
        /// bms.SystemCfgs[i].Configs[j], with i and j equal to these add positions; for example
        /// [6].Configs[0] is the cycle count row. Inserting, removing or reordering a pack or a row
        /// here has to be matched in every such index.
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            var packs = new ObservableCollection<SystemSettingPack>();

            #region 电压校准
            // Voltage pack, index 0 in the returned list: base-voltage calibration, total-voltage
            // calibration, then the requested charge voltage with read and write.
            var voltage = new SystemSettingPack(BmsInstance) { Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Voltage") };
         
            // Each row gets its label from ResourceManager, a starting value of 0 and the shared
            // BmsInstance.
            var da = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_BaseVoltage"), 0, BmsInstance);
            da.IsTextBox=true;
            da.CanCalibration = true;
            // Runs when the row's calibrate command fires. Services are resolved on every click,
            // so the link follows whichever protocol name ConfigManager holds at that moment. When
            // the BMS is not connected the click does nothing and shows no message. The work goes
            // to a thread-pool task, so the UI thread does not wait on StopPolling.
            da.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // StopPolling has to return true before anything is queued. On false the
                        // task returns without enqueuing and without calling ContinuePolling. On
                        // true the steps run in order: build the frame, Transfer_Enqueue,
                        // ContinuePolling. The calibration frame therefore enters the queue while
                        // regular polling is paused.
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // The link builds the frame from the whole bms object; the row object
                        // itself is not passed.
                        SendPack psw = link.CalibrationReferenceVoltage(bms);
                        taskManager.Transfer_Enqueue(psw);
                        taskManager.ContinuePolling();
                    });
                }
            });
            voltage.Configs.Add(da);

            // Same calibration path as the base-voltage row; only the link call differs and builds
            // the total-voltage frame.
            var dc = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_TotalVoltage"), 0, BmsInstance);
            dc.IsTextBox=true;
            dc.CanCalibration = true;
            dc.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Same pause, enqueue and resume order as the base-voltage row.
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        SendPack pwd = link.CalibrationTotalVoltage(bms);
                        taskManager.Transfer_Enqueue(pwd);
                        taskManager.ContinuePolling();
                    });
                }
            });
            voltage.Configs.Add(dc);

            // The "(0.1V)" suffix is appended to the translated label, so by that label an entry
            // of 540 reads as 54.0 V.
            var db = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("RequestCHGVoltage") + "(0.1V)", 0, BmsInstance);
            db.IsTextBox=true;
            db.CanRead = true;
            // Read and Write call ReadRequestCHGVoltage and WriteRequestCHGVoltage at the end of
            // this class instead of the link, so they need only BMS and TaskManager.
            db.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // The read is addressed by bms.Adr alone. Its reply code is the one the
                        // summary of these helpers gives for this row.
                        SendPack rec = ReadRequestCHGVoltage(bms.Adr);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            db.CanWrite = true;
            db.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // Gets its SendPack from the local helper and enqueues it between the same
                        // StopPolling and ContinuePolling calls as the other rows.
                        SendPack rec = WriteRequestCHGVoltage(bms);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            voltage.Configs.Add(db);

            packs.Add(voltage);
            #endregion

            #region 电流校准
            // Current pack, index 1: charge calibration (row 0), zero-current calibration (row 1),
            // discharge calibration (row 2) and requested charge current (row 3). The reset
            // handlers below depend on rows 0 and 2 keeping these positions.
            var current = new SystemSettingPack(BmsInstance) { Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Current") };
            
            var cc = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_ChargeCurrent"), 0, BmsInstance);
            cc.CanCalibration = true;
            cc.IsTextBox=true;
            // Calibrate sends CalibrationChargingCurrent built from bms. The Reset command below
            // makes the same link call after zeroing the value.
            cc.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // Built and queued while polling is paused; polling resumes right after
                        // the enqueue.
                        SendPack soc = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(soc);
                        taskManager.ContinuePolling();
                    });
                }
            });
            cc.CanReset = true;
            // Reset is a calibration whose entered value is forced to zero first.
            cc.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // [1] is this current pack and Configs[0] is the charge current row added
                        // above. The write happens before CalibrationChargingCurrent, so a link
                        // that reads this row sees 0. The user's typed value is replaced and stays
                        // 0 afterwards.
                        bms.SystemCfgs[1].Configs[0].SetValue = 0;
                        SendPack tcs = link.CalibrationChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(tcs);
                        taskManager.ContinuePolling();
                    });
                }
            });
            current.Configs.Add(cc);

            // Zero-current row: calibration only, with no reset. It uses the link's
            // CurrentZeroCalibration.
            var cd = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_ZeroCurrent"), 0, BmsInstance);
            cd.IsTextBox = true;
            cd.CanCalibration = true;
            cd.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // Built from bms like the other calibrations, then queued under paused
                        // polling.
                        SendPack pwd = link.CurrentZeroCalibration(bms);
                        taskManager.Transfer_Enqueue(pwd);
                        taskManager.ContinuePolling();
                    });
                }
            });
            current.Configs.Add(cd);

            // The ?? "" turns a null resource lookup into an empty label. The other rows pass the
            // lookup result through unchanged.
            var ce = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_DisChargeCurrent")??"", 0, BmsInstance);
            ce.CanCalibration = true;
            ce.IsTextBox=true;
            ce.Calibration = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // Sends the discharge calibration frame, built by the link from bms.
                        SendPack pwd = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pwd);
                        taskManager.ContinuePolling();
                    });
                }
            });
            ce.CanReset = true;
            // Mirrors the charge reset: zero the discharge row, then send the discharge
            // calibration frame.
            ce.Reset = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // Configs[2] is the discharge row, the third row added to the current
                        // pack. It is set to 0 before the frame is built.
                        bms.SystemCfgs[1].Configs[2].SetValue = 0;
                        SendPack pwd = link.CalibrationDisChargingCurrent(bms);
                        taskManager.Transfer_Enqueue(pwd);
                        taskManager.ContinuePolling();
                    });
                }
            });
            current.Configs.Add(ce);

            // "(A)" labels the value in amperes. Read and Write use the local
            // ReadRequestCHGCurrent and WriteRequestCHGCurrent, addressed by bms.Adr or built from
            // bms, like the charge voltage row.
            var cf = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("RequestCHGCurrent") +"(A)", 0, BmsInstance);
            cf.IsTextBox=true;
            cf.CanRead = true;
            cf.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // Reads with bms.Adr. The summary of the helpers names the reply code and
                        // the row it fills.
                        SendPack rec = ReadRequestCHGCurrent(bms.Adr);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            cf.CanWrite = true;
            cf.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        SendPack rec = WriteRequestCHGCurrent(bms);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            current.Configs.Add(cf);

            packs.Add(current);
            #endregion

            #region BMS和电池电量数量设置

            // Battery-count pack, index 2: one write-only text row.
            var Number = new SystemSettingPack(BmsInstance) { Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_NUM_Setting")};

            var numcb = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Battery_NUM_Setting"), 0, BmsInstance);
            numcb.IsTextBox=true;
            numcb.CanWrite = true;
            numcb.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // SetNumberOfBattery builds the frame from bms, not from the row object.
                        SendPack rec = link.SetNumberOfBattery(bms);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            Number.Configs.Add(numcb);
            packs.Add(Number);

            #endregion
            #region 充电电流限制参数
            
            // Start-up current pack, index 3. The variable name Current differs from current above
            // only by case.
            var Current = new SystemSettingPack(BmsInstance) { Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrentSetting") };

            var cha = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_StartUpCurrent"), 0, BmsInstance);
            cha.SetItemSource(1, 1, 350);
            cha.CanWrite = true;
            cha.IsTextBox = true;
            // Write sends SetCurrentLimitParameters built from the whole bms.
            cha.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        SendPack rec = link.SetCurrentLimitParameters(bms);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            cha.CanRead=true;
            cha.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // Read passes only bms.SelectPack to ReadCurrentLimitParameters, not the
                        // whole bms as the write does.
                        SendPack rec = link.ReadCurrentLimitParameters(bms.SelectPack);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            // This line also starts the limit-gear row, built with the key-based constructor.
            // "0x99_0809" is its lookup key, and its label comes from GlobalMaster instead of
            // ResourceManager. The Write handler finds the row by that key rather than by a
            // SystemCfgs index.
            Current.Configs.Add(cha); var sixe = new SystemConfig("0x99_0809", GlobalMaster.GetStringResourceByKey("SysConfig_LimitGear"), 0);
            sixe.SetItemSource(5, 1, 100);
            sixe.IsCheckBox = true;
            sixe.CanWrite=true;
            sixe.Write = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // The checkbox state picks the control code: checked gives ControlCategory
                        // value 8 and unchecked gives 9. The row is looked up on the worker thread
                        // at send time, so the current checkbox state is used.
                        var control = (ControlCategory)(GlobalMaster.GetSystemConfig("0x99_0809").BValue ? 8 : 9);

                        // ControlCommand is addressed by bms.SelectPack.
                        SendPack pack = ControlCommand(control, bms.SelectPack);
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            }));
            sixe.CanRead = true;
            // Read sends no frame and leaves polling alone. When connected, it only sets
            // DefaultStatus to true on a worker task.
            sixe.Read = new RelayCommand(new Action(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        this.DefaultStatus = true;
                    });
                }
            }));
            Current.Configs.Add(sixe);
            packs.Add(Current);

            #endregion

            #region 电池组间歇充参数
            // Intermittent charge pack, index 4: one combo-box row set up with SetItemSource(75,
            // 1, 96).
            var cType=new SystemSettingPack(BmsInstance) { Title =LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeSetting") };
            var chaa = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_IntermitentChargeLimit"), 0, BmsInstance);
            chaa.IsComboBox = true;
            chaa.SetItemSource(75, 1, 96);
            chaa.CanWrite = true;
            chaa.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // SetCapacityReleasePercentage builds the frame from bms.
                        SendPack rec = link.SetCapacityReleasePercentage(bms);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            cType.Configs.Add(chaa);
            packs.Add(cType);
            #endregion

            #region 电池组电量和容量
            // Capacity pack, index 5: remaining, full and design capacity. The three rows have no
            // commands of their own; the pack-level Read and Write, enabled by HasRead and
            // HasWrite, cover all three with one frame.
            var electricity=new SystemSettingPack(BmsInstance) { Title =LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Electricity") };

            var rm = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_RemainingCapacity"), 0, BmsInstance);
            rm.IsTextBox=true;
            electricity.Configs.Add(rm);

            var Fullcapa = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_FullyCapacity"), 0, BmsInstance);
            Fullcapa.IsTextBox = true;
            electricity.Configs.Add(Fullcapa);

            var Designcapa = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_DesignCapacity"), 0, BmsInstance);
            Designcapa.IsTextBox = true;
            electricity.Configs.Add(Designcapa);
            electricity.HasRead = true;
            electricity.HasWrite = true;
            electricity.Write= new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // A single frame carries the pack's capacity information, built from bms.
                        SendPack rec = link.SetPACKCapacityInfo(bms);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            electricity.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // The read is addressed by bms.SelectPack.
                        SendPack rec = link.GetPACKCapacityInfo(bms.SelectPack);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            packs.Add(electricity);
            #endregion

            #region 循环次数
            // Cycle count pack, index 6: one write-only row.
            var cycle=new SystemSettingPack(BmsInstance) { Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_Circle") };
            var cyclec = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_CircleTimes"), 0, BmsInstance);
            cyclec.SetItemSource(0, 1, 65535);
            cyclec.IsTextBox=true;
            cyclec.CanWrite = true;
            cyclec.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();

                // This range check runs on the UI thread, before the link is resolved and before
                // the connection test. A value of 0xFFFF (65535) or more, or a negative value,
                // ends the click with no message. For example 65534 passes, while 65535 and -1
                // return. SystemCfgs[6].Configs[0] is this cycle row only while the pack stays
                // seventh and the row stays first.
                if (bms.SystemCfgs[6].Configs[0].SetValue >= 0xFFFF||
                    bms.SystemCfgs[6].Configs[0].SetValue < 0)
                {
                    return; 
                }
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // SetNumberOfCharges builds the frame from bms after the range check has
                        // passed.
                        SendPack rec = link.SetNumberOfCharges(bms);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            cycle.Configs.Add(cyclec);

            packs.Add(cycle);
            #endregion


            #region 产品信息
            // Product info pack, index 7: BMS product info (row 0), pack production info (row 1)
            // and manufacturer (row 2). Each row is a text row with IsText set.
            var prod=new SystemSettingPack(BmsInstance) { Title = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_ProductInfo")};

            var BMSProductInfo = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_BMS_ProductInfo"),0,BmsInstance);
            BMSProductInfo.IsText = true;
            BMSProductInfo.IsTextBox = true;
            BMSProductInfo.CanWrite = true;
            BMSProductInfo.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // SetBMSProductInformation takes the whole bms.
                        SendPack rec = link.SetBMSProductInformation(bms);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            prod.Configs.Add(BMSProductInfo); 

            var PackProductTime = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SysConfig_PACE_ProductInfo"), 0,BmsInstance);
            PackProductTime.IsText=true;
            PackProductTime.IsTextBox=true;
            PackProductTime.CanWrite = true;
            PackProductTime.CanWrite=true;
            PackProductTime.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // SetPACKProductInformation takes the whole bms.
                        SendPack rec = link.SetPACKProductInformation(bms);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            prod.Configs.Add(PackProductTime);

            //厂家信息
            var Manufacturer = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Manufacturer"), 0, BmsInstance);
            Manufacturer.IsText=true;
            Manufacturer.IsTextBox=true;
            Manufacturer.CanWrite = true;
            // Manufacturer Read sends ReadManufacturer(bms.Adr). The summary below gives its reply
            // code and the row it fills.
            Manufacturer.Read= new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        SendPack rec = ReadManufacturer(bms.Adr);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            Manufacturer.CanRead = true;
            Manufacturer.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }

                        // WriteManufacturer receives only bms.Adr, so none of the row's text is
                        // passed to it.
                        SendPack rec = WriteManufacturer(bms.Adr);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            prod.Configs.Add(Manufacturer);
            packs.Add(prod);

            #endregion

            #region 模组蓝牙信息

            // Module info pack, index 8, hidden by IsHide. Rows in order: current status (0), MAC
            // address (1), firmware version (2), license (3), rssi (4), ssid (5), password (6).
            // The Write handler stores rows 1 to 6.
            var b35moduleinfo = new SystemSettingPack(BmsInstance) { IsHide=true,Title= LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("B35ModuleInfo") };

            var imac = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("ModuleCurrentStatus"),0,BmsInstance);
            imac.IsText = true;
            imac.IsTextBox = true;
            b35moduleinfo.Configs.Add(imac);

            var macAddress = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("MACAddress"),0,BmsInstance);
            macAddress.IsText = true;
            macAddress.IsTextBox = true;
            b35moduleinfo.Configs.Add(macAddress);

            var FirmwareVerson = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("FirmwareVersion"), 0, BmsInstance);
            FirmwareVerson.IsText = true;
            FirmwareVerson.IsTextBox = true;
            b35moduleinfo.Configs.Add(FirmwareVerson);

            var Licensekey = new SystemConfig("license", 0, BmsInstance);
            Licensekey.IsText = true;
            Licensekey.IsTextBox = true;
            b35moduleinfo.Configs.Add(Licensekey);

            var rssi = new SystemConfig("rssi", 0, BmsInstance);
            rssi.IsText = true;
            rssi.IsTextBox = true;
            b35moduleinfo.Configs.Add(rssi);

            var ssid = new SystemConfig("ssid", 0, BmsInstance);
            ssid.IsText = true;
            ssid.IsTextBox = true;
            b35moduleinfo.Configs.Add(ssid);

            var password = new SystemConfig("password", 0,BmsInstance);
            password.IsText = true;
            password.IsTextBox = true;
            b35moduleinfo.Configs.Add(password);

            b35moduleinfo.HasRead = true;
            b35moduleinfo.HasWrite = true;
            b35moduleinfo.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // Read asks the device through GetSpecialPara, addressed by
                        // bms.SelectPack.
                        SendPack rec = link.GetSpecialPara(bms.SelectPack);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            // Write does not talk to the device. It runs on the UI thread, ignores the connection
            // state and polling, and saves the current rows 1 to 6 of this pack as one row of a
            // local SQLite table.
            b35moduleinfo.Write = new RelayCommand(() =>
            {
                // Turns null into an empty string and doubles each ' so the value stays inside its
                // '...' literal. For example, it's is written into the SQL as 'it''s'.
                Func<string, string> quote = s => (s ?? string.Empty).Replace("'", "''");
                StringBuilder builder2 = new StringBuilder();
                // The table is created on each Write if it does not exist, so the first save also
                // works on a new database. Id autoincrements. The INSERT names its columns, so its
                // values must follow its own column list, not the table order.
                builder2.AppendLine("CREATE TABLE IF NOT EXISTS 'ModelTestInfoTable' (");
                builder2.AppendLine("`Id` INTEGER PRIMARY KEY AUTOINCREMENT,");
                builder2.AppendLine("`date_time` DATE NOT NULL,");
                builder2.AppendLine("`MacAddress` VARCHAR(80) NOT NULL,");
                builder2.AppendLine("`FirmwareVersion` VARCHAR(80) NOT NULL,");
                builder2.AppendLine("`License` VARCHAR(80) NOT NULL,");
                builder2.AppendLine("`rssi` VARCHAR(80) NOT NULL,");
                builder2.AppendLine("`ssid` VARCHAR(80) NOT NULL,");
                builder2.AppendLine("`Password` VARCHAR(80) NOT NULL");
                builder2.AppendLine(");");
                // The empty object array passes no parameters; every value is written into the SQL
                // text itself.
                SQLiteHelper.ExecuteNonQuery(builder2.ToString(), new object[0]);
                StringBuilder builder = new StringBuilder();
                builder.AppendLine("INSERT INTO ModelTestInfoTable (date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password) VALUES(");
                // The timestamp uses the local clock in yyyy-MM-dd HH:mm:ss form, with HH giving
                // 24-hour time.
                builder.AppendLine($"'{DateTime.Now:yyyy-MM-dd HH:mm:ss}',");
                // Configs[1] to [6] of SystemCfgs[8] map in order to MacAddress, FirmwareVersion,
                // License, rssi, ssid and Password. Values come from BmsInstance, not from a
                // resolved BMS.
                builder.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[1].SetStrValue) + "',");
                builder.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[2].SetStrValue) + "',");
                builder.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[3].SetStrValue) + "',");
                builder.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[4].SetStrValue) + "',");
                builder.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[5].SetStrValue) + "',");
                builder.AppendLine("'" + quote(BmsInstance.SystemCfgs[8].Configs[6].SetStrValue) + "'");
                builder.AppendLine(");");
                // Success is judged by the affected-row count: above 0 shows the success notice,
                // otherwise the fault notice, both with a 3.0 duration argument.
                if (SQLiteHelper.ExecuteNonQuery(builder.ToString(), new object[0]) > 0)
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("WriteParameterSuccessful"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3.0, MessageBoxIcon.Success);
                }
                else
                {
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("Fault"), ResourceManager.Current.GetStringResourceByKey("WriteParameter"), 3.0, MessageBoxIcon.Error);
                }
            });
            packs.Add(b35moduleinfo);
            #endregion


            // Module SN pack, index 9, hidden: one text row, read with GetCloudKey and written
            // with SetCloudKey.
            var cloud = new SystemSettingPack(BmsInstance) { IsHide=true,Title =LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("B35ModuleSN") };

            var cloudKey = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("B35ModuleSN"), 0, BmsInstance);
            cloudKey.IsText = true;
            cloudKey.IsTextBox = true;
            cloud.Configs.Add(cloudKey);

            cloud.HasRead = true;
            cloud.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // The read is addressed by bms.SelectPack.
                        SendPack rec = link.GetCloudKey(bms.SelectPack);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            cloud.HasWrite = true;
            cloud.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // This length check runs before StopPolling, so a refused value leaves
                        // polling untouched. More than 13 characters is refused: 13 passes, 14
                        // shows LengthErr. The notice goes through DispatcherHelper because this
                        // code runs on a worker thread.
                        if (bms.SystemCfgs[9].Configs[0].SetStrValue.Length > 13)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("LengthErr"), ResourceManager.Current.GetStringResourceByKey("写入参数"), 3.0, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        // SetCloudKey builds the frame from bms once the length check has passed.
                        SendPack rec = link.SetCloudKey(bms);
                        taskManager.Transfer_Enqueue(rec);
                        taskManager.ContinuePolling();
                    });
                }
            });
            packs.Add(cloud);

            #region 蓝牙名称

            // Bluetooth name pack, index 10, hidden: name (row 0) and rssi (row 1). Only the name
            // is sent.
            var bluetoothname = new SystemSettingPack(BmsInstance) { IsHide=true,Title =LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("ForBlueToothName") };

            var NameBluetooth = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("BlueToothName"), 0, BmsInstance);
            NameBluetooth.IsText = true;
            NameBluetooth.IsTextBox = true;
            bluetoothname.Configs.Add(NameBluetooth);

            var NamerSSI = new SystemConfig("rssi", 0, BmsInstance);
            NamerSSI.IsText = true;
            NamerSSI.IsTextBox = true;
            bluetoothname.Configs.Add(NamerSSI);
            bluetoothname.HasRead = true;
            bluetoothname.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // A null or empty name stops here with a PleaseInput notice, sent to the
                        // UI thread, before polling is touched.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[10].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("BlueToothName"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3.0, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        // Unlike the earlier handlers, the result of StopPolling is not tested;
                        // the steps below run whatever it returns.
                        taskManager.StopPolling();
                        SendPack pack = new SendPack();
                        byte cmd = 0x67;
                        string name = bms.SystemCfgs[10].Configs[0].SetStrValue;
                        // The payload is a length byte followed by the ASCII text: "AB" gives {2,
                        // 0x41, 0x42}. The length is cast to byte, so it holds name.Length modulo
                        // 256.
                        byte[] data = new byte[name.Length + 1];
                        data[0] = (byte)name.Length;
                        byte[] array = System.Text.Encoding.ASCII.GetBytes(name);
                        Array.Copy(array, 0, data, 1, array.Length);
                        // Two layers: GenB35CMD wraps the payload with 0xF04, then GenCommand
                        // frames the result with bms.Adr and command byte 0x67. Both the Command
                        // bytes and Cmd are set on the pack.
                        byte[] bytes = GenB35CMD(data, 0xF04);
                        bytes = GenCommand(bytes, bms.Adr, cmd);
                        pack.Command = bytes;
                        pack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(pack);
                        // The 3000 ms sleep sits between enqueue and ContinuePolling, so polling
                        // stays paused for at least three seconds after the frame is queued. The
                        // worker thread is blocked for that time.
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling();
                    });
                }
            });
            packs.Add(bluetoothname);
            #endregion

            #region ssid

            // SSID pack, index 11, hidden. It follows the Bluetooth-name flow, using row
            // SystemCfgs[11].Configs[0] and wrapper code 0xF05.
            var ForSSID = new SystemSettingPack(BmsInstance) { IsHide=true, Title =LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("ForSSID") };
            var SSSID = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SSID"), 0, BmsInstance);
            SSSID.IsText = true;
            SSSID.IsTextBox = true;
            ForSSID.Configs.Add(SSSID);

            var SSSIDrssi = new SystemConfig("rssi", 0, BmsInstance);
            SSSIDrssi.IsText = true;
            SSSIDrssi.IsTextBox = true;
            ForSSID.Configs.Add(SSSIDrssi);
            ForSSID.HasRead = true;
            ForSSID.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // An empty SSID shows a notice on the UI thread and sends nothing.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[11].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + ResourceManager.Current.GetStringResourceByKey("SSID"), ResourceManager.Current.GetStringResourceByKey("读取参数"), 3.0, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        taskManager.StopPolling();
                        SendPack pack = new SendPack();
                        byte cmd = 0x67;
                        string name = bms.SystemCfgs[11].Configs[0].SetStrValue;
                        // Same layout as the Bluetooth name: a length byte, then the ASCII SSID.
                        byte[] data = new byte[name.Length + 1];
                        data[0] = (byte)name.Length;
                        byte[] array = System.Text.Encoding.ASCII.GetBytes(name);
                        Array.Copy(array, 0, data, 1, array.Length);
                        // Only the wrapper code differs from the Bluetooth-name frame; the command
                        // byte stays 0x67 and the 3000 ms hold follows.
                        byte[] bytes = GenB35CMD(data, 0xF05);
                        bytes = GenCommand(bytes, bms.Adr, cmd);
                        pack.Command = bytes;
                        pack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(pack);
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling();
                    });
                }
            });

            packs.Add(ForSSID);

            #endregion

            #region wifi

            // Network connect pack, index 12, hidden, with a fixed English title. ssid is row 0
            // and password is row 1. The pack exposes a Connect command instead of Read or Write.
            var connectWIFI = new SystemSettingPack(BmsInstance) { IsHide=true,Title = "Connect Network" };

            var SSID = new SystemConfig("ssid",0, BmsInstance);
            SSID.IsText = true;
            SSID.IsTextBox = true;
            connectWIFI.Configs.Add(SSID);

            var PASSWORD = new SystemConfig("password", 0, BmsInstance);
            PASSWORD.IsText = true;
            PASSWORD.IsTextBox = true;
            connectWIFI.Configs.Add(PASSWORD);

            connectWIFI.HasConnect = true;
            connectWIFI.Connect = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Both fields must be non-empty. Each missing field gets its own notice
                        // and nothing is sent. These checks run before polling is paused.
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[0].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "ssid", "Connect Network", 3.0, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        if (string.IsNullOrEmpty(bms.SystemCfgs[12].Configs[1].SetStrValue))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("PleaseInput") + "password", "Connect Network", 3.0, MessageBoxIcon.Error);
                            });
                            return;
                        }
                        taskManager.StopPolling();
                        SendPack pack = new SendPack();
                        byte cmd = 0x67;
                        string ssid = bms.SystemCfgs[12].Configs[0].SetStrValue;
                        string pass = bms.SystemCfgs[12].Configs[1].SetStrValue;
                        // Layout: [ssidLen][ssid][passLen][pass]. For ssid "ab" and password "xyz"
                        // the array has 2+3+2 = 7 bytes: {2,'a','b',3,'x','y','z'}. The second
                        // length byte lands at index ssid.Length + 1 = 3, and the password starts
                        // at ssid.Length + 2 = 4.
                        byte[] data = new byte[ssid.Length + pass.Length + 2];
                        data[0] = (byte)ssid.Length;
                        byte[] array = System.Text.Encoding.ASCII.GetBytes(ssid);
                        Array.Copy(array, 0, data, 1, array.Length);
                        data[ssid.Length + 1] = (byte)pass.Length;
                        byte[] array1 = System.Text.Encoding.ASCII.GetBytes(pass);
                        Array.Copy(array1, 0, data, ssid.Length + 2, array1.Length);
                        // Wrapped with code 0xF03, then framed with 0x67 like the other module
                        // commands. The same 3000 ms hold comes before polling resumes.
                        byte[] bytes = GenB35CMD(data, 0xF03);
                        bytes = GenCommand(bytes, bms.Adr, cmd);
                        pack.Command = bytes;
                        pack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(pack);
                        Thread.Sleep(3000);
                        taskManager.ContinuePolling();
                    });
                }
            });

            packs.Add(connectWIFI);

            #endregion

            #region 均衡状态

            // Balance pack, index 13, shown (IsHide false): one checkbox row labelled Off and On.
            var BALANCE = new SystemSettingPack(BmsInstance) { IsHide =false,  Title =LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("EquilibriumStatus") };

            var balanceStatus = new SystemConfig(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("ReadEquilibrium"), 0, BmsInstance);
            balanceStatus.CanWrite = true;
            balanceStatus.IsCheckBox = true;
            balanceStatus.CheckBoxLowContent = "Off";
            balanceStatus.CheckBoxHightContent = "On";
            balanceStatus.Write = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        SendPack pack = new SendPack();
                        // The payload is one byte from the checkbox: checked gives 1, unchecked
                        // gives 0. It goes straight to GenCommand with code 0x6A and bms.Adr,
                        // without the GenB35CMD layer.
                        byte[] data = new byte[] { (byte)(bms.SystemCfgs[13].Configs[0].BValue ? 1 : 0) };
                        byte cmd = 0x6A;
                        pack.Command = GenCommand(data, bms.Adr, cmd);
                        pack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            balanceStatus.CanRead = true;
            balanceStatus.Read = new RelayCommand(() =>
            {
                var bms = BootStrapper.Resolve<BMS>();
                var configManager = BootStrapper.Resolve<ConfigManager>();
                var taskManager = BootStrapper.Resolve<TaskManager>();
                var link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                if (bms.IsConnect)
                {
                    Task.Factory.StartNew(() =>
                    {
                        if (!taskManager.StopPolling())
                        {
                            return;
                        }
                        SendPack pack = new SendPack();
                        byte cmd = 0x6B;
                        // Read sends an empty payload with code 0x6B. It is addressed by
                        // bms.SelectPack, whereas the write uses bms.Adr.
                        var bytes = GenCommand(new byte[0], bms.SelectPack, cmd);
                        pack.Command = bytes;
                        pack.Cmd = cmd;
                        taskManager.Transfer_Enqueue(pack);
                        taskManager.ContinuePolling();
                    });
                }
            });
            BALANCE.Configs.Add(balanceStatus);

            packs.Add(BALANCE);

            #endregion

            // Each call builds new pack, row and command objects.
            return packs;
        }

        /// <summary>
        /// The reads of the three "Request"/manufacturer rows, empty but for the address: each takes the code
        /// whose reply fills its row (0xF2 SystemCfgs[0].Configs[2], 0xF0 [1].Configs[3], 0xF4 [7].Configs[2]).
        /// The writes' codes and payloads are given nowhere, so they build no frame.
        /// </summary>
        public SendPack ReadRequestCHGVoltage(byte adr) { return GenSendPack(0xF2, adr); }
        public SendPack ReadRequestCHGCurrent(byte adr) { return GenSendPack(0xF0, adr); }
        public SendPack ReadManufacturer(byte adr) { return GenSendPack(0xF4, adr); }
        /// <summary>
        /// Each Write handler that calls one of these still runs StopPolling, Transfer_Enqueue and
        /// ContinuePolling with the pack returned here.
        /// </summary>
        public SendPack WriteRequestCHGVoltage(BMS bms) { return NoFrame(); }
        public SendPack WriteRequestCHGCurrent(BMS bms) { return NoFrame(); }
        public SendPack WriteManufacturer(byte adr) { return NoFrame(); }
    }
}
