/*
 * Command codes for ControlCommand, stored as int. Most names are aliases. The 0x08/0x09 lines
 * give each protocol class its own word for one check box's two states, and they share 8 and 9
 * with SelectHighLimitGears and SelectLowLimitGears, which count up from SystemLockDisable = 4.
 * CAN_Protocal_GROWATT and CAN_Protocal_HOZNIE likewise count up to 0x10 and 0x11, the values of
 * NoInputSourceDisEnable and NoInputSourceEnable. At run time a ControlCategory is just its
 * number, so aliases cannot be told apart.
 */
using LorlaTec.Protocols;

namespace LorlaTec.Interface
{
    /// <summary>
    /// 适用于：Synchronous、Asynchronous、Ascii保护天行者
    /// </summary>
    public enum ControlCategory
    {
        /// <summary> 静态均衡禁用 </summary>
        StaticBalanceDisable = 0x03,
        /// <summary>静态均衡使能</summary>
        StaticBalanceEable = 0x02,
        /// <summary>系统锁定禁用</summary>
        SystemLockDisable = 0x04,
        /// <summary>系统锁定使能</summary>
        SystemLockEable,
        /// <summary>LED灯告警禁用</summary>
        LEDAlarmEnable,
        /// <summary>LED灯告警使能</summary>
        LEDAlarmDisable,
        /// <summary>选择高位档减限设定按钮</summary>
        SelectHighLimitGears,
        /// <summary>选择低位档减限设定按钮</summary>
        SelectLowLimitGears,


        /// <summary> 无输入源状态下：不关机</summary>
        NoInputSourceDisEnable=0x0010,
        /// <summary>无输入源状态下：关机</summary>
        NoInputSourceEnable = 0x0011,


        /// <summary>限流禁用</summary>
        LimitEnable = 0x0A,
        /// <summary>限流使能</summary>
        LimitDisable,
        /// <summary>蜂鸣报警禁用</summary>
        BeepAlarmEnable,
        /// <summary>蜂鸣报警使能</summary>
        BeepAlarmDisable,

        /// <summary>CAN1:PACE_CAN_TY</summary>  //14
        CAN_Protocal_PACE = 0x0E,
        /// <summary>CAN1:PYLON_CAN_TY</summary>
        CAN_Protocal_PYLON,
        /// <summary>CAN1:GROWATT_MIN_3000TL_X1_CAN</summary>
        CAN_Protocal_GROWATT,
        /// <summary>CAN1:HOZNIE_CAN_TY</summary>
        CAN_Protocal_HOZNIE,
        ///<summary>CAN1:SOFAR_CAN_TY</summary>
        CAN_Protocal_SOFAR,
        /// <summary>外置通信锁定使能</summary>
        CommLock_Enable,
        /// <summary>外置通信锁定禁用</summary>
        CommLock_Disable,

        /// <summary>兼容Soldershts2锂电池管理功能</summary> //21
        Soldershts2_Enable = 0x15,
        /// <summary>禁用兼容Soldershts2锂电池管理功能</summary>
        Soldershts2_Disable,


        /// <summary>B35 禁用Wifi 功能</summary>
        B35_Wifi_Disable =0x30,

        // The protocol classes' names for the two states of the "0x99_0809" check box (限流档位;
        // SystemCfgs[3].Configs[1] in the Protocals/ classes): checked sends 0x08, unchecked 0x09,
        // as HS004_OT005_RN_UART_V10, TALREBEX_232_MSL_V10 and TALREBEX_232_BP_V29_51331 cast them.
        // Each line: checked name, unchecked name.
        充电限流档位使能 = 0x08, 充电限流档位关闭 = 0x09,
        /// <summary>
        /// enable, Enable and ENABLE are separate names because C# is case-sensitive, but all equal
        /// 0x08; a switch can list only one name per value, because two case labels with the same
        /// constant do not compile.
        /// </summary>
        enable = 0x08, disable = 0x09,
        Start = 0x08, StopCharging = 0x09,
        CurrentLimitControOn = 0x08, CurrentLimitControOff = 0x09,
        limit_current_LOW = 0x08, limit_current_NORMAL = 0x09,
        设置0x99保护001A002F参数工步 = 0x08, 设置0x99保护001A002F参数无工步 = 0x09,
        LimitCurrentStart = 0x08, LimitCurrentStop = 0x09,
        CurrentLimitEnable = 0x08, CurrentLimitDisEnable = 0x09,
        Control = 0x08, Release = 0x09,
        LPOn = 0x08, LPOff = 0x09,
        法动 = 0x08, 恢复 = 0x09,
        /// <summary>
        /// The names carry no shared meaning: BOOTLOADER and Start are the same 0x08.
        /// </summary>
        BOOTLOADER = 0x08, DATA_MODE = 0x09,
        OnDefaultStatus = 0x08, OffDefaultStatus = 0x09,
        Pack_Heat_Start = 0x08, Pack_Heat_Stop = 0x09,
        功能开_8 = 0x08, 功能关_9 = 0x09,
        LimitGearOn = 0x08, LimitGearOff = 0x09,
        DischarageON = 0x08, DischarageOFF = 0x09,
        Opence2150 = 0x08, Close2150 = 0x09,
        CellControl = 0x08, CellBalance = 0x09,
        打开限流指令 = 0x08, 关闭限流指令 = 0x09,
        OpenBalance = 0x08, CloseBalance = 0x09,
        过充开 = 0x08, 过充关 = 0x09,
        开启限制档位 = 0x08, 解除限制档位 = 0x09,
        打开限流 = 0x08, 关闭限流 = 0x09,
        /// <summary>
        /// Because many names share a value, Enum.ToString on 0x08 returns one of them and which
        /// one is not fixed, so text built from the name may show another protocol's word; compare
        /// values instead.
        /// </summary>
        Open = 0x08, Close = 0x09,
        开启保护板 = 0x08, 关闭保护板 = 0x09,
        EnableLimit = 0x08, DisableLimit = 0x09,
        Enable = 0x08, DisEnable = 0x09,
        OpenCurrentLimit = 0x08, CloseCurrentLimit = 0x09,
        RunCurrLimited = 0x08, StopCurrLimited = 0x09,
        UnLock01 = 0x08, UnLock12 = 0x09,
        LimitPressureSection1 = 0x08, LimitPressureSection20 = 0x09,
        // TALREBEX_232_PND_V11 sends 关闭 when checked and 开启 when not; these values follow
        // HS001_PC_232_BP_UN_DATA_V31_41814, which sends 开启 when checked.
        开启 = 0x08, 关闭 = 0x09,
        STARTCURRENTSET = 0x08, STARTCURRENTCANCEL = 0x09,
        BBPowerOn = 0x08, BBPowerOff = 0x09,
        /// <summary>
        /// Names that contain a protocol class name, like these and HS000_PC_485V01_Gear_Open, are
        /// still plain aliases for 0x08 and 0x09.
        /// </summary>
        HS001_PC_232_BP_UN_DATA_V34_QianYin = 0x08, HS001_PC_232_BP_UN_DATA_V34_BuQianYin = 0x09,
        B35_LimitGear_On = 0x08, B35_LimitGear_Off = 0x09,
        BCONNET_Limit_Gear_Open = 0x08, BCONNET_Limit_Gear_Close = 0x09,
        HS000_PC_485V01_Gear_Open = 0x08, HS000_PC_485V01_Gear_Close = 0x09,
        B35_Air_Filter_ON = 0x08, B35_Air_Filter_OFF = 0x09,
        限流启用 = 0x08, 限流禁用 = 0x09,
        LIMITOPEN = 0x08, LIMITCLOSE = 0x09,
        /// <summary>
        /// Level_5_Current is 0x08 and Level_4_Current 0x09, so the digits in a name say nothing
        /// about its code.
        /// </summary>
        Level_5_Current = 0x08, Level_4_Current = 0x09,
        CurrentLimitedGearOpen = 0x08, CurrentLimitedGearClose = 0x09,
        功率测试模式开启 = 0x08, 功率测试模式关闭 = 0x09,
        BQH = 0x08, BQJ = 0x09,
        /// <summary>
        /// The value, not the wording, fixes the state: here a closing word is 0x08, as with
        /// CloseLimitModeM, TSOFF, 关闭加热丝, B35_CurrentLimit_Disable and DisableLimitingCurrent.
        /// </summary>
        CloseCharge = 0x08, CloseDischarge = 0x09,
        B35_Current_Limit_Restore = 0x08, B35_Current_Limit_Default = 0x09,
        B35_CurrentLimit_Disable = 0x08, B35_CurrentLimit_Enable = 0x09,
        Switch_Limit_Current_ON = 0x08, Switch_Limit_Current_OFF = 0x09,
        ControlCurrentLimitActive = 0x08, ControlCurrentLimitDisabled = 0x09,
        CurrentLimit_Working_Mode_ON = 0x08, Current_Limit_Working_Mode_OFF = 0x09,
        KeepWorking = 0x08, KeepStop = 0x09,
        LimitGearOpen = 0x08, LimitGearClose = 0x09,
        BatteryCapacity_LimitGear_Open = 0x08, BatteryCapacity_LimitGear_Close = 0x09,
        AMOE = 0x08, AMOD = 0x09,
        EnableLowLimitCurrentOutput = 0x08, DisableLowLimitCurrentOutput = 0x09,
        开启电流限制档位启用 = 0x08, 开启电流限制档位禁用 = 0x09,
        AutoChargingContorl = 0x08, AutoChargingMannualContorl = 0x09,
        开限流 = 0x08, 关限流 = 0x09,
        currentLimitSwitchOn = 0x08, currentLimitSwitchOff = 0x09,
        Start_T5_0809 = 0x08, Failure_T6_0809 = 0x09,
        B35_Autodomain_Enable = 0x08, B35_Autodomain_Disable = 0x09,
        CalibratingCurrent = 0x08, CloseCalibratingCurrent = 0x09,
        CloseLimitModeM = 0x08, OpenLimitModeM = 0x09,
        自动工作 = 0x08, 自动休眠 = 0x09,
        LimitGearEnable = 0x08, LimitGearDisable = 0x09,
        SetLimitCurrentGear_ON = 0x08, SetLimitCurrentGear_OFF = 0x09,
        EnableCurrentLimit = 0x08, DisEnableCurrentLimit = 0x09,
        ENABLE = 0x08, NOT_ENABLE = 0x09,
        WindOn = 0x08, WindOff = 0x09,
        EnableDirtyDataComplement = 0x08, PreventDirtyDataComplement = 0x09,
        EFFECTIVE = 0x08, CANCEL = 0x09,
        DischargeMOSEnable = 0x08, DisenableChargeMOS = 0x09,
        自动Nonzero = 0x08, 自动Zero = 0x09,
        AllFET_ON = 0x08, AllFET_OFF = 0x09,
        限流保护开启 = 0x08, 关闭限流保护 = 0x09,
        OpenLimitGear = 0x08, CloseLimitGear = 0x09,
        /// <summary>
        /// A lone alias for 0x09 with no 0x08 name on its line; Disable and Clearance below are the
        /// same.
        /// </summary>
        DisableCurrentLimit = 0x09,
        BlueToothOn = 0x08, BlueToothOff = 0x09,
        Disable = 0x09,
        LimitFunctionAutoOn = 0x08, LimitFunctionAutoOff = 0x09,
        limit = 0x08, unlimit = 0x09,
        CellLimitEnabled = 0x08, CellLimitDisabled = 0x09,
        openprechg = 0x08, closeprechg = 0x09,
        Clearance = 0x09,
        ONPACK = 0x08, OFFPACK = 0x09,
        OpenStraightCharging = 0x08, CloseStraightCharging = 0x09,
        去掉限电流档位配置 = 0x08, 限制电流档位配置 = 0x09,
        限流开启 = 0x08, 限流关闭 = 0x09,
        Custom_Open_Limit_Gear = 0x08, Custom_Close_Limit_Gear = 0x09,
        ON = 0x08, OFF = 0x09,
        TSOFF = 0x08, TSON = 0x09,
        LIMIT_CURRENT = 0x08, NO_LIMIT_CURRENT = 0x09,
        DisableLimitingCurrent = 0x08, EnableLimitingCurrent = 0x09,
        Unlock_Gear = 0x08, Lock_Gear = 0x09,
        开 = 0x08, 关 = 0x09,
        EVTURNON = 0x08, EVTURNOFF = 0x09,
        ACTIVATE_400A_HV = 0x08, DEACTIVATE_400A_HV = 0x09,
        关闭加热丝 = 0x08, 开启加热丝 = 0x09,
        Discharge = 0x08, ChargeMOSClose = 0x09,
        ChargingCurrentLimitConfig = 0x08, DischargingCurrentLimitConfig = 0x09,
        HighCurrent = 0x08, LowCurrent = 0x09,
        SetPowerOn = 0x08, SetPowerOff = 0x09,
        开启SOC恒压限流 = 0x08, 关闭SOC恒压限流 = 0x09,
        /// <summary>
        /// Both words read as a reset, yet they carry the two different values.
        /// </summary>
        Reset = 0x08, PowerReset = 0x09,
        BmsOnLowCurrent = 0x08, BmsOffLowCurrent = 0x09,
        CarrierPhaseSignalGearSwitchON = 0x08, CarrierPhaseSignalGearSwitchOFF = 0x09,
        StartLimit = 0x08, StopLimit = 0x09,
        上大 = 0x08, 上小 = 0x09,
        D1handOpenLimitedFunction = 0x08, D1handCloseLimitedFunction = 0x09,
        ChargeMos = 0x08, DisChargeMos = 0x09,
        LimitingGearEnable = 0x08, LimitingGearDisable = 0x09,
        StartUpLimit = 0x08, CloseLimit = 0x09,
        萍恩限流档位解锁 = 0x08, 萍恩限流档位锁止 = 0x09,
        BIT8 = 0x08, BIT9 = 0x09,
        OpenReleaseControl = 0x08, CloseReleaseControl = 0x09,
        PowerTrunk_On = 0x08, PowerTrunk_Off = 0x09,
        EnableLimitingGear = 0x08, DisableLimitingGear = 0x09,
        Protect = 0x08, UnProtect = 0x09,
        充放电开启 = 0x08, 充放电关闭 = 0x09,
        /// <summary>
        /// Every entry is assigned explicitly, so deleting a pair shifts no other value. The
        /// entries after this one are not 0x08/0x09, and the 0x0Fxx codes exceed a byte, so a
        /// (byte) cast of 0x0F04 leaves 0x04.
        /// </summary>
        EnableLimitCurrent = 0x08, DisableLimitCurrent = 0x09,

        /// <summary>以太网参数帧的命令码，BS_PACE_RS485_LS_V11 同一帧发送 0xF2</summary>
        ERP = 0xF2,
        /// <summary>B35 子命令：蓝牙名称（HS001_PC_232_BP_UN_DATA_V34 发送 0x0F04）</summary>
        B35_Zigbee_SetSendbule_name = 0x0F04,
        /// <summary>B35 子命令：SSID（HS001_PC_232_BP_UN_DATA_V34 发送 0x0F05）</summary>
        B35_Wifi_SetSendbule_name = 0x0F05,
        /// <summary>B35 子命令：连接网络（HS001_PC_232_BP_UN_DATA_V34 发送 0x0F03）</summary>
        B35_Zigbee_ConnectServer = 0x0F03
    }
}
