/*
 * Builds request frames for the charge and discharge over-current settings and decodes every reply
 * frame of this protocol variant into the shared BMS model that the monitoring views read. The
 * four Set/Read methods only pack payload bytes and pass them, with address and command code, to
 * the inherited GenCommand. AnalyseData switches on the reply's command byte and writes into
 * BmsInstance: per-pack entries at SelectPack - 1, FormCfg1/FormCfg2, the BmsCfgs/SystemCfgs slots
 * named by the two enums, and status flags. Parameter replies set ReadStatu to a step out of 15
 * until 0xE6 or 0xE7 clears it, and most branches call GlobalMaster.RestoreStatus. Bound
 * collections are rebuilt through DispatcherHelper on the UI thread, and reply 0x44 applies
 * per-cell and per-sensor alarms only to lists that reply 0x42 has already built.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._232Protocol
{
    ///<summary>
    /// BS_PACE_232_BP_V16通讯协议的实现
    ///</summary>
    public class BS_PACE_232_BP_V16 : BS_PACE_232_BP_V15
    {
        /// <summary>
        /// Positions in BmsCfgs/SystemCfgs that the frames below read and write, as BS_PACE_232_BP_V15 fills them
        /// with the same replies.
        /// </summary>
        public enum ConfigEnum
        {
            /// <summary>
            /// Index of the pack that SetChargeOverCurrentParameters reads from BmsCfgs; replies
            /// 0xD9 and 0xE3 write back into the same pack.
            /// </summary>
            过流告警参数 = 0,
            /// <summary>
            /// BmsCfgs index filled only by reply 0xAF, which sets its 值, 延时 and 恢复 slots.
            /// </summary>
            单体欠压告警参数 = 1,
            /// <summary>
            /// Index of the pack that SetDisChargeOverCurrent1Parameters reads; replies 0xDB, 0xE3
            /// and 0xE5 fill it.
            /// </summary>
            放电过流1告警参数 = 2,
            /// <summary>
            /// BmsCfgs index filled by reply 0xB6 (值, 延时) and reply 0xA0 (恢复, 电流).
            /// </summary>
            单体过压告警参数 = 3,
            /// <summary>
            /// Has the same number as 单体过压告警参数. In this file it only indexes SystemCfgs (reply
            /// 0xED), while 单体过压告警参数 only indexes BmsCfgs, so the shared value addresses different
            /// lists.
            /// </summary>
            电流采样Value = 3,
            /// <summary>
            /// SystemCfgs index whose first three items reply 0xA6 fills through 冷, 热 and 限热.
            /// </summary>
            温度拆分设置Value = 5,
        }

        /// <summary>
        /// Positions of the items inside those packs, as BS_PACE_232_BP_V15 fills them.
        /// </summary>
        public enum CfgkeyEnum
        {
            /// <summary>
            /// First item of a BmsCfgs pack. The set frames send it as a raw 16-bit value, and
            /// replies store it unscaled, except 0xB6 and 0xAF, which divide by 1000.
            /// </summary>
            值 = 0,
            /// <summary>
            /// Second item. Every frame in this file sends or reads it as a raw 16-bit value, with
            /// no scaling.
            /// </summary>
            延时 = 1,
            /// <summary>
            /// Third item. The set frames divide it by 100 before sending, and replies 0xD9/0xDB
            /// multiply by 100, so "150" is sent as 1 and read back as 100. Reply 0xA0 divides it
            /// by 1000 instead, and 0xAF stores a single raw byte.
            /// </summary>
            恢复 = 2,
            /// <summary>
            /// Written by 0xE3 with the absolute value of a signed current, and by 0xA0 with a raw
            /// unsigned 16-bit value.
            /// </summary>
            电流 = 3,
            /// <summary>
            /// Written by 0xE3 with its delay byte multiplied by 25.
            /// </summary>
            电流延时 = 4,
            /// <summary>
            /// Written by 0xE5 with its single byte multiplied by 25.
            /// </summary>
            输出控制 = 5,
            /// <summary>
            /// 冷, 热 and 限热 reuse 0..2 because they index items of the SystemCfgs temperature pack,
            /// not of a BmsCfgs alarm pack.
            /// </summary>
            冷 = 0,
            热 = 1,
            限热 = 2,
            /// <summary>
            /// Reuses 0 for the only item read from the SystemCfgs pack at 电流采样Value, written raw
            /// by reply 0xED.
            /// </summary>
            电流参数 = 0,
        }

        /// <summary>
        /// Sets the identifying numbers this variant carries and registers the instance in the
        /// BMS's protocol list.
        /// </summary>
        public BS_PACE_232_BP_V16(BMS bms) : base(bms)
        {
            // Assigned after the BS_PACE_232_BP_V15 constructor has run, so these values, not any
            // that the base sets, are what this instance carries.
            ProtocolSerial = 14;
            ProtocolVersion = 22;
            CustomSerial = 0;
            // Adds the instance only when Contains reports it absent, so this constructor never
            // inserts it twice.
            if (!BmsInstance.Protocols.Contains(this))
            {
                BmsInstance.Protocols.Add(this);
            }
        }

        /// <summary>
        /// Builds the 0xD8 write frame from the editable values of the charge over-current pack.
        /// The payload is seven bytes: one enable byte, then 值, 延时 and 恢复/100, each as a big-endian
        /// 16-bit pair. Example: 值 "1500" becomes 0x05 0xDC, 延时 "10" becomes 0x00 0x0A, and 恢复
        /// "12000" becomes 120, sent as 0x00 0x78. Every NewValue must parse as a number or
        /// double.Parse throws, and the int cast drops any fraction.
        /// </summary>
        public override SendPack SetChargeOverCurrentParameters(BMS Instance)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xD8;
            // Each value is parsed, cut to int, and split by >> 8 and a plain byte cast. In the
            // default unchecked context, a value above 65535 loses its upper bits and a negative
            // value wraps, so only 0..65535 arrives intact.
            var bs = new byte[]
            {
                (byte) (Instance.BmsCfgs[(int) ConfigEnum.过流告警参数].IsEnable ? 1:0),
                (byte) ((int)double.Parse(Instance.BmsCfgs[(int) ConfigEnum.过流告警参数].Configs[(int) CfgkeyEnum.值].NewValue) >> 8),
                (byte) (int)double.Parse(Instance.BmsCfgs[(int) ConfigEnum.过流告警参数].Configs[(int) CfgkeyEnum.值].NewValue),
                (byte) ((int)double.Parse(Instance.BmsCfgs[(int) ConfigEnum.过流告警参数].Configs[(int) CfgkeyEnum.延时].NewValue) >> 8),
                (byte) (int)double.Parse(Instance.BmsCfgs[(int) ConfigEnum.过流告警参数].Configs[(int) CfgkeyEnum.延时].NewValue),
                (byte) ((int)(double.Parse(Instance.BmsCfgs[(int) ConfigEnum.过流告警参数].Configs[(int) CfgkeyEnum.恢复].NewValue) / 100) >> 8),
                (byte) (int)(double.Parse(Instance.BmsCfgs[(int) ConfigEnum.过流告警参数].Configs[(int) CfgkeyEnum.恢复].NewValue) / 100),
            };
            // pack.Cmd keeps 0xD8 next to the finished frame; AnalyseData handles the device's
            // answer under case 0xD8, which reports write step 5 of 15.
            var command = GenCommand(bs, Instance.Adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Builds the 0xD9 read request. Case 0xD9 decodes the reply and writes enable, 值, 延时 and
        /// 恢复 back into the same BmsCfgs pack that SetChargeOverCurrentParameters reads.
        /// </summary>
        public override SendPack ReadChargeOverCurrentParameters(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xD9;
            // No payload bytes; GenCommand gets only the address and command code.
            var bs = new byte[] { };
            var command = GenCommand(bs, adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Same seven-byte layout as the 0xD8 frame, but under command 0xDA and taken from the
        /// 放电过流1告警参数 pack. Values go out as entered. Reply 0xDB reads 值 and 延时 back as signed
        /// shorts and stores their absolute value, so a negative value from the device still shows
        /// as positive.
        /// </summary>
        public override SendPack SetDisChargeOverCurrent1Parameters(BMS Instance)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xDA;
            var bs = new byte[]
            {
                (byte) (Instance.BmsCfgs[(int) ConfigEnum.放电过流1告警参数].IsEnable ? 1:0),
                (byte) ((int)double.Parse(Instance.BmsCfgs[(int) ConfigEnum.放电过流1告警参数].Configs[(int) CfgkeyEnum.值].NewValue) >> 8),
                (byte) (int)double.Parse(Instance.BmsCfgs[(int) ConfigEnum.放电过流1告警参数].Configs[(int) CfgkeyEnum.值].NewValue),
                (byte) ((int)double.Parse(Instance.BmsCfgs[(int) ConfigEnum.放电过流1告警参数].Configs[(int) CfgkeyEnum.延时].NewValue) >> 8),
                (byte) (int)double.Parse(Instance.BmsCfgs[(int) ConfigEnum.放电过流1告警参数].Configs[(int) CfgkeyEnum.延时].NewValue),
                (byte) ((int)(double.Parse(Instance.BmsCfgs[(int) ConfigEnum.放电过流1告警参数].Configs[(int) CfgkeyEnum.恢复].NewValue) / 100) >> 8),
                (byte) (int)(double.Parse(Instance.BmsCfgs[(int) ConfigEnum.放电过流1告警参数].Configs[(int) CfgkeyEnum.恢复].NewValue) / 100),
            };
            // Answered under case 0xDA, which only reports success or failure and sets the write
            // progress to step 6 of 15.
            var command = GenCommand(bs, Instance.Adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Read request 0xDB with an empty payload; case 0xDB decodes the answer into 放电过流1告警参数.
        /// </summary>
        public override SendPack ReadDisChargeOverCurrent1Parameters(byte adr)
        {
            SendPack pack = new SendPack();
            byte cmd = 0xDB;
            var bs = new byte[] { };
            var command = GenCommand(bs, adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// Dispatches one decoded reply on its command byte and copies the parsed values into
        /// BmsInstance or into fields of this object. Every branch ignores a reply whose Bytes is
        /// null. Per-pack data goes to index SelectPack - 1, so SelectPack is 1-based. Only the
        /// 0x44 and 0xA1 branches catch exceptions; elsewhere, a payload shorter than the branch
        /// reads throws IndexOutOfRangeException out of this method. A nonzero _rpack.num is
        /// treated as failure and flashes ShowErr.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            #region AnalyseData

            // Any command byte without its own case falls to default, which parses nothing and
            // only shows success or error based on _rpack.num.
            byte command = _rpack.cmd;
            switch (command)
            {
                // Protocol version text, accepted only when at least 20 bytes arrived. The whole
                // payload is read as ASCII, and NUL and space characters are removed before it
                // reaches OldProtocol.
                case 0: //协议版本信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.Bytes.Length >= 20)
                            {
                                // RestoreStatus runs only for payloads that pass the length check;
                                // shorter ones change nothing.
                                GlobalMaster.RestoreStatus();
                                BmsInstance.OldProtocol =
                                    Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "")
                                        .Replace(" ", "");
                            }
                        }

                        break;
                    }
                // Pack count reply. The first payload byte sizes the per-pack collections through
                // InitPACKS; then the selected pack's communication and timeout counters in
                // TaskManager are zeroed and Analysed is set. An empty but non-null payload throws
                // on Bytes[0].
                case 0x90: //PACK数量信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // These counters are indexed by SerialConnectViewModel.SelectPack, not
                            // by BmsInstance.SelectPack as the other branches use.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper
                                .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper
                                .Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }

                        break;
                    }
                // Real-time analog data. PACKAnalog splits the payload into packs; its second
                // argument is true when the first PACKCOMMAND byte is 0xFF. Only pack 0 is used,
                // and its values go to the MonitoringData entry of the selected pack.
                case 0x42: //实时数据信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            var infos = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr,
                                _rpack.InfoLen);
                            if (infos != null)
                            {
                                // Only the first parsed pack is shown. A missing, empty or null
                                // first pack goes to the else branch, which logs and counts an
                                // error.
                                var packindex = 0;
                                if (infos.packs != null && infos.packs.Length > packindex &&
                                    infos.packs[packindex] != null)
                                {
                                    // CurrentAdr changes before the voltage check, so it is
                                    // updated even when the frame is then discarded.
                                    BmsInstance.CurrentAdr = _rpack.adr;
                                    // Sum of the cell voltages, in the raw units of
                                    // PackAllVoltage, so the frame can be checked against itself.
                                    var temv = 0.0;
                                    foreach (var v in infos.packs[packindex].SingleBatteryVoltages)
                                    {
                                        temv += v;
                                    }

                                    // The cell sum must lie within 80%..120% of the reported pack
                                    // voltage. Example: a pack value of 52000 allows sums from
                                    // 41600 to 62400, so cells adding to 51800 pass and 30000 is
                                    // rejected. A rejected frame increments errIndex and returns
                                    // before any MonitoringData field changes and before
                                    // RestoreStatus.
                                    if (temv < infos.packs[packindex].PackAllVoltage * 0.8 ||
                                        temv > infos.packs[packindex].PackAllVoltage * 1.2)
                                    {
                                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                        {
                                            LogHelper.WriteLog(@"解析42命令失败，总电压有误,丢弃");
                                        }

                                        // errIndex is incremented whether or not logging is on;
                                        // return leaves AnalyseData entirely, not just the switch.
                                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                        return;
                                    }


                                    // Raw fields are scaled here: voltages by 1/1000 and currents
                                    // by 1/100, so 52000 becomes 52.0 and 1250 becomes 12.5. SOH,
                                    // SOC, cycles and capacities are copied unscaled.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage =
                                        infos.packs[packindex].PackAllVoltage / 1000.0;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent =
                                        infos.packs[packindex].PackCurrent / 100.0;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH =
                                        infos.packs[packindex].SOH;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC =
                                        infos.packs[packindex].SOC;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles =
                                        infos.packs[packindex].Cycles;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity =
                                        infos.packs[packindex].PackRemainingCapacity;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity =
                                        infos.packs[packindex].PackFullyCapacity;
                                    // The independent voltage and current use the same 1/1000 and
                                    // 1/100 scaling as the pack values.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage =
                                        infos.packs[packindex].IndependentVoltage / 1000.0;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent =
                                        infos.packs[packindex].IndependentCurrent / 100.0;

                                    // The cell list, extremes and difference change only when the
                                    // reply carries cells; a frame without cells leaves the
                                    // previous values in place.
                                    if (infos.packs[packindex].BatteryNum > 0)
                                    {


                                        //电压
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            // Runs later on the UI thread and reads the infos
                                            // captured from this call. When the list already has
                                            // entries, their alarm and balance flags are saved
                                            // first, so the rebuild keeps what reply 0x44 set.
                                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                                .Count > 0)
                                            {
                                                // Flags are saved by position only. They are reused
                                                // when the new cell count does not exceed the saved
                                                // count; otherwise every new cell starts with alarm
                                                // 0 and no balance.
                                                var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                                var balances = new ObservableCollection<bool>();
                                                foreach (var singleBattery in BmsInstance.MonitoringData[
                                                    BmsInstance.SelectPack - 1].SingleBatteries)
                                                {
                                                    alarms.Add(singleBattery.Alarm);
                                                    balances.Add(singleBattery.IsBalanced);
                                                }

                                                // Each cell is re-created with its 1-based number j
                                                // + 1 and the new voltage; infos.packs[0] is the
                                                // same pack as packindex.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                                    .Clear();
                                                for (var j = 0; j < infos.packs[packindex].BatteryNum; j++)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                        .SingleBatteries.Add(new SingleBatteryVoltage(j + 1,
                                                            infos.packs[0].SingleBatteryVoltages[j],
                                                            infos.packs[0].BatteryNum <= alarms.Count ? alarms[j] : 0,
                                                            infos.packs[0].BatteryNum <= balances.Count
                                                                ? balances[j]
                                                                : false));
                                                }
                                            }
                                            else
                                            {
                                                // First fill: cells get only a number and voltage,
                                                // so alarm and balance keep SingleBatteryVoltage's
                                                // defaults until a 0x44 reply sets them.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                                    .Clear();
                                                for (var j = 0; j < infos.packs[packindex].BatteryNum; j++)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                        .SingleBatteries.Add(new SingleBatteryVoltage(j + 1,
                                                            infos.packs[packindex].SingleBatteryVoltages[j]));
                                                }
                                            }
                                        });

                                        // These run at once on the calling thread, from the reply
                                        // array rather than from the list the UI callback rebuilds
                                        // later. Example: voltages 3300, 3310 and 3290 give a
                                        // maximum of 3310, a minimum of 3290 and a difference of
                                        // 20.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .MaxSingleBatteryVoltage =
                                            infos.packs[packindex].SingleBatteryVoltages.Max();
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .MinSingleBatteryVoltage =
                                            infos.packs[packindex].SingleBatteryVoltages.Min();
                                        // Array.IndexOf returns the first match, so among equal
                                        // voltages the lowest cell number wins, and + 1 makes the
                                        // index 1-based. In the example above, MaxSingleIndex is 2
                                        // and MinSingleIndex is 3.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex =
                                            Array.IndexOf(infos.packs[packindex].SingleBatteryVoltages,
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                    .MaxSingleBatteryVoltage) + 1;
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex =
                                            Array.IndexOf(infos.packs[packindex].SingleBatteryVoltages,
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                    .MinSingleBatteryVoltage) + 1;
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                .MaxSingleBatteryVoltage -
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                .MinSingleBatteryVoltage;
                                    }

                                    // The temperature list follows the same save-and-rebuild
                                    // pattern as the cells, also on the UI thread.
                                    if (infos.packs[packindex].TemperatureNum > 0)
                                    {
                                        //温度
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            // Saved alarm flags are reapplied by position, only to
                                            // positions that existed before (j < alarms.Count);
                                            // new positions get alarm 0.
                                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                .Count > 0)
                                            {
                                                var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                                foreach (var temperature in BmsInstance.MonitoringData[
                                                    BmsInstance.SelectPack - 1].Temperatures)
                                                {
                                                    alarms.Add(temperature.Alarm);
                                                }

                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Clear();

                                                // All sensors except the last two are named
                                                // TemperatureHeader plus a number from 1. The
                                                // second-to-last is named with MOSTemperatureHeader
                                                // and the last with ENVTemperatureHeader. Values use
                                                // offset 2730 and factor 0.1, rounded to one
                                                // decimal, so 2980 gives 25.0. With TemperatureNum 1
                                                // only the ENV entry is made; with 2, MOS then ENV.
                                                for (var j = 0; j < infos.packs[packindex].TemperatureNum; j++)
                                                {
                                                    if (j < infos.packs[packindex].TemperatureNum - 2)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                            .Temperatures.Add(new TemperatureInfo(
                                                                ResourceManager.Current.GetStringResourceByKey(
                                                                    "TemperatureHeader") + (j + 1),
                                                                Math.Round(
                                                                    (infos.packs[packindex].Temperatures[j] - 2730) *
                                                                    0.1, 1),
                                                                j < alarms.Count() ? alarms[j] : 0));
                                                    }
                                                    else if (j == infos.packs[packindex].TemperatureNum - 2)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                            .Temperatures.Add(new TemperatureInfo(
                                                                ResourceManager.Current.GetStringResourceByKey(
                                                                    "MOSTemperatureHeader"),
                                                                Math.Round(
                                                                    (infos.packs[packindex].Temperatures[j] - 2730) *
                                                                    0.1, 1),
                                                                j < alarms.Count() ? alarms[j] : 0));
                                                    }
                                                    else if (j == infos.packs[packindex].TemperatureNum - 1)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                            .Temperatures.Add(new TemperatureInfo(
                                                                ResourceManager.Current.GetStringResourceByKey(
                                                                    "ENVTemperatureHeader"),
                                                                Math.Round(
                                                                    (infos.packs[packindex].Temperatures[j] - 2730) *
                                                                    0.1, 1),
                                                                j < alarms.Count() ? alarms[j] : 0));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // First fill with no saved alarms: same naming and
                                                // conversion, but TemperatureInfo is built without
                                                // an alarm argument.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Clear();
                                                for (var j = 0; j < infos.packs[packindex].TemperatureNum; j++)
                                                {
                                                    if (j < infos.packs[packindex].TemperatureNum - 2)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                            .Temperatures.Add(new TemperatureInfo(
                                                                ResourceManager.Current.GetStringResourceByKey(
                                                                    "TemperatureHeader") + (j + 1),
                                                                Math.Round(
                                                                    (infos.packs[packindex].Temperatures[j] - 2730) *
                                                                    0.1, 1)));
                                                    }
                                                    else if (j == infos.packs[packindex].TemperatureNum - 2)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                            .Temperatures.Add(new TemperatureInfo(
                                                                ResourceManager.Current.GetStringResourceByKey(
                                                                    "MOSTemperatureHeader"),
                                                                Math.Round(
                                                                    (infos.packs[packindex].Temperatures[j] - 2730) *
                                                                    0.1, 1)));
                                                    }
                                                    else if (j == infos.packs[packindex].TemperatureNum - 1)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                            .Temperatures.Add(new TemperatureInfo(
                                                                ResourceManager.Current.GetStringResourceByKey(
                                                                    "ENVTemperatureHeader"),
                                                                Math.Round(
                                                                    (infos.packs[packindex].Temperatures[j] - 2730) *
                                                                    0.1, 1)));
                                                    }
                                                }
                                            }
                                        });
                                    }

                                    // Points CurrentMonitoringData at the selected-pack entry just
                                    // updated. This line is reached only by a frame that passed
                                    // the voltage check.
                                    BmsInstance.CurrentMonitoringData =
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    // Reached when PACKAnalog produced no usable first pack.
                                    // Logging depends on SysConfig.Log, but errIndex is
                                    // incremented either way.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog(@"解析42命令失败，数据长度有误,丢弃");
                                    }

                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                }
                            }
                        }

                        break;
                    }
                // Alarm and status reply. PACKAlarms parses the payload, and pack 0's fields
                // become per-cell and per-sensor alarms, PackStates booleans, and the fault,
                // protection and warning strings of the selected pack. The whole branch sits
                // inside try, so any parse or index failure is logged and counted in errIndex
                // instead of escaping.
                case 0x44: //告警信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                var infos = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                var packindex = 0;
                                // infos.packs[0] is read without a length check; an empty packs
                                // array throws and is handled by the catch below.
                                if (infos != null && infos.packs[packindex] != null)
                                {
                                    BmsInstance.CurrentAdr = _rpack.adr;
                                    // Later in this branch, PackStates takes single bits:
                                    // InstructionsStates 0x02 and 0x04 drive UpdateChargeMOSState
                                    // and UpdateDisChargeMOSState, 0x80 Heater, 0x20 ACin, 0x01
                                    // Limit; ProtectStates2 0x80 FullyCharge; AlarmStates[10] 0x80
                                    // GyroscopeLock. ControlStates 0x40 and 0x01 are passed as
                                    // set, 0x20 and 0x10 inverted. The charge and discharge
                                    // current flags come from the sign of the SelectCurrent stored
                                    // by the last 0x42 reply, not from this frame.
                                    BmsInstance.VAlarm = infos.packs[packindex].PACKAllVoltage;
                                    // The inherited BalancedStatus2Array combines the two
                                    // equalisation values into one flag array, read with the same
                                    // j as the cell alarms. If it is shorter than the alarm array,
                                    // the loop throws and the catch handles it.
                                    var balances = BalancedStatus2Array(new[]
                                    {
                                        infos.packs[packindex].EqualisationStates1,
                                        infos.packs[packindex].EqualisationStates2
                                    });
                                    if (infos.packs[packindex].SingleBatteryAlarms != null)
                                    {
                                        // Alarms apply only when the cell list built by reply 0x42
                                        // has exactly as many entries as the alarm array. On a
                                        // mismatch, for example while that list is still empty,
                                        // per-cell alarms and balance flags are skipped for this
                                        // frame. The updates here run on the calling thread, not
                                        // through the dispatcher.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                                .Count ==
                                            infos.packs[packindex].SingleBatteryAlarms.Length)
                                        {
                                            for (var j = 0;
                                                j < infos.packs[packindex].SingleBatteryAlarms.Length;
                                                j++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                        .SingleBatteries[j].Alarm =
                                                    infos.packs[packindex].SingleBatteryAlarms[j];
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                        .SingleBatteries[j].IsBalanced =
                                                    balances[j];
                                            }
                                        }
                                    }

                                    //BMS温度保护标志
                                    if (infos.packs[packindex].TemperatureAlarms != null)
                                    {
                                        // Same count-match rule for the temperature sensors, which
                                        // include the MOS and ENV entries that 0x42 appends last.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                .Count ==
                                            infos.packs[packindex].TemperatureAlarms.Length)
                                        {
                                            for (var j = 0;
                                                j < infos.packs[packindex].TemperatureAlarms.Length;
                                                j++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                    .Temperatures[j].Alarm =
                                                    infos.packs[packindex].TemperatureAlarms[j];
                                            }
                                        }
                                    }

                                    //充电禁止
                                    BmsInstance.PackStates.FullyCharge =
                                        (infos.packs[packindex].ProtectStates2 & 0x80) == 0x80;
                                    //充电MOS开启状态
                                    BmsInstance.PackStates.UpdateChargeMOSState(
                                        (infos.packs[packindex].InstructionsStates & 0x02) == 0x02);
                                    //放电MOS开启状态
                                    BmsInstance.PackStates.UpdateDisChargeMOSState(
                                        (infos.packs[packindex].InstructionsStates & 0x04) == 0x04);
                                    //加热状态
                                    BmsInstance.PackStates.Heater =
                                        (infos.packs[packindex].InstructionsStates & 0x80) == 0x80;
                                    //陀螺锁定
                                    BmsInstance.PackStates.GyroscopeLock =
                                        (infos.packs[0].AlarmStates[10] & 0x80) == 0x80;
                                    //交流充电状态
                                    BmsInstance.PackStates.ACin =
                                        (infos.packs[packindex].InstructionsStates & 0x20) == 0x20;
                                    //均衡状态
                                    BmsInstance.PackStates.Limit =
                                        (infos.packs[packindex].InstructionsStates & 0x01) == 0x01;

                                    //充电电流
                                    BmsInstance.PackStates.NomalChargeCurrent =
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0
                                            ? true
                                            : false;
                                    //放电电流
                                    BmsInstance.PackStates.NomalDisChargeCurrent =
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0
                                            ? true
                                            : false;
                                    //通讯被动均衡状态
                                    BmsInstance.PackStates.UpdateCommPassiveEnableLimitCurrent1(
                                        (infos.packs[packindex].ControlStates & 0x40) == 0x40);
                                    //报警LED状态
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(
                                        !((infos.packs[packindex].ControlStates & 0x20) == 0x20));
                                    //均衡状态
                                    BmsInstance.PackStates.UpdateLimitEnable(
                                        !((infos.packs[packindex].ControlStates & 0x10) == 0x10));
                                    //蜂鸣器报警
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable(
                                        (infos.packs[packindex].ControlStates & 0x01) == 0x01);

                                    //故障状态
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] =
                                        GetFaultStr(infos.packs[packindex].ErrStates,
                                            infos.packs[packindex].ErrStates2);
                                    //保护状态
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] =
                                        GetProtectStr(infos.packs[packindex].ProtectStates1,
                                            infos.packs[packindex].ProtectStates2,
                                            infos.packs[packindex].InstructionsStates, infos.packs[0].AlarmStates[10]);
                                    //告警状态
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] =
                                        GetAlarmStr(infos.packs[packindex].AlarmStates1,
                                            infos.packs[packindex].AlarmStates2);

                                    // The three strings were just stored at SelectPack - 1; the
                                    // Current properties are pointed at them so they reflect the
                                    // selected pack.
                                    BmsInstance.CurrentMalfunctionState =
                                        BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState =
                                        BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState =
                                        BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                    // One-shot setting: while DefaultStatus is true, system config
                                    // "0x99_0809" takes the inverse of ControlStates bit 0x08.
                                    // DefaultStatus is then cleared, so only the first successful
                                    // 0x44 reply after it becomes true sets that value.
                                    if (DefaultStatus == true)
                                    {
                                        //初始状态
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue =
                                            !((infos.packs[0].ControlStates & 0x08) == 0x08);
                                        DefaultStatus = false;
                                    }

                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog(@"解析44命令失败,丢弃");
                                    }

                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                }
                            }
                            catch (Exception e)
                            {
                                // The exception text is appended to the log line; errIndex is
                                // incremented whether or not logging is on.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog(@"解析44命令失败,丢弃，" + e);
                                }

                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                        }

                        break;
                    }
                // Software version, accepted only at exactly 20 bytes, read as ASCII with NUL and
                // space removed. Any other length leaves SoftWareVersion unchanged and skips
                // RestoreStatus.
                case 0xC1: //BMS软件版本信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.Bytes.Length == 20)
                            {
                                GlobalMaster.RestoreStatus();
                                var bmssoftware = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "")
                                    .Replace(" ", "");

                                BmsInstance.SoftWareVersion = bmssoftware;
                                BmsInstance.CurrentAdr = _rpack.adr;
                            }
                        }

                        break;
                    }
                // Hardware info. packNum is half of InfoLen; the first 20 characters of the ASCII
                // payload form BMSInfo and any after that form PACKInfo. Example: InfoLen 60 gives
                // packNum 30, so characters 0..19 go to BMSInfo and 20..29 to PACKInfo. The
                // payload must decode to at least packNum characters, or Substring throws, which
                // this branch does not catch.
                case 0xC2: //PACK硬件信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.CurrentAdr = _rpack.adr;
                            GlobalMaster.RestoreStatus();
                            var packNum = _rpack.InfoLen / 2;
                            var PackMoudleExit = false;
                            var PackMoudleByteNum = packNum - 20;
                            var BMSInfo = string.Empty;
                            var PACKInfo = string.Empty;
                            for (var i = 0; i < packNum; i++)
                            {
                                if (i <= 19)
                                {
                                    var m = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    BMSInfo = BMSInfo + m;
                                }
                                else
                                {
                                    PackMoudleExit = true;
                                    if (i - 20 < PackMoudleByteNum)
                                    {
                                        var m = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        PACKInfo = PACKInfo + m;
                                    }
                                }
                            }

                            BMSInfo = BMSInfo.Replace("\0", "").Replace(" ", "");
                            // PACKInfo is replaced only when more than 20 characters were taken;
                            // otherwise the previous PACKInfo stays, while BMSInfo is always
                            // replaced.
                            if (PackMoudleExit)
                            {
                                PACKInfo = PACKInfo.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = PACKInfo;
                            }

                            BmsInstance.BMSInfo = BMSInfo;
                        }

                        break;
                    }
                // History record reply: each frame carries one stored record, which is appended to
                // BoardData. An empty payload, a null payload or any parse exception clears
                // IsReadBoardRecords.
                case 0xA1: //读取历史记录
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload clears IsReadBoardRecords and appends nothing; break
                        // leaves the switch at once.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }

                        try
                        {
                            // Record layout, read with a running offset: 6 bytes of date and time,
                            // a cell count and that many big-endian 16-bit voltages, a sensor
                            // count and that many 16-bit temperatures, then current, total
                            // voltage, remaining and full capacity as 16-bit pairs, then five flag
                            // bytes and an optional sixth. A shorter payload throws, and the catch
                            // below handles it.
                            var result = _rpack.Bytes;
                            var single = new SinglePackData();
                            // Records always go to pack 1. Index is BoardData's count at parse
                            // time plus 1, so the first record gets 1.
                            single.PackNo = 1;
                            var length = 0;
                            var temptime = string.Empty;
                            // The year byte is an offset from 2000. Month, day and time fields are
                            // written without zero padding, unlike the 0xB1 branch, so a month
                            // byte of 3 shows as 3, not 03.
                            temptime = temptime + (result[length++] + 2000);
                            temptime += "-";
                            temptime += result[length++];
                            temptime += "-";
                            temptime += result[length++];
                            temptime += " ";
                            temptime += result[length++];
                            temptime += ":";
                            temptime += result[length++];
                            temptime += ":";
                            temptime += result[length++];
                            single.DataTime = temptime;
                            single.Index = BmsInstance.BoardData.Count() + 1;
                            var totalCells = result[length++];
                            for (var i_1 = 0; i_1 < totalCells; i_1++)
                            {
                                // C# evaluates operands left to right, so the first length++ reads
                                // the high byte: 0x0C 0xE4 gives 3300, stored raw.
                                single.SingleBMSVoltages.Add(((ushort) ((result[length++] << 8) |
                                                                        result[length++])));
                            }

                            var temNum = result[length++];
                            for (var j = 0; j < temNum; j++)
                            {
                                // Temperatures use offset 2730 and tenths: 2980 gives (2980 -
                                // 2730) / 10.0 = 25.0. The subtraction is done in int after the
                                // ushort cast, so raw values below 2730 give negative results.
                                var tep = (((ushort) ((result[length++] << 8) |
                                                      result[length++]) - 2730) / 10.0);
                                single.Temperatures.Add(tep);
                            }


                            // Current is a signed 16-bit value in hundredths: 0xFB 0x1E is -1250,
                            // shown as -12.5. Total voltage is in thousandths, and both capacities
                            // are multiplied by 10.
                            single.Current = ((short) ((result[length++] << 8) |
                                                       result[length++])) / 100.0;
                            single.TotalVoltage = ((ushort) ((result[length++] << 8) |
                                                             result[length++])) / 1000.0;
                            single.RemainingCapacity = ((ushort) ((result[length++] << 8) |
                                                                  result[length++])) * 10.0;
                            single.FullCapacity = ((ushort) ((result[length++] << 8) |
                                                             result[length++])) * 10.0;
                            // SOC is remaining over full capacity as a rounded percentage, clamped
                            // to 0..100. Example: remaining 0x0064 (1000 after the *10) and full
                            // 0x00C8 (2000) give 50. A full capacity of 0 gives Infinity, clamped
                            // to 100, or NaN when remaining is also 0, which neither clamp
                            // changes.
                            var z = single.SOC =
                                Math.Round(single.RemainingCapacity / single.FullCapacity * 100.0, 0);
                            if (z > 100)
                            {
                                z = 100;
                            }

                            if (z < 0)
                            {
                                z = 0;
                            }

                            // Writes the clamped value over the unclamped one assigned above.
                            single.SOC = z;
                            // Flag bytes in wire order. The byte named adr goes to GetFaultStr;
                            // disadd, chargeadd and pFlag go to GetProtectStr; warFlag and bmsFlag
                            // go to GetAlarmStr.
                            var disadd = result[length++];
                            var chargeadd = result[length++];
                            var adr = result[length++];
                            var warFlag = result[length++];
                            var bmsFlag = result[length++];
                            byte pFlag = 0;
                            // pFlag is read only when at least one byte remains, so records with
                            // and without it are both accepted; when absent it stays 0.
                            if (result.Count() >= length + 1)
                            {
                                pFlag = result[length++];
                            }

                            // Max and Min throw on an empty list, so a record with a cell count of
                            // 0 falls into the catch and ends the history read.
                            single.SingleMaxVoltage = single.SingleBMSVoltages.Max();
                            single.SingleMinVoltage = single.SingleBMSVoltages.Min();
                            single.SingleVoltageDiff = single.SingleMaxVoltage - single.SingleMinVoltage;
                            single.ErrMsg = GetFaultStr(adr, 0);
                            single.ProtectMsg = GetProtectStr(disadd, chargeadd, pFlag);
                            single.WarnningMsg = GetAlarmStr(warFlag, bmsFlag);
                            // Asks the view to build BoardData columns sized to this record's cell
                            // and sensor counts; this branch does not set isGenedSaveRecordsCloumn
                            // itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(
                                    new DynamicBMSTEM(single.SingleBMSVoltages.Count(), single.Temperatures.Count()),
                                    "GenBoardColumn");
                            }

                            // BoardData is changed on the UI thread, and ScrollLast1 is sent right
                            // after the add, inside the same callback.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(single);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any parse failure, including a truncated record, ends the history
                            // read without showing an error.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends the history read.
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }

                    break;
                // Device clock reply: year as an offset from 2000, then month, day, hour, minute
                // and second. Every field except the year is padded to two digits with D2, so a
                // minute byte of 7 gives "07". ShowSuccess is raised for one second on a pool
                // thread, so this method does not wait.
                case 0xB1: //获取时间
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var result = _rpack.Bytes;
                            var bmsTime = string.Empty;
                            bmsTime = bmsTime + (result[0] + 2000);
                            bmsTime += "-";
                            bmsTime += result[1].ToString("D2");
                            bmsTime += "-";
                            bmsTime += result[2].ToString("D2");
                            bmsTime += " ";
                            bmsTime += result[3].ToString("D2");
                            bmsTime += ":";
                            bmsTime += result[4].ToString("D2");
                            bmsTime += ":";
                            bmsTime += result[5].ToString("D2");
                            BmsInstance.BMSTime = bmsTime;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }

                        break;
                    }
                // Write acknowledgement for step 1 of 15. A nonzero num clears ShowExecuting and
                // shows ShowErr for two seconds on a background task. The progress text is set
                // either way, so a failed step still advances the label.
                case 0xD0: //设置反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                    "(1/15)";
                        }

                        break;
                    }
                // Read reply for FormCfg1[0]: an enable byte; warning, protection and recovery
                // values as big-endian 16-bit thousandths shown with three decimals; then a delay
                // byte multiplied by 100. Example: 0x0E 0x42 (3650) becomes "3.650", and a delay
                // byte of 20 becomes "2000". Parsing happens even when num is nonzero.
                case 0xD1: //读取反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                    "(1/15)";

                            var result = _rpack.Bytes;
                            var length = 0;
                            BmsInstance.FormCfg1[0].IsEnable = result[length++] != 0;
                            var tmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(tmp1 / 1000.0, 3)).ToString("F3"));
                            var tmp2 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(tmp2 / 1000.0, 3).ToString("F3"));
                            var tmp3 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(tmp3 / 1000.0, 3)
                                .ToString("F3"));
                            var tmp4 = result[length++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((tmp4 * 100).ToString());
                        }

                        break;
                    }
                // Write acknowledgement, reported as step 2 of 15, with the same error handling as
                // 0xD0.
                case 0xD2: //设置反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                    "(2/15)";
                        }

                        break;
                    }
                // Same eleven-byte layout as 0xD1, stored in FormCfg1[1]; read progress step 2.
                case 0xD3: //读取反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                    "(2/15)";
                            var result = _rpack.Bytes;
                            var length = 0;
                            BmsInstance.FormCfg1[1].IsEnable = result[length++] != 0;
                            var tmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(tmp1 / 1000.0, 3)
                                .ToString("F3"));
                            var tmp2 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(tmp2 / 1000.0, 3).ToString("F3"));
                            var tmp3 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(tmp3 / 1000.0, 3)
                                .ToString("F3"));
                            var tmp4 = result[length++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((tmp4 * 100).ToString());
                        }

                        break;
                    }
                // Write acknowledgement labelled step 4 of 15, while 0xD6 reports step 3, so step
                // numbers do not follow the order of the command codes.
                case 0xD4: //设置反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                    "(4/15)";
                        }

                        break;
                    }
                // Same layout as 0xD1, stored in FormCfg1[2]; read progress step 4.
                case 0xD5: //读取反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                    "(4/15)";

                            var result = _rpack.Bytes;
                            var length = 0;
                            BmsInstance.FormCfg1[2].IsEnable = result[length++] != 0;
                            var tmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(tmp1 / 1000.0, 3)
                                .ToString("F3"));
                            var tmp2 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(tmp2 / 1000.0, 3).ToString("F3"));
                            var tmp3 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(tmp3 / 1000.0, 3)
                                .ToString("F3"));
                            var tmp4 = result[length++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((tmp4 * 100).ToString());
                        }

                        break;
                    }
                // Write acknowledgement labelled step 3 of 15.
                case 0xD6: //设置反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                    "(3/15)";
                        }

                        break;
                    }
                // Same layout as 0xD1, stored in FormCfg1[3]; read progress step 3.
                case 0xD7: //读取反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                    "(3/15)";
                            var result = _rpack.Bytes;
                            var length = 0;
                            BmsInstance.FormCfg1[3].IsEnable = result[length++] != 0;

                            var tmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(tmp1 / 1000.0, 3)
                                .ToString("F3"));
                            var tmp2 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(tmp2 / 1000.0, 3).ToString("F3"));
                            var tmp3 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(tmp3 / 1000.0, 3)
                                .ToString("F3"));
                            var tmp4 = result[length++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((tmp4 * 100).ToString());
                        }

                        break;
                    }
                // Acknowledges the frame from SetChargeOverCurrentParameters; write progress step
                // 5.
                case 0xD8: //设置反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                    "(5/15)";
                        }

                        break;
                    }
                // Reply to ReadChargeOverCurrentParameters, mirroring the 0xD8 payload. Enable, 值
                // and 延时 are stored raw, and 恢复 is multiplied by 100 to undo the division made
                // when sending. Example: recovery bytes 0x00 0x78 (120) become 12000.
                case 0xD9: //读取反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                    "(5/15)";
                            var result = _rpack.Bytes;
                            var length = 0;
                            BmsInstance.BmsCfgs[(int)ConfigEnum.过流告警参数].IsEnable = result[length++] != 0;
                            var tmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.BmsCfgs[(int) ConfigEnum.过流告警参数].Configs[(int) CfgkeyEnum.值]
                                .SetValue(
                                    tmp1);
                            var tmp2 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.BmsCfgs[(int) ConfigEnum.过流告警参数].Configs[(int) CfgkeyEnum.延时]
                                .SetValue(
                                    tmp2);
                            var tmp3 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.BmsCfgs[(int) ConfigEnum.过流告警参数].Configs[(int) CfgkeyEnum.恢复]
                                .SetValue(
                                    (tmp3 * 100));
                        }

                        break;
                    }
                // Acknowledges the frame from SetDisChargeOverCurrent1Parameters; write progress
                // step 6.
                case 0xDA: //设置反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                    "(6/15)";
                        }

                        break;
                    }
                // Reply to ReadDisChargeOverCurrent1Parameters. 值 and 延时 are read as signed 16-bit
                // values and stored as absolute values, so 0xFA 0x24 (-1500) is stored as 1500. A
                // value of -32768 makes Math.Abs throw OverflowException, which is not caught
                // here. 恢复 is unsigned and multiplied by 100, as in 0xD9.
                case 0xDB: //读取反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                    "(6/15)";
                            var result = _rpack.Bytes;
                            var length = 0;
                            BmsInstance.BmsCfgs[(int)ConfigEnum.放电过流1告警参数].IsEnable = result[length++] != 0;
                            var tmp1 = (short) ((result[length++] << 8) | result[length++]);
                            BmsInstance.BmsCfgs[(int) ConfigEnum.放电过流1告警参数].Configs[(int) CfgkeyEnum.值]
                                .SetValue(
                                    Math.Abs(tmp1));
                            var tmp2 = (short) ((result[length++] << 8) | result[length++]);
                            BmsInstance.BmsCfgs[(int)ConfigEnum.放电过流1告警参数].Configs[(int)CfgkeyEnum.延时]
                                .SetValue(
                                    Math.Abs(tmp2));
                            var tmp3 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.BmsCfgs[(int)ConfigEnum.放电过流1告警参数].Configs[(int)CfgkeyEnum.恢复]
                                .SetValue(tmp3 * 100);
                        }

                        break;
                    }
                // Write acknowledgement, step 9 of 15.
                case 0xDC: //设置反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                    "(9/15)";
                        }

                        break;
                    }
                // Temperature thresholds for two groups that share one enable byte. The first
                // three 16-bit values fill FormCfg2[0], and the next three fill FormCfg2[2]. Each
                // value is divided by 10 and then 273 is subtracted, so 2981 gives 298.1 - 273,
                // shown as "25.10". The payload needs 13 bytes.
                case 0xDD: //读取反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                    "(9/15)";
                            var result = _rpack.Bytes;
                            var length = 0;
                            BmsInstance.FormCfg2[0].IsEnable = result[length++] != 0;
                            var tmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(tmp1 / 10.0, 2)) - 273).ToString("F2"));
                            var tmp2 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(tmp2 / 10.0, 2)) - 273).ToString("F2"));
                            var tmp3 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(tmp3 / 10.0, 2)) - 273)
                                .ToString("F2"));

                            // FormCfg2[2] has no enable byte of its own and copies FormCfg2[0]'s.
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                            var dtmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(dtmp1 / 10.0, 2)) - 273)
                                .ToString("F2"));
                            var dtmp2 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(dtmp2 / 10.0, 2)) - 273).ToString("F2"));
                            var dtmp3 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(dtmp3 / 10.0, 2)) - 273)
                                .ToString("F2"));
                        }

                        break;
                    }
                // Write acknowledgement, step 10 of 15.
                case 0xDE: //设置反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                    "(10/15)";
                        }

                        break;
                    }
                // Same 13-byte layout as 0xDD, filling FormCfg2[1] and FormCfg2[3]; read progress
                // step 10.
                case 0xDF: //读取反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                    "(10/15)";
                            var result = _rpack.Bytes;
                            var length = 0;
                            BmsInstance.FormCfg2[1].IsEnable = result[length++] != 0;
                        
                            var tmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(tmp1 / 10.0, 2)) - 273).ToString("F2"));
                            var tmp2 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(tmp2 / 10.0, 2)) - 273).ToString("F2"));
                            var tmp3 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(tmp3 / 10.0, 2)) - 273)
                                .ToString("F2"));

                            // FormCfg2[3] copies FormCfg2[1]'s enable flag, as in the 0xDD
                            // pairing.
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            var dtmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(dtmp1 / 10.0, 2)) - 273).ToString("F2"));
                            var dtmp2 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(dtmp2 / 10.0, 2)) - 273).ToString("F2"));
                            var dtmp3 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(dtmp3 / 10.0, 2)) - 273)
                                .ToString("F2"));
                        }

                        break;
                    }
                // Write acknowledgement, step 7 of 15.
                case 0xE2: //设置反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                    "(7/15)";
                        }

                        break;
                    }
                // Current-limit reply, with the 放电过流1告警参数 pair first and then the 过流告警参数 pair.
                // Each pair is a signed 16-bit current stored as its absolute value plus one delay
                // byte multiplied by 25, so a byte of 8 becomes 200. Six bytes in all, with no
                // enable byte.
                case 0xE3: //读取反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                    "(7/15)";
                            var result = _rpack.Bytes;
                            var length = 0;
                            var tmp1 = (short) ((result[length++] << 8) | result[length++]);
                            BmsInstance.BmsCfgs[(int) ConfigEnum.放电过流1告警参数].Configs[(int) CfgkeyEnum.电流]
                                .SetValue(
                                    Math.Abs(tmp1));
                            byte tmp2 = result[length++];
                            BmsInstance.BmsCfgs[(int) ConfigEnum.放电过流1告警参数].Configs[(int) CfgkeyEnum.电流延时]
                                .SetValue(
                                    tmp2 * 25);


                            var tmp3 = (short) ((result[length++] << 8) | result[length++]);
                            BmsInstance.BmsCfgs[(int) ConfigEnum.过流告警参数].Configs[(int) CfgkeyEnum.电流]
                                .SetValue(
                                    Math.Abs(tmp3));
                            byte tmp4 = result[length++];
                            BmsInstance.BmsCfgs[(int) ConfigEnum.过流告警参数].Configs[(int) CfgkeyEnum.电流延时]
                                .SetValue(
                                    tmp4 * 25);
                        }

                        break;
                    }
                // Write acknowledgement, step 11 of 15.
                case 0xE4: //设置反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                    "(11/15)";
                        }

                        break;
                    }
                // Single-byte reply: the byte times 25 goes into 输出控制 of 放电过流1告警参数, so 4 becomes
                // 100.
                case 0xE5: //读取反馈
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                    "(11/15)";
                            var result = _rpack.Bytes;
                            var length = 0;
                            // Only result[0] is read, so length is not advanced.
                            byte tmp1 = result[length];
                            BmsInstance.BmsCfgs[(int) ConfigEnum.放电过流1告警参数].Configs[(int) CfgkeyEnum.输出控制
                                ].SetValue(
                                    tmp1 * 25);
                        }

                        break;
                    }
                // Write acknowledgement, step 13 of 15.
                case 0xA8:
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                    "(13/15)";
                        }

                        break;
                    }
                // Read reply paired with step 13. The first value, in thousandths, goes into 恢复 of
                // 单体过压告警参数 (3400 becomes 3.4); the second is stored raw into its 电流 slot.
                case 0xA0:
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                    "(13/15)";
                            var result = _rpack.Bytes;
                            var length = 0;
                            var tmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.BmsCfgs[(int) ConfigEnum.单体过压告警参数].Configs[(int) CfgkeyEnum.恢复
                                ].SetValue(
                                    tmp1 / 1000.0);
                            var tmp2 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.BmsCfgs[(int) ConfigEnum.单体过压告警参数].Configs[(int) CfgkeyEnum.电流]
                                .SetValue(
                                    tmp2);
                        }

                        break;
                    }
                // Write acknowledgement, step 12 of 15.
                case 0xB5:
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                    "(12/15)";
                        }

                        break;
                    }
                // 值 of 单体过压告警参数 in thousandths and 延时 raw; read progress step 12.
                case 0xB6:
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                    "(12/15)";
                            var result = _rpack.Bytes;
                            var length = 0;
                            var tmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.BmsCfgs[(int) ConfigEnum.单体过压告警参数].Configs[(int) CfgkeyEnum.值
                                ].SetValue(
                                    tmp1 / 1000.0);
                            var tmp2 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.BmsCfgs[(int) ConfigEnum.单体过压告警参数].Configs[(int) CfgkeyEnum.延时
                                ].SetValue(
                                    tmp2);
                        }

                        break;
                    }
                // Write acknowledgement, step 8 of 15.
                case 0xAE:
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                    "(8/15)";
                        }

                        break;
                    }
                // 单体欠压告警参数: 值 in thousandths, 延时 as a raw 16-bit value, then 恢复 from one byte;
                // five bytes in all.
                case 0xAF:
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                    "(8/15)";
                            var result = _rpack.Bytes;
                            var length = 0;
                            var tmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.BmsCfgs[(int) ConfigEnum.单体欠压告警参数].Configs[(int) CfgkeyEnum.值
                                ].SetValue(
                                    tmp1 / 1000.0);
                            var tmp2 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.BmsCfgs[(int) ConfigEnum.单体欠压告警参数].Configs[(int) CfgkeyEnum.延时
                                ].SetValue(
                                    tmp2);
                            var tmp3 = (byte) (result[length++]);
                            BmsInstance.BmsCfgs[(int) ConfigEnum.单体欠压告警参数].Configs[(int) CfgkeyEnum.恢复
                                ].SetValue(
                                    tmp3);
                        }

                        break;
                    }
                // Write acknowledgement, step 14 of 15.
                case 0xE0:
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                    "(14/15)";
                        }

                        break;
                    }
                // FormCfg2[4] only: an enable byte plus three temperatures with the same /10 - 273
                // conversion as 0xDD; read progress step 14.
                case 0xE1:
                    {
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

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                    "(14/15)";
                            var result = _rpack.Bytes;
                            var length = 0;
                            BmsInstance.FormCfg2[4].IsEnable = result[length++] != 0;
                            var tmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(tmp1 / 10.0, 2)) - 273).ToString("F2"));
                            var tmp2 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(tmp2 / 10.0, 2)) - 273).ToString("F2"));
                            var tmp3 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(tmp3 / 10.0, 2)) - 273)
                                .ToString("F2"));
                        }

                        break;
                    }
                // Last write step. ShowExecuting is cleared whether or not the device accepted it,
                // and ReadStatu is emptied, ending the progress label that the earlier steps set.
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000);

                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = "";
                        }

                        break;
                    }
                // Last read step. Clears the progress label like 0xE6, then fills FormCfg2[6] and
                // FormCfg2[5] using the 0xDD layout.
                case 0xE7:
                    {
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

                            BmsInstance.ReadStatu = "";
                            var result = _rpack.Bytes;
                            var length = 0;
                            BmsInstance.FormCfg2[6].IsEnable = result[length++] != 0;
                            var tmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(tmp1 / 10.0, 2)) - 273).ToString("F2"));
                            var tmp2 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(tmp2 / 10.0, 2)) - 273).ToString("F2"));
                            var tmp3 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(tmp3 / 10.0, 2)) - 273)
                                .ToString("F2"));


                            // FormCfg2[5] copies FormCfg2[6]'s enable flag; the order here is the
                            // reverse of the 0xDD pairing.
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            var dtmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(dtmp1 / 10.0, 2)) - 273)
                                .ToString("F2"));
                            var dtmp2 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(dtmp2 / 10.0, 2)) - 273).ToString("F2"));
                            var dtmp3 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(dtmp3 / 10.0, 2)) - 273)
                                .ToString("F2"));
                        }

                        break;
                    }
                // SystemCfgs temperature split: three big-endian values, each multiplied by 10,
                // into 冷, 热 and 限热, followed by a one-second success flag. This branch does not
                // check num.
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var result = _rpack.Bytes;
                            var length = 0;
                            var tmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            // SetValue is assigned here as a member, whereas the BmsCfgs items
                            // above are updated through a SetValue call.
                            BmsInstance.SystemCfgs[(int) ConfigEnum.温度拆分设置Value].Configs[(int) CfgkeyEnum.冷
                                ].SetValue = tmp1 *
                                                                                                                            10;

                            var tmp2 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.SystemCfgs[(int) ConfigEnum.温度拆分设置Value].Configs[(int) CfgkeyEnum.热
                                ].SetValue = tmp2 *
                                                                                                                            10;

                            var tmp3 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.SystemCfgs[(int) ConfigEnum.温度拆分设置Value].Configs[(int) CfgkeyEnum.限热
                                ].SetValue = tmp3 *
                                                                                                                            10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }

                        break;
                    }
                // One raw 16-bit value into the 电流参数 slot of the SystemCfgs pack at 电流采样Value,
                // then a one-second success flag.
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var result = _rpack.Bytes;
                            var length = 0;
                            var tmp1 = (ushort) ((result[length++] << 8) | result[length++]);
                            BmsInstance.SystemCfgs[(int)ConfigEnum.电流采样Value].Configs[(int)CfgkeyEnum.电流参数
                                ].SetValue =
                                tmp1;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }

                        break;
                    }
                // Protocol settings reply. Exactly three bytes give the CAN protocol code, the
                // RS485 protocol code and the mode, and each code is turned into the index of its
                // entry in CANProtocolCodes or RS485ProtocolCodes. Any other length sets all three
                // to -1.
                case 0xEB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var result = _rpack.Bytes;
                            var length = 0;
                            if (result.Length == 3)
                            {
                                var firstCode = result[length++];
                                var secondCode = result[length++];
                                // Mode is stored as the raw third byte, without lookup.
                                BmsInstance.ProtocolSetting.Mode = result[length++];
                                // Every entry is checked, so if codes repeat the last match wins;
                                // if none matches, CanProtocol keeps its previous value, since no
                                // default is assigned on this path.
                                for (var i = 0; i < CANProtocolCodes.Count(); i++)
                                {
                                    if (CANProtocolCodes[i].Code == firstCode)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                    }
                                }

                                for (var i = 0; i < RS485ProtocolCodes.Count(); i++)
                                {
                                    if (RS485ProtocolCodes[i].Code == secondCode)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    }
                                }
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }

                        break;
                    }
                // General reply whose first payload byte selects a sub-format. It is examined only
                // when num is 0 and the payload is not empty; otherwise only RestoreStatus runs.
                case 0xFF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0 && _rpack.Bytes.Length > 0)
                            {
                                var result = _rpack.Bytes;
                                switch (result[0])
                                {
                                    case 0xE5:
                                    {
                                        // Compares the first 25 bytes with the fixed byte sequence
                                        // below: a match shows success and anything else shows an
                                        // error. A payload of 25 bytes or fewer shows neither.
                                        if (result.Length > 25)
                                        {
                                            var checkbytes = new byte[]
                                            {
                                                0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD,
                                                0x98, 0xE5, 0x99, 0xA8,
                                                0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A
                                            };
                                            if (result.Take(25).SequenceEqual(checkbytes))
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
                                        
                                        break;
                                    }
                                    case 0xEF:
                                    {
                                        // Bytes 1 and 2 form a big-endian threshold, so 0x01 0xF4
                                        // gives 500. Bytes 3 and 4 become "Enable" only when
                                        // exactly 1 and "Disable" for any other value. There is no
                                        // length check, so fewer than five bytes throws.
                                        CommunicationAntiTheftThreshold = (result[1] << 8) + result[2];
                                        CommunicationAntiTheftEnableState = result[3] == 1 ? "Enable" : "Disable";
                                        CommunicationAntiTheftProtectedState = result[4] == 1 ? "Enable" : "Disable";
                                        break;
                                    }
                                    default:
                                    {
                                        // Any other leading byte: only a six-byte payload is used.
                                        // It is passed whole to GlobalMaster.Jiami and stored in
                                        // RandomChar; other lengths are ignored.
                                        if (result.Length == 6)
                                        {
                                            RandomChar = GlobalMaster.Jiami(result).ToArray();
                                        }

                                        break;
                                    }

                                }
                            }
                        }

                        break;
                    }
                // Codes without their own case: a nonzero num shows ShowErr for two seconds, and
                // zero shows ShowSuccess for one second; the payload is not parsed.
                default:
                    {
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
                            }
                            else
                            {
                                GlobalMaster.RestoreStatus();
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                        }

                        break;
                    }
            }

            #endregion
        }
    }
}
