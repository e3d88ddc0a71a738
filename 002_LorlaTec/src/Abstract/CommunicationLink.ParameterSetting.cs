/*
 * Builds the fifteen parameter-setting frames of a BMS and the table layouts around them. Each Set
 * method reads fixed positions of FormCfg1, FormCfg2 or BmsCfgs, scales the values through
 * VoltageGroup, CurrentGroup, TemperatureGroups or GlobalMaster.Int2ByteArray, and passes the
 * bytes to GenSendPack. Each Read method sends only its command code. SetParamSetting and
 * GetParamSetting build all fifteen frames and queue them on the TaskManager after setting the
 * progress text. The Gen methods create the rows those positions refer to, and the save-record
 * methods size headers and row values from the same counts of CurrentMonitoringData.
 */
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace LorlaTec.Abstract
{
    /// <summary>
    /// 参数设置的 15 组帧（写/读命令码）：布局与各协议 AnalyseData 解析读应答的布局相同，
    /// 写帧的数据取自 BMS 的 FormCfg1、FormCfg2、BmsCfgs，读帧没有数据。
    /// </summary>
    public abstract partial class CommunicationLink
    {
        #region 参数设置 写
        /// <summary>单体过充 0xD0：FormCfg1[0]</summary>
        public virtual SendPack SetSingleOverChargeParameters(BMS bms) { return GenSendPack(0xD0, bms.Adr, VoltageGroup(bms.FormCfg1[0])); }
        /// <summary>单体过放 0xD2：FormCfg1[1]</summary>
        public virtual SendPack SetSingleOverDisChargeParameters(BMS bms) { return GenSendPack(0xD2, bms.Adr, VoltageGroup(bms.FormCfg1[1])); }
        /// <summary>总压过放 0xD4：FormCfg1[2]</summary>
        public virtual SendPack SetTotalOverDisChargeParameters(BMS bms) { return GenSendPack(0xD4, bms.Adr, VoltageGroup(bms.FormCfg1[2])); }
        /// <summary>总压过充 0xD6：FormCfg1[3]</summary>
        public virtual SendPack SetTotalOverChargeParameters(BMS bms) { return GenSendPack(0xD6, bms.Adr, VoltageGroup(bms.FormCfg1[3])); }

        /// <summary>充电过流 0xD8：BmsCfgs[0]</summary>
        public virtual SendPack SetChargeOverCurrentParameters(BMS bms) { return GenSendPack(0xD8, bms.Adr, CurrentGroup(bms.BmsCfgs[0], 1)); }
        /// <summary>放电过流1 0xDA：BmsCfgs[2] 的 0、1、2 项，电流为放电方向（负值）</summary>
        public virtual SendPack SetDisChargeOverCurrent1Parameters(BMS bms) { return GenSendPack(0xDA, bms.Adr, CurrentGroup(bms.BmsCfgs[2], -1)); }

        /// <summary>电池高温 0xDC：充电、放电两组温度（FormCfg2[0]、[2]），一个使能字节</summary>
        public virtual SendPack SetBatteryHighTemperatureParameters(BMS bms) { return GenSendPack(0xDC, bms.Adr, TemperatureGroups(bms.FormCfg2[0], bms.FormCfg2[2])); }
        /// <summary>电池低温 0xDE：FormCfg2[1]、[3]</summary>
        public virtual SendPack SetBatteryLowTemperatureParameters(BMS bms) { return GenSendPack(0xDE, bms.Adr, TemperatureGroups(bms.FormCfg2[1], bms.FormCfg2[3])); }
        /// <summary>MOS 高温 0xE0：FormCfg2[4]</summary>
        public virtual SendPack SetMOSFETHighTemperatureParameters(BMS bms) { return GenSendPack(0xE0, bms.Adr, TemperatureGroups(bms.FormCfg2[4])); }

        /// <summary>放电过流2 0xE2：电流两字节（负值），延时除以 25 一字节（BmsCfgs[2] 的 3、4 项）</summary>
        public virtual SendPack SetDisChargeOverCurrent2Parameters(BMS bms)
        {
            // Uses the fourth and fifth items of the discharge pack (BmsCfgs[2]). The current is
            // negated as in the 0xDA group, so 50 is sent as -50.
            var configs = bms.BmsCfgs[2].Configs;
            // The delay is divided by 25 before the byte cast, so 500 gives 20. Unlike
            // CurrentGroup, no enable byte comes before the current.
            return GenSendPack(0xE2, bms.Adr, GlobalMaster.Int2ByteArray(-configs[3].DoubleValue).Concat(new[] { (byte)(configs[4].DoubleValue / 25) }).ToArray());
        }

        /// <summary>短路延时 0xE4：延时除以 25 一字节（BmsCfgs[2] 的 5 项）</summary>
        public virtual SendPack SetShortCircuitDelayParameters(BMS bms)
        {
            // A single data byte of delay / 25, so 200 gives 8. The sixth item of BmsCfgs[2] is
            // the short-circuit delay row in GenSettingPack.
            return GenSendPack(0xE4, bms.Adr, (byte)(bms.BmsCfgs[2].Configs[5].DoubleValue / 25));
        }

        /// <summary>环境温度 0xE6：FormCfg2[6]、[5]</summary>
        public virtual SendPack SetAmbientTemperatureParameters(BMS bms) { return GenSendPack(0xE6, bms.Adr, TemperatureGroups(bms.FormCfg2[6], bms.FormCfg2[5])); }

        /// <summary>单体休眠 0xA8：电压乘 1000 两字节、延时两字节（BmsCfgs[3] 的 2、3 项）</summary>
        public virtual SendPack SetSingleHibernateParameter(BMS bms)
        {
            // Items 2 and 3 of the balance/sleep pack are the single-cell sleep voltage and sleep
            // delay rows in GenSettingPack.
            var configs = bms.BmsCfgs[3].Configs;
            // The voltage is multiplied by 1000 before conversion, so 3.5 becomes 3500. The delay
            // is passed unscaled.
            return GenSendPack(0xA8, bms.Adr, GlobalMaster.Int2ByteArray(configs[2].DoubleValue * 1000).Concat(GlobalMaster.Int2ByteArray(configs[3].DoubleValue)).ToArray());
        }

        /// <summary>满充与电池告警 0xAE：电压乘 1000 两字节、电流两字节、告警一字节（BmsCfgs[1]）</summary>
        public virtual SendPack SetFullParametersAndBatteryAlarm(BMS bms)
        {
            // BmsCfgs[1] is the battery-parameter pack, holding cut-off voltage, cut-off current
            // and low warning in that order.
            var configs = bms.BmsCfgs[1].Configs;
            // The fields are the voltage × 1000 (3.5 → 3500), then the current unscaled, then the
            // low-warning value cast to one byte, in that order.
            return GenSendPack(0xAE, bms.Adr, GlobalMaster.Int2ByteArray(configs[0].DoubleValue * 1000).Concat(GlobalMaster.Int2ByteArray(configs[1].DoubleValue))
                .Concat(new[] { (byte)configs[2].DoubleValue }).ToArray());
        }

        /// <summary>均衡开启 0xB5：电压乘 1000 两字节、压差两字节（BmsCfgs[3] 的 0、1 项）</summary>
        public virtual SendPack SetEqualizationParameters(BMS bms)
        {
            // Items 0 and 1 of the balance/sleep pack are the balance start-up voltage and the
            // start-up voltage difference.
            var configs = bms.BmsCfgs[3].Configs;
            // The voltage is multiplied by 1000 (3.5 → 3500) and the difference is left unscaled,
            // giving the same shape as the 0xA8 frame.
            return GenSendPack(0xB5, bms.Adr, GlobalMaster.Int2ByteArray(configs[0].DoubleValue * 1000).Concat(GlobalMaster.Int2ByteArray(configs[1].DoubleValue)).ToArray());
        }
        #endregion

        #region 参数设置 读
        /// <summary>
        /// Read frames carry no data, so GenSendPack receives an empty params array. For 0xD0–0xE6,
        /// 0xAE and 0xB5 the read code is the write code plus one. The hibernate read uses 0xA0,
        /// while its write uses 0xA8.
        /// </summary>
        public virtual SendPack ReadSingleOverChargeParameters(byte adr) { return GenSendPack(0xD1, adr); }
        public virtual SendPack ReadSingleOverDisChargeParameters(byte adr) { return GenSendPack(0xD3, adr); }
        public virtual SendPack ReadTotalOverDisChargeParameters(byte adr) { return GenSendPack(0xD5, adr); }
        public virtual SendPack ReadTotalOverChargeParameters(byte adr) { return GenSendPack(0xD7, adr); }
        public virtual SendPack ReadChargeOverCurrentParameters(byte adr) { return GenSendPack(0xD9, adr); }
        public virtual SendPack ReadDisChargeOverCurrent1Parameters(byte adr) { return GenSendPack(0xDB, adr); }
        public virtual SendPack ReadBatteryHighTemperatureParameters(byte adr) { return GenSendPack(0xDD, adr); }
        public virtual SendPack ReadBatteryLowTemperatureParameters(byte adr) { return GenSendPack(0xDF, adr); }
        public virtual SendPack ReadMOSFETHighTemperatureParameters(byte adr) { return GenSendPack(0xE1, adr); }
        public virtual SendPack ReadDisChargeOverCurrent2Parameters(byte adr) { return GenSendPack(0xE3, adr); }
        public virtual SendPack ReadShortCircuitDelayParameters(byte adr) { return GenSendPack(0xE5, adr); }
        public virtual SendPack ReadAmbientTemperatureParameters(byte adr) { return GenSendPack(0xE7, adr); }
        public virtual SendPack ReadSingleHibernateParameter(byte adr) { return GenSendPack(0xA0, adr); }
        public virtual SendPack ReadFullParametersAndBatteryAlarm(byte adr) { return GenSendPack(0xAF, adr); }
        /// <summary>
        /// Although it is named Get, it builds the same kind of empty-data read frame, here 0xB6.
        /// </summary>
        public virtual SendPack GetEqualizationParameters(byte adr) { return GenSendPack(0xB6, adr); }
        #endregion

        /// <summary>
        /// 写全部 15 组参数：按此顺序入队，应答里的步号 (n/15) 与之对应。
        /// </summary>
        public virtual void SetParamSetting()
        {
            // Every Set method below reads this one BMS, so all fifteen frames use the settings as
            // they stand at this call.
            BMS bms = BmsInstance;
            // All fifteen arguments are evaluated before EnqueueParamSetting runs. An out-of-range
            // row index therefore throws before anything is put on the TaskManager queue, so a
            // batch is never half queued.
            EnqueueParamSetting("Writing", 15, SetSingleOverChargeParameters(bms), SetSingleOverDisChargeParameters(bms), SetTotalOverChargeParameters(bms),
                SetTotalOverDisChargeParameters(bms), SetChargeOverCurrentParameters(bms), SetDisChargeOverCurrent1Parameters(bms),
                SetDisChargeOverCurrent2Parameters(bms), SetFullParametersAndBatteryAlarm(bms), SetBatteryHighTemperatureParameters(bms),
                SetBatteryLowTemperatureParameters(bms), SetShortCircuitDelayParameters(bms), SetEqualizationParameters(bms),
                SetSingleHibernateParameter(bms), SetMOSFETHighTemperatureParameters(bms), SetAmbientTemperatureParameters(bms));
        }

        /// <summary>
        /// 读全部 15 组参数。
        /// </summary>
        public virtual void GetParamSetting()
        {
            // Only the address is needed, because read frames send no settings.
            byte adr = BmsInstance.Adr;
            EnqueueParamSetting("Reading", 15, ReadSingleOverChargeParameters(adr), ReadSingleOverDisChargeParameters(adr), ReadTotalOverDisChargeParameters(adr),
                ReadTotalOverChargeParameters(adr), ReadChargeOverCurrentParameters(adr), ReadDisChargeOverCurrent1Parameters(adr),
                ReadDisChargeOverCurrent2Parameters(adr), ReadFullParametersAndBatteryAlarm(adr), ReadBatteryHighTemperatureParameters(adr),
                ReadBatteryLowTemperatureParameters(adr), ReadShortCircuitDelayParameters(adr), GetEqualizationParameters(adr),
                ReadSingleHibernateParameter(adr), ReadMOSFETHighTemperatureParameters(adr), ReadAmbientTemperatureParameters(adr));
        }

        /// <summary>
        /// 读/写全部参数：进度文字从 (0/count) 起（count 为应答报的步数），再按 packs 的顺序入队。
        /// </summary>
        protected void EnqueueParamSetting(string key, int count, params SendPack[] packs)
        {
            // The queue is resolved from the container on each call rather than being held by the
            // link.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // Progress starts at step 0 of count: with key "Reading" and count 15 the status is
            // the localized word followed by (0/15). count comes from the caller, not from
            // packs.Length, so it must be kept equal to the number of packs by hand.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey(key) + $"(0/{count})";
            foreach (var pack in packs)
            {
                taskManager.Transfer_Enqueue(pack);
            }
        }

        /// <summary>
        /// 参数设置页的电压行（FormCfg1），上面的帧与各协议的读应答按此位置取值：0 单体过充、1 单体过放、2 总压过放、3 总压过充。
        /// CheckMethod 为 MainViewModel.CheckParameter 写入前的检查：过充行保护值须高于恢复值，过放行（true）须低于恢复值。
        /// </summary>
        public virtual ObservableCollection<BMSFormConfig1> GenFormConfig1()
        {
            // Row order is the contract with the Set methods: FormCfg1[0] goes to 0xD0, [1] to
            // 0xD2, [2] to 0xD4 and [3] to 0xD6. Reordering rows sends values under the wrong
            // command.
            return new ObservableCollection<BMSFormConfig1>
            {
                new BMSFormConfig1 { Title = ResourceText("DT_OVERCHARGE_GUARD") },
                new BMSFormConfig1 { Title = ResourceText("DT_OVERDISCHARGE_GUARD"), CheckMethod = true },
                new BMSFormConfig1 { Title = ResourceText("ZT_OVERDISCHARGE_GUARD"), CheckMethod = true },
                new BMSFormConfig1 { Title = ResourceText("ZT_OVERCHARGE_GUARD") }
            };
        }

        /// <summary>
        /// 温度行（FormCfg2）：0 充电高温、1 充电低温、2 放电高温、3 放电低温、4 MOS 高温、5 环境低温、6 环境高温。
        /// 同一帧的两组只写第一组的使能，故两行的使能互相跟随（CheckLink）；低温行（CheckMethod true）保护值须低于恢复值。
        /// </summary>
        public virtual ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // CheckLink holds the index of the partner row. Rows 0 and 2 share frame 0xDC, rows 1
            // and 3 share 0xDE, rows 5 and 6 share 0xE6, and row 4 (0xE0) has no partner. For
            // 0xE6, row 6 is passed first, so row 6's enable is the one written.
            return new ObservableCollection<BMSFormConfig2>
            {
                new BMSFormConfig2 { Title = ResourceText("CELL_CHARGE_HIGH_TEMP_GUARD"), CheckLink = 2 },
                new BMSFormConfig2 { Title = ResourceText("CELL_CHARGE_LOW_TEMP_GUARD"), CheckLink = 3, CheckMethod = true },
                new BMSFormConfig2 { Title = ResourceText("CELL_DISCHARGE_HIGH_TEMP_GUARD"), CheckLink = 0 },
                new BMSFormConfig2 { Title = ResourceText("CELL_DISCHARGE_LOW_TEMP_GUARD"), CheckLink = 1, CheckMethod = true },
                new BMSFormConfig2 { Title = ResourceText("MOS_HIGH_TEMP_GUARD") },
                new BMSFormConfig2 { Title = ResourceText("ENVIR_LOW_TEMP_GUARD"), CheckLink = 6, CheckMethod = true },
                new BMSFormConfig2 { Title = ResourceText("ENVIR_HIGH_TEMP_GUARD"), CheckLink = 5 }
            };
        }

        /// <summary>
        /// Maps a row's IsEnable to the enable byte that leads each voltage, current and
        /// temperature group: true gives 0x01, false gives 0x00.
        /// </summary>
        private static byte Enable(bool isEnable)
        {
            return (byte)(isEnable ? 0x01 : 0x00);
        }

        /// <summary>
        /// Parses a form cell as a double. Text that fails to parse yields 0, because TryParse
        /// leaves the out value at 0, so a blank cell is sent as zero rather than throwing.
        /// </summary>
        protected static double Number(string text)
        {
            double.TryParse(text, out double value);
            return value;
        }

        /// <summary>
        /// 电压组：使能，告警、保护、恢复乘 1000 各两字节，保护延时除以 100 一字节。
        /// </summary>
        protected static byte[] VoltageGroup(BMSFormConfig1 cfg)
        {
            // Field order is enable, warning, protect, recovery, delay. Voltages are scaled before
            // conversion (3.5 → 3500), and a delay of 1000 becomes the byte 10.
            return new[] { Enable(cfg.IsEnable) }.Concat(GlobalMaster.Int2ByteArray(Number(cfg.WarnningValue) * 1000))
                .Concat(GlobalMaster.Int2ByteArray(Number(cfg.ProtectValue) * 1000)).Concat(GlobalMaster.Int2ByteArray(Number(cfg.ProtectionRecoveryValue) * 1000))
                .Concat(new[] { (byte)(Number(cfg.ProtectionDelayValue) / 100) }).ToArray();
        }

        /// <summary>
        /// 电流组：使能，告警、保护（乘 sign）各两字节，延时除以 100 一字节。
        /// </summary>
        protected static byte[] CurrentGroup(BMSSettingPack pack, int sign)
        {
            // sign applies only to the warning and protect values; the delay (item 2) is not
            // negated. With sign -1, a protect value of 100 is sent as -100, which is how 0xDA
            // marks the discharge direction.
            return new[] { Enable(pack.IsEnable) }.Concat(GlobalMaster.Int2ByteArray(sign * pack.Configs[0].DoubleValue))
                .Concat(GlobalMaster.Int2ByteArray(sign * pack.Configs[1].DoubleValue)).Concat(new[] { (byte)(pack.Configs[2].DoubleValue / 100) }).ToArray();
        }

        /// <summary>
        /// 温度组：第一组的使能一字节，每组告警、保护、恢复为 (摄氏度 + 273) × 10 各两字节。
        /// </summary>
        protected static byte[] TemperatureGroups(params BMSFormConfig2[] cfgs)
        {
            // Only cfgs[0]'s enable is written, so exactly one enable byte precedes the groups
            // however many rows are passed.
            IEnumerable<byte> data = new[] { Enable(cfgs[0].IsEnable) };
            // Each row appends warning, protect and recovery in that order. Two rows give one
            // enable byte plus six values; one row (0xE0) gives one enable byte plus three.
            foreach (var cfg in cfgs)
            {
                // Celsius is offset by 273 and scaled to tenths: 45 °C gives (45 + 273) × 10 =
                // 3180, and -10 °C gives 2630.
                data = data.Concat(GlobalMaster.Int2ByteArray((Number(cfg.WarnningValue) + 273) * 10))
                    .Concat(GlobalMaster.Int2ByteArray((Number(cfg.ProtectValue) + 273) * 10))
                    .Concat(GlobalMaster.Int2ByteArray((Number(cfg.ProtectionRecoveryValue) + 273) * 10));
            }
            // The Concat chain is lazy, so the cells are parsed only when ToArray materialises it
            // here.
            return data.ToArray();
        }

        /// <summary>
        /// 参数设置页的 BmsCfgs（与 OT031 相同）：充电过流、电池参数、放电过流（含过流2与短路延时）、均衡与休眠，
        /// 上面的帧按此位置取值。
        /// </summary>
        public virtual ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // Read once here and passed by value into every BMSConfig, so all rows share the same
            // range-check setting.
            bool check = BmsInstance.CheckRange;
            // Method-group shorthand that keeps the titles short; each call looks up one localized
            // string.
            Func<string, string> key = ResourceManager.Current.GetStringResourceByKey;
            // Pack positions matter to the frame builders. [0] feeds 0xD8 and [1] feeds 0xAE. In
            // [2], items 0–2 feed 0xDA, items 3–4 feed 0xE2 and item 5 feeds 0xE4. In [3], items
            // 0–1 feed 0xB5 and items 2–3 feed 0xA8.
            return new ObservableCollection<BMSSettingPack>
            {
                new BMSSettingPack
                {
                    // CurrentGroup writes the IsEnable of the charge and discharge packs. Packs 1
                    // and 3 set CanSetEnable false, and their frames (0xAE, 0xB5, 0xA8) carry no
                    // enable byte.
                    Title = key("ParaConfig_ChargeCurrent"),
                    IsEnable = true,
                    Configs =
                    {
                        new BMSConfig(check, key("ParaConfig_ChargeCurrentWarnning"), 0, 1, 300, true),
                        new BMSConfig(check, key("ParaConfig_ChargeCurrentProtect"), 0, 1, 300, true),
                        new BMSConfig(check, key("ChargeCurrentProtectDelay") + "(S)", 0, 500, 10000, true)
                    }
                },
                new BMSSettingPack
                {
                    Title = key("ParaConfig_BatteryParameter"),
                    IsEnable = true,
                    CanSetEnable = false,
                    Configs =
                    {
                        new BMSConfig(check, key("ParaConfig_Cut_Off_Voltage"), 0, 20, 65),
                        new BMSConfig(check, key("ParaConfig_Cut_Off_Current"), 0, 500, 5000, true),
                        new BMSConfig(check, key("ParaConfig_LowWarnning"), 0, 0, 100, true)
                    }
                },
                new BMSSettingPack
                {
                    Title = key("ParaConfig_DisChargeCurrent"),
                    IsEnable = true,
                    Configs =
                    {
                        new BMSConfig(check, key("ParaConfig_DisChargeCurrentWarnning"), 0, 1, 300, true),
                        new BMSConfig(check, key("ParaConfig_DisChargeCurrentProtect1"), 0, 1, 300, true),
                        new BMSConfig(check, key("DisChargeCurrentProtectDelay") + "1(S)", 0, 500, 10000, true),
                        new BMSConfig(check, key("ParaConfig_DisChargeCurrentProtect2"), 0, 5, 500, true),
                        new BMSConfig(check, key("DisChargeCurrentProtectDelay") + "2(S)", 0, 100, 2000, true),
                        new BMSConfig(check, key("ParaConfig_ShortCircleProtectDelay"), 0, 100, 500, true)
                    }
                },
                new BMSSettingPack
                {
                    Title = key("ParaConfig_BalancedSleepVoltageSetting"),
                    IsEnable = true,
                    CanSetEnable = false,
                    Configs =
                    {
                        new BMSConfig(check, key("ParaConfig_BalancedStartUpVoltage"), 0, 3.3, 4.5),
                        new BMSConfig(check, key("ParaConfig_BalancedStartUpVoltageDiff"), 0, 20, 500, true),
                        new BMSConfig(check, key("ParaConfig_SingleSleepVoltage"), 0, 2, 4),
                        new BMSConfig(check, key("ParaConfig_SingleSleepDelay"), 0, 1, 120, true)
                    }
                }
            };
        }

        #region 保存记录
        /// <summary>
        /// 保存记录表的列：基本列、单体电压列、温度列；顺序与 FillSaveRecordData 写入顺序一致。
        /// </summary>
        public virtual ObservableCollection<HeaderBindingInfo> SelectSaveRecordTitle()
        {
            // Columns run basic, then cell voltage, then temperature. FillSaveRecordData must
            // write in the same order, or values land under the wrong headers.
            return new ObservableCollection<HeaderBindingInfo>(HeaderLeftData().Concat(HeaderSingleBatterData()).Concat(HeaderTemperatureData()));
        }

        /// <summary>
        /// 一行保存记录，列同 SelectSaveRecordTitle；index 从序号列之后开始。
        /// </summary>
        public virtual void FillSaveRecordData(DataRow dr, ref int index, SinglePackData pack)
        {
            // index advances through each helper, so the three calls must stay in this order. Each
            // helper must write exactly as many cells as its header method yields.
            DataTableLeftData(dr, ref index, pack);
            DataTableSingleBatterData(dr, ref index, pack);
            DataTableTemperatureData(dr, ref index, pack);
        }

        /// <summary>
        /// 基本列：序号、时间、地址、电流、总压、容量、SOC、单体最高最低与压差、告警、保护、故障。
        /// </summary>
        public IEnumerable<HeaderBindingInfo> HeaderLeftData()
        {
            // There are fourteen columns, but DataTableLeftData writes only thirteen, because the
            // Index column is not written there.
            return new[]
            {
                new HeaderBindingInfo("Index", "No", true),
                new HeaderBindingInfo("DataTime", nameof(DateTime), true),
                new HeaderBindingInfo("PackNo", "Address", true),
                new HeaderBindingInfo("CurrentInfo", "Current", true),
                new HeaderBindingInfo("TotalVoltage", "TotalVoltage", true),
                new HeaderBindingInfo("RemainingCapacity", "RemainingCapacity", true),
                new HeaderBindingInfo("FullCapacity", "FullCapacity", true),
                new HeaderBindingInfo("SOC", "SOC(%)", false),
                new HeaderBindingInfo("SingleMaxVoltage", "SingleMaxVoltage", true),
                new HeaderBindingInfo("SingleMinVoltage", "SingleMinVoltage", true),
                new HeaderBindingInfo("SingleVoltageDiff", "VoltageDifference", true),
                new HeaderBindingInfo("WarnningMsg", "WarnningMsg", true),
                new HeaderBindingInfo("ProtectMsg", "ProtectMsg", true),
                new HeaderBindingInfo("ErrMsg", "ErrMsg", true),
            };
        }

        /// <summary>
        /// 基本列的值（序号列除外）。
        /// </summary>
        public void DataTableLeftData(DataRow dr, ref int index, SinglePackData pack)
        {
            // Values follow the header order from DataTime on, so a header added to HeaderLeftData
            // needs a write at the same position here.
            dr[index++] = pack.DataTime;
            dr[index++] = pack.PackNo;
            dr[index++] = pack.Current;
            dr[index++] = pack.TotalVoltage;
            dr[index++] = pack.RemainingCapacity;
            dr[index++] = pack.FullCapacity;
            dr[index++] = pack.SOC;
            dr[index++] = pack.SingleMaxVoltage;
            dr[index++] = pack.SingleMinVoltage;
            // The difference is computed rather than read from the record: a max of 3400 and a min
            // of 3350 give 50.
            dr[index++] = pack.SingleMaxVoltage - pack.SingleMinVoltage;
            dr[index++] = pack.WarnningMsg;
            dr[index++] = pack.ProtectMsg;
            dr[index++] = pack.ErrMsg;
        }

        /// <summary>
        /// 单体电压列，按当前 PACK 的电芯数：电压1(mV)、电压2(mV)…
        /// </summary>
        public IEnumerable<HeaderBindingInfo> HeaderSingleBatterData()
        {
            // With no current monitoring data there are zero voltage columns. Sixteen cells give
            // columns SingleBMSVoltages[0] to [15], headed Voltage / 1(mV) to 16(mV).
            int count = BmsInstance.CurrentMonitoringData?.SingleBatteries.Count ?? 0;
            // Binding paths are 0-based while the visible numbers are 1-based, hence i - 1.
            return Enumerable.Range(1, count).Select(i => new HeaderBindingInfo($"SingleBMSVoltages[{i - 1}]", new[] { "Voltage", $"{i}(mV)" }, true));
        }

        /// <summary>
        /// 温度列，标题同监控页的温度名称。
        /// </summary>
        public IEnumerable<HeaderBindingInfo> HeaderTemperatureData()
        {
            // Null monitoring data yields an empty collection, so the table gets no temperature
            // columns.
            var temperatures = BmsInstance.CurrentMonitoringData?.Temperatures ?? new ObservableCollection<TemperatureInfo>();
            // The column count and titles follow the temperature list currently shown on the
            // monitoring page.
            return temperatures.Select((t, i) => new HeaderBindingInfo($"Temperatures[{i}]", $"{t.Title}(℃)", false));
        }

        /// <summary>
        /// 单体电压写入行，每列一个；记录里没有的列留空。
        /// </summary>
        public void DataTableSingleBatterData(DataRow dr, ref int index, SinglePackData pack)
        {
            // Uses the same count as HeaderSingleBatterData rather than the record's own count, so
            // the row matches the header width.
            int count = BmsInstance.CurrentMonitoringData?.SingleBatteries.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                // A record with fewer voltages than the header count gets DBNull in the extra
                // columns. Voltages beyond the header count are not written.
                dr[index++] = i < pack.SingleBMSVoltages.Count ? (object)pack.SingleBMSVoltages[i] : DBNull.Value;
            }
        }

        /// <summary>
        /// 温度写入行，每列一个。
        /// </summary>
        public void DataTableTemperatureData(DataRow dr, ref int index, SinglePackData pack)
        {
            // The count again comes from the current monitoring data, matching
            // HeaderTemperatureData.
            int count = BmsInstance.CurrentMonitoringData?.Temperatures.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                // Missing temperatures become DBNull: with 4 headers and a record of 3
                // temperatures, the fourth cell is left null.
                dr[index++] = i < pack.Temperatures.Count ? (object)pack.Temperatures[i] : DBNull.Value;
            }
        }
        #endregion
    }
}
