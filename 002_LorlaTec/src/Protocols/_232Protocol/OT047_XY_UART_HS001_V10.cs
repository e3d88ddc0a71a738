/*
 * Turns replies from a battery management board, arriving as RecivePack objects over a serial
 * link, into state on the shared BmsInstance and the UI. AnalyseData switches on the reply's
 * command byte, and each case checks the payload and decodes big-endian fields at fixed or
 * length-prefixed offsets. It scales those values and writes them into monitoring data, the
 * parameter groups FormCfg1, FormCfg2, BmsCfgs and SystemCfgs, or status texts. Most cases then
 * call GlobalMaster.RestoreStatus or clear the TaskManager entries for the selected pack, and
 * raise ShowSuccess, ShowErr or ShowUnSup for one or two seconds on a pool thread. Collections
 * bound to the view are rebuilt through the UI dispatcher, while scalar fields are set on the
 * receiving thread. Cell and temperature alarms from the 0x44 reply are copied only when their
 * counts match the lists the 0x42 reply built, so 0x42 has to arrive first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Data;
using LorlaTec;
using LorlaTec.Abstract;
using LorlaTec.Common;
using log4net;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.ViewModel;
using LorlaTec.ViewModel.Monitoring;
using System.Runtime.InteropServices;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Interface;
using LorlaTec.Service;
using LorlaTec.View;
using System.Collections.ObjectModel;
using UnitsNet;
using LorlaTec.Model.Setting;
using Panuon.UI.Silver;
using Panuon.UI.Silver.Core;


namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT047_XY_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 参数页：0xE3 应答带回的充电过流2与其延时接在充电过流组（BmsCfgs[0] 的 3、4 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base packs are built first and then handed to WithChargeCurrentProtect2, whose
            // result is returned as is.
            return WithChargeCurrentProtect2(base.GenSettingPack());
        }

        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本），按名称读写的参数设置页（强制充电的开启、截止 SOC）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The inherited pages pass through WithB35Pages first, so the parameter page added
            // next is placed after them in the collection.
            var packs = WithB35Pages(base.GenSystemSettingPack());
            // These four keys, with the page name in front, are the names the 0xF0 reply handler
            // looks up through GlobalMaster.GetSystemConfig. That reply reads back exactly these
            // four settings from its first four bytes.
            packs.Add(KeyPage("ParameterSetting", false, "CompulsionCHGSOCOpen", "CompulsionCHGSOCCutOff", "LowTemperatureCompulsionCHGSOCOpen",
                "LowTemperatureCompulsionCHGSOCCutOff"));
            return packs;
        }

        /// <summary>
        /// Commands of the replies, as the case comments give them. The table sits inside the class so that
        /// it wins over System.Data.CommandType; BINDInfor, BarcodeInfor and WiFiSignalStrength carry the
        /// codes the sibling protocols switch on for the same replies (0x64, 0x66, 0x67).
        /// </summary>
        private enum CommandType : byte
        {
            /// <summary>
            /// Acknowledgement of a dial-information write. AnalyseData treats num 9 in this reply
            /// as a request to dial first and any other value as success.
            /// </summary>
            DialInfoWrite = 0x63,
            /// <summary>
            /// The protocol-version reply is decoded only when its payload has 20 or more bytes.
            /// </summary>
            ProtocolVersion = 0x00,
            GetPackNum = 0x90,
            Analog = 0x42,
            Alarm = 0x44,
            HardWareAndSoftWareVersion = 0xC1,
            PACEVersion = 0xC6,
            ManufacturerInfo = 0xC2,
            BoardRecording = 0xA1,
            SystemTime = 0xB1,
            /// <summary>
            /// From 0xD0 to 0xE7 each write code is even and its matching read code is the next odd
            /// value. AnalyseData reports both kinds as numbered progress steps out of 15.
            /// </summary>
            WriteProtectParameter1 = 0xD0,
            ReadProtectParameter1 = 0xD1,
            WriteProtectParameter2 = 0xD2,
            ReadProtectParameter2 = 0xD3,
            WriteProtectParameter4 = 0xD4,
            ReadProtectParameter4 = 0xD5,
            WriteProtectParameter3 = 0xD6,
            ReadProtectParameter3 = 0xD7,
            WriteProtectionParameter0A = 0xD8,
            ReadProtectionParameter0A = 0xD9,
            WriteProtectionParameter08 = 0xDA,
            ReadProtectionParameter08 = 0xDB,
            WriteProtectionParameter0D = 0xDC,
            ReadProtectionParameter0D = 0xDD,
            WriteProtectionParameter0B = 0xDE,
            ReadProtectionParameter0B = 0xDF,
            WriteProtectionParameter12 = 0xE2,
            ReadProtectionParameter12 = 0xE3,
            WriteProtectionParameter13 = 0xE4,
            ReadProtectionParameter13 = 0xE5,
            /// <summary>
            /// The next three pairs do not follow the even/odd pattern: write 0xA8 pairs with read
            /// 0xA0, 0xB5 with 0xB6, and 0xAE with 0xAF.
            /// </summary>
            WriteProtectionParameter10 = 0xA8,
            ReadProtectionParameter10 = 0xA0,
            WriteProtectionParameter11 = 0xB5,
            ReadProtectionParameter11 = 0xB6,
            WriteProtectionParameter09 = 0xAE,
            ReadProtectionParameter09 = 0xAF,
            WriteProtectionParameter0E = 0xE0,
            ReadProtectionParameter0E = 0xE1,
            WriteProtectionParameter0F = 0xE6,
            ReadProtectionParameter0F = 0xE7,
            /// <summary>
            /// Reply carrying three unsigned 16-bit defaults that AnalyseData multiplies by ten
            /// into SystemCfgs[5].
            /// </summary>
            ReadSystemDefaultParameters = 0xA6,
            ReadProductInformation = 0xED,
            Protocol_toggle = 0xEB,
            /// <summary>
            /// Codes 0x60 to 0x62 work as a set. The first lists the CAN and RS485 protocol
            /// serials, the second fetches names for one list, and the third reports the active
            /// pair as positions in those lists.
            /// </summary>
            GetNumberOfProtocols = 0x60,
            GetProtocolOptions = 0x61,
            GetCurrentProtocol = 0x62,
            BINDInfor = 0x64,
            BarcodeInfor = 0x66,
            WiFiSignalStrength = 0x67,
            /// <summary>
            /// Codes 0x68 and 0x69 carry a sub-command or type inside their payloads, and their
            /// handlers also set TaskManager.IsPassThrough.
            /// </summary>
            DeviceMonitoring = 0x68,
            XcModuleInfo = 0x69,
            MCUInfo = 0x80,
            /// <summary>
            /// The reset-register reply is handled only when num is nonzero.
            /// </summary>
            ResetRegisterValue = 0xFF,
            /// <summary>
            /// Reply to the parameter-page read. Its first four bytes are the forced-charge SOC
            /// settings.
            /// </summary>
            BoardCelecting = 0xF0,
        }

        /// <summary>
        /// V11 builds on this class with the BMS; BmsInstance itself is taken from the container.
        /// </summary>
        public OT047_XY_UART_HS001_V10(BMS bms)
        {
        }

        /// <summary>
        /// 解析收到的BMS数据
        /// </summary>
        /// <param name="_rpack"></param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte selects the decoder, and a case whose payload is null changes
            // nothing. num is treated as a result code: in most cases nonzero counts as a failed
            // reply. The 0x63, 0xFF and 0xF0 cases give it their own meaning, and several cases
            // such as 0x42, 0x44, 0x68, 0xA6 and 0xED ignore it.
            switch (_rpack.cmd)
            {
                case (byte)CommandType.DialInfoWrite://0x63
                    // num 9 means the board asks for a dial step first. The selected pack's
                    // communication and timeout entries are cleared and Analysed is set directly
                    // instead of calling GlobalMaster.RestoreStatus. A warning toast then shows
                    // for three seconds.
                    if (_rpack.num == 9)
                    {
                        // This SelectPack comes from SerialConnectViewModel and is used as the
                        // index as it stands. MonitoringData below is indexed with
                        // BmsInstance.SelectPack - 1 instead.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Notice.Show is a UI call, so it goes through CheckBeginInvokeOnUI. That
                        // helper runs it at once on the UI thread and posts it to the dispatcher
                        // from any other thread.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("YouNeedToDial0"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, MessageBoxIcon.Warning);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The flag is raised and lowered on a pool thread so that the one-second
                        // Sleep never blocks the receiving thread. The same pattern recurs
                        // throughout, with two seconds for ShowErr and ShowUnSup.
                        System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                case (byte)CommandType.ProtocolVersion://0x00
                    // Shorter payloads leave OldProtocol unchanged. All bytes are decoded as ASCII
                    // and then NULs and spaces are removed, so "AB 12" followed by zero padding
                    // becomes "AB12".
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case (byte)CommandType.GetPackNum://0x90
                    if (_rpack.Bytes != null)
                    {
                        // The first payload byte is the pack count, handed to InitPACKS before the
                        // status is restored.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                case (byte)CommandType.Analog://0x42
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog returns the parsed groups or null. Only the first group,
                        // packs[0], is used, and it is written to the currently selected pack.
                        PACKAnalog _packAnalog = PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (_packAnalog != null && _packAnalog.packs[0] != null)
                        {
                            // _az sums the individual cell voltages so that the sum can be
                            // compared with the pack total reported in the same frame.
                            double _az = 0;
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var item in _packAnalog.packs[0].SingleBatteryVoltages)
                            {
                                _az += item;
                            }
                            // The cell sum must lie between 80% and 120% of PackAllVoltage; both
                            // are in the same raw unit, since AllVoltage below is PackAllVoltage /
                            // 1000. Sixteen cells of 3300 sum to 52800, and with a reported total
                            // of 53000 the window is 42400 to 63600, so the frame is kept. A frame
                            // outside the window is dropped with errIndex raised and no status
                            // restore.
                            if (_az < _packAnalog.packs[0].PackAllVoltage * 0.8 || _az > _packAnalog.packs[0].PackAllVoltage * 1.2)
                            {
                                // Logging depends on SysConfig.Log, but errIndex is raised whether
                                // or not the line is written.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                // return leaves AnalyseData entirely, so neither the monitoring
                                // update nor RestoreStatus runs for this frame.
                                return;
                            }
                            // MonitoringData is indexed with SelectPack - 1, so SelectPack counts
                            // from 1. Raw voltages are divided by 1000 and currents by 100: a
                            // current of -1250 becomes -12.5. The sign of that current later
                            // drives the charge and discharge flags in the 0x44 case.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = _packAnalog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = _packAnalog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = _packAnalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = _packAnalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = _packAnalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = _packAnalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = _packAnalog.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same /1000 and /100
                            // scaling as the pack values above.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = _packAnalog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = _packAnalog.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = _packAnalog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = _packAnalog.packs[0].AllRemainingCapacity;
                            // When the frame reports no cells, the cell list and the max, min and
                            // difference values keep their previous contents.
                            if (_packAnalog.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is bound to the view, so it is rebuilt on the UI
                                // thread. The closure reads _packAnalog when it runs, which may be
                                // after the scalar fields below have already been set.
                                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                    {
                                        // When a list already exists, the alarm and balance flags
                                        // set by the last 0x44 reply are saved before Clear. This
                                        // lets the rebuilt entries keep them until the next alarm
                                        // reply arrives.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> _alarm = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> _balance = new ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                _alarm.Add(item.Alarm);
                                                _balance.Add(item.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // Saved flags are reused only when the new cell count
                                            // is at most the saved one; otherwise every entry
                                            // starts as Normal and not balanced. With 16 saved
                                            // entries, 15 new cells reuse flags 0 to 14, while 17
                                            // new cells reuse none.
                                            for (int i = 0; i < _packAnalog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                    new SingleBatteryVoltage(i + 1, _packAnalog.packs[0].SingleBatteryVoltages[i],
                                                     _packAnalog.packs[0].BatteryNum <= _alarm.Count ? _alarm[i] : PACKData.AlarmEnum.Normal,
                                                    _packAnalog.packs[0].BatteryNum <= _balance.Count ? _balance[i] : false));
                                            }
                                        }
                                        else
                                        {
                                            // This is the first frame for this pack, so entries
                                            // are created with the SingleBatteryVoltage defaults
                                            // for alarm and balance.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < _packAnalog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                    new SingleBatteryVoltage(i + 1, _packAnalog.packs[0].SingleBatteryVoltages[i])
                                                    );
                                            }
                                        }
                                    }

                                });

                                // Max and min come from the frame's own array on the receiving
                                // thread, not from the rebuilt list, which may not be filled yet.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = _packAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = _packAnalog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, so when two cells share
                                // an extreme the lower position wins, and +1 makes the index start
                                // at 1. For [3300, 3312, 3298] the max 3312 is cell 2, the min
                                // 3298 is cell 3, and the difference is 14.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(_packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(_packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperatures get the same save-and-rebuild treatment on the UI
                            // thread. Saved alarms are reused per index here (i below the saved
                            // count), whereas cells reuse all of them or none.
                            if (_packAnalog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> _alarm = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                _alarm.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < _packAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                // The last two sensors take the MOS and environment
                                                // resource names, and the rest are numbered from 1.
                                                // With 6 sensors, entries 0 to 3 become header 1 to
                                                // header 4, entry 4 is MOS and entry 5 is
                                                // environment. A single sensor is shown as
                                                // environment.
                                                if (i < _packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Raw values are tenths of a kelvin offset by 2730.
                                                    // A raw 2981 gives (2981 - 2730) * 0.1 = 25.1,
                                                    // rounded to one decimal.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((_packAnalog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1),
                                                        i < _alarm.Count ? _alarm[i] : PACKData.AlarmEnum.Normal));
                                                }
                                                else if (i == _packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_packAnalog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1),
                                                        i < _alarm.Count ? _alarm[i] : PACKData.AlarmEnum.Normal));

                                                }
                                                else if (i == _packAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_packAnalog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1),
                                                        i < _alarm.Count ? _alarm[i] : PACKData.AlarmEnum.Normal));
                                                }

                                            }
                                        }
                                        else
                                        {
                                            // No saved list exists, so entries are created without
                                            // an alarm argument and take the TemperatureInfo
                                            // default.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < _packAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < _packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((_packAnalog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                                }
                                                else if (i == _packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_packAnalog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));

                                                }
                                                else if (i == _packAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_packAnalog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                                }

                                            }
                                        }
                                    }

                                });
                            }
                            // CurrentMonitoringData is pointed at the selected pack's entry only
                            // after the frame has passed both checks.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // This branch runs when PACKAnalog gives null or no first group. The
                            // frame is dropped and counted in errIndex, but unlike the voltage
                            // check, control continues to the end of the switch.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }

                    }
                    break;
                case (byte)CommandType.Alarm://0x44
                    if (_rpack.Bytes != null)
                    {
                        // PACKAlarms construction and the indexing below may throw on a malformed
                        // frame. The catch logs the exception and counts it in errIndex, so it
                        // does not leave AnalyseData.
                        PACKAlarms _packAlarm;
                        try
                        {
                            _packAlarm = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (_packAlarm == null || _packAlarm.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                // break inside the try ends this switch case, leaving all alarm
                                // state as it was.
                                break;
                            }

                            BmsInstance.VAlarm = _packAlarm.packs[0].PACKAllVoltage;
                            //均衡状态转换
                            bool[] _eqState = BalancedStatus2Array(new byte[] { _packAlarm.packs[0].EqualisationStates1, _packAlarm.packs[0].EqualisationStates2 });

                            // Cell alarms and balance flags are applied only when the alarm count
                            // equals the size of the list built by the last 0x42 reply. A count
                            // mismatch, or no 0x42 reply yet, skips them without any error.
                            if (_packAlarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == _packAlarm.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < _packAlarm.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = _packAlarm.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = _eqState[i];
                                }
                            }
                            //判断温度和温度告警长度是否一致
                            if (_packAlarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == _packAlarm.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < _packAlarm.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = _packAlarm.packs[0].TemperatureAlarms[i];
                                }
                            }


                            // The flag bits are: ProtectStates2 bit 7 fully charged;
                            // ProtectStates3 bit 0 Bluetooth and bit 1 WiFi; InstructionsStates
                            // bit 0 limit, bit 1 charge MOS, bit 2 discharge MOS, bit 5 AC in and
                            // bit 7 heater.
                            BmsInstance.PackStates.FullyCharge = (_packAlarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.BTStatus = (_packAlarm.packs[0].ProtectStates3 & 0x01) == 0x01;
                            BmsInstance.PackStates.WIFIStatus = (_packAlarm.packs[0].ProtectStates3 & 0x02) == 0x02;
                            BmsInstance.PackStates.UpdateChargeMOSState((_packAlarm.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((_packAlarm.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((_packAlarm.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (_packAlarm.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (_packAlarm.packs[0].InstructionsStates & 0x01) == 0x01;

                            // ControlStates bit 6 is the system lock and bit 0 the beep alarm.
                            // Bits 5 and 4 are inverted below, so a set bit means the LED alarm or
                            // current limiting is off. For ControlStates 0x31 the LED alarm and
                            // limit enables read false and the beep enable reads true.
                            BmsInstance.PackStates.UpdateSystemLockEnable((_packAlarm.packs[0].ControlStates & 0x40) == 0x40);
                            // Charge and discharge direction come from the sign of the current
                            // stored by the last 0x42 reply, not from this frame. A current of
                            // exactly zero clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((_packAlarm.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((_packAlarm.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((_packAlarm.packs[0].ControlStates & 0x01) == 0x01);


                            // Fault, protection and warning texts are stored per pack at
                            // SelectPack - 1. They are then copied into the Current properties
                            // that show the selected pack.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] =
                                GetFaultStr(_packAlarm.packs[0].ErrStates, _packAlarm.packs[0].ErrStates2);

                            //* 保护态 *
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] =
                                GetProtectStr(_packAlarm.packs[0].ProtectStates1,
                                    _packAlarm.packs[0].ProtectStates2, _packAlarm.packs[0].InstructionsStates, _packAlarm.packs[0].ProtectStates3);

                            //* 告警态 *
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] =
                                GetAlarmStr(_packAlarm.packs[0].AlarmStates1, _packAlarm.packs[0].AlarmStates2);

                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // DefaultStatus is a one-shot flag. Only the first alarm reply after
                            // it is set seeds configuration 0x99_0809 from ControlStates bit 3,
                            // inverted. Clearing the flag keeps later replies from overwriting
                            // that value.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((_packAlarm.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }

                            // Status is restored only after the whole frame has been applied, and
                            // the catch path skips it.
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                // ex?.ToString() appends the full exception text, including the
                                // stack trace, to the log line.
                                LogHelper.WriteLog("解析44命令失败,丢弃，"+ex?.ToString());
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;

                case (byte)CommandType.HardWareAndSoftWareVersion://0xC1
                    // Only the first 20 bytes form the version text, with NULs and spaces
                    // stripped. Shorter payloads are ignored.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        string ss = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = ss;
                    }
                    break;
                case (byte)CommandType.PACEVersion://0xC6
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 10)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes hold the hardware version and everything before them
                        // the PACE software version. A 30-byte payload splits into bytes 0 to 19
                        // and 20 to 29, and a payload of exactly 10 bytes gives an empty PACE
                        // version.
                        int l = _rpack.Bytes.Length - 10;
                        string s = Encoding.ASCII.GetString(_rpack.Bytes, 0, l).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = s;
                        string ss = Encoding.ASCII.GetString(_rpack.Bytes, l, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = ss;
                    }

                    break;
                case (byte)CommandType.ManufacturerInfo://0xC2
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // InfoLen - 4, halved, gives the text length in bytes. InfoLen 84 yields
                        // 40 characters: the first 20 are BMS information and the next 20 pack
                        // information. With a length of 20 or less no pack text is read, and
                        // PACKInfo keeps its old value.
                        int strlen = _rpack.InfoLen - 4;
                        strlen = strlen / 2;
                        byte[] bms = new byte[20];
                        bool isPack = false;
                        int packLen = strlen - 20;
                        byte[] pack = new byte[Math.Max(packLen, 0)];
                        string szBMs = string.Empty;
                        string szPack = string.Empty;
                        // The first two payload bytes are skipped before the text starts.
                        var byifff = _rpack.Bytes.Skip(2).ToArray();
                        // Characters are taken one at a time until the computed length or the
                        // buffer end, whichever comes first. Positions 0 to 19 go to the BMS text
                        // and later ones to the pack text.
                        for (int i = 0; i < strlen && i < byifff.Length; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is cut from a fresh ASCII decoding of the whole
                                // buffer, so the positions match the byte positions.
                                string ss = Encoding.ASCII.GetString(byifff).Substring(i, 1);
                                szBMs += ss;
                            }
                            else
                            {
                                isPack = true;
                                if ((i - 20) < packLen)
                                {
                                    string ss = Encoding.ASCII.GetString(byifff).Substring(i, 1);
                                    szPack += ss;
                                }
                            }
                        }
                        szBMs = szBMs.Replace("\0", "").Replace(" ", "");

                        // isPack is set once any character past position 19 is read, so PACKInfo
                        // is replaced only when pack text was present.
                        if (isPack)
                        {
                            szPack = szPack.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = szPack;
                        }
                        BmsInstance.BMSInfo = szBMs;

                    }
                    break;

                case (byte)CommandType.BoardRecording://0xA1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the stored records: reading stops and
                        // the method returns without adding anything.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        // Any out-of-range read while parsing is caught below and also ends record
                        // reading, so a truncated record is never added.
                        try
                        {
                            var rdbuff = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            data.PackNo = 1;
                            int returnIdx = 0;
                            string s = string.Empty;
                            // Six bytes give the year (offset by 2000), month, day, hour, minute
                            // and second. They are written without zero padding, unlike the 0xB1
                            // time further down.
                            s += rdbuff[returnIdx++] + 2000;
                            s += "-";
                            s += rdbuff[returnIdx++];
                            s += "-";
                            s += rdbuff[returnIdx++];
                            s += " ";
                            s += rdbuff[returnIdx++];
                            s += ":";
                            s += rdbuff[returnIdx++];
                            s += ":";
                            s += rdbuff[returnIdx++];
                            data.DataTime = s;
                            // Index is the number of records already in BoardData plus one. The
                            // record itself is added to BoardData later, on the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            // A count byte comes before the cell voltages, each a big-endian
                            // 16-bit value kept unscaled.
                            int slen = rdbuff[returnIdx++];
                            for (int i = 0; i < slen; i++)
                            {
                                // C# evaluates operands left to right, so the first
                                // rdbuff[returnIdx++] in each pair is the high byte.
                                data.SingleBMSVoltages.Add((double)((rdbuff[returnIdx++] << 8) + rdbuff[returnIdx++]));
                            }
                            // Temperatures follow with their own count byte. Each value is in
                            // tenths of a kelvin with the 2730 offset, so 2981 gives 25.1.
                            int tlen = rdbuff[returnIdx++];
                            for (int i = 0; i < tlen; i++)
                            {
                                double _temp = ((UInt16)((rdbuff[returnIdx++] << 8) + rdbuff[returnIdx++]) - 2730) / 10.0;
                                data.Temperatures.Add(_temp);
                            }
                            // Current is a signed big-endian 32-bit value in hundredths. The bytes
                            // 0xFF 0xFF 0xFB 0x2E are -1234, which gives -12.34.
                            data.Current = ((rdbuff[returnIdx++] << 24) | (rdbuff[returnIdx++] << 16) | (rdbuff[returnIdx++] << 8) | rdbuff[returnIdx++]) / 100.0;
                            // Total voltage is unsigned, in thousandths. Both capacities that
                            // follow are unsigned and multiplied by 10.
                            data.TotalVoltage = (UInt16)(((rdbuff[returnIdx++] << 8) + rdbuff[returnIdx++])) / 1000.0;
                            data.RemainingCapacity = (UInt16)((rdbuff[returnIdx++] << 8) + rdbuff[returnIdx++]) * 10;
                            data.FullCapacity = (UInt16)((rdbuff[returnIdx++] << 8) + rdbuff[returnIdx++]) * 10;
                            data.SOC = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
                            // SOC is rounded to a whole number and then held within 0 to 100.
                            if (data.SOC > 100)
                            {
                                data.SOC = 100;
                            }
                            if (data.SOC < 0)
                            {
                                data.SOC = 0;
                            }
                            // Five status bytes follow in fixed order. The bytes after them are
                            // optional and are read only while the buffer still has data;
                            // otherwise they stay 0.
                            byte SystemFault = rdbuff[returnIdx++];
                            byte SystemStatus = rdbuff[returnIdx++];
                            byte AlarmState = rdbuff[returnIdx++];
                            byte EquilibriumState = rdbuff[returnIdx++];
                            byte HardwareStatus = rdbuff[returnIdx++];
                            byte unknow1 = 0;
                            if (rdbuff.Count() >= returnIdx + 1)
                                unknow1 = rdbuff[returnIdx++];
                            // Two bytes between the first optional byte and the IO bytes are
                            // stepped over without being read.
                            returnIdx++;
                            returnIdx++;
                            byte IOState = 0;
                            if (rdbuff.Count() >= returnIdx + 1)
                                IOState = rdbuff[returnIdx++];
                            byte IO2State = 0;
                            if (rdbuff.Count() >= returnIdx + 1)
                                IO2State = rdbuff[returnIdx++];
                            byte tempControlState = 0;
                            if (rdbuff.Count() >= returnIdx + 1)
                                tempControlState = rdbuff[returnIdx++];
                            byte IOState3 = 0;
                            if (rdbuff.Count() >= returnIdx + 1)
                                IOState3 = rdbuff[returnIdx++];
                            {

                                // Summary values come from the record's own cell list. The status
                                // bytes are passed as read to the text builders, and records
                                // supply null as the fourth protection input.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                data.ErrMsg = GetFaultStr(AlarmState, IOState, IO2State);
                                data.ProtectMsg = GetProtectStr(SystemFault, SystemStatus, unknow1, null);
                                data.WarnningMsg = GetAlarmStr(EquilibriumState, HardwareStatus);
                                data.RecordReason = GetStatusStr(tempControlState, IOState3);
                            }
                            // While isGenedSaveRecordsCloumn is false, each record sends its cell
                            // and temperature counts so that the view can build matching columns.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is bound to the view, so the record is added on the UI
                            // thread. A message then asks the list to scroll to the newest row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also stops record reading.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                case (byte)CommandType.SystemTime://0xB1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rdbuff = _rpack.Bytes;
                        string strTime = string.Empty;
                        // Six bytes give the board time. The year is offset by 2000 and the other
                        // fields are padded to two digits, so a month byte of 3 shows as "03".
                        strTime += rdbuff[0] + 2000;
                        strTime += "-";
                        strTime += rdbuff[1].ToString("D2");
                        strTime += "-";
                        strTime += rdbuff[2].ToString("D2");
                        strTime += " ";
                        strTime += rdbuff[3].ToString("D2");
                        strTime += ":";
                        strTime += rdbuff[4].ToString("D2");
                        strTime += ":";
                        strTime += rdbuff[5].ToString("D2");
                        BmsInstance.BMSTime = strTime;
                        System.Threading.Tasks.Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;

                case (byte)CommandType.WriteProtectParameter1://0xD0
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Write acknowledgements carry no data. A nonzero num clears ShowExecuting
                        // and shows the error flag for two seconds, and the progress text advances
                        // in either case. Step numbers follow the parameter sequence rather than
                        // the command codes: 0xD4 reports step 4 and 0xD6 reports step 3.
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";

                    }
                    break;
                case (byte)CommandType.ReadProtectParameter1://0xD1
                    if (_rpack.Bytes != null)
                    {
                        
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                       
                        // Read replies report progress the same way, and they decode the payload
                        // even when num is nonzero.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)"; ;
                        var by = _rpack.Bytes;
                        int len = 0;
                        // The four FormCfg1 reads (0xD1, 0xD3, 0xD5 and 0xD7, into entries 0 to 3)
                        // share one layout: an enable byte, then big-endian warning, protection
                        // and recovery values in thousandths, then a delay byte in units of 100.
                        // The bytes 0x0E 0x10 give 3600, shown as "3.600", and a delay byte of 20
                        // is shown as "2000".
                        BmsInstance.FormCfg1[0].IsEnable = by[len++] == 0x00 ? false : true;
                        // The first by[len++] is evaluated first, so it supplies the high byte.
                        // All the two-byte reads below rely on this order.
                        UInt16 valw = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(valw / 1000.0, 3)).ToString("F3"));
                        UInt16 valt = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(valt / 1000.0, 3)).ToString("F3"));
                        UInt16 valc = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(valc / 1000.0, 3)).ToString("F3"));
                        byte vald = by[len++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((vald * 100).ToString());
                    }
                    break;

                case (byte)CommandType.WriteProtectParameter2://0xD2
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)"; ;

                    }
                    break;
                case (byte)CommandType.ReadProtectParameter2://0xD3
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)"; ;
                        var by = _rpack.Bytes;
                        int len = 0;
                        // Same layout as 0xD1, stored in FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = by[len++] == 0x00 ? false : true;
                        UInt16 valw = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(valw / 1000.0, 3)).ToString("F3"));
                        UInt16 valt = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(valt / 1000.0, 3)).ToString("F3"));
                        UInt16 valc = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(valc / 1000.0, 3)).ToString("F3"));
                        byte vald = by[len++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((vald * 100).ToString());
                    }
                    break;

                case (byte)CommandType.WriteProtectParameter4://0xD4
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)"; ;

                    }
                    break;
                case (byte)CommandType.ReadProtectParameter4://0xD5
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)"; ;
                        var by = _rpack.Bytes;
                        int len = 0;
                        // Same layout, stored in FormCfg1[2], with progress reported as step 4.
                        BmsInstance.FormCfg1[2].IsEnable = by[len++] == 0x00 ? false : true;
                        UInt16 valw = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(valw / 1000.0, 3)).ToString("F3"));
                        UInt16 valt = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(valt / 1000.0, 3)).ToString("F3"));
                        UInt16 valc = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(valc / 1000.0, 3)).ToString("F3"));
                        byte vald = by[len++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((vald * 100).ToString());
                    }
                    break;

                case (byte)CommandType.WriteProtectParameter3://0xD6
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)"; ;

                    }
                    break;
                case (byte)CommandType.ReadProtectParameter3://0xD7
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)"; ;
                        var by = _rpack.Bytes;
                        int len = 0;
                        // Same layout, stored in FormCfg1[3], with progress reported as step 3.
                        BmsInstance.FormCfg1[3].IsEnable = by[len++] == 0x00 ? false : true;
                        UInt16 valw = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(valw / 1000.0, 3)).ToString("F3"));
                        UInt16 valt = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(valt / 1000.0, 3)).ToString("F3"));
                        UInt16 valc = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(valc / 1000.0, 3)).ToString("F3"));
                        byte vald = by[len++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((vald * 100).ToString());
                    }
                    break;

                case (byte)CommandType.WriteProtectionParameter0A://0xD8
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)"; ;

                    }
                    break;
                case (byte)CommandType.ReadProtectionParameter0A://0xD9
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)"; ;
                        var by = _rpack.Bytes;
                        int len = 0;
                        // This fills the BmsCfgs[0] group: an enable byte, two unscaled 16-bit
                        // values and a delay byte multiplied by 100, so 5 becomes 500.
                        BmsInstance.BmsCfgs[0].IsEnable = by[len++] == 0x00 ? false : true;
                        //均衡阈值
                        UInt16 valw = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(valw);
                        //均衡压差阈值
                        UInt16 valt = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(valt);
                        //均衡延时
                        byte vald = by[len++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(vald * 100);
                    }
                    break;
                case (byte)CommandType.WriteProtectionParameter08://0xDA
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)"; ;

                    }
                    break;
                case (byte)CommandType.ReadProtectionParameter08://0xDB
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)"; ;
                        var by = _rpack.Bytes;
                        int len = 0;
                        // BmsCfgs[2] values are read as signed 16-bit and stored as magnitudes, so
                        // a value sent as negative still shows positive. The bytes 0xFF 0x38 are
                        // -200 and are stored as 200.
                        BmsInstance.BmsCfgs[2].IsEnable = by[len++] == 0x00 ? false : true;
                        //支路过流
                        Int16 valw = (Int16)((by[len++] << 8) + by[len++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(valw));
                        //充电过流
                        Int16 valt = (Int16)((by[len++] << 8) + by[len++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(valt));
                        byte vald = by[len++];
                        // The delay byte is in units of 100, as in the other groups.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(vald * 100);
                    }
                    break;
                case (byte)CommandType.WriteProtectionParameter0D://0xDC
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)"; ;

                    }
                    break;
                case (byte)CommandType.ReadProtectionParameter0D://0xDD
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)"; ;
                        var by = _rpack.Bytes;
                        int len = 0;
                        // Temperature groups are tenths of a kelvin, shown in Celsius with two
                        // decimals: 3231 / 10 - 273 = 50.10. One reply fills two entries,
                        // FormCfg2[0] and then FormCfg2[2]. Each gets warning, protection and
                        // recovery values, but the reply has only one enable byte.
                        BmsInstance.FormCfg2[0].IsEnable = by[len++] == 0x00 ? false : true;
                        //预警值
                        UInt16 valw = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(valw / 10.0, 2) - 273.0).ToString("F2"));
                        //保护值
                        UInt16 valt = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(valt / 10.0, 2) - 273.0).ToString("F2"));
                        //恢复值
                        UInt16 vala = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(vala / 10.0, 2) - 273.0).ToString("F2"));
                        // The second entry has no enable byte of its own and copies the first
                        // entry's enable.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        //预警值
                        UInt16 valc = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(valc / 10.0, 2) - 273.0).ToString("F2"));
                        //保护值
                        UInt16 vale = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(vale / 10.0, 2) - 273.0).ToString("F2"));
                        //恢复值
                        UInt16 valf = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(valf / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                case (byte)CommandType.WriteProtectionParameter0B://0xDE
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)"; ;

                    }
                    break;
                case (byte)CommandType.ReadProtectionParameter0B://0xDF
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)"; ;
                        var by = _rpack.Bytes;
                        int len = 0;
                        // Same two-entry layout as 0xDD, into FormCfg2[1] and then FormCfg2[3].
                        BmsInstance.FormCfg2[1].IsEnable = by[len++] == 0x00 ? false : true;
                        //预警值
                        UInt16 valw = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(valw / 10.0, 2) - 273.0).ToString("F2"));
                        //保护值
                        UInt16 valt = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(valt / 10.0, 2) - 273.0).ToString("F2"));
                        //恢复值
                        UInt16 vala = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(vala / 10.0, 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        //预警值
                        UInt16 valc = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(valc / 10.0, 2) - 273.0).ToString("F2"));
                        //保护值
                        UInt16 vale = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(vale / 10.0, 2) - 273.0).ToString("F2"));
                        //恢复值
                        UInt16 valf = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(valf / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                case (byte)CommandType.WriteProtectionParameter12://0xE2
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)"; ;

                    }
                    break;
                case (byte)CommandType.ReadProtectionParameter12://0xE3
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)"; ;
                        var by = _rpack.Bytes;
                        int len = 0;
                        // This reply has no enable byte. It holds two pairs, each a signed
                        // magnitude followed by a delay byte in units of 25. The first pair goes
                        // to items 3 and 4 of BmsCfgs[2]; a delay byte of 8 becomes 200.
                        Int16 vale = (Int16)((by[len++] << 8) + by[len++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(vale));
                        byte valf = by[len++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(valf * 25);
                        Int16 valw = (Int16)((by[len++] << 8) + by[len++]);
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(Math.Abs(valw));
                        byte valt = by[len++];
                        BmsInstance.BmsCfgs[0].Configs[4].SetValue(valt * 25);
                    }
                    break;
                case (byte)CommandType.WriteProtectionParameter13://0xE4
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)"; ;
                    }
                    break;
                case (byte)CommandType.ReadProtectionParameter13://0xE5
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)"; ;
                        var by = _rpack.Bytes;
                        int len = 0;
                        // A single byte in units of 25 goes to BmsCfgs[2] item 5. len is not
                        // advanced because nothing follows.
                        byte valw = by[len];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(valw * 25);
                    }
                    break;


                case (byte)CommandType.WriteProtectionParameter10://0xA8
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)"; ;

                    }
                    break;
                case (byte)CommandType.ReadProtectionParameter10://0xA0
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)"; ;
                        var by = _rpack.Bytes;
                        int len = 0;
                        // Two unsigned values go to BmsCfgs[3] items 2 and 3. The first is in
                        // thousandths (2500 gives 2.5) and the second is unscaled.
                        UInt16 valw = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(valw / 1000.0);
                        UInt16 valt = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(valt);

                    }
                    break;
                case (byte)CommandType.WriteProtectionParameter11://0xB5
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)"; ;

                    }
                    break;
                case (byte)CommandType.ReadProtectionParameter11://0xB6
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)"; ;
                        var by = _rpack.Bytes;
                        int len = 0;
                        // Same layout as 0xA0, into BmsCfgs[3] items 0 and 1, with progress
                        // reported as step 12.
                        UInt16 valw = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(valw / 1000.0);
                        UInt16 valt = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(valt);
                    }
                    break;

                case (byte)CommandType.WriteProtectionParameter09://0xAE
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)"; ;

                    }
                    break;
                case (byte)CommandType.ReadProtectionParameter09://0xAF
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)"; ;
                        var by = _rpack.Bytes;
                        int len = 0;
                        // This fills BmsCfgs[1] with no enable byte: a value in thousandths, an
                        // unscaled 16-bit value and an unscaled byte.
                        UInt16 valw = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(valw / 1000.0);
                        UInt16 valt = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(valt);
                        byte valc = by[len++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(valc);
                    }
                    break;

                case (byte)CommandType.WriteProtectionParameter0E://0xE0
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)"; ;

                    }
                    break;
                case (byte)CommandType.ReadProtectionParameter0E://0xE1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)"; ;
                        var by = _rpack.Bytes;
                        int len = 0;
                        // A single temperature entry, FormCfg2[4], with the enable, warning,
                        // protection and recovery layout.
                        BmsInstance.FormCfg2[4].IsEnable = by[len++] == 0x00 ? false : true;
                        //预警值
                        UInt16 valw = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(valw / 10.0, 2) - 273.0).ToString("F2"));
                        //保护值
                        UInt16 valt = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(valt / 10.0, 2) - 273.0).ToString("F2"));
                        //恢复值
                        UInt16 valc = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(valc / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;


                case (byte)CommandType.WriteProtectionParameter0F://0xE6
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // This is the last write step. ShowExecuting is cleared at once, and the
                        // progress text is emptied instead of advanced.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case (byte)CommandType.ReadProtectionParameter0F://0xE7
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // This is the last read step and ends the sequence the same way. It then
                        // fills FormCfg2[6] and the paired FormCfg2[5] in that order, so entry 5
                        // copies entry 6's enable.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        var by = _rpack.Bytes;
                        int len = 0;
                        BmsInstance.FormCfg2[6].IsEnable = by[len++] == 0x00 ? false : true;
                        //预警值
                        UInt16 valw = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(valw / 10.0, 2) - 273.0).ToString("F2"));
                        //保护值
                        UInt16 valt = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(valt / 10.0, 2) - 273.0).ToString("F2"));
                        //恢复值
                        UInt16 valc = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(valc / 10.0, 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        //预警值
                        UInt16 vala = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(vala / 10.0, 2) - 273.0).ToString("F2"));
                        //保护值
                        UInt16 vale = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(vale / 10.0, 2) - 273.0).ToString("F2"));
                        //恢复值
                        UInt16 valf = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(valf / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                case (byte)CommandType.ReadSystemDefaultParameters://0xA6
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var by = _rpack.Bytes;
                        int len = 0;
                        //初始室温
                        UInt16 valw = (UInt16)((by[len++] << 8) + by[len++]);
                        // Three unsigned values multiplied by ten go into SystemCfgs[5]. These
                        // assign the SetValue property instead of calling SetValue. num is not
                        // checked, so the success flag shows whenever a payload is present.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = valw * 10;
                        //默认低温温度
                        UInt16 valt = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = valt * 10;
                        //默认高温温度
                        UInt16 valz = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = valz * 10;
                        System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));

                    }
                    break;

                case (byte)CommandType.ReadProductInformation://0xED
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var by = _rpack.Bytes;
                        int len = 0;
                        // One unsigned 16-bit value is stored unscaled in SystemCfgs[3] item 0.
                        UInt16 valw = (UInt16)((by[len++] << 8) + by[len++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = valw;
                        System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;

                case (byte)CommandType.Protocol_toggle://0xEB
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var by = _rpack.Bytes;
                        int idx = 0;
                        // Exactly three bytes carry the CAN protocol, RS485 protocol and mode. Any
                        // other length sets all three to -1.
                        if (by.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = by[idx++];
                            BmsInstance.ProtocolSetting.RS485Protocol = by[idx++];
                            BmsInstance.ProtocolSetting.Mode = by[idx++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }

                    break;
                case (byte)CommandType.GetNumberOfProtocols://0x60
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var by = _rpack.Bytes;
                        int idx = 0;
                        // The layout is a CAN count, that many serial bytes, an RS485 count and
                        // that many serials. ReadReplyByte yields 0 past the end, so a truncated
                        // reply ends with empty counts rather than an exception, and the loops
                        // also stop at the buffer end. New items are appended to the existing
                        // lists.
                        var can = ReadReplyByte(by, ref idx);
                        BmsInstance.CANProtocolNumber = can;
                        for (int i = 0; i < can && idx < by.Length; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new Model.Setting.ProtocolItem(by[idx++]));
                        }
                        var rs485 = ReadReplyByte(by, ref idx);
                        BmsInstance.RS485ProtocolNumber = rs485;
                        for (int i = 0; i < rs485 && idx < by.Length; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new Model.Setting.ProtocolItem(by[idx++]));
                        }
                    }

                    break;
                case (byte)CommandType.GetProtocolOptions://0x61
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var by = _rpack.Bytes;
                        int idx = 0;
                        byte b = ReadReplyByte(by, ref idx);

                        // PACKCOMMAND holds the request that produced this reply. Byte 0 picks the
                        // text decoding, byte 1 picks the list (1 for RS485, otherwise CAN) and
                        // byte 2 the expected count. A reply whose count differs from byte 2 is
                        // ignored.
                        bool isUTF8 = _rpack.PACKCOMMAND[0] == 0;
                        if (b == _rpack.PACKCOMMAND[2])
                        {
                            var t = _rpack.PACKCOMMAND[1] == 1 ?
                        BmsInstance.RS485ProtocolList :
                        BmsInstance.CANProtocolList;
                            // Each entry is an id byte followed by a NUL-terminated name.
                            for (int i = 0; i < b && idx < by.Length; i++)
                            {
                                byte id = by[idx++];
                                string r = "";
                                if (isUTF8)
                                {
                                    // When request byte 0 is 0, the name is built one ASCII
                                    // character at a time up to the NUL.
                                    while (idx < by.Length)
                                    {

                                        string ss = Encoding.ASCII.GetString(by, idx++, 1);
                                        if (ss == "\0")
                                        {
                                            break;
                                        }
                                        r += ss;
                                    }
                                }
                                else
                                {
                                    List<byte> _tr = new List<byte>();
                                    while (idx < by.Length)
                                    {
                                        byte _trn = by[idx++];
                                        if (_trn == 0)
                                        {
                                            break;
                                        }
                                        _tr.Add(_trn);
                                    }
                                    // Otherwise the raw name bytes are hex-formatted, and a
                                    // leading "E" (first byte 0xE0 to 0xEF) selects UTF-8. Other
                                    // first bytes, and an empty name, are decoded as GB2312.
                                    if (BitConverter.ToString(_tr.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        r = Encoding.UTF8.GetString(_tr.ToArray());
                                    }
                                    else
                                    {
                                        r = Encoding.GetEncoding("GB2312").GetString(_tr.ToArray());
                                    }
                                }
                                // Names attach to items by ProtocolSerial, and ids missing from
                                // the lists filled by the 0x60 reply are skipped. The 0x60 reply
                                // therefore has to come first.
                                var p = t.FirstOrDefault(n => n.ProtocolSerial == id);
                                if (p != null)
                                {
                                    p.ProtocolName = r;
                                }
                            }
                        }
                    }
                    break;
                case (byte)CommandType.GetCurrentProtocol://0x62
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var by = _rpack.Bytes;
                        int idx = 0;
                        // Two bytes carry the active CAN and RS485 serials, which are translated
                        // into list positions for ProtocolSetting. A serial missing from its list
                        // leaves that setting unchanged. Mode is set to -2 in both branches, and a
                        // wrong length sets both protocols to -1.
                        if (by.Length == 2)
                        {
                            var can = by[idx++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == can)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var rs485 = by[idx++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;
                case (byte)CommandType.BINDInfor:
                    if (_rpack.Bytes != null)
                    {
                        // This reply and the 0x66, 0x67 and 0x80 replies clear the selected pack's
                        // communication entry and set Analysed directly. A nonzero num then shows
                        // the error flag and returns.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                            return;
                        }
                        var by = _rpack.Bytes;
                        int idx = 0;
                        // The result byte means: 1, data follows; 0, unsupported (ShowUnSup);
                        // anything else, an error.
                        var r = ReadReplyByte(by, ref idx);
                        if (r == 1)
                        {
                            var type = ReadReplyByte(by, ref idx);
                            // Connection states 0 to 4 map to localized texts, and any other value
                            // shows "Unknown".
                            switch (type)
                            {
                                case 0: BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline"); break;
                                case 1: BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork"); break;
                                case 2: BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting"); break;
                                case 3: BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online"); break;
                                case 4: BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound"); break;
                                default: BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown"; break;
                            }

                            // Six bytes are shown as hex digits, two per byte, so 0x86 0x12 gives
                            // "8612". If fewer than six bytes remain, the rest stay zero and show
                            // as "00" pairs.
                            var imei_data = new byte[6];
                            Array.Copy(_rpack.Bytes, idx, imei_data, 0, Math.Min(6, by.Length - idx));
                            var imei_bcd = BitConverter.ToString(imei_data).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = imei_bcd;
                            // idx moves past all six bytes even when fewer were copied.
                            idx += 6;
                            // Length-prefixed ASCII fields follow: a second IMEI text, the login
                            // key, one accept byte shown as a number, the serial number and the
                            // token. idx advances by each declared length, and ReadReplyAscii
                            // keeps each read within the buffer.
                            var len = ReadReplyByte(by, ref idx);
                            var imei_ascii = ReadReplyAscii(_rpack.Bytes, idx, len).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = imei_ascii;
                            idx += len;
                            len = ReadReplyByte(by, ref idx);
                            var loginKey = ReadReplyAscii(_rpack.Bytes, idx, len).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = loginKey;
                            idx += len;
                            var accept = ReadReplyByte(by, ref idx);
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = accept.ToString();
                            len = ReadReplyByte(by, ref idx);
                            var sn = ReadReplyAscii(_rpack.Bytes, idx, len).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = sn;
                            idx += len;
                            len = ReadReplyByte(by, ref idx);
                            var token = ReadReplyAscii(_rpack.Bytes, idx, len).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = token;
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                            return;
                        }
                        else if (r == 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowUnSup = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            }));
                            return;
                        }
                        // Results 1 and 0 return early, so only other result values reach this
                        // error flag.
                        System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        }));
                    }
                    break;
                case (byte)CommandType.BarcodeInfor:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                            return;
                        }
                        var by = _rpack.Bytes;
                        int idx = 0;
                        // Same result-byte convention as 0x64. A result of 1 is followed by a
                        // length-prefixed barcode, stored in SystemCfgs[9] item 0.
                        var r = ReadReplyByte(by, ref idx);
                        if (r == 1)
                        {
                            var len = ReadReplyByte(by, ref idx);
                            var barcode = ReadReplyAscii(_rpack.Bytes, idx, len).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = barcode;
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                        else if (r == 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowUnSup = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            }));
                        }
                        else
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                    }
                    break;
                case (byte)CommandType.WiFiSignalStrength:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                            return;
                        }
                        var by = _rpack.Bytes;
                        // Byte 5 is the result (0 success, 1 unsupported, anything else an error),
                        // and bytes 3 and 4 form a big-endian sub-type.
                        var r = by[5];
                        if (r == 0)
                        {
                            var ptype = (by[3] << 8) + by[4];
                            switch (ptype)
                            {
                                case 0xF03:
                                    // Sub-type 0xF03 only confirms the request with the success
                                    // flag.
                                    System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    })); break;
                                case 0xF04:
                                    // Byte 8 is a signal strength shown with a negated dBm unit,
                                    // so 65 becomes "65 dbm*(-1)". A zero value is shown as a
                                    // Bluetooth error text.
                                    if (by[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = by[8] + " dbm*(-1)";
                                        System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        }));

                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        }));
                                    }

                                    break;
                                case 0xF05:
                                    // The WiFi sub-type is handled the same way, into
                                    // SystemCfgs[11] with the SSID error text.
                                    if (by[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = by[8] + " dbm*(-1)";
                                        System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        }));
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        }));
                                    }

                                    break;
                                // An unknown sub-type with a success result still shows the error
                                // flag.
                                default:
                                    System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    })); break;
                            }
                            // Every result-0 path returns here, so the error flag at the end is
                            // reached only for results other than 0 and 1.
                            return;
                        }
                        else if (r == 1)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowUnSup = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            }));
                            return;
                        }
                        System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        }));
                    }
                    break;
                case (byte)CommandType.DeviceMonitoring://0x68
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // Besides the usual entries, this reply sets IsPassThrough and clears
                            // the timeout counter. The layout is: bytes 2 and 3 the sub-command,
                            // byte 4 the status, bytes 5 and 6 the data length, and data from byte
                            // 7.
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var by = _rpack.Bytes;
                            var zt = by[4];
                            string info = "";
                            var datalen = (by[5] << 8) | (by[6]);
                            var cmd = (by[2] << 8) | (by[3]);

                            switch (cmd)
                            {
                                case 0x500:
                                    {
                                        // Each byte from 7 to 18, except 13, is a flag where 1
                                        // selects the first resource text. Byte 8 is shown as a
                                        // number.
                                        BmsInstance.DMParameter.GpsSignal = by[7] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");//GPS信号
                                        BmsInstance.DMParameter.Signal = by[8].ToString();//GSM信号强度
                                        BmsInstance.DMParameter.SimCard = by[9] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");//SIM卡是否插好
                                        BmsInstance.DMParameter.NetworkReg = by[10] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");//网络注册是否成功
                                        BmsInstance.DMParameter.Tcp = by[11] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");//TCP optimal connect
                                        BmsInstance.DMParameter.ServerTimeOut = by[12] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");//平台是否超时
                                        BmsInstance.DMParameter.NetWork = by[14] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");//是否在飞行模式
                                        BmsInstance.DMParameter.ModuleStatus = by[15] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");//模块状态
                                        BmsInstance.DMParameter.GpsStatus = by[16] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");//GPS 电源状态
                                        BmsInstance.DMParameter.SimStatus = by[17] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");//SIM状态
                                        BmsInstance.DMParameter.ModuleSwitch = by[18] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");//模块开关
                                    } break;
                                case 0x502:
                                    {
                                        // The address text is 40 bytes from offset 7 and the port
                                        // text 6 bytes from offset 47. They are joined with ":"
                                        // without trimming.
                                        var p1 = System.Text.Encoding.ASCII.GetString(by, 7, 40);
                                        var p2 = System.Text.Encoding.ASCII.GetString(by, 47, 6);
                                        BmsInstance.DMParameter.ReadIp = p1 + ":" + p2;
                                    }
                                    break;
                                case 0x503:
                                    {
                                        // A big-endian 16-bit counter from bytes 7 and 8.
                                        BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (by[7] << 8) | (by[8]);
                                    }
                                    break;
                                case 0x505:
                                    {
                                        BmsInstance.DMParameter.ReadMileage = (by[7] << 8) | (by[8]);
                                    }
                                    break;
                                case 0x506:
                                    {
                                        // Text sub-commands read datalen bytes from offset 7,
                                        // limited to the buffer by ReadReplyAscii.
                                        BmsInstance.DMParameter.ReadICCID = ReadReplyAscii(by, 7, datalen);
                                    }
                                    break;
                                case 0x507:
                                    {
                                        BmsInstance.DMParameter.ReadGpsService = ReadReplyAscii(by, 7, datalen);
                                    }
                                    break;
                                case 0x509:
                                    {
                                        BmsInstance.DMParameter.ReadConfigInfo = ReadReplyAscii(by, 7, datalen);
                                    }
                                    break;
                                case 0x50b:
                                    {
                                        BmsInstance.DMParameter.ReadLoggingTime = by[7];
                                    }
                                    break;
                                case 0x50c:
                                    {
                                        BmsInstance.DMParameter.ReadCommandData = ReadReplyAscii(by, 7, datalen);
                                    }
                                    break;
                                case 0x50f:
                                    {
                                        var p1 = System.Text.Encoding.ASCII.GetString(by, 7, 40);
                                        var p2 = System.Text.Encoding.ASCII.GetString(by, 47, 6);
                                        BmsInstance.DMParameter.ReadOtherIp = p1 + ":" + p2;
                                    }
                                    break;
                                case 0x511:
                                    {
                                        // Two big-endian 32-bit frequencies, from bytes 7 to 10
                                        // and from 11 to 14.
                                        BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (by[7] << 24) + (by[8] << 16) + (by[9] << 8) + (by[10]);
                                        BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (by[11] << 24) + (by[12] << 16) + (by[13] << 8) + (by[14]);
                                    }
                                    break;
                                case 0x513:
                                    {
                                        BmsInstance.DMParameter.ReadAPN = ReadReplyAscii(by, 7, datalen);
                                    }
                                    break;
                                case 0x580:
                                    {
                                        BmsInstance.DMParameter.ReadBluetoothCommandData = ReadReplyAscii(by, 7, datalen);
                                    }
                                    break;
                                case 0x581:
                                    {
                                       
                                        BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = ReadReplyAscii(by, 7, datalen);
                                        // Only this sub-command turns the status byte into a
                                        // detail text. For the others, a failure notice carries no
                                        // detail.
                                        switch (zt)
                                        {
                                            case 0:
                                                info = ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
                                                break;
                                            case 1:
                                                info = "CHKSUM ERROR";
                                                break;
                                            case 2:
                                                info = "WRITE FLASH ERROR";
                                                break;
                                            case 3:
                                                info = "FLASH ADDRESS ERROR";
                                                break;
                                            case 4:
                                                info = "UPDATA ERROR";
                                                break;
                                            case 5:
                                                info = "OTHER ERROR";
                                                break;
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                            // The notice follows the status byte: 0 gives success, and anything
                            // else gives failure plus the detail text.
                            if (zt == 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                   Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Success);
                                }));
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Warning);
                                }));
                            }
                            BmsInstance.ShowExecuting = false;
                        }
                    }
                    catch (Exception)
                    {

                        // The catch rethrows unchanged, so any exception in this case reaches the
                        // caller of AnalyseData.
                        throw;
                    }

                    break;
                case (byte)CommandType.XcModuleInfo://0x69
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var by = _rpack.Bytes;
                            // The layout is a type byte, a length formed from bytes 1 and 2 by
                            // bitwise OR (0x00 and 0x12 give 18), and content from byte 3. Take
                            // shortens the content if the buffer holds fewer bytes.
                            var type = by[0];
                            int datalen = by[1] | by[2];
                            var content = by.Skip(3).Take(datalen).ToArray();
                            string status = null;
                            switch (type)
                            {
                                case 2:
                                    // Types 2 and 4 decode the whole content as ASCII and strip
                                    // line breaks, NULs and spaces. Type 7 removes only carriage
                                    // returns, NULs and spaces.
                                    BmsInstance.DMParameter.XcReadDid = Encoding.ASCII.GetString(content).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 3:
                                    // Type 3 holds a status byte, the MAC text length, the MAC
                                    // text, the SN length and the SN text. Content shorter than
                                    // two bytes is skipped.
                                    if (content.Length < 2)
                                    {
                                        break;
                                    }
                                    switch (content[0])
                                    {
                                        case 0: status = GlobalMaster.GetStringResourceByKey("In distribution mode"); break;
                                        case 1: status = GlobalMaster.GetStringResourceByKey("Wifi is already connected"); break;
                                        case 2: status = GlobalMaster.GetStringResourceByKey("Already connected to the platform"); break;
                                        case 3: status = GlobalMaster.GetStringResourceByKey("Wrong wifi password"); break;
                                        case 4: status = GlobalMaster.GetStringResourceByKey("IConnected to wifi, but no extranet (not connected to the platform)"); break;
                                        case 5: status = GlobalMaster.GetStringResourceByKey("Can't find the wifi of the distribution network"); break;
                                    }
                                    BmsInstance.DMParameter.XcReadNetWorkStatus = status;
                                    var hex = Encoding.ASCII.GetString(content.Skip(2).Take(content[1]).ToArray()).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                    // The MAC text is split into two-character groups joined by
                                    // ":", so "A1B2C3" gives "A1:B2:C3". An odd final character is
                                    // dropped.
                                    var mac = string.Join(":", Enumerable.Range(0, hex.Length / 2).Select(i => hex.Substring(i * 2, 2)));
                                    BmsInstance.DMParameter.XcReadMac = mac;
                                    // The SN length byte sits at position 2 + MAC length. If that
                                    // position lies past the content, the length is taken as 0 and
                                    // the SN is empty.
                                    BmsInstance.DMParameter.XcReadDistributionNetworkSn = Encoding.ASCII.GetString(content.Skip(3 + content[1]).Take(2 + content[1] < content.Length ? content[2 + content[1]] : 0).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 4:
                                    BmsInstance.DMParameter.XcSoftwareVersion = Encoding.ASCII.GetString(content).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 5:
                                    if (content.Length < 1)
                                    {
                                        break;
                                    }
                                    // Type 5 holds the SSID length and text, then the password
                                    // length and text. A missing password length yields an empty
                                    // password.
                                    BmsInstance.DMParameter.XcReadSsid = Encoding.ASCII.GetString(content.Skip(1).Take(content[0]).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    BmsInstance.DMParameter.XcReadPassword = Encoding.ASCII.GetString(content.Skip(1 + content[0] + 1).Take(1 + content[0] < content.Length ? content[1 + content[0]] : 0).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 7:
                                    BmsInstance.DMParameter.XcReadLicense = Encoding.ASCII.GetString(content).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x30:
                                    if (content.Length < 3)
                                    {
                                        break;
                                    }
                                    // For type 0x30, content byte 2 is a production-test stage.
                                    // Unlisted values leave the status null.
                                    switch (content[2])
                                    {
                                        case 1: status = GlobalMaster.GetStringResourceByKey("No production test WiFi was found"); break;
                                        case 2: status = GlobalMaster.GetStringResourceByKey("Weak WiFi signal in production testing"); break;
                                        case 3: status = GlobalMaster.GetStringResourceByKey("It has been connected to the bright test WiFi and is connecting to the platform"); break;
                                        case 4: status = GlobalMaster.GetStringResourceByKey("Connection failure to exit the test (no license)"); break;
                                        case 5: status = GlobalMaster.GetStringResourceByKey("It has been connected to the platform and passed the test"); break;
                                        case 6: status = GlobalMaster.GetStringResourceByKey("It has been connected to the platform, and the version needs to be upgraded"); break;
                                        case 7: status = GlobalMaster.GetStringResourceByKey("Upgrading now"); break;
                                    }
                                    BmsInstance.DMParameter.XcReadRssi = status;
                                    break;
                                case 0x31:
                                    if (content.Length < 4)
                                    {
                                        break;
                                    }
                                    // For type 0x31 the content is reversed on little-endian
                                    // hosts, so that ToInt32 reads it big-endian. The four bytes
                                    // 0xFF 0xFF 0xFF 0xC4 give -60.
                                    if (BitConverter.IsLittleEndian)
                                    {
                                        Array.Reverse(content);
                                    }
                                    int rssi = BitConverter.ToInt32(content, 0);
                                    BmsInstance.DMParameter.XcReadRssi = rssi.ToString();
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    catch (Exception)
                    {

                        throw;
                    }

                    break;
                case (byte)CommandType.MCUInfo://0x80
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                            return;
                        }
                        var by = _rpack.Bytes;
                        int idx = 0;
                        // The layout is a clock-type byte (0 external), an abnormal-status byte (0
                        // normal) and an unsigned 16-bit running time shown unscaled.
                        BmsInstance.MCUFreqClockType = by[idx++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = by[idx++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        UInt16 runTime = (UInt16)((by[idx++] << 8) + by[idx++]);
                        BmsInstance.InternalMCUOperatingTime = runTime.ToString();
                        System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                case (byte)CommandType.ResetRegisterValue://0xFF
                    // This case runs only with a nonzero num, and the first byte must be 0xE5. A
                    // payload longer than 25 bytes is then compared with the fixed header text,
                    // and shorter payloads raise no flag at all.
                    if (_rpack.Bytes != null && _rpack.num != 0)
                    {
                        GlobalMaster.RestoreStatus();
                        var by = _rpack.Bytes;
                        int idx = 0;
                        if (by[idx++] == 0xE5)
                        {
                            if (by.Length > 25)
                            {
                                // The header's UTF-8 form is 25 bytes (eight three-byte characters
                                // and a colon). It is compared with the payload from byte 0, so
                                // the 0xE5 byte checked above is part of the match.
                                byte[] header = Encoding.UTF8.GetBytes("复位寄存器的值是:");
                                if (by.Take(25).SequenceEqual(header))
                                {
                                    System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    }));
                                }
                                else
                                {
                                    System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    }));
                                }
                            }
                        }
                        else
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                    }
                    break;
                case (byte)CommandType.BoardCelecting://0xF0
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // On success, the first four bytes fill the settings named by
                        // "ParameterSetting" plus the keys that GenSystemSettingPack gives its
                        // parameter page. MessageWindowInfo is told whether num was 0.
                        if (_rpack.num == 0)
                        {
                            var by = _rpack.Bytes;
                            GlobalMaster.GetSystemConfig("ParameterSettingCompulsionCHGSOCOpen").SetValue = by[0];
                            GlobalMaster.GetSystemConfig("ParameterSettingCompulsionCHGSOCCutOff").SetValue = by[1];
                            GlobalMaster.GetSystemConfig("ParameterSettingLowTemperatureCompulsionCHGSOCOpen").SetValue = by[2];
                            GlobalMaster.GetSystemConfig("ParameterSettingLowTemperatureCompulsionCHGSOCCutOff").SetValue = by[3];
                        }
                        GlobalMaster.MessageWindowInfo(_rpack.num == 0, null, MessageBoxIcon.None);

                    }
                    break;
                default:
                    // For any other command, a nonzero num shows the error flag and zero shows the
                    // success flag. Both paths restore the status.
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            System.Threading.Tasks.Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));

                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the byte at index and advances index, or returns 0 without advancing once index
        /// is past the end. Callers cannot tell a real 0 from a short buffer.
        /// </summary>
        private static byte ReadReplyByte(byte[] buffer, ref int index)
        {
            return index < buffer.Length ? buffer[index++] : (byte)0;
        }

        /// <summary>
        /// Returns empty text for a negative index, a count of zero or less, or an index at or past
        /// the end. Otherwise it reads at most the bytes that remain: with 10 bytes, index 7 and
        /// count 5, it decodes 3.
        /// </summary>
        private static string ReadReplyAscii(byte[] buffer, int index, int count)
        {
            if (index < 0 || count <= 0 || index >= buffer.Length)
            {
                return string.Empty;
            }
            return Encoding.ASCII.GetString(buffer, index, Math.Min(count, buffer.Length - index));
        }

    }
}
