using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// Extends the V10 protocol, keeping all inherited setting packs and adding one writable
    /// heating-release entry to the parameter settings.
    /// </summary>
    public class OT047_XY_UART_HS001_V11 : OT047_XY_UART_HS001_V10
    {
        public OT047_XY_UART_HS001_V11(BMS bms) : base(bms)
        {
            ProtocolSerial = 71;
            ProtocolVersion = 17;
            CustomSerial = 0;

            // The Contains check keeps the protocol list free of duplicates if this instance is
            // already registered.
            if (!BmsInstance.Protocols.Contains(this))
            {
                BmsInstance.Protocols.Add(this);
            }
        }

        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Base packs are built first so the new entry is appended after the inherited
            // parameter settings.
            var systemSettingPacks = base.GenSystemSettingPack();

            var paramSettingsPack = systemSettingPacks.GetSystemSettingPackExtensions(GlobalMaster.GetStringResourceByKey(nameof(ParameterSetting)));

            var param5_4 = new SystemConfig($"{nameof(ParameterSetting)}" + $"{nameof(ParameterSetting.MO_HeatingReleaseControl)}", GlobalMaster.GetStringResourceByKey(nameof(ParameterSetting.MO_Heating), nameof(ParameterSetting.ReleaseControl)), 0);
            param5_4.CanWrite = true;
            // Writing sends control command 0x33 through the connection-checked transfer queue.
            param5_4.Write = new RelayCommand(() => GlobalMaster.CheckConnect2TransferEnqueue(ControlCommand(0x33)));
            paramSettingsPack.Configs.Add(param5_4);

            return systemSettingPacks;
        }

        /// <summary>
        /// The key names the row above joins with nameof; ParameterSetting is the key of V10's parameter page.
        /// </summary>
        private enum ParameterSetting { MO_HeatingReleaseControl, MO_Heating, ReleaseControl }

        /// <summary>
        /// The control command (0x99) with category as its data byte, sent to BmsInstance.Adr as the C_0xXXH commands are.
        /// </summary>
        public SendPack ControlCommand(byte category)
        {
            return ControlCommand((ControlCategory)category, BmsInstance.Adr);
        }
    }
}
