/*
 * Holds the pack's on/off flags as change-notifying properties in three groups: states taken from
 * the reply, switch states that the protocol pushes through the Update* methods, and Show* flags
 * that decide which items appear. Every setter goes through ObservableObject.Set, which stores the
 * value and raises PropertyChanged only when it differs from the stored one, so a repeated reply
 * with the same bits sends no notifications. Nothing here reads a frame or computes anything; the
 * class only keeps what callers assign. All flags start false, so before the first reply every
 * state reads off and every item is hidden.
 */
using GalaSoft.MvvmLight;

namespace LorlaTec.Common
{
    /// <summary>
    /// PACK 开关状态：告警应答（0x44）的状态位解析到这里，监控页绑定显示。
    /// Show* 决定某一项是否显示，由协议的 InitMonitoringData 设置。
    /// </summary>
    public class PACKStates : ObservableObject
    {
        #region 状态

        /// <summary>
        /// Backing field. A bool starts false, so this state reads as off until a reply assigns it.
        /// </summary>
        private bool _nomalChargeCurrent;
        public bool NomalChargeCurrent
        {
            get => _nomalChargeCurrent;
            // Set compares the new value with the field, and only on a change stores it and raises
            // PropertyChanged under the name given; nameof keeps that name equal to the property,
            // so bindings must use the spelling as it stands.
            set => Set(nameof(NomalChargeCurrent), ref _nomalChargeCurrent, value);
        }

        private bool _nomalDisChargeCurrent;
        public bool NomalDisChargeCurrent
        {
            get => _nomalDisChargeCurrent;
            // Separate from NomalChargeCurrent; each has its own field and notification, and
            // setting one leaves the other untouched.
            set => Set(nameof(NomalDisChargeCurrent), ref _nomalDisChargeCurrent, value);
        }

        private bool _aCin;
        public bool ACin
        {
            get => _aCin;
            set => Set(nameof(ACin), ref _aCin, value);
        }

        private bool _fullyCharge;
        public bool FullyCharge
        {
            get => _fullyCharge;
            // Like every state here, it has no validation or side effect: whatever bool the caller
            // assigns is what the page sees.
            set => Set(nameof(FullyCharge), ref _fullyCharge, value);
        }

        private bool _limit;
        public bool Limit
        {
            // Limit in this group and LimitEnable in the switch group are two independent fields;
            // updating the switch through UpdateLimitEnable does not change Limit.
            get => _limit;
            set => Set(nameof(Limit), ref _limit, value);
        }

        private bool _heater;
        public bool Heater
        {
            // UpdateHeaterEnable lands here, so HeaterEnable in the switch group keeps its own
            // value and changes only when assigned directly.
            get => _heater;
            set => Set(nameof(Heater), ref _heater, value);
        }

        private bool _bTStatus;
        public bool BTStatus
        {
            // Like most state flags, this has no Update* wrapper (only Heater and StaticBalance
            // are written by one); callers assign the property, which raises the same
            // notification.
            get => _bTStatus;
            set => Set(nameof(BTStatus), ref _bTStatus, value);
        }

        private bool _wIFIStatus;
        public bool WIFIStatus
        {
            get => _wIFIStatus;
            set => Set(nameof(WIFIStatus), ref _wIFIStatus, value);
        }

        private bool _commLock;
        public bool CommLock
        {
            get => _commLock;
            // Distinct from CommLockEnable in the switch group, which UpdateCommLockEnable writes;
            // the two can hold different values and each notifies on its own.
            set => Set(nameof(CommLock), ref _commLock, value);
        }

        private bool _gyroscopeLock;
        public bool GyroscopeLock
        {
            get => _gyroscopeLock;
            set => Set(nameof(GyroscopeLock), ref _gyroscopeLock, value);
        }

        private bool _lockStateLock;
        public bool LockStateLock
        {
            get => _lockStateLock;
            // LockStateLock, CommLock and GyroscopeLock are three separate state fields; none of
            // them is written by UpdateSystemLockEnable, which sets SystemLockEnable.
            set => Set(nameof(LockStateLock), ref _lockStateLock, value);
        }

        private bool _soldershts1;
        public bool Soldershts1
        {
            get => _soldershts1;
            // Soldershts1 and Soldershts2 are the states; Soldershts1Enable and Soldershts2Enable
            // are separate switch fields, each written by its own Update method.
            set => Set(nameof(Soldershts1), ref _soldershts1, value);
        }

        private bool _soldershts2;
        public bool Soldershts2
        {
            get => _soldershts2;
            set => Set(nameof(Soldershts2), ref _soldershts2, value);
        }

        private bool _staticBalance;
        public bool StaticBalance
        {
            // Placed among the states, yet also written by UpdateStaticBalance at the end of the
            // switch group; both routes use this setter, so either one refreshes the page.
            get => _staticBalance;
            set => Set(nameof(StaticBalance), ref _staticBalance, value);
        }

        #endregion

        #region 开关：由应答更新，Update* 只刷新显示

        private bool _chargeMOSState;
        public bool ChargeMOSState
        {
            // Each switch below has an Update* method that only assigns the property, so calling
            // the method and setting the property have the same effect, notification included.
            get => _chargeMOSState;
            set => Set(nameof(ChargeMOSState), ref _chargeMOSState, value);
        }

        private bool _disChargeMOSState;
        public bool DisChargeMOSState
        {
            get => _disChargeMOSState;
            set => Set(nameof(DisChargeMOSState), ref _disChargeMOSState, value);
        }

        private bool _beepAlarmEnable;
        public bool BeepAlarmEnable
        {
            get => _beepAlarmEnable;
            set => Set(nameof(BeepAlarmEnable), ref _beepAlarmEnable, value);
        }

        private bool _lEDAlarmEnable;
        public bool LEDAlarmEnable
        {
            get => _lEDAlarmEnable;
            set => Set(nameof(LEDAlarmEnable), ref _lEDAlarmEnable, value);
        }

        private bool _limitEnable;
        public bool LimitEnable
        {
            get => _limitEnable;
            set => Set(nameof(LimitEnable), ref _limitEnable, value);
        }

        private bool _heaterEnable;
        public bool HeaterEnable
        {
            get => _heaterEnable;
            set => Set(nameof(HeaterEnable), ref _heaterEnable, value);
        }

        private bool _systemLockEnable;
        public bool SystemLockEnable
        {
            get => _systemLockEnable;
            set => Set(nameof(SystemLockEnable), ref _systemLockEnable, value);
        }

        private bool _commPassiveEnableLimitCurrent1;
        public bool CommPassiveEnableLimitCurrent1
        {
            get => _commPassiveEnableLimitCurrent1;
            // The 1-suffixed flag and CommPassiveEnableLimitCurrent just below are separate fields
            // with separate Update methods; one reply can set them to different values.
            set => Set(nameof(CommPassiveEnableLimitCurrent1), ref _commPassiveEnableLimitCurrent1, value);
        }

        private bool _commPassiveEnableLimitCurrent;
        public bool CommPassiveEnableLimitCurrent
        {
            get => _commPassiveEnableLimitCurrent;
            set => Set(nameof(CommPassiveEnableLimitCurrent), ref _commPassiveEnableLimitCurrent, value);
        }

        private bool _commCHGEnable;
        public bool CommCHGEnable
        {
            get => _commCHGEnable;
            set => Set(nameof(CommCHGEnable), ref _commCHGEnable, value);
        }

        private bool _fanEnable;
        public bool FanEnable
        {
            get => _fanEnable;
            set => Set(nameof(FanEnable), ref _fanEnable, value);
        }

        private bool _fireExEnable;
        public bool FireExEnable
        {
            get => _fireExEnable;
            set => Set(nameof(FireExEnable), ref _fireExEnable, value);
        }

        private bool _volDiffCHGEnable;
        public bool VolDiffCHGEnable
        {
            get => _volDiffCHGEnable;
            set => Set(nameof(VolDiffCHGEnable), ref _volDiffCHGEnable, value);
        }

        private bool _commEnableNoInputSource;
        public bool CommEnableNoInputSource
        {
            get => _commEnableNoInputSource;
            // As with the passive limit pair, CommEnableNoInputSource and CommEnableNoInputSource2
            // are stored and notified independently.
            set => Set(nameof(CommEnableNoInputSource), ref _commEnableNoInputSource, value);
        }

        private bool _commEnableNoInputSource2;
        public bool CommEnableNoInputSource2
        {
            get => _commEnableNoInputSource2;
            set => Set(nameof(CommEnableNoInputSource2), ref _commEnableNoInputSource2, value);
        }

        private bool _commLockEnable;
        public bool CommLockEnable
        {
            get => _commLockEnable;
            set => Set(nameof(CommLockEnable), ref _commLockEnable, value);
        }

        private bool _commEnableIdleSleep;
        public bool CommEnableIdleSleep
        {
            get => _commEnableIdleSleep;
            set => Set(nameof(CommEnableIdleSleep), ref _commEnableIdleSleep, value);
        }

        private bool _commEnableLimitCurrent;
        public bool CommEnableLimitCurrent
        {
            get => _commEnableLimitCurrent;
            set => Set(nameof(CommEnableLimitCurrent), ref _commEnableLimitCurrent, value);
        }

        private bool _soldershts1Enable;
        public bool Soldershts1Enable
        {
            get => _soldershts1Enable;
            set => Set(nameof(Soldershts1Enable), ref _soldershts1Enable, value);
        }

        private bool _soldershts2Enable;
        public bool Soldershts2Enable
        {
            get => _soldershts2Enable;
            set => Set(nameof(Soldershts2Enable), ref _soldershts2Enable, value);
        }

        private bool _weakCurrent;
        public bool WeakCurrent
        {
            get => _weakCurrent;
            // Named without Enable, but grouped with the switches and written by UpdateWeakCurrent
            // like them.
            set => Set(nameof(WeakCurrent), ref _weakCurrent, value);
        }

        /// <summary>充电MOS</summary>
        public void UpdateChargeMOSState(bool value)
        {
            // Goes through the property, not _chargeMOSState, so the change check and
            // PropertyChanged still run; writing the field would change the value without
            // refreshing the page. A second call with the same value raises nothing.
            ChargeMOSState = value;
        }

        /// <summary>放电MOS</summary>
        public void UpdateDisChargeMOSState(bool value)
        {
            DisChargeMOSState = value;
        }

        /// <summary>蜂鸣告警</summary>
        public void UpdateBeepAlarmEnable(bool value)
        {
            BeepAlarmEnable = value;
        }

        /// <summary>LED 告警</summary>
        public void UpdateLEDAlarmEnable(bool value)
        {
            LEDAlarmEnable = value;
        }

        /// <summary>限流</summary>
        public void UpdateLimitEnable(bool value)
        {
            // Sets LimitEnable only; the Limit state and the ShowLimit and ShowLimitSwitch flags
            // are not affected.
            LimitEnable = value;
        }

        /// <summary>加热：协议传入的是 0x44 交换指令状态 b7（加热状态），即监控页加热项（Showheater）显示的 Heater</summary>
        public void UpdateHeaterEnable(bool value)
        {
            Heater = value;
        }

        /// <summary>系统锁定</summary>
        public void UpdateSystemLockEnable(bool value)
        {
            SystemLockEnable = value;
        }

        /// <summary>被动限流1</summary>
        public void UpdateCommPassiveEnableLimitCurrent1(bool value)
        {
            CommPassiveEnableLimitCurrent1 = value;
        }

        /// <summary>被动限流</summary>
        public void UpdateCommPassiveEnableLimitCurrent(bool value)
        {
            // Touches only the unsuffixed flag; CommPassiveEnableLimitCurrent1 needs its own call.
            CommPassiveEnableLimitCurrent = value;
        }

        /// <summary>通讯充电</summary>
        public void UpdateCommCHGEnable(bool value)
        {
            CommCHGEnable = value;
        }

        /// <summary>风扇</summary>
        public void UpdateFanEnable(bool value)
        {
            // Every Update* method is the same one-line assignment; none checks the value or ties
            // two flags together, so any coupling between switches has to come from the caller.
            FanEnable = value;
        }

        /// <summary>灭火</summary>
        public void UpdateFireExEnable(bool value)
        {
            FireExEnable = value;
        }

        /// <summary>压差充电</summary>
        public void UpdateVolDiffCHGEnable(bool value)
        {
            VolDiffCHGEnable = value;
        }

        /// <summary>无输入源关机</summary>
        public void UpdateCommEnableNoInputSource(bool value)
        {
            CommEnableNoInputSource = value;
        }

        /// <summary>无输入源关机2</summary>
        public void UpdateCommEnableNoInputSource2(bool value)
        {
            // Writes only the 2-suffixed field; CommEnableNoInputSource keeps its value.
            CommEnableNoInputSource2 = value;
        }

        /// <summary>通讯锁定</summary>
        public void UpdateCommLockEnable(bool value)
        {
            // Updates CommLockEnable only; the CommLock state stays as it was.
            CommLockEnable = value;
        }

        /// <summary>空闲休眠</summary>
        public void UpdateCommEnableIdleSleep(bool value)
        {
            CommEnableIdleSleep = value;
        }

        /// <summary>通讯限流</summary>
        public void UpdateCommEnableLimitCurrent(bool value)
        {
            CommEnableLimitCurrent = value;
        }

        /// <summary>Soldershts1</summary>
        public void UpdateSoldershts1Enable(bool value)
        {
            // Writes the Enable field, not the Soldershts1 state, which has no Update method and
            // changes only by direct assignment.
            Soldershts1Enable = value;
        }

        /// <summary>Soldershts2</summary>
        public void UpdateSoldershts2Enable(bool value)
        {
            Soldershts2Enable = value;
        }

        /// <summary>弱电</summary>
        public void UpdateWeakCurrent(bool value)
        {
            WeakCurrent = value;
        }

        /// <summary>静态均衡</summary>
        public void UpdateStaticBalance(bool value)
        {
            // Unlike the other Update* methods, this one sets a property from the state group, and
            // the notification is raised under the name StaticBalance.
            StaticBalance = value;
        }
        #endregion

        #region 显示

        private bool _showACin;
        public bool ShowACin
        {
            // Show* flags control visibility only; they never touch the matching state, which
            // keeps updating and notifying while its item is hidden.
            get => _showACin;
            set => Set(nameof(ShowACin), ref _showACin, value);
        }

        private bool _showChargeMOSState;
        public bool ShowChargeMOSState
        {
            get => _showChargeMOSState;
            // Hiding the item does not stop UpdateChargeMOSState; the value keeps changing and is
            // current when this flag turns true again.
            set => Set(nameof(ShowChargeMOSState), ref _showChargeMOSState, value);
        }

        private bool _showDisChargeMOSState;
        public bool ShowDisChargeMOSState
        {
            get => _showDisChargeMOSState;
            set => Set(nameof(ShowDisChargeMOSState), ref _showDisChargeMOSState, value);
        }

        private bool _showSoldershts;
        public bool ShowSoldershts
        {
            // Only one Show flag exists here for the Soldershts items, against two state and two
            // switch properties.
            get => _showSoldershts;
            set => Set(nameof(ShowSoldershts), ref _showSoldershts, value);
        }

        private bool _showfullyCharge;
        public bool ShowfullyCharge
        {
            get => _showfullyCharge;
            // ShowfullyCharge, Showheater, ShownomalChargeCurrent and ShownomalDisChargeCurrent
            // start with a lowercase letter after Show; binding paths should use these names
            // exactly as spelled.
            set => Set(nameof(ShowfullyCharge), ref _showfullyCharge, value);
        }

        private bool _showheater;
        public bool Showheater
        {
            get => _showheater;
            // Showheater and ShowheaterSwitch are separate flags and can be set independently.
            set => Set(nameof(Showheater), ref _showheater, value);
        }

        private bool _showLimit;
        public bool ShowLimit
        {
            get => _showLimit;
            set => Set(nameof(ShowLimit), ref _showLimit, value);
        }

        private bool _showStaticBalance;
        public bool ShowStaticBalance
        {
            get => _showStaticBalance;
            set => Set(nameof(ShowStaticBalance), ref _showStaticBalance, value);
        }

        private bool _shownomalChargeCurrent;
        public bool ShownomalChargeCurrent
        {
            get => _shownomalChargeCurrent;
            set => Set(nameof(ShownomalChargeCurrent), ref _shownomalChargeCurrent, value);
        }

        private bool _shownomalDisChargeCurrent;
        public bool ShownomalDisChargeCurrent
        {
            get => _shownomalDisChargeCurrent;
            set => Set(nameof(ShownomalDisChargeCurrent), ref _shownomalDisChargeCurrent, value);
        }

        private bool _showCommCHG;
        public bool ShowCommCHG
        {
            get => _showCommCHG;
            set => Set(nameof(ShowCommCHG), ref _showCommCHG, value);
        }

        private bool _showVolDiffCHG;
        public bool ShowVolDiffCHG
        {
            get => _showVolDiffCHG;
            set => Set(nameof(ShowVolDiffCHG), ref _showVolDiffCHG, value);
        }

        private bool _showCommLock;
        public bool ShowCommLock
        {
            get => _showCommLock;
            set => Set(nameof(ShowCommLock), ref _showCommLock, value);
        }

        private bool _showWeakCurrent;
        public bool ShowWeakCurrent
        {
            get => _showWeakCurrent;
            set => Set(nameof(ShowWeakCurrent), ref _showWeakCurrent, value);
        }

        private bool _showFireEx;
        public bool ShowFireEx
        {
            get => _showFireEx;
            set => Set(nameof(ShowFireEx), ref _showFireEx, value);
        }

        private bool _showheaterSwitch;
        public bool ShowheaterSwitch
        {
            get => _showheaterSwitch;
            set => Set(nameof(ShowheaterSwitch), ref _showheaterSwitch, value);
        }

        private bool _showLEDAlarmSwitch;
        public bool ShowLEDAlarmSwitch
        {
            get => _showLEDAlarmSwitch;
            // The *Switch flags sit beside the state ones (ShowLimit versus ShowLimitSwitch), each
            // with its own field and notification.
            set => Set(nameof(ShowLEDAlarmSwitch), ref _showLEDAlarmSwitch, value);
        }

        private bool _showBeepAlarmSwitch;
        public bool ShowBeepAlarmSwitch
        {
            get => _showBeepAlarmSwitch;
            set => Set(nameof(ShowBeepAlarmSwitch), ref _showBeepAlarmSwitch, value);
        }

        private bool _showLimitSwitch;
        public bool ShowLimitSwitch
        {
            get => _showLimitSwitch;
            set => Set(nameof(ShowLimitSwitch), ref _showLimitSwitch, value);
        }

        private bool _showForcedSleep;
        public bool ShowForcedSleep
        {
            get => _showForcedSleep;
            set => Set(nameof(ShowForcedSleep), ref _showForcedSleep, value);
        }

        private bool _showGyroscopeLock;
        public bool ShowGyroscopeLock
        {
            get => _showGyroscopeLock;
            set => Set(nameof(ShowGyroscopeLock), ref _showGyroscopeLock, value);
        }

        private bool _showPassiveEnableLimitCurrent1;
        public bool ShowPassiveEnableLimitCurrent1
        {
            get => _showPassiveEnableLimitCurrent1;
            set => Set(nameof(ShowPassiveEnableLimitCurrent1), ref _showPassiveEnableLimitCurrent1, value);
        }

        private bool _showEnableIdleSleep;
        public bool ShowEnableIdleSleep
        {
            get => _showEnableIdleSleep;
            // Pairs by name with CommEnableIdleSleep, which UpdateCommEnableIdleSleep sets;
            // visibility and value stay independent.
            set => Set(nameof(ShowEnableIdleSleep), ref _showEnableIdleSleep, value);
        }

        private bool _showNoInputSourceAlarm;
        public bool ShowNoInputSourceAlarm
        {
            get => _showNoInputSourceAlarm;
            set => Set(nameof(ShowNoInputSourceAlarm), ref _showNoInputSourceAlarm, value);
        }

        private bool _showReset;
        public bool ShowReset
        {
            get => _showReset;
            // Like every Show* flag, it starts false, so its item stays hidden until
            // InitMonitoringData sets it true.
            set => Set(nameof(ShowReset), ref _showReset, value);
        }

        #endregion
    }
}
