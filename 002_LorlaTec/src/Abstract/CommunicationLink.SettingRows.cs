/*
 * Builds the extra rows, groups and pages that protocol classes add to the base parameter page,
 * the voltage and temperature threshold rows and the system setting pages, and queues the read and
 * write frames for some protocol families. Each collection builder changes the collection it is
 * given and returns that same collection, so calls can be chained. Position-based helpers such as
 * AddBmsRows and WithTwoGroupE1 assume the base layout is already in place. Row names are a group
 * key followed by a row key, so name-based lookups find them, and titles come from Text or from a
 * command code and value index. Buttons are wired through LinkCommand or RelayCommand, and frames
 * are queued through TaskManager, EnqueueParamSetting or GlobalMaster.
 */
using GalaSoft.MvvmLight.Command;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace LorlaTec.Abstract
{
    /// <summary>
    /// 基础页（GenSettingPack、GenSystemSettingPack）之外、协议自己的应答与帧按位置（BmsCfgs[g].Configs[r]、
    /// SystemCfgs[g].Configs[r]）或按名称（GlobalMaster.GetBmsConfig、GetSystemConfig）读写的组与行。各协议在 base 的页上
    /// 用这里的方法补齐，同一家族的版本调同一个方法。行名为组键加行键，与代码按名称查找的相同；标题取自代码或同族协议，
    /// 代码只给出帧的，标题为帧的命令码与值在应答里的序号（如 0xE9 14）；代码没给出取值范围的参数行不查范围。
    /// 电压、温度阈值行（GenFormConfig1、GenFormConfig2）亦然：应答把阈值放在 base 之外的位置、或其变量名与注释给出的含义与 base
    /// 该位置的不同（方向相反，或是别的量）的协议，用这里的方法给出自己的行。
    /// </summary>
    public abstract partial class CommunicationLink
    {
        /// <summary>
        /// 各键的文字，按当前语言连起来。
        /// </summary>
        protected static string Text(params object[] keys)
        {
            // The params array lets callers pass several keys in one call, as in Text("Protect",
            // "Status"); the keys are handed on as a single array.
            return GlobalMaster.GetStringResourceByKey(keys);
        }

        #region 参数页（BmsCfgs）
        /// <summary>
        /// 一行参数，按名称可以找到；不查范围。
        /// </summary>
        protected static BMSConfig BmsRow(string name, string title, bool isInt = true)
        {
            // The literal 0 and false are the same for every row built here, so only name, title
            // and isInt vary; callers pass isInt false for rows such as StandbySleepDelay.
            return new BMSConfig(name, title, 0, isInt, false);
        }

        /// <summary>
        /// 应答 cmd 里第 first 个起的 count 个值：标题为命令码与序号（0xE9 14），名称为 group 加 0xE9_14。
        /// </summary>
        protected static BMSConfig[] FrameRows(string group, byte cmd, int first, int count, bool isInt = true)
        {
            // Example: FrameRows("Recovery", 0xE9, 14, 2) gives names "Recovery0xE9_14" and
            // "Recovery0xE9_15" and titles "0xE9 14" and "0xE9 15", since X2 formats the code as
            // two uppercase hex digits. A count of 0 gives an empty array, and a negative count
            // makes Enumerable.Range throw.
            return Enumerable.Range(first, count).Select(n => BmsRow(group + $"0x{cmd:X2}_{n}", $"0x{cmd:X2} {n}", isInt)).ToArray();
        }

        /// <summary>
        /// 参数页末尾新加一组（不单独使能时 canSetEnable 为 false）。
        /// </summary>
        protected static ObservableCollection<BMSSettingPack> AddBmsGroup(ObservableCollection<BMSSettingPack> packs, string title, bool canSetEnable, params BMSConfig[] rows)
        {
            // New groups always start enabled; canSetEnable only decides whether that switch is
            // offered.
            var pack = new BMSSettingPack { Title = title, IsEnable = true, CanSetEnable = canSetEnable };
            foreach (var row in rows)
            {
                pack.Configs.Add(row);
            }
            // The group is appended, so its index equals the count before the call; the later
            // positional references such as [4] to [9] in WithRCGroups depend on this.
            packs.Add(pack);
            return packs;
        }

        /// <summary>
        /// 第 group 组后面接上 rows。
        /// </summary>
        protected static ObservableCollection<BMSSettingPack> AddBmsRows(ObservableCollection<BMSSettingPack> packs, int group, params BMSConfig[] rows)
        {
            foreach (var row in rows)
            {
                // Rows go after the group's existing rows, so frame positions continue from the
                // base count. A group index that does not exist makes the collection indexer throw
                // ArgumentOutOfRangeException.
                packs[group].Configs.Add(row);
            }
            return packs;
        }

        /// <summary>
        /// 充电过流组加上过流2与其延时（BmsCfgs[0] 的 3、4 项，同 OT029、OT032 的参数页）：0xE3 应答在放电过流2之后带回这两项。
        /// </summary>
        protected ObservableCollection<BMSSettingPack> WithChargeCurrentProtect2(ObservableCollection<BMSSettingPack> packs)
        {
            // This is the only builder here that passes BmsInstance.CheckRange, which is why it is
            // an instance method and not static like its neighbours.
            return AddBmsRows(packs, 0,
                new BMSConfig(BmsInstance.CheckRange, Text("ParaConfig_ChargeCurrentProtect2"), 0, 5, 500, true),
                new BMSConfig(BmsInstance.CheckRange, Text("ChargeCurrentProtectDelay") + "2(S)", 0, 100, 2000, true));
        }

        /// <summary>
        /// 告警恢复帧（0xE8 写、0xE9 读）里充电、放电过流的告警恢复值，各接在充电过流组、放电过流组之后。
        /// </summary>
        protected static ObservableCollection<BMSSettingPack> WithCurrentWarningRecovery(ObservableCollection<BMSSettingPack> packs)
        {
            // Adding rows does not shift group indexes, so group 2 is still the discharge group
            // after this call, and the first return value can be ignored because the collection is
            // the same.
            AddBmsRows(packs, 0, BmsRow("ParaConfig_ChargeCurrentWarnningRecovery", Text("ParaConfig_ChargeCurrentWarnning", "Recovery")));
            return AddBmsRows(packs, 2, BmsRow("ParaConfig_DisChargeCurrentWarnningRecovery", Text("ParaConfig_DisChargeCurrentWarnning", "Recovery")));
        }

        /// <summary>
        /// 均衡参数应答 0xB6 的第三个值接在均衡休眠组后（BmsCfgs[3] 的 4 项）；告警恢复帧在七个温度之后的 count 个值
        /// （0xE9 第 14 个值起）另成一组（BmsCfgs[4]）。
        /// </summary>
        protected static ObservableCollection<BMSSettingPack> WithRecoveryTail(ObservableCollection<BMSSettingPack> packs, int count)
        {
            // Adds one row named "ParaConfig_BalancedSleepVoltageSetting0xB6_3" with the title
            // "0xB6 3".
            AddBmsRows(packs, 3, FrameRows("ParaConfig_BalancedSleepVoltageSetting", 0xB6, 3, 1));
            // For example, with count 3 the new group holds "Recovery0xE9_14" to
            // "Recovery0xE9_16"; passing false means the group gets no enable switch of its own.
            return AddBmsGroup(packs, Text("Recovery"), false, FrameRows("Recovery", 0xE9, 14, count));
        }

        /// <summary>
        /// BS_PACE_232_BP_LS50387_V10 与 BS_PACE_485_LS50387_V10 按名称读写的参数：放电过流组的过流自动恢复延时、锁定次数，
        /// 均衡休眠组的电芯失效与恢复压差、待机休眠延时、均衡高低温禁止、静态均衡时间（接在按位置读写的行之后）。
        /// </summary>
        protected static ObservableCollection<BMSSettingPack> WithLS50387Rows(ObservableCollection<BMSSettingPack> packs)
        {
            // Each name joins the group key and the row key, matching the names used by the
            // name-based read and write code. The delay and temperature rows below pass isInt
            // false.
            AddBmsRows(packs, 2, BmsRow("ParaConfig_DisChargeCurrentOverCurrentAutoRecoveryDelay", Text("OverCurrentAutoRecoveryDelay")),
                BmsRow("ParaConfig_DisChargeCurrentOverCurrentLockedNumberTimes", Text("OverCurrentLockedNumberTimes")));
            return AddBmsRows(packs, 3, BmsRow("ParaConfig_BalancedSleepVoltageSettingCellFailureVoltageDiff", Text("CellFailureVoltageDiff")),
                BmsRow("ParaConfig_BalancedSleepVoltageSettingCellRecoveryVoltageDiff", Text("CellRecoveryVoltageDiff")),
                BmsRow("ParaConfig_BalancedSleepVoltageSettingStandbySleepDelay", Text("StandbySleepDelay"), false),
                BmsRow("ParaConfig_BalancedSleepVoltageSettingMO_BatteryBalancedHighTemperatureProhibit", Text("MO_BatteryBalancedHighTemperatureProhibit"), false),
                BmsRow("ParaConfig_BalancedSleepVoltageSettingMO_BatteryBalancedLowTemperatureProhibit", Text("MO_BatteryBalancedLowTemperatureProhibit"), false),
                BmsRow("ParaConfig_BalancedSleepVoltageSettingStaticMO_BatteryBalancedTimed", Text("StaticMO_BatteryBalancedTimed"), false));
        }

        /// <summary>
        /// 满充参数应答 0xAF 的第四个值，过充延时（BmsCfgs[1] 的 3 项，BS_PACE_232_ALLARIA_V1 的注释这样叫它）。
        /// </summary>
        protected static ObservableCollection<BMSSettingPack> WithOverChargeDelay(ObservableCollection<BMSSettingPack> packs)
        {
            return AddBmsRows(packs, 1, BmsRow("ParaConfig_BatteryParameterOverChargeDelay", Text("ParaConfig_OverChargeDelay")));
        }

        /// <summary>
        /// 应答 0x71 在 BmsCfgs[0] 前三项之后的九个值（TALREBEX_232_XY 各版本）。
        /// </summary>
        protected static ObservableCollection<BMSSettingPack> WithXYThresholds(ObservableCollection<BMSSettingPack> packs)
        {
            // Nine rows cover 0x71 values 4 to 12, named "ParaConfig_ChargeCurrent0x71_4" to
            // "ParaConfig_ChargeCurrent0x71_12".
            return AddBmsRows(packs, 0, FrameRows("ParaConfig_ChargeCurrent", 0x71, 4, 9));
        }

        /// <summary>
        /// TALREBEX_232_RC 各版本的组：BmsCfgs[4] 为应答 0xCA 的六个值，[5] 为 0xCC 的六个温度，[6] 为 0xC8 的十个值；
        /// overCurrent 时 [6] 再接 0xD5、0xD7 末尾各一个值，[7]~[9] 为过流保护 2~4（0x69、0x6B、0x6D）的八个值。
        /// </summary>
        protected static ObservableCollection<BMSSettingPack> WithRCGroups(ObservableCollection<BMSSettingPack> packs, bool overCurrent)
        {
            // The three groups are appended in this order, so they become [4], [5] and [6] only
            // when the base page has four groups. Row names repeat the code, for example
            // "0xCA0xCA_1".
            AddBmsGroup(packs, "0xCA", false, FrameRows("0xCA", 0xCA, 1, 6));
            AddBmsGroup(packs, "0xCC", false, FrameRows("0xCC", 0xCC, 1, 6, false));
            AddBmsGroup(packs, "0xC8", false, FrameRows("0xC8", 0xC8, 1, 10, false));
            if (overCurrent)
            {
                // Both rows use the group key "0xC8", giving "0xC80xD5_5" and "0xC80xD7_5", and
                // they are appended to index 6, the 0xC8 group added just above.
                AddBmsRows(packs, 6, FrameRows("0xC8", 0xD5, 5, 1, false).Concat(FrameRows("0xC8", 0xD7, 5, 1, false)).ToArray());
                // Each code gives its own group titled, for example, "0x69", with rows
                // "0x690x69_1" to "0x690x69_8".
                foreach (byte cmd in new byte[] { 0x69, 0x6B, 0x6D })
                {
                    AddBmsGroup(packs, $"0x{cmd:X2}", false, FrameRows($"0x{cmd:X2}", cmd, 1, 8));
                }
            }
            return packs;
        }
        #endregion

        #region 电压、温度阈值行（FormCfg1、FormCfg2）
        /// <summary>
        /// 电压行，按位置给出标题与写入前的检查：low 为 true 时保护值须低于恢复值（欠压一类），否则须高于恢复值。
        /// 代码只给出值是什么、没给方向的行，检查同 base 该位置的行；压差、电流一类按超限保护（保护值高于恢复值）。
        /// </summary>
        protected static ObservableCollection<BMSFormConfig1> VoltageRows(params (string title, bool low)[] rows)
        {
            // Rows keep the order of the tuples, so the caller's argument order is the row
            // position, and the low flag goes into CheckMethod.
            return new ObservableCollection<BMSFormConfig1>(rows.Select(row => new BMSFormConfig1 { Title = row.title, CheckMethod = row.low }));
        }

        /// <summary>
        /// 温度行，同 VoltageRows；同一应答的两组共用第一组的使能，按 base 的位置互相跟随（0 与 2、1 与 3、5 与 6）。
        /// </summary>
        protected static ObservableCollection<BMSFormConfig2> TemperatureRows(params (string title, bool low)[] rows)
        {
            // links[i] is the partner of row i, and -1 at position 4 means that row has no
            // partner; for example, row 2 gets CheckLink 0. Passing more than seven rows makes
            // links[i] throw when the collection constructor enumerates the rows.
            int[] links = { 2, 3, 0, 1, -1, 6, 5 };
            return new ObservableCollection<BMSFormConfig2>(rows.Select((row, i) => new BMSFormConfig2 { Title = row.title, CheckMethod = row.low, CheckLink = links[i] }));
        }

        /// <summary>
        /// 应答 cmd 里第 group 组（只带一组的应答 group 为 0）的标题：命令码与组号，代码给出含义时接上其文字（如 0xDF 1 高温保护）。
        /// </summary>
        protected static string GroupTitle(byte cmd, int group, params object[] keys)
        {
            // Examples: (0xDF, 1, "OTP") gives "0xDF 1 " plus the OTP text; (0xE1, 0, "OTP") drops
            // the group number; (0xE1, 2) with no keys gives just "0xE1 2".
            return $"0x{cmd:X2}" + (group > 0 ? $" {group}" : string.Empty) + (keys.Length > 0 ? " " + Text(keys) : string.Empty);
        }

        /// <summary>
        /// 只给出高低的温度行（BS_PACE_232_ARS_V11 的 otw/utw、TALREBEX_232_BP_V28 的 HT/LT、TALREBEX_232_XY_V10 的 up/down）：
        /// 0xDD、0xDF、0xE7 的第一组为高温，第二组为低温，0xE1 为高温。
        /// </summary>
        protected static ObservableCollection<BMSFormConfig2> HighLowTemperatureRows()
        {
            // The order puts the two groups of 0xDD at [0] and [2] and the two groups of 0xDF at
            // [1] and [3], so TemperatureRows links each pair. The 0xE7 groups sit at [6] and [5],
            // and every UTP row is marked low.
            return TemperatureRows((GroupTitle(0xDD, 1, "OTP"), false), (GroupTitle(0xDF, 1, "OTP"), false), (GroupTitle(0xDD, 2, "UTP"), true),
                (GroupTitle(0xDF, 2, "UTP"), true), (GroupTitle(0xE1, 0, "OTP"), false), (GroupTitle(0xE7, 2, "UTP"), true), (GroupTitle(0xE7, 1, "OTP"), false));
        }

        /// <summary>
        /// 0xDD 为充电温度、0xDF 为放电温度的温度行：highFirst 时两应答的第一组为高温（[0] 充电高温、[1] 放电高温、[2] 充电低温、
        /// [3] 放电低温），否则第一组为低温；其后接 0xE1、0xE7 的三行。
        /// </summary>
        protected static ObservableCollection<BMSFormConfig2> ChargeDischargeTemperatureRows(bool highFirst, params (string title, bool low)[] rest)
        {
            var high = new[] { (Text("CELL_CHARGE_HIGH_TEMP_GUARD"), false), (Text("CELL_DISCHARGE_HIGH_TEMP_GUARD"), false) };
            var low = new[] { (Text("CELL_CHARGE_LOW_TEMP_GUARD"), true), (Text("CELL_DISCHARGE_LOW_TEMP_GUARD"), true) };
            // rest fills positions 4 onward. Because TemperatureRows has links for only seven
            // positions, rest may hold at most three rows.
            return TemperatureRows((highFirst ? high.Concat(low) : low.Concat(high)).Concat(rest).ToArray());
        }

        /// <summary>
        /// PACE_RS232_TY16S_40373 与 BS_PACE_RS485_LS_V14_40373 的温度行：0xE1 带两组（[4]、[5]，共用使能），0xE7 的两组放在
        /// [7]、[6]；其余同 base。
        /// </summary>
        protected static ObservableCollection<BMSFormConfig2> WithTwoGroupE1(ObservableCollection<BMSFormConfig2> rows)
        {
            // Inserting at 5 moves the old [5] and [6] to [6] and [7], so the insert must come
            // before the relinking below. The input needs at least seven rows for [7] to exist.
            // The new row keeps the default CheckMethod.
            rows.Insert(5, new BMSFormConfig2 { Title = GroupTitle(0xE1, 2), CheckLink = 4 });
            rows[4].CheckLink = 5;
            rows[6].CheckLink = 7;
            rows[7].CheckLink = 6;
            return rows;
        }

        /// <summary>
        /// TALREBEX_232_PL 各版本的电压行：0xD1~0xD7 的四行（V11 的注释：单体电压告警、单体电压恢复、单体低压告警、单体低压恢复），
        /// [4] 为 0xC8 的总电压高压，[5] 为 0xCA 的总电压低压。
        /// </summary>
        protected static ObservableCollection<BMSFormConfig1> PLVoltageRows()
        {
            // [4] and [5] take only the text of their key and no command code in the title.
            return VoltageRows((GroupTitle(0xD1, 0, "Cell", "Voltage"), false), (GroupTitle(0xD3, 0, "Cell", "Voltage"), true), (GroupTitle(0xD5, 0, "CellUV"), true),
                (GroupTitle(0xD7, 0, "CellUV"), true), (Text("ZT_OVERCHARGE_GUARD"), false), (Text("ZT_OVERDISCHARGE_GUARD"), true));
        }

        /// <summary>
        /// TALREBEX_232_PL 各版本读全部参数时，基类的 15 组之后再读 0xCA（16/17）与 0xC8（读完清进度），应答填上面的 [5]、[4]。
        /// </summary>
        protected void ReadPLVoltageRows()
        {
            // Queued in this order so that 0xC8, whose reply clears the progress, is the last to
            // go out.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            taskManager.Transfer_Enqueue(GenSendPack(0xCA, BmsInstance.Adr));
            taskManager.Transfer_Enqueue(GenSendPack(0xC8, BmsInstance.Adr));
        }

        /// <summary>
        /// TALREBEX_232_XY 各版本读全部参数，按应答报的 14 步：0xD7、0xD5 为 3、4，0x71、0x73 为 5、6（不解析 0xD9/0xDB），
        /// 0xE3 与 0xAF 同为 7，0xE7 读完清进度。
        /// </summary>
        protected void ReadXYParamSetting()
        {
            // C# evaluates all fifteen packet builders left to right before EnqueueParamSetting
            // runs, so every frame is built from the same address.
            byte adr = BmsInstance.Adr;
            EnqueueParamSetting("Reading", 14, ReadSingleOverChargeParameters(adr), ReadSingleOverDisChargeParameters(adr), ReadTotalOverChargeParameters(adr),
                ReadTotalOverDisChargeParameters(adr), GenSendPack(0x71, adr), GenSendPack(0x73, adr), ReadDisChargeOverCurrent2Parameters(adr),
                ReadFullParametersAndBatteryAlarm(adr), ReadBatteryHighTemperatureParameters(adr), ReadBatteryLowTemperatureParameters(adr),
                ReadShortCircuitDelayParameters(adr), GetEqualizationParameters(adr), ReadSingleHibernateParameter(adr), ReadMOSFETHighTemperatureParameters(adr),
                ReadAmbientTemperatureParameters(adr));
        }

        /// <summary>
        /// 写全部参数，步同上：0xD8/0xDA 的应答不解析，0x70/0x72 的写代码没给出，均不写。
        /// </summary>
        protected void WriteXYParamSetting()
        {
            // The BMS instance is read once, so every setter builds its frame from the same
            // object.
            BMS bms = BmsInstance;
            EnqueueParamSetting("Writing", 14, SetSingleOverChargeParameters(bms), SetSingleOverDisChargeParameters(bms), SetTotalOverChargeParameters(bms),
                SetTotalOverDisChargeParameters(bms), SetDisChargeOverCurrent2Parameters(bms), SetFullParametersAndBatteryAlarm(bms),
                SetBatteryHighTemperatureParameters(bms), SetBatteryLowTemperatureParameters(bms), SetShortCircuitDelayParameters(bms),
                SetEqualizationParameters(bms), SetSingleHibernateParameter(bms), SetMOSFETHighTemperatureParameters(bms), SetAmbientTemperatureParameters(bms));
        }
        #endregion

        #region 系统设定页（SystemCfgs）
        /// <summary>
        /// 一行系统设定，按名称可以找到；text 为文字行。
        /// </summary>
        protected static SystemConfig SystemRow(string name, string title, bool text = false)
        {
            // Every row starts as a text box; pages that need a check box switch IsTextBox off
            // afterwards.
            return new SystemConfig(name, title) { IsTextBox = true, IsText = text };
        }

        /// <summary>
        /// 一页系统设定。
        /// </summary>
        protected static SystemSettingPack SystemPage(string title, params SystemConfig[] rows)
        {
            var pack = new SystemSettingPack { Title = title };
            foreach (var row in rows)
            {
                pack.Configs.Add(row);
            }
            return pack;
        }

        /// <summary>
        /// 标题为 key 的文字的一页：各行名称为 key 加行键，标题为行键的文字。
        /// </summary>
        protected static SystemSettingPack KeyPage(string key, bool text, params string[] rows)
        {
            // Example: KeyPage("EthernetServer", true, "LocalIP") gives a page titled with the
            // EthernetServer text and a row named "EthernetServerLocalIP" titled with the LocalIP
            // text.
            return SystemPage(Text(key), rows.Select(row => SystemRow(key + row, Text(row), text)).ToArray());
        }

        /// <summary>
        /// 应答 cmd 里第 first 个起的 count 个值一页，标题与行名同 FrameRows。
        /// </summary>
        protected static SystemSettingPack FramePage(byte cmd, int first, int count, bool text = false)
        {
            // Unlike FrameRows, there is no group prefix: FramePage(0xF3, 1, 2) gives rows
            // "0xF3_1" and "0xF3_2" on a page titled "0xF3".
            return SystemPage($"0x{cmd:X2}", Enumerable.Range(first, count).Select(n => SystemRow($"0x{cmd:X2}_{n}", $"0x{cmd:X2} {n}", text)).ToArray());
        }

        /// <summary>
        /// HS001 各版本的 8~12 页（B35 模块信息、模块 SN、蓝牙名、SSID、联网），页数与行数同它们。这几页在那些版本里
        /// 也是隐藏的，界面不显示，所以这里只接住应答的值，不带按钮。
        /// </summary>
        protected static ObservableCollection<SystemSettingPack> WithB35Pages(ObservableCollection<SystemSettingPack> packs)
        {
            // Row names are the page title plus the row index, for example "Connect Network0". For
            // the translated titles, the names therefore depend on the language in effect when the
            // pages are built.
            Func<string, string[], SystemSettingPack> page = (title, rows) => SystemPage(title, rows.Select((row, i) => SystemRow(title + i, row, true)).ToArray());
            foreach (var pack in new[]
            {
                page(Text("B35ModuleInfo"), new[] { Text("ModuleCurrentStatus"), Text("MACAddress"), Text("FirmwareVersion"), "license", "rssi", "ssid", "password" }),
                page(Text("B35ModuleSN"), new[] { Text("B35ModuleSN") }),
                page(Text("ForBlueToothName"), new[] { Text("BlueToothName"), "rssi" }),
                page(Text("ForSSID"), new[] { Text("SSID"), "rssi" }),
                page("Connect Network", new[] { "ssid", "password" }),
            })
            {
                // Each page is hidden before it is added, so none shows in the interface.
                pack.IsHide = true;
                packs.Add(pack);
            }
            return packs;
        }

        /// <summary>
        /// HS001_PC_232_BP_UN_DATA_V34 的均衡状态页：勾选写 0x6A（1 开 0 关），读 0x6B，应答 0x6B 勾上或取消。
        /// </summary>
        protected static SystemSettingPack EquilibriumPage()
        {
            var row = SystemRow("EquilibriumStatusReadEquilibrium", Text("ReadEquilibrium"));
            row.IsTextBox = false;
            row.IsCheckBox = true;
            row.CheckBoxLowContent = "Off";
            row.CheckBoxHightContent = "On";
            row.CanWrite = row.CanRead = true;
            // The lambda reads row.BValue when the command runs, not when the page is built, so it
            // sends the check box state at the moment of the click as byte 1 or 0.
            row.Write = LinkCommand((l, b) => l.GenSendPack(0x6A, b.Adr, (byte)(row.BValue ? 1 : 0)));
            row.Read = LinkCommand((l, b) => l.GenSendPack(0x6B, b.SelectPack));
            return SystemPage(Text("EquilibriumStatus"), row);
        }

        /// <summary>
        /// 以太网服务端、客户端两页（BS_PACE_RS485_LS_V12 的 8、9 页），应答 0xF3 按此顺序填：本机 IP、MAC、掩码、网关、DNS、
        /// 本机端口，远端 IP、远端端口。这些协议不组读写它们的帧，所以不带按钮。
        /// </summary>
        protected static ObservableCollection<SystemSettingPack> WithEthernetPages(ObservableCollection<SystemSettingPack> packs)
        {
            // Rows are text rows and no Read or Write is assigned, so these pages only show reply
            // values.
            packs.Add(KeyPage("EthernetServer", true, "LocalIP", "MAC", "Mask", "Gateway", "DNS", "LocalPort"));
            packs.Add(KeyPage("EthernetClient", true, "RemoteIP", "RemotePort"));
            return packs;
        }

        /// <summary>
        /// 焊点检测与标定值两页（HS_PC_232_BP_YY_V11_FFFF 的 8、9 页），按钮发 Get/SetSoldershtsStatus、Get/SetCalibrationParameters。
        /// </summary>
        protected static ObservableCollection<SystemSettingPack> WithSoldershtsPages(ObservableCollection<SystemSettingPack> packs)
        {
            // The key appears twice because the page key and the row key are the same in the
            // group-key-plus-row-key naming scheme.
            var soldershts = SystemRow("SysConfig_SoldershtsSysConfig_Soldershts", Text("SysConfig_Soldershts"));
            soldershts.IsTextBox = false;
            soldershts.IsCheckBox = soldershts.CanRead = soldershts.CanWrite = true;
            soldershts.Read = LinkCommand((l, b) => l.GetSoldershtsStatus(b.SelectPack));
            soldershts.Write = LinkCommand((l, b) => l.SetSoldershtsStatus(b));
            packs.Add(SystemPage(Text("SysConfig_Soldershts"), soldershts));
            var calibration = KeyPage("CalibrationValue", false, "CalibrationValueVoltageDown", "CalibrationValueSOCDown", "CalibrationSettingValueSOCDown",
                "CalibrationValueVoltageUp", "CalibrationValueSOCUp");
            // Read and write act on the whole page, not on single rows; the rows are built with
            // text false.
            calibration.HasRead = calibration.HasWrite = true;
            calibration.Read = LinkCommand((l, b) => l.GetCalibrationParameters(b.SelectPack));
            calibration.Write = LinkCommand((l, b) => l.SetCalibrationParameters(b));
            packs.Add(calibration);
            return packs;
        }

        /// <summary>
        /// 通信防盗页（BS_PACE_232_BP_V14 的防盗锁页）：阈值、保护状态、使能状态三行由 0xFF 的 0xEF 读回，阈值用 0xEE 写；
        /// 页的按钮发 0xEA（启用）、0xEB 与 0xED（解除保护）、0xEB 与 0xEC（关闭防盗）。
        /// </summary>
        protected SystemSettingPack CommlockPage()
        {
            // Every command on this page is a 0xFF frame built by C_0xFFH with a sub-code, queued
            // through CheckConnect2TransferEnqueue.
            Action<int> send = code => GlobalMaster.CheckConnect2TransferEnqueue(C_0xFFH(code));
            // The order is 0xEB, a 700 ms wait, RestoreStatus, another 700 ms, then the given
            // code, so the second frame goes out about 1.4 seconds later on the thread that runs
            // the command.
            Action<int> unlock = code =>
            {
                send(0xEB);
                Thread.Sleep(700);
                GlobalMaster.RestoreStatus();
                Thread.Sleep(700);
                send(code);
            };
            var threshold = SystemRow("CommlockThreshold", Text("Threshold"));
            threshold.CanWrite = true;
            // Only the threshold row can be written; the two status rows are text rows.
            threshold.Write = new RelayCommand(() => send(0xEE));
            var pack = SystemPage(Text("Commlock"), threshold, SystemRow("CommlockProtectStatus", Text("Protect", "Status"), true),
                SystemRow("CommlockEnabledStatus", Text("Enabled", "Status"), true));
            // Every row's Read sends the same 0xEF, so reading any one row asks for all three
            // values.
            foreach (var row in pack.Configs)
            {
                row.CanRead = true;
                row.Read = new RelayCommand(() => send(0xEF));
            }
            // The Connect button is used here as the button that closes the anti-theft lock,
            // alongside Read for enable and Write for removing protection.
            pack.HasRead = pack.HasWrite = pack.HasConnect = true;
            pack.ReadTitle = Text("CommlockEnable");
            pack.Read = new RelayCommand(() => send(0xEA));
            pack.WriteTitle = Text("Unprotected");
            pack.Write = new RelayCommand(() => unlock(0xED));
            pack.ConnectTitle = Text("CloseFangDao");
            pack.Connect = new RelayCommand(() => unlock(0xEC));
            return pack;
        }
        #endregion
    }
}
