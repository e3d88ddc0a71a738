/*
 * Decodes replies from a battery management unit received over a serial link and writes the
 * decoded values into shared view-model state. AnalyseData switches on the reply's command byte.
 * Each branch walks _rpack.Bytes with a running offset, mostly as big-endian 16-bit fields, scales
 * the values and stores them in BmsInstance collections, config entries or status flags. Most
 * branches first call GlobalMaster.RestoreStatus, and many briefly raise ShowSuccess, ShowErr or
 * ShowUnSup on a pool thread. Collections shown in the UI are rebuilt through DispatcherHelper,
 * and HasBytes guards the length-prefixed payloads.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Panuon.UI.Silver;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT013_AKS_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Handles one received reply. The command byte selects the decoder, and no code runs after
        /// the switch, so the return statements in some branches have the same effect as break.
        /// Branches that touch the selected pack index MonitoringData, MalfunctionState and the
        /// other per-pack arrays with SelectPack - 1, so SelectPack is 1-based: a SelectPack of 1
        /// reads element 0.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // Acknowledgement reply. RestoreStatus runs in both branches; only the indicator
                // differs.
                case 0x63:

                    // A num of exactly 9 produces a warning notice; any other value, including 0,
                    // produces the one-second success flag.
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show touches the UI, so it is queued on the dispatcher;
                        // CheckBeginInvokeOnUI runs it directly when the caller is already on the
                        // UI thread. The message and caption come from two different resource
                        // helpers.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The flag is raised, held for one second with Thread.Sleep on a pool
                        // thread and then cleared, so the reading thread is not blocked while the
                        // success indicator is visible. The same pattern, with other flags and a
                        // two-second hold for errors, recurs throughout the method.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Only the first payload byte is used: it is handed to InitPACKS before the status
                // is restored. A null payload leaves both untouched.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                // Measurement reply for the selected pack, decoded by PACKAnalog from the payload,
                // the answering address and InfoLen.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // A null packs[0] is treated as a failed parse: control skips this block
                        // and falls to the logging path below.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analog.packs[0] != null)
                        {
                            var pack = analog.packs[0];
                            // CurrentAdr records the address that answered. current is the
                            // MonitoringData entry of the selected pack; its scalar fields are
                            // written on this thread, while the list rebuilds below are queued to
                            // the UI thread.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            var current = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // Raw integers are scaled here: voltages are divided by 1000 and
                            // currents by 100, so a PackAllVoltage of 52340 becomes 52.34 and a
                            // PackCurrent of -1250 becomes -12.5. SOH, SOC, cycles and the
                            // capacity fields are copied without scaling.
                            current.AllVoltage = pack.PackAllVoltage / 1000.0;
                            current.SelectCurrent = pack.PackCurrent / 100.0;
                            current.SelectSOH = pack.SOH;
                            current.SelectSOC = pack.SOC;
                            current.Cycles = pack.Cycles;
                            current.RemainingCapacity = pack.PackRemainingCapacity;
                            current.FullCapacity = pack.PackFullyCapacity;
                            current.IndependentVoltage = pack.IndependentVoltage / 1000.0;
                            current.IndependentCurrent = pack.IndependentCurrent / 100.0;
                            current.AllFullCapacity = pack.AllFullyCapacity;
                            current.AllRemainCapacity = pack.AllRemainingCapacity;
                            // Cell rows are rebuilt only when the reply reports at least one cell;
                            // with a BatteryNum of 0 the earlier rows and the max/min figures stay
                            // as they were.
                            if (pack.BatteryNum > 0)
                            {
                                // The SingleBatteries collection is cleared and refilled on the UI
                                // thread. The lambda captures pack, so it uses this reply's values
                                // even when it runs after AnalyseData has returned.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // The entry is looked up again inside the lambda, so it
                                    // follows SelectPack as it is when the UI thread runs the
                                    // work, which can differ from the entry held in current if the
                                    // selection changed in between.
                                    var target = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                    if (target.SingleBatteries.Count > 0)
                                    {
                                        // Alarm and balancing states come from 0x44 replies, not
                                        // from this one, so they are saved before the clear and
                                        // handed back to the rebuilt rows.
                                        var oldAlarms = new List<PACKData.AlarmEnum>();
                                        var oldBalanced = new List<bool>();
                                        // The saved lists keep row order, so position i in
                                        // oldAlarms and oldBalanced belongs to cell i + 1.
                                        foreach (SingleBatteryVoltage battery in target.SingleBatteries)
                                        {
                                            oldAlarms.Add(battery.Alarm);
                                            oldBalanced.Add(battery.IsBalanced);
                                        }
                                        target.SingleBatteries.Clear();
                                        for (int i = 0; i < pack.BatteryNum; i++)
                                        {
                                            // Saved states are reused only when the new cell count
                                            // does not exceed the old row count; otherwise every
                                            // row starts with the default alarm and not balanced.
                                            // With 16 old rows and 16 new cells, each row keeps
                                            // its state; with 16 old rows and 20 new cells, all 20
                                            // rows are reset.
                                            target.SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pack.SingleBatteryVoltages[i],
                                                pack.BatteryNum <= oldAlarms.Count ? oldAlarms[i] : default(PACKData.AlarmEnum),
                                                pack.BatteryNum <= oldBalanced.Count ? oldBalanced[i] : false, false));
                                        }
                                        // This return ends only the lambda, skipping the plain
                                        // rebuild that is used when there were no rows to
                                        // preserve.
                                        return;
                                    }
                                    // First fill: with no earlier rows, cells are created through
                                    // the shorter constructor, without alarm or balancing
                                    // arguments.
                                    target.SingleBatteries.Clear();
                                    for (int i = 0; i < pack.BatteryNum; i++)
                                    {
                                        target.SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pack.SingleBatteryVoltages[i]));
                                    }
                                });
                                // The extremes come from the whole SingleBatteryVoltages array on
                                // the reading thread. Array.IndexOf returns the first match and
                                // adding 1 gives a 1-based cell number: for voltages 3.30, 3.35,
                                // 3.28 the maximum is 3.35 at cell 2, the minimum 3.28 at cell 3,
                                // and the difference is about 0.07.
                                current.MaxSingleBatteryVoltage = pack.SingleBatteryVoltages.Max();
                                current.MinSingleBatteryVoltage = pack.SingleBatteryVoltages.Min();
                                current.MaxSingleIndex = Array.IndexOf<double>(pack.SingleBatteryVoltages, current.MaxSingleBatteryVoltage) + 1;
                                current.MinSingleIndex = Array.IndexOf<double>(pack.SingleBatteryVoltages, current.MinSingleBatteryVoltage) + 1;
                                current.VoltageDifference = current.MaxSingleBatteryVoltage - current.MinSingleBatteryVoltage;
                            }
                            // Temperature rows are rebuilt the same way on the UI thread when the
                            // reply reports at least one probe.
                            if (pack.TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    var target = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                    // oldAlarms stays null on the first fill, which selects the
                                    // TemperatureInfo constructor without an alarm argument.
                                    List<PACKData.AlarmEnum> oldAlarms = null;
                                    if (target.Temperatures.Count > 0)
                                    {
                                        // Only alarms are saved for probes; temperature rows carry
                                        // no balancing state.
                                        oldAlarms = new List<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo info in target.Temperatures)
                                        {
                                            oldAlarms.Add(info.Alarm);
                                        }
                                    }
                                    target.Temperatures.Clear();
                                    for (int i = 0; i < pack.TemperatureNum; i++)
                                    {
                                        string header;
                                        // The last two readings get their own labels. With
                                        // TemperatureNum 6, indices 0 to 3 get the
                                        // TemperatureHeader text plus 1 to 4, index 4 the MOS
                                        // label and index 5 the environment label. With
                                        // TemperatureNum 2 the readings get the MOS and
                                        // environment labels; with 1, the single reading gets the
                                        // environment label.
                                        if (i < pack.TemperatureNum - 2)
                                            header = ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString();
                                        else if (i == pack.TemperatureNum - 2)
                                            header = ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader");
                                        else
                                            header = ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader");
                                        // Raw values are offset by 2730 and scaled by 0.1, then
                                        // rounded to one decimal: a raw 2980 gives (2980 - 2730) *
                                        // 0.1 = 25.0, and a raw 2730 gives 0.
                                        double value = Math.Round((pack.Temperatures[i] - 2730) * 0.1, 1);
                                        // Unlike the cell rows, alarms are reused per index: a row
                                        // takes its saved alarm when that index existed before, so
                                        // growing from 4 to 6 probes keeps the first four alarms
                                        // and defaults the last two.
                                        if (oldAlarms != null)
                                            target.Temperatures.Add(new TemperatureInfo(header, value, i < oldAlarms.Count ? oldAlarms[i] : default(PACKData.AlarmEnum)));
                                        else
                                            target.Temperatures.Add(new TemperatureInfo(header, value));
                                    }
                                });
                            }
                            // CurrentMonitoringData is pointed at the updated entry after all
                            // scalar fields are written; the queued list rebuilds may still be
                            // pending at this point.
                            BmsInstance.CurrentMonitoringData = current;
                            GlobalMaster.RestoreStatus();
                            return;
                        }
                        // Failed parse: a log line is written only when logging is turned on in
                        // the system config, and the TaskManager error counter is incremented in
                        // both cases. The status is not restored on this path.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex++;
                        return;
                    }
                    break;
                // Alarm and status reply. It writes per-cell and per-probe alarm states into the
                // rows built by the 0x42 handler, so those rows only change once a 0x42 reply with
                // matching counts has been processed.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        // The whole decode sits inside try: any exception, including an index
                        // outside an array, is logged when logging is on and counted in errIndex
                        // instead of leaving AnalyseData.
                        try
                        {
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // A null first pack counts as a failure; break leaves the switch
                            // without restoring the status.
                            if (alarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            var pack = alarms.packs[0];
                            // VAlarm takes the pack-voltage alarm directly from the decoded pack,
                            // independent of the selected pack's rows.
                            BmsInstance.VAlarm = pack.PACKAllVoltage;
                            // BalancedStatus2Array turns the two equalisation bytes into one bool
                            // per cell; element i is used for cell row i below.
                            bool[] balanced = BalancedStatus2Array(new byte[] { pack.EqualisationStates1, pack.EqualisationStates2 });
                            var current = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // Alarms are copied only when the row count equals the alarm count. If
                            // the cells or probes were rebuilt with a different count, or the
                            // alarm array is null, the rows keep their previous states. Rows are
                            // updated in place rather than rebuilt.
                            if (pack.SingleBatteryAlarms != null && current.SingleBatteries.Count == pack.SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < pack.SingleBatteryAlarms.Length; i++)
                                {
                                    current.SingleBatteries[i].Alarm = pack.SingleBatteryAlarms[i];
                                    current.SingleBatteries[i].IsBalanced = balanced[i];
                                }
                            }
                            if (pack.TemperatureAlarms != null && current.Temperatures.Count == pack.TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < pack.TemperatureAlarms.Length; i++)
                                {
                                    current.Temperatures[i].Alarm = pack.TemperatureAlarms[i];
                                }
                            }
                            // Status flags are single bits: ProtectStates2 bit 7 sets FullyCharge,
                            // ProtectStates3 bits 0 and 1 set the Bluetooth and Wi-Fi flags, and
                            // InstructionsStates bits 1, 2, 7, 5 and 0 set the charge MOS,
                            // discharge MOS, heater, AC-in and limit flags in that order.
                            BmsInstance.PackStates.FullyCharge = (pack.ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.BTStatus = (pack.ProtectStates3 & 0x01) == 0x01;
                            BmsInstance.PackStates.WIFIStatus = (pack.ProtectStates3 & 0x02) == 0x02;
                            BmsInstance.PackStates.UpdateChargeMOSState((pack.InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((pack.InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((pack.InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (pack.InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (pack.InstructionsStates & 0x01) == 0x01;
                            BmsInstance.PackStates.UpdateSystemLockEnable((pack.ControlStates & 0x40) == 0x40);
                            // Charge and discharge direction come from the sign of SelectCurrent
                            // written by the last 0x42 reply, not from this payload; a current of
                            // exactly zero leaves both flags false.
                            BmsInstance.PackStates.NomalChargeCurrent = current.SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = current.SelectCurrent < 0;
                            // These two ControlStates bits are inverted: the LED alarm is enabled
                            // when bit 5 is clear and limiting when bit 4 is clear, while the beep
                            // alarm (bit 0) and the system lock (bit 6) are enabled when set. For
                            // ControlStates 0x21 the LED alarm is disabled, limiting enabled and
                            // the beep alarm enabled.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((pack.ControlStates & 0x20) != 0x20);
                            BmsInstance.PackStates.UpdateLimitEnable((pack.ControlStates & 0x10) != 0x10);
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((pack.ControlStates & 0x01) == 0x01);
                            // The three status texts are built from the raw status bytes and
                            // stored in the selected pack's slot of the per-pack arrays; the
                            // Current properties below mirror that slot for the visible pack.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pack.ErrStates, pack.ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pack.ProtectStates1, pack.ProtectStates2, pack.InstructionsStates, pack.ProtectStates3);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pack.AlarmStates1, pack.AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus makes this a one-time copy: on the first successful
                            // decode the config entry keyed 0x99_0809 takes the inverse of
                            // ControlStates bit 3, and the flag is cleared so later replies leave
                            // that entry alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = (pack.ControlStates & 0x08) != 0x08;
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;

                // Version text: exactly the first 20 payload bytes are read as ASCII, then NUL
                // padding and spaces are removed, so a space-padded name such as "V 1.0" becomes
                // "V1.0".
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = str;
                    }
                    break;
                // Command byte 0x00 is accepted only with at least 20 bytes; the whole payload,
                // not just 20 bytes, is decoded into OldProtocol with the same NUL and space
                // removal.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = str;
                    }
                    break;
                // The payload is split by position: everything before the last 10 bytes is the BMS
                // software version and the last 10 bytes are the hardware version. A 30-byte
                // payload gives a BMS string from offsets 0 to 19 and a hardware string from 20 to
                // 29.
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int sj_bytelen = _rpack.Bytes.Length - 10;
                        string strBMS = Encoding.ASCII.GetString(_rpack.Bytes, 0, sj_bytelen).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = strBMS;

                        string strPack = Encoding.ASCII.GetString(_rpack.Bytes, sj_bytelen, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = strPack;
                    }
                    break;

                // BMS and pack information. The number of bytes used comes from InfoLen / 2,
                // further capped by the payload length in the loop.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // For an InfoLen of 60, allLen is 30: bytes 0 to 19 form the BMS string
                        // and bytes 20 to 29 the pack string. With allLen of 20 or less, len is
                        // zero or negative and Math.Max keeps the array size at 0.
                        int allLen = _rpack.InfoLen / 2;
                        byte[] bms = new byte[20];
                        bool existPack = false;
                        int len = allLen - 20;
                        byte[] pack = new byte[Math.Max(len, 0)];
                        string bmsStr = string.Empty;
                        string packStr = string.Empty;

                        // Each character is taken by decoding the whole payload as ASCII and
                        // picking position i, so both strings are built one character at a time.
                        // existPack becomes true as soon as any position past 19 is reached.
                        for (int i = 0; i < allLen && i < _rpack.Bytes.Length; i++)
                        {
                            if (i <= 19)
                            {
                                string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsStr += temp;
                            }
                            else
                            {
                                existPack = true;
                                if (i - 20 < len)
                                {
                                    string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packStr += temp;
                                }
                            }
                        }
                        // NULs and spaces are stripped only after both strings are complete, so
                        // embedded padding anywhere in the 20 characters is removed.
                        bmsStr = bmsStr.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when the reply reached past position 19;
                        // BMSInfo is replaced on every reply with a payload, even when the result
                        // is empty.
                        if (existPack)
                        {
                            packStr = packStr.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packStr;
                        }

                        BmsInstance.BMSInfo = bmsStr;
                    }
                    break;
                // History record reply: each reply carries one stored record, which is appended to
                // BoardData. A null or empty payload clears IsReadBoardRecords instead.
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        // The record is read sequentially with index; a payload shorter than its
                        // counts imply throws IndexOutOfRangeException, which the catch turns into
                        // the same IsReadBoardRecords = false as an empty reply.
                        try
                        {
                            byte[] request = _rpack.Bytes;
                            SinglePackData SinglePack = new SinglePackData();
                            // PackNo is fixed at 1 for every record read here.
                            SinglePack.PackNo = 1;
                            int index = 0;
                            string dtStr = "";
                            // Six bytes give the timestamp, the year as an offset from 2000. The
                            // parts are appended as plain integers without zero padding, so a
                            // month byte of 5 prints as 5, unlike the 0xB1 handler which pads each
                            // part to two digits.
                            dtStr += (request[index++] + 2000);
                            dtStr += "-";
                            dtStr += (request[index++]);
                            dtStr += "-";
                            dtStr += (request[index++]);
                            dtStr += " ";
                            dtStr += (request[index++]);
                            dtStr += ":";
                            dtStr += (request[index++]);
                            dtStr += ":";
                            dtStr += (request[index++]);
                            SinglePack.DataTime = dtStr;
                            // The row number is one more than the rows already in BoardData at
                            // parse time; the row itself is added later on the UI thread.
                            SinglePack.Index = BmsInstance.BoardData.Count() + 1;
                            // Layout after the timestamp: a cell count, that many big-endian cell
                            // values, a probe count, that many big-endian temperatures, then
                            // current, total voltage, remaining and full capacity as 16-bit
                            // fields, five status bytes and an optional command byte.
                            int num1 = request[index++];
                            for (int i = 0; i < num1; i++)
                            {
                                // Cell values are stored as the raw 16-bit number without scaling.
                                // C# evaluates the left operand of + first, so the high byte is
                                // read before the low byte, and the same holds for every pair read
                                // this way in this method.
                                SinglePack.SingleBMSVoltages.Add((request[index++] << 8) + (request[index++]));
                            }

                            int num2 = request[index++];
                            for (int i = 0; i < num2; i++)
                            {
                                // Same conversion as the live temperatures: a raw 2980 gives (2980
                                // - 2730) / 10.0 = 25.0, here without rounding.
                                double temp = ((request[index++] << 8) + (request[index++]) - 2730) / 10.0;
                                SinglePack.Temperatures.Add(temp);
                            }
                            // Current is reinterpreted as a signed 16-bit value before scaling, so
                            // bytes FB 1E (64286) become -1250 and then -12.5. Total voltage is
                            // divided by 1000, and both capacities are multiplied by 10.
                            SinglePack.Current = (short)((request[index++] << 8) + (request[index++])) / 100.0;
                            SinglePack.TotalVoltage = ((request[index++] << 8) + (request[index++])) / 1000.0;
                            SinglePack.RemainingCapacity = ((request[index++] << 8) + (request[index++])) * 10;
                            SinglePack.FullCapacity = ((request[index++] << 8) + (request[index++])) * 10;
                            // SOC is derived rather than read: remaining over full capacity times
                            // 100, rounded to a whole number.
                            double soc = Math.Round((SinglePack.RemainingCapacity / SinglePack.FullCapacity) * 100, 0);
                            // The clamp keeps SOC in 0..100 whatever the capacity fields produce.
                            if (soc > 100) soc = 100;
                            if (soc < 0) soc = 0;
                            SinglePack.SOC = soc;
                            // The five status bytes are passed on by position, whatever the local
                            // names say: the third byte goes to GetFaultStr, the first two go to
                            // GetProtectStr with the command byte, and the fourth and fifth go to
                            // GetAlarmStr.
                            byte EqualisationStates1 = request[index++];
                            byte EqualisationStates2 = request[index++];
                            byte ControlStates = request[index++];
                            byte ErrorState = request[index++];
                            byte ChkOfFState3 = request[index++];
                            byte Cmd = 0;
                            // The command byte is optional: it is read only when at least one byte
                            // remains; otherwise 0 is passed to GetProtectStr and GetStatusStr.
                            if (request.Count() >= index + 1)
                            {
                                Cmd = request[index++];
                            }
                            // Extremes and spread are computed over the raw cell values collected
                            // above.
                            SinglePack.SingleMaxVoltage = SinglePack.SingleBMSVoltages.Max();
                            SinglePack.SingleMinVoltage = SinglePack.SingleBMSVoltages.Min();
                            SinglePack.SingleVoltageDiff = SinglePack.SingleMaxVoltage - SinglePack.SingleMinVoltage;
                            SinglePack.ErrMsg = GetFaultStr(ControlStates, 0);
                            SinglePack.ProtectMsg = GetProtectStr(EqualisationStates1, EqualisationStates2, Cmd, null);
                            SinglePack.SystemStatusMsg = GetStatusStr(Cmd);
                            SinglePack.WarnningMsg = GetAlarmStr(ErrorState, ChkOfFState3);
                            // The GenBoardColumn message carries this record's cell and probe
                            // counts and is sent while isGenedSaveRecordsCloumn is false, before
                            // the row is queued for adding.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(SinglePack.SingleBMSVoltages.Count(), SinglePack.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is changed on the UI thread, and the ScrollLast1 message
                            // is sent after the add inside the same queued action.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(SinglePack);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });

                        }
                        catch (Exception e)
                        {
                            // Any error while reading the record stops record reading by clearing
                            // IsReadBoardRecords; the exception is not logged.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }

                    break;
                // Device clock reply: six bytes, the year as an offset from 2000 and every other
                // part zero-padded to two digits with D2, joined as year-month-day
                // hour:minute:second.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] hex = _rpack.Bytes;
                        string dt = "";
                        dt += (hex[0] + 2000);
                        dt += "-";
                        dt += (hex[1].ToString("D2"));
                        dt += "-";
                        dt += (hex[2].ToString("D2"));
                        dt += " ";
                        dt += (hex[3].ToString("D2"));
                        dt += ":";
                        dt += (hex[4].ToString("D2"));
                        dt += ":";
                        dt += (hex[5].ToString("D2"));
                        BmsInstance.BMSTime = dt;

                        // The success flag is shown for one second after the clock text is stored.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Commands 0xD0 to 0xE7, 0xA0, 0xA8, 0xAE, 0xAF, 0xB5 and 0xB6 form a 15-step
                // settings sequence: one command of each pair acknowledges a write and the other
                // carries read-back values. Each sets ReadStatu to the Writing or Reading text
                // with its step number, which does not follow the command order: 0xD4 is step 4
                // and 0xD6 step 3.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero num shows the error flag for two seconds and clears
                        // ShowExecuting, but the progress text is still updated afterwards.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Read-back for FormCfg1[0]; 0xD3, 0xD5 and 0xD7 use the same layout for entries
                // 1, 2 and 3: an enable byte, then warning, protection and protection-recovery
                // values as big-endian 16-bit numbers, a one-byte delay and a warning-recovery
                // value.
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // On read steps the payload is decoded even when num reported an error.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        // Any nonzero enable byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = buffer[len++] != 0;
                        // Thresholds are divided by 1000 and formatted with three decimals, so
                        // bytes 0E 10 (3600) become "3.600".
                        var comWarnningValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(comWarnningValue / 1000.0, 3)).ToString("F3"));
                        var comProtectValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(comProtectValue / 1000.0, 3)).ToString("F3"));
                        var comProtectRecoveryValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(comProtectRecoveryValue / 1000.0, 3)).ToString("F3"));
                        // The delay byte is multiplied by 100 and passed as an integer string: 5
                        // becomes "500".
                        byte comProtectDelayValue = buffer[len++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((comProtectDelayValue * 100).ToString());
                        var comWarnningRecoveryValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg1[0].SetWarnningRecoveryValue((Math.Round(comWarnningRecoveryValue / 1000.0, 3)).ToString("F3"));
                    }
                    break;
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                // Same layout as 0xD1, stored in FormCfg1[1].
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.FormCfg1[1].IsEnable = buffer[len++] != 0;
                        var comWarnningValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(comWarnningValue / 1000.0, 3)).ToString("F3"));
                        var comProtectValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(comProtectValue / 1000.0, 3)).ToString("F3"));
                        var comProtectRecoveryValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(comProtectRecoveryValue / 1000.0, 3)).ToString("F3"));
                        byte comProtectDelayValue = buffer[len++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((comProtectDelayValue * 100).ToString());
                        var comWarnningRecoveryValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg1[1].SetWarnningRecoveryValue((Math.Round(comWarnningRecoveryValue / 1000.0, 3)).ToString("F3"));
                    }
                    break;
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // Same layout as 0xD1, stored in FormCfg1[2].
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.FormCfg1[2].IsEnable = buffer[len++] != 0;
                        var comWarnningValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(comWarnningValue / 1000.0, 3)).ToString("F3"));
                        var comProtectValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(comProtectValue / 1000.0, 3)).ToString("F3"));
                        var comProtectRecoveryValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(comProtectRecoveryValue / 1000.0, 3)).ToString("F3"));
                        byte comProtectDelayValue = buffer[len++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((comProtectDelayValue * 100).ToString());
                        var comWarnningRecoveryValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg1[2].SetWarnningRecoveryValue((Math.Round(comWarnningRecoveryValue / 1000.0, 3)).ToString("F3"));
                    }
                    break;
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                // Same layout as 0xD1, stored in FormCfg1[3].
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.FormCfg1[3].IsEnable = buffer[len++] != 0;
                        var comWarnningValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(comWarnningValue / 1000.0, 3)).ToString("F3"));
                        var comProtectValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(comProtectValue / 1000.0, 3)).ToString("F3"));
                        var comProtectRecoveryValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(comProtectRecoveryValue / 1000.0, 3)).ToString("F3"));
                        byte comProtectDelayValue = buffer[len++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((comProtectDelayValue * 100).ToString());
                        var comWarnningRecoveryValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg1[3].SetWarnningRecoveryValue((Math.Round(comWarnningRecoveryValue / 1000.0, 3)).ToString("F3"));
                    }
                    break;
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                // Read-back for BmsCfgs[0]: an enable byte, two unsigned 16-bit limits into
                // Configs[0] and Configs[1], a delay byte times 100 into Configs[2] and a 16-bit
                // value times 100 into Configs[3]. Values are passed as numbers, unlike FormCfg1,
                // which takes formatted strings.
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = buffer[len++] != 0;
                        var comMinWarnningValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(comMinWarnningValue);
                        var comMaxWarnningValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(comMaxWarnningValue);
                        byte comDelayValue = buffer[len++];
                        // A delay byte of 3 is stored as 300, and a 16-bit value of 48 on the next
                        // line as 4800.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(comDelayValue * 100);
                        var comVoltageValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(comVoltageValue * 100);
                    }
                    break;
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                // Read-back for BmsCfgs[2]: the two limits are signed 16-bit values stored as
                // magnitudes, and the last 16-bit value goes to Configs[6]. Configs[3] to
                // Configs[5] of the same group are filled by the 0xE3 and 0xE5 replies.
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = buffer[len++] != 0;
                        // The cast to Int16 reinterprets the high bit as a sign: bytes FF 38
                        // (65336) become -200, and Math.Abs then stores 200.
                        var comMinWarnningValue = (Int16)((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(comMinWarnningValue));
                        var comMaxWarnningValue = (Int16)((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(comMaxWarnningValue));
                        byte comDelayValue = buffer[len++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(comDelayValue * 100);
                        var comVoltageValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.BmsCfgs[2].Configs[6].SetValue(comVoltageValue * 100);
                    }
                    break;
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                // Read-back for two FormCfg2 entries at once, 0 and 2, which share one enable
                // byte. Order: enable, three values for entry 0, three values for entry 2, then
                // the warning-recovery values of entry 0 and entry 2.
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.FormCfg2[0].IsEnable = buffer[len++] != 0;
                        var comWarnningValue = ((buffer[len++] << 8) + buffer[len++]);
                        // Temperature thresholds are divided by 10, rounded, offset by 273 and
                        // formatted with two decimals: a raw 2980 gives 298.0 - 273 = "25.00". The
                        // live readings subtract 2730 tenths, so both conversions map a raw 2730
                        // to 0.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(comWarnningValue / 10.0, 2) - 273).ToString("F2"));
                        var comProtectValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(comProtectValue / 10.0, 2) - 273).ToString("F2"));
                        var comProtectRecoveryValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(comProtectRecoveryValue / 10.0, 2) - 273).ToString("F2"));
                        // Entry 2 has no enable byte of its own; it copies entry 0's flag.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var comWarnningValue1 = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(comWarnningValue1 / 10.0, 2) - 273).ToString("F2"));
                        var comProtectValue1 = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(comProtectValue1 / 10.0, 2) - 273).ToString("F2"));
                        var comProtectRecoveryValue1 = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(comProtectRecoveryValue1 / 10.0, 2) - 273).ToString("F2"));
                        var comWarnningRecoveryValue = ((buffer[len++] << 8) + buffer[len++]);
                        // The two warning-recovery values come last in the payload, after both
                        // groups of three, so entry 0's recovery value is read only after all of
                        // entry 2's other values.
                        BmsInstance.FormCfg2[0].SetWarnningRecoveryValue((Math.Round(comWarnningRecoveryValue / 10.0, 2) - 273).ToString("F2"));
                        var comWarnningRecoveryValue1 = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[2].SetWarnningRecoveryValue((Math.Round(comWarnningRecoveryValue1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                // Same layout as 0xDD for FormCfg2 entries 1 and 3, with entry 3 copying entry 1's
                // enable flag.
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.FormCfg2[1].IsEnable = buffer[len++] != 0;
                        var comWarnningValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(comWarnningValue / 10.0, 2) - 273).ToString("F2"));
                        var comProtectValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(comProtectValue / 10.0, 2) - 273).ToString("F2"));
                        var comProtectRecoveryValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(comProtectRecoveryValue / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var comWarnningValue1 = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(comWarnningValue1 / 10.0, 2) - 273).ToString("F2"));
                        var comProtectValue1 = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(comProtectValue1 / 10.0, 2) - 273).ToString("F2"));
                        var comProtectRecoveryValue1 = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(comProtectRecoveryValue1 / 10.0, 2) - 273).ToString("F2"));
                        var comWarnningRecoveryValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[1].SetWarnningRecoveryValue((Math.Round(comWarnningRecoveryValue / 10.0, 2) - 273).ToString("F2"));
                        var comWarnningRecoveryValue1 = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[3].SetWarnningRecoveryValue((Math.Round(comWarnningRecoveryValue1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                // Read-back step 7: the magnitude of a signed 16-bit value goes to
                // BmsCfgs[2].Configs[3] and a delay byte times 25 to Configs[4], so a byte of 4
                // becomes 100. There is no enable byte in this reply.
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        var comMinWarnningValue = (Int16)((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(comMinWarnningValue));
                        byte comDelayValue = buffer[len++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(comDelayValue * 25);
                    }
                    break;
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                // Read-back step 11: a single delay byte times 25 into BmsCfgs[2].Configs[5], so 8
                // becomes 200.
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        byte comDelayValue = buffer[len++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(comDelayValue * 25);
                    }
                    break;
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                // Read-back step 13: a 16-bit value divided by 1000 into BmsCfgs[3].Configs[2] and
                // a raw 16-bit value into Configs[3]. 0xB6 fills Configs[0] and Configs[1] of the
                // same group with the same layout.
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        var comWarnningValue = ((buffer[len++] << 8) + buffer[len++]);
                        // Bytes 0C 80 (3200) are stored as 3.2.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(comWarnningValue / 1000.0);
                        var comProtectValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(comProtectValue);
                    }
                    break;
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                // Read-back step 12: first half of BmsCfgs[3], laid out like 0xA0.
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        var comWarnningValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((comWarnningValue / 1000.0));
                        var comProtectValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(comProtectValue);
                    }
                    break;
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                // Read-back step 8 for BmsCfgs[1]: a 16-bit value divided by 1000, a raw 16-bit
                // value, and a delay byte.
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        var comWarnningValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((comWarnningValue / 1000.0));
                        var comProtectValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(comProtectValue);
                        byte comProtectDelayValue = buffer[len++];
                        // Unlike the other delay bytes in this method, this one is stored as
                        // received, without a multiplier.
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(comProtectDelayValue);
                    }
                    break;
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                // Read-back step 14 for FormCfg2[4]: an enable byte and four temperature values
                // with the 273 offset; here the warning-recovery value directly follows the
                // protection-recovery value.
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.FormCfg2[4].IsEnable = buffer[len++] != 0;
                        var comWarnningValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(comWarnningValue / 10.0, 2) - 273).ToString("F2"));
                        var comProtectValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(comProtectValue / 10.0, 2) - 273).ToString("F2"));
                        var comProtectRecoveryValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(comProtectRecoveryValue / 10.0, 2) - 273).ToString("F2"));
                        var comWarnningRecoveryValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[4].SetWarnningRecoveryValue((Math.Round(comWarnningRecoveryValue / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Final write step. ShowExecuting is cleared before the num check, so it ends on
                // success too; in the earlier steps it is cleared only inside the error flash.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Emptying ReadStatu ends the progress text.
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                // Final read step, laid out like 0xDD for FormCfg2 entries 6 and 5, with entry 5
                // copying entry 6's enable flag. ShowExecuting is cleared here as in 0xE6, so the
                // error flash below does not touch it.
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.FormCfg2[6].IsEnable = buffer[len++] != 0;
                        var comWarnningValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(comWarnningValue / 10.0, 2) - 273).ToString("F2"));
                        var comProtectValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(comProtectValue / 10.0, 2) - 273).ToString("F2"));
                        var comProtectRecoveryValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(comProtectRecoveryValue / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var comWarnningValue1 = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(comWarnningValue1 / 10.0, 2) - 273).ToString("F2"));
                        var comProtectValue1 = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(comProtectValue1 / 10.0, 2) - 273).ToString("F2"));
                        var comProtectRecoveryValue1 = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(comProtectRecoveryValue1 / 10.0, 2) - 273).ToString("F2"));
                        var comWarnningRecoveryValue = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[6].SetWarnningRecoveryValue((Math.Round(comWarnningRecoveryValue / 10.0, 2) - 273).ToString("F2"));
                        var comWarnningRecoveryValue1 = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.FormCfg2[5].SetWarnningRecoveryValue((Math.Round(comWarnningRecoveryValue1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                // Three big-endian 16-bit values, each multiplied by 10, are assigned to
                // SystemCfgs[5] through SetValue; bytes 00 64 (100) store 1000. The success flag
                // follows.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        var value1 = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = value1 * 10;
                        var value2 = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = value2 * 10;
                        var value3 = ((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = value3 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // A single unsigned 16-bit capacity, stored without scaling; bytes 27 10 give
                // 10000.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        var capcity = (ushort)((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = capcity;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Protocol setting read: exactly three bytes set the CAN protocol, RS485 protocol
                // and mode in that order; any other length stores -1 in all three instead.
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        if (buffer.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = buffer[len++];
                            BmsInstance.ProtocolSetting.RS485Protocol = buffer[len++];
                            BmsInstance.ProtocolSetting.Mode = buffer[len++];
                            // break inside the if leaves the switch here, skipping the fallback
                            // that writes -1.
                            break;
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // Protocol catalogue laid out as [CAN count][CAN serials][RS485 count][RS485
                // serials], one byte each. Entries are appended to whatever CANProtocolList and
                // RS485ProtocolList already hold.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var buffer = _rpack.Bytes;
                        var len = 0;

                        // The CAN count is read only if at least one byte exists.
                        if (!HasBytes(buffer, len, 1))
                            break;
                        var canNumber = buffer[len++];
                        // One check covers both lists: the CAN serials plus the RS485 count byte
                        // must fit, and the RS485 count found at len + canNumber must then fit
                        // after it. For bytes 02 05 07 01 09 the check passes, giving CAN serials
                        // 5 and 7 and RS485 serial 9; without the last byte it fails and nothing
                        // is stored.
                        if (!HasBytes(buffer, len, canNumber + 1) || !HasBytes(buffer, len + canNumber + 1, buffer[len + canNumber]))
                            break;
                        BmsInstance.CANProtocolNumber = canNumber;
                        for (int i = 0; i < canNumber; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(buffer[len++]));
                        }
                        // After the CAN loop len points at the RS485 count byte the check above
                        // already validated.
                        var rs485Number = buffer[len++];
                        BmsInstance.RS485ProtocolNumber = rs485Number;
                        for (int i = 0; i < rs485Number; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(buffer[len++]));
                        }
                    }
                    break;
                // Protocol names for one list. Each entry is a serial byte followed by a
                // NUL-terminated name.
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        string desc = string.Empty;

                        if (!HasBytes(buffer, len, 1))
                            break;
                        // The leading count byte must equal PACKCOMMAND[2] for any name to be
                        // stored.
                        var length = buffer[len++];

                        // PACKCOMMAND[0] of 0x00 selects plain ASCII names read byte by byte; any
                        // other value collects raw bytes and picks an encoding for them.
                        bool isNewProtocol = _rpack.PACKCOMMAND[0] == 0x00;
                        if (length == _rpack.PACKCOMMAND[2])
                        {
                            // PACKCOMMAND[1] of 0x01 selects the RS485 list; any other value
                            // selects the CAN list.
                            var ProtocolList = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < length; i++)
                            {
                                // Stops early if the payload runs out before the promised count;
                                // names already assigned are kept.
                                if (len >= buffer.Length)
                                    break;
                                byte protocolNumber = buffer[len++];
                                string ss = "";
                                if (isNewProtocol)
                                {
                                    // One byte becomes one character; reading stops at the first
                                    // NUL or the end of the payload, and the NUL itself is
                                    // consumed so len lands on the next serial byte.
                                    while (len < buffer.Length)
                                    {
                                        string str = System.Text.Encoding.ASCII.GetString(buffer, len++, 1);
                                        if (str == "\0") break;
                                        ss += str;
                                    }
                                }
                                else
                                {
                                    // Bytes are gathered up to the NUL first so that multi-byte
                                    // characters are decoded together.
                                    List<byte> bytes = new List<byte>();
                                    while (len < buffer.Length)
                                    {
                                        byte b = buffer[len++];
                                        if (b == 0)
                                            break;
                                        bytes.Add(b);
                                    }

                                    // The encoding is chosen from the first byte: the hex text
                                    // starts with E when that byte lies in 0xE0..0xEF, and then
                                    // UTF-8 is used, otherwise GB2312. A name starting with 0xE5
                                    // is decoded as UTF-8. An empty name gives an empty hex string
                                    // and is decoded as GB2312 into an empty string.
                                    if (BitConverter.ToString(bytes.ToArray()).Replace("-", "").StartsWith("E"))
                                        ss = Encoding.UTF8.GetString(bytes.ToArray());
                                    else
                                        ss = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                }


                                // Names are matched by serial, not by position; serials missing
                                // from the list are skipped, so this reply has effect only after
                                // the 0x60 catalogue has been loaded.
                                var temp = ProtocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (temp != null)
                                    temp.ProtocolName = ss;
                            }
                        }
                    }
                    break;
                // Current protocol selection: two bytes give the CAN and RS485 serials, which are
                // turned into their positions in the loaded lists. A serial not found in its list
                // leaves that setting at its previous value.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var buffer = _rpack.Bytes;
                        var len = 0;

                        if (buffer.Length == 2)
                        {
                            var can = buffer[len++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == can)
                                {
                                    // ProtocolSetting stores the list position, not the serial:
                                    // with CAN serials 5 and 7 loaded, a serial of 7 stores 1.
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var rs485 = buffer[len++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is -2 for every 0x62 reply with a payload, whatever its length;
                            // the 0xEB handler writes -1 instead for a malformed reply.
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
                // Network status reply. Unlike most branches it does not call RestoreStatus.
                case 0x64:     // 连接状态、MAC地址、SSID、RSSI、IP状态、IP、Port
                    if (_rpack.Bytes != null)
                    {
                        // The communication entry of the pack selected in SerialConnectViewModel
                        // is reset to 0 and Analysed set on every reply with a payload, before num
                        // is checked, so an error reply also counts as answered.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        // Payload: [flag][state][6-byte MAC][SSID length][SSID][RSSI
                        // length][RSSI][IP state][IP length][IP][port length][port]. A flag of 1
                        // means data follows. The len++ in the test advances past the flag even
                        // when it fails, so the else branch reads buffer[0] directly.
                        if (buffer.Length > len && buffer[len++] == 1)
                        {
                            // Each length check also covers the fixed bytes up to the next length
                            // prefix: 8 is the state byte, six MAC bytes and the SSID length byte.
                            if (!HasBytes(buffer, len, 8))
                            {
                                ShowReplyError();
                                break;
                            }
                            var connectstates = buffer[len++];
                            // State codes 0 to 4 map to resource texts; any other code shows the
                            // literal "Unknown".
                            switch (connectstates)
                            {
                                case 0:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");
                                    break;
                                case 1:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                    break;
                                case 2:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                    break;
                                case 3:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online");
                                    break;
                                case 4:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                    break;
                                default:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                    break;
                            }
                            byte[] macBytes = new byte[6];
                            Array.Copy(_rpack.Bytes, len, macBytes, 0, 6);
                            // BitConverter gives dash-separated hex pairs, and removing the dashes
                            // leaves 12 uppercase hex digits: bytes 0A 1B 2C 3D 4E 5F become
                            // 0A1B2C3D4E5F.
                            string macAddress = BitConverter.ToString(macBytes).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macAddress;
                            len = len + 6;
                            var SSIDLen = buffer[len++];
                            // SSIDLen + 1 covers the SSID text and the RSSI length byte after it.
                            if (!HasBytes(buffer, len, SSIDLen + 1))
                            {
                                ShowReplyError();
                                break;
                            }
                            var strSSID = (Encoding.ASCII.GetString(_rpack.Bytes, len, SSIDLen)).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = strSSID;
                            len = len + SSIDLen;
                            var RssiLen = buffer[len++];
                            // RssiLen + 2 covers the RSSI text, the IP state byte and the IP
                            // length byte.
                            if (!HasBytes(buffer, len, RssiLen + 2))
                            {
                                ShowReplyError();
                                break;
                            }
                            var strRssi = (Encoding.ASCII.GetString(_rpack.Bytes, len, RssiLen)).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = strRssi;
                            len = len + RssiLen;
                            var IPstates = buffer[len++];
                            // The IP state is shown as its decimal number, not mapped to text.
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = IPstates.ToString();
                            var IPLen = buffer[len++];
                            // IPLen + 1 covers the IP text and the port length byte; the port
                            // check then needs only PortLen.
                            if (!HasBytes(buffer, len, IPLen + 1))
                            {
                                ShowReplyError();
                                break;
                            }
                            var strIP = (Encoding.ASCII.GetString(_rpack.Bytes, len, IPLen)).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = strIP;
                            len = len + IPLen;
                            var PortLen = buffer[len++];
                            if (!HasBytes(buffer, len, PortLen))
                            {
                                ShowReplyError();
                                break;
                            }
                            var strPort = (Encoding.ASCII.GetString(_rpack.Bytes, len, PortLen)).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = strPort;
                            // Success is shown only after every field has been stored; an earlier
                            // length failure breaks out with fields before it already written.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            // A first byte of 0 shows the unsupported flag for two seconds; any
                            // other flag value shows the error flag.
                            if (buffer.Length > 0 && buffer[0] == 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                                break;
                            }
                            else
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                // Server address reply laid out as [flag][length][ASCII address], with the same
                // counter reset, num check and flag handling as 0x64.
                case 0x66:    // 读取服务器地址
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        var buffer = _rpack.Bytes;
                        var len = 0;
                        if (buffer.Length > len && buffer[len++] == 1)
                        {
                            // The length byte must exist before it is read, and the address bytes
                            // it announces must fit after it.
                            if (!HasBytes(buffer, len, 1))
                            {
                                ShowReplyError();
                                break;
                            }
                            var AddrLen = buffer[len++];
                            if (!HasBytes(buffer, len, AddrLen))
                            {
                                ShowReplyError();
                                break;
                            }
                            // NULs and spaces are removed from the address, so spaces inside it
                            // are dropped as well.
                            var strUploadAddr = (Encoding.ASCII.GetString(_rpack.Bytes, len, AddrLen)).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = strUploadAddr;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            if (buffer.Length > 0 && buffer[0] == 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                                break;
                            }
                            else
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                // Setting result reply. Byte 5 is a status: 0 takes the success path, 1 shows the
                // unsupported flag, anything else the error flag. Bytes 3 and 4 form a big-endian
                // operation id.
                case 0x67:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        var buffer = _rpack.Bytes;
                        var st = buffer[5];
                        if (st == 0)
                        {
                            // Bytes 0F 04 at offsets 3 and 4 give the id 0x0F04. 0x0F03 only shows
                            // success; 0x0F04 and 0x0F05 also read byte 8, and any other id shows
                            // the error flag.
                            var operationId = (buffer[3] << 8) + buffer[4];
                            switch (operationId)
                            {
                                case 0x0F03:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                case 0x0F04:
                                    // A positive byte 8 is shown as a number with a " dbm*(-1)"
                                    // suffix, so 65 becomes "65 dbm*(-1)"; 0 stores the Bluetooth
                                    // name error text and shows the error flag.
                                    if (buffer[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = buffer[8] + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                case 0x0F05:
                                    // Same handling as 0x0F04, for SystemCfgs[11] with the SSID
                                    // error text.
                                    if (buffer[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = buffer[8] + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                default:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                            }
                        }
                        else if (st == 1)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            });
                            break;
                        }
                        else
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                // MCU diagnostics: a clock source byte (0 external, other internal), a status byte
                // (0 normal, other abnormal), then an unsigned 16-bit value shown as
                // InternalMCUOperatingTime; bytes 01 2C give "300".
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        var buffer = _rpack.Bytes;
                        var len = 0;

                        // Both single-byte fields treat any nonzero value the same way, so only 0
                        // selects the first text.
                        BmsInstance.MCUFreqClockType = buffer[len++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = buffer[len++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        var lastReset = (ushort)((buffer[len++] << 8) + buffer[len++]);
                        BmsInstance.InternalMCUOperatingTime = lastReset.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                // Accepted only with num 0, more than 25 bytes and a first byte of 0xE5.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var buffer = _rpack.Bytes;
                            if (buffer.Length > 25 && buffer[0] == 0xE5)
                            {
                                byte[] primaryBytes = 
                                {
                                    0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8,
                                    0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A}; // 的值是:
                                // The first 25 bytes are compared with the fixed table: a match
                                // shows success and a mismatch the error flag. Replies that fail
                                // the length or first-byte test, or have a nonzero num, show no
                                // indicator.
                                if (buffer.Take(25).SequenceEqual(primaryBytes))
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }
                    }
                    break;
                // Any other command with a payload is treated as a plain acknowledgement: a
                // nonzero num shows the error flag, zero the success flag, and the status is
                // restored in both cases. A null payload does nothing.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        GlobalMaster.RestoreStatus();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Bounds test for the length-prefixed parsers: true when offset lies within
        /// 0..buffer.Length and at least count bytes remain from it. With a 10-byte buffer, offset
        /// 8 and count 2 pass, count 3 fails, and offset 10 with count 0 passes; a negative offset
        /// or count fails.
        /// </summary>
        private static bool HasBytes(byte[] buffer, int offset, int count)
        {
            // The subtraction is done only after offset <= buffer.Length is checked, so the
            // remaining-byte count cannot be negative.
            return offset >= 0 && count >= 0 && offset <= buffer.Length && buffer.Length - offset >= count;
        }

        /// <summary>
        /// Used by the length-checked parsers: raises ShowErr on a pool thread for two seconds
        /// without waiting, so the caller can break out at once.
        /// </summary>
        private void ShowReplyError()
        {
            Task.Factory.StartNew(() =>
            {
                BmsInstance.ShowErr = true;
                Thread.Sleep(2000);
                BmsInstance.ShowErr = false;
            });
        }
    }
}
