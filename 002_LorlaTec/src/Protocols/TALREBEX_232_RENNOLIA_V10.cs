using Autofac;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Win32;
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
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

#nullable disable
namespace LorlaTec.Protocols
{
  public partial class TALREBEX_232_RENNOLIA_V10 : RS232Protocal
  {
      /// <summary>
      /// 系统设定页：应答 0x7B 的五个分温度段循环次数（SystemCfgs[8]，行同 TALREBEX_232_RENNOLIA_V11）。
      /// </summary>
      public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
      {
          // The base pages are built first, so the cycle-count page is appended after all of them.
          var packs = base.GenSystemSettingPack();
          // Each band string is used twice: it is appended to "SysConfig_Circle" to form the row
          // key, and it is put in front of the localized "SysConfig_CircleTimes" text to form the
          // label. For example, "0℃-15℃" gives the key "SysConfig_Circle0℃-15℃". The rows keep the
          // array order, which is also the order in which case 123 reads its five counts.
          packs.Add(SystemPage(Text("SysConfig_Circle"), new[] { "-20℃-0℃", "0℃-15℃", "15℃-35℃", "35℃-50℃", "50℃-60℃" }
              .Select(band => SystemRow("SysConfig_Circle" + band, band + Text("SysConfig_CircleTimes"))).ToArray()));
          return packs;
      }

    /// <summary>
    /// Every case returns early when Bytes is null. Most cases call GlobalMaster.RestoreStatus
    /// before they parse. Each offset variable starts at 0 and is post-incremented, so for a 16-bit
    /// field the first byte read is the high byte: bytes 0x0E 0x10 give (14 &lt;&lt; 8) + 16 =
    /// 3600.
    /// </summary>
    public override void AnalyseData(Interface.RecivePack _rpack)
    {
      switch (_rpack.cmd)
      {
        // Identification reply: it needs at least 20 bytes. The whole payload is decoded as ASCII,
        // and NULs and spaces are removed before the result is stored as OldProtocol.
        case 0:
          if (_rpack.Bytes == null || _rpack.Bytes.Length < 20)
            break;
          GlobalMaster.RestoreStatus();
          string oldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
          BmsInstance.OldProtocol = oldProtocol;
          break;
        // Analog reply 66 (0x42). Only packs[0] of the parsed result is used, and it is written
        // into MonitoringData[SelectPack - 1], so SelectPack is treated as 1-based and must lie
        // within the list.
        case 66:
          if (_rpack.Bytes == null)
            break;
          PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
          // When packs[0] is null, control drops past this block to the length-error log and
          // counter further down.
          if (packAnalog != null && packAnalog.packs[0] != null)
          {
            // Sanity check: the sum of the cell voltages must lie within 80% to 120% of the
            // reported pack total, both in the parser's raw units. Worked example: a total of
            // 52000 accepts a sum between 41600 and 62400, so a sum of 51800 passes and a sum of
            // 30000 is discarded.
            double cellVoltageSum = 0.0;
            BmsInstance.CurrentAdr = _rpack.adr;
            foreach (double singleBatteryVoltage in packAnalog.packs[0].SingleBatteryVoltages)
              cellVoltageSum += singleBatteryVoltage;
            if (cellVoltageSum < packAnalog.packs[0].PackAllVoltage * 0.8 || cellVoltageSum > packAnalog.packs[0].PackAllVoltage * 1.2)
            {
              if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
              // errIndex counts discarded replies. A rejected frame leaves every monitoring field
              // as it was.
              BootStrapper.Resolve<TaskManager>().errIndex += 1;
              break;
            }
            // Raw values are scaled here: the voltages are divided by 1000 and the currents by
            // 100. For example, a PackAllVoltage of 52340 becomes 52.34, and a PackCurrent of
            // -1250 becomes -12.5. The sign of SelectCurrent is later read by case 68 to set the
            // charge and discharge flags.
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000.0;
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100.0;
            // The cell list is an observable collection, so it is rebuilt through the UI
            // dispatcher. The max, min and difference below are computed on this thread straight
            // from the parsed array, so they do not wait for that rebuild.
            if (packAnalog.packs[0].BatteryNum > 0)
            {
              DispatcherHelper.CheckBeginInvokeOnUI(() =>
              {
                // Alarm and balance flags from the previous list are carried over by position, so
                // they stay shown until the next 68 reply refreshes them. They are reused only
                // when the new cell count does not exceed the old one. With 16 old cells and 15
                // new ones the flags are kept; with 16 old and 17 new, every cell starts as
                // Unkonow and not balanced.
                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                {
                  List<PACKData.AlarmEnum> oldAlarms = new List<PACKData.AlarmEnum>();
                  List<bool> oldBalanced = new List<bool>();
                  foreach (SingleBatteryVoltage singleBattery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                  {
                    oldAlarms.Add(singleBattery.Alarm);
                    oldBalanced.Add(singleBattery.IsBalanced);
                  }
                  BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                  // The loop runs to BatteryNum, so SingleBatteryVoltages must hold at least that
                  // many entries.
                  for (int index = 0; index < packAnalog.packs[0].BatteryNum; ++index)
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(index + 1, packAnalog.packs[0].SingleBatteryVoltages[index], packAnalog.packs[0].BatteryNum <= oldAlarms.Count ? oldAlarms[index] : PACKData.AlarmEnum.Unkonow, packAnalog.packs[0].BatteryNum <= oldBalanced.Count ? oldBalanced[index] : false, false));
                }
                else
                {
                  BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                  for (int index = 0; index < packAnalog.packs[0].BatteryNum; ++index)
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(index + 1, packAnalog.packs[0].SingleBatteryVoltages[index]));
                }
              });
              // Array.IndexOf returns the first match, and 1 is added to give a 1-based cell
              // number. Example: [3.30, 3.35, 3.28] gives a max of 3.35 at cell 2, a min of 3.28
              // at cell 3, and a difference of 0.07.
              BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
              BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
              BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf<double>(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
              BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf<double>(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
              BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
            }
            // Raw temperatures are in tenths with an offset of 2730, converted as (raw - 2730) *
            // 0.1 and rounded to one decimal; a raw 2985 becomes 25.5. The last two sensors are
            // labelled MOS and ambient, and the ones before them are numbered probes.
            if (packAnalog.packs[0].TemperatureNum > 0)
            {
              DispatcherHelper.CheckBeginInvokeOnUI(() =>
              {
                // Here an old alarm is reused for each index below the old count, unlike the cell
                // list, which needs the whole new count to fit.
                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                {
                  List<PACKData.AlarmEnum> oldAlarms = new List<PACKData.AlarmEnum>();
                  foreach (TemperatureInfo temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                    oldAlarms.Add(temperature.Alarm);
                  BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                  for (int index = 0; index < packAnalog.packs[0].TemperatureNum; ++index)
                  {
                    // With TemperatureNum 6, indices 0 to 3 are labelled "TemperatureHeader" plus
                    // 1 to 4, index 4 is MOS and index 5 is ambient. With TemperatureNum 1, index
                    // 0 equals TemperatureNum - 1, so the only sensor gets the ambient label.
                    if (index < packAnalog.packs[0].TemperatureNum - 2)
                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (index + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[index] - 2730.0) * 0.1, 1), index < oldAlarms.Count<PACKData.AlarmEnum>() ? oldAlarms[index] : PACKData.AlarmEnum.Unkonow));
                    else if (index == packAnalog.packs[0].TemperatureNum - 2)
                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[index] - 2730.0) * 0.1, 1), index < oldAlarms.Count<PACKData.AlarmEnum>() ? oldAlarms[index] : PACKData.AlarmEnum.Unkonow));
                    else if (index == packAnalog.packs[0].TemperatureNum - 1)
                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[index] - 2730.0) * 0.1, 1), index < oldAlarms.Count<PACKData.AlarmEnum>() ? oldAlarms[index] : PACKData.AlarmEnum.Unkonow));
                  }
                }
                else
                {
                  // This is the first fill, used when the list is empty: the labels are the same,
                  // and no alarm is passed in.
                  BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                  for (int index = 0; index < packAnalog.packs[0].TemperatureNum; ++index)
                  {
                    if (index < packAnalog.packs[0].TemperatureNum - 2)
                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (index + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[index] - 2730.0) * 0.1, 1)));
                    else if (index == packAnalog.packs[0].TemperatureNum - 2)
                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[index] - 2730.0) * 0.1, 1)));
                    else if (index == packAnalog.packs[0].TemperatureNum - 1)
                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[index] - 2730.0) * 0.1, 1)));
                  }
                }
              });
            }
            // This is published after the scalar fields are set. The collection rebuilds queued
            // above may still be pending on the UI thread at this point.
            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
            GlobalMaster.RestoreStatus();
            break;
          }
          // This is reached only when the parser produced no packs[0].
          if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
          BootStrapper.Resolve<TaskManager>().errIndex += 1;
          break;
        // Alarm reply 68 (0x44). The whole parse runs inside try, so an exception from PACKAlarms
        // or from the indexing below is logged and counted in errIndex instead of leaving the
        // method.
        case 68:
          if (_rpack.Bytes == null)
            break;
          try
          {
            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
            if (packAlarms != null && packAlarms.packs[0] != null)
            {
              BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
              // BalancedStatus2Array turns the two equalisation bytes into one bool per cell,
              // which the loop below indexes by cell position.
              bool[] balanceFlags = BalancedStatus2Array(new byte[2]
              {
                packAlarms.packs[0].EqualisationStates1,
                packAlarms.packs[0].EqualisationStates2
              });
              // Alarms are applied only when the cell count equals the list built from the last 42
              // reply. The rebuild runs asynchronously on the UI thread, so a size mismatch means
              // the lists are not in step, and this reply's cell alarms are skipped. balanceFlags
              // holds one balance flag per cell, taken from the two equalisation bytes.
              if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
              {
                for (int index = 0; index < packAlarms.packs[0].SingleBatteryAlarms.Length; ++index)
                {
                  BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[index].Alarm = packAlarms.packs[0].SingleBatteryAlarms[index];
                  BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[index].IsBalanced = balanceFlags[index];
                }
              }
              // Temperature alarms use the same guard: they are applied only when the sensor count
              // matches the list built from the last 66 reply.
              if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
              {
                for (int index = 0; index < packAlarms.packs[0].TemperatureAlarms.Length; ++index)
                  BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[index].Alarm = packAlarms.packs[0].TemperatureAlarms[index];
              }
              // Bit tests on the status bytes. ProtectStates2 bit 128 means fully charged.
              // InstructionsStates bit 1 is limit, bit 2 is the charge MOS, bit 4 is the discharge
              // MOS, bit 32 is ACin and bit 128 is the heater. ErrStates2 bit 64 is the system
              // lock. For example, InstructionsStates 0x06 turns both MOS flags on and the other
              // flags off.
              BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 128) == 128;
              BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 2) == 2);
              BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 4) == 4);
              BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 128) == 128);
              BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 32) == 32;
              BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 1) == 1;
              BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ErrStates2 & 64) == 64);
              // The charge and discharge direction comes from the current stored by the last 66
              // reply, not from this payload. A current of exactly 0 clears both flags.
              BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
              BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
              // The ControlStates bits 32 and 16 are read inverted: a set bit turns the LED alarm
              // or the limit off. Bit 1 is read directly. ControlStates 0x21 gives LED alarm off,
              // beep on and limit on.
              BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarms.packs[0].ControlStates & 32) != 32);
              BmsInstance.PackStates.UpdateLimitEnable((packAlarms.packs[0].ControlStates & 16) != 16);
              BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 1) == 1);
              // The fault, protection and warning texts are stored per pack first and then copied
              // to the Current* fields for the selected pack. Only GetProtectStr also receives the
              // instruction byte.
              BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
              BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, new byte?(packAlarms.packs[0].InstructionsStates));
              BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
              BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
              BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
              BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
              // DefaultStatus allows a single seeding of setting "0x99_0809" from ControlStates
              // bit 8, inverted. It is then cleared, so later 68 replies leave that setting alone
              // until DefaultStatus is set again.
              if (this.DefaultStatus)
              {
                GlobalMaster.GetSystemConfig("0x99_0809").BValue = (packAlarms.packs[0].ControlStates & 8) != 8;
                this.DefaultStatus = false;
              }
              GlobalMaster.RestoreStatus();
              break;
            }
            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
              LogHelper.WriteLog("解析44命令失败,丢弃");
            BootStrapper.Resolve<TaskManager>().errIndex += 1;
            break;
          }
          catch (Exception ex)
          {
            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
              LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
            BootStrapper.Resolve<TaskManager>().errIndex += 1;
            break;
          }
        // Protocol list reply. The layout is a CAN count, that many serial bytes, an RS485 count
        // and that many serial bytes. For example, 02 01 05 01 03 gives CAN serials 1 and 5 and
        // RS485 serial 3. The entries are appended to the existing lists, and this case clears
        // neither list first.
        case 96:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          int serialOffset = 0;
          byte canCount = _rpack.Bytes[serialOffset++];
          BmsInstance.CANProtocolNumber = canCount;
          for (int index = 0; index < canCount; ++index)
            BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[serialOffset++]));
          byte rs485Count = _rpack.Bytes[serialOffset++];
          BmsInstance.RS485ProtocolNumber = rs485Count;
          for (int index = 0; index < rs485Count; ++index)
            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[serialOffset++]));
          break;
        // Protocol name reply. PACKCOMMAND from the request decides the parsing: [0] == 0 means
        // ASCII names, [1] == 1 selects the RS485 list and any other value selects CAN, and [2] is
        // the expected count. A reply whose count differs from [2] is ignored. Each entry is a
        // serial byte followed by a NUL-terminated name.
        case 97:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          int nameOffset = 0;
          byte nameCount = _rpack.Bytes[nameOffset++];
          bool isAscii = _rpack.PACKCOMMAND[0] == 0;
          if (nameCount == _rpack.PACKCOMMAND[2])
          {
            ObservableCollection<ProtocolItem> protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
            for (int index = 0; index < nameCount; ++index)
            {
              byte protocolNumber = _rpack.Bytes[nameOffset++];
              string name = "";
              if (isAscii)
              {
                // Bytes are read one at a time until a NUL or the end of the payload. The NUL is
                // consumed, so the offset then points at the next serial byte.
                while (nameOffset < _rpack.Bytes.Length)
                {
                  string character = Encoding.ASCII.GetString(_rpack.Bytes, nameOffset++, 1);
                  if (!(character == "\0"))
                    name += character;
                  else
                    break;
                }
              }
              else
              {
                // Bytes are collected up to a NUL. If the first byte's hex starts with "E" (lead
                // byte 0xE0 to 0xEF), the name is decoded as UTF-8; otherwise it is decoded as
                // GB2312. A name starting with 0xE5 goes to UTF-8, and one starting with 0xC4 goes
                // to GB2312.
                List<byte> nameBytes = new List<byte>();
                while (nameOffset < _rpack.Bytes.Length)
                {
                  byte nameByte = _rpack.Bytes[nameOffset++];
                  if (nameByte == 0)
                    break;
                  nameBytes.Add(nameByte);
                }
                name = !BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E") ? Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray()) : Encoding.UTF8.GetString(nameBytes.ToArray());
              }
              // Names are matched to list items by serial. A serial missing from the list is
              // skipped, so the 96 reply must have filled the list first.
              ProtocolItem protocolItem = protocolList.FirstOrDefault<ProtocolItem>(n => n.ProtocolSerial == protocolNumber);
              if (protocolItem != null)
                protocolItem.ProtocolName = name;
            }
            break;
          }
          break;
        // Current protocol selection reply. With exactly two bytes (a CAN serial and an RS485
        // serial), each serial is turned into its position in the matching list. If the serials 1
        // and 5 are listed and the byte is 5, CanProtocol becomes 1. A serial that is not found
        // leaves the earlier index unchanged.
        case 98:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          int selectionOffset = 0;
          if (_rpack.Bytes.Length == 2)
          {
            byte canProtocol = _rpack.Bytes[selectionOffset++];
            for (int index = 0; index < BmsInstance.CANProtocolList.Count<ProtocolItem>(); ++index)
            {
              if (BmsInstance.CANProtocolList[index].ProtocolSerial == canProtocol)
              {
                BmsInstance.ProtocolSetting.CanProtocol = index;
                break;
              }
            }
            byte rs485Protocol = _rpack.Bytes[selectionOffset++];
            for (int index = 0; index < BmsInstance.RS485ProtocolList.Count<ProtocolItem>(); ++index)
            {
              if (BmsInstance.RS485ProtocolList[index].ProtocolSerial == rs485Protocol)
              {
                BmsInstance.ProtocolSetting.RS485Protocol = index;
                break;
              }
            }
            BmsInstance.ProtocolSetting.Mode = -2;
            break;
          }
          // Any other payload length marks both selections as -1. Both branches set Mode to -2,
          // while case 235 uses -1 for its fallback.
          BmsInstance.ProtocolSetting.CanProtocol = -1;
          BmsInstance.ProtocolSetting.RS485Protocol = -1;
          BmsInstance.ProtocolSetting.Mode = -2;
          break;
        // Temperature-band cycle reply. The first byte is read past, then five 16-bit counts
        // follow in band order from -20℃ up to 60℃. For example, 0x01 0x2C becomes 300 cycles.
        case 123:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          int cycleOffset = 0;
          int num5 = _rpack.Bytes[cycleOffset++];
          int cyclesMinus20To0 = (_rpack.Bytes[cycleOffset++] << 8) + _rpack.Bytes[cycleOffset++];
          BmsInstance.SystemCfgs[8].Configs[0].SetValue = cyclesMinus20To0;
          int cycles0To15 = (_rpack.Bytes[cycleOffset++] << 8) + _rpack.Bytes[cycleOffset++];
          BmsInstance.SystemCfgs[8].Configs[1].SetValue = cycles0To15;
          int cycles15To35 = (_rpack.Bytes[cycleOffset++] << 8) + _rpack.Bytes[cycleOffset++];
          BmsInstance.SystemCfgs[8].Configs[2].SetValue = cycles15To35;
          int cycles35To50 = (_rpack.Bytes[cycleOffset++] << 8) + _rpack.Bytes[cycleOffset++];
          BmsInstance.SystemCfgs[8].Configs[3].SetValue = cycles35To50;
          int cycles50To60 = (_rpack.Bytes[cycleOffset++] << 8) + _rpack.Bytes[cycleOffset++];
          BmsInstance.SystemCfgs[8].Configs[4].SetValue = cycles50To60;
          break;
        // MCU status reply. The communication counter for the selected pack is reset and Analysed
        // is set before num is checked, so a failed reply still counts as answered. A nonzero num
        // shows the error and skips parsing.
        case 128:
          if (_rpack.Bytes == null)
            break;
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
          int mcuOffset = 0;
          // The first byte selects the clock source text (0 gives "external") and the second the
          // MCU status text (0 gives "normal"). A 16-bit operating time follows and is shown as a
          // plain number.
          BmsInstance.MCUFreqClockType = _rpack.Bytes[mcuOffset++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
          BmsInstance.AbnormalStatusOfMCU = _rpack.Bytes[mcuOffset++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
          int operatingTime = (_rpack.Bytes[mcuOffset++] << 8) + _rpack.Bytes[mcuOffset++];
          BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
          Task.Factory.StartNew(() =>
          {
            BmsInstance.ShowSuccess = true;
            Thread.Sleep(1000);
            BmsInstance.ShowSuccess = false;
          });
          break;
        // Pack count reply. The first byte goes to InitPACKS, and the communication and timeout
        // counters for the selected pack are reset.
        case 144:
          if (_rpack.Bytes == null)
            break;
          BmsInstance.InitPACKS(_rpack.Bytes[0]);
          BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
          BootStrapper.Resolve<TaskManager>().Analysed = true;
          BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
          break;
        // Parameter read, step 13 of 15. A nonzero num starts the error display, but the payload
        // below is still parsed. The sleep voltage is divided by 1000 (3000 becomes 3.0), and the
        // delay is stored raw.
        case 160:
          if (_rpack.Bytes == null)
            break;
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
          int sleepOffset = 0;
          int sleepVoltage = (_rpack.Bytes[sleepOffset++] << 8) + _rpack.Bytes[sleepOffset++];
          BmsInstance.BmsCfgs[3].Configs[2].SetValue((double) sleepVoltage / 1000.0);
          int sleepDelay = (_rpack.Bytes[sleepOffset++] << 8) + _rpack.Bytes[sleepOffset++];
          BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
          break;
        // Stored board record reply. An empty payload, or any exception while parsing, ends the
        // record read by clearing IsReadBoardRecords. The layout is six date bytes, a cell count
        // with 16-bit voltages, a temperature count with 16-bit values, current, total voltage,
        // two capacities, five status bytes, and an optional instruction byte.
        case 161:
          if (_rpack.Bytes != null)
          {
            GlobalMaster.RestoreStatus();
            if (_rpack.Bytes.Length == 0)
            {
              BmsInstance.IsReadBoardRecords = false;
              break;
            }
            try
            {
              SinglePackData data = new SinglePackData();
              data.PackNo = 1;
              int recordOffset = 0;
              // The year byte is added to 2000, and the other date parts are written without
              // padding, so single-digit fields have no leading zero, unlike the D2-padded clock
              // in case 177.
              data.DataTime = (_rpack.Bytes[recordOffset++] + 2000).ToString() + "-" + _rpack.Bytes[recordOffset++].ToString() + "-" + _rpack.Bytes[recordOffset++].ToString() + " " + _rpack.Bytes[recordOffset++].ToString() + ":" + _rpack.Bytes[recordOffset++].ToString() + ":" + _rpack.Bytes[recordOffset++].ToString();
              // Index is the 1-based position the record will take in BoardData. It is computed
              // before the queued UI-thread add.
              data.Index = BmsInstance.BoardData.Count<SinglePackData>() + 1;
              int cellCount = _rpack.Bytes[recordOffset++];
              for (int index = 0; index < cellCount; ++index)
                data.SingleBMSVoltages.Add((ushort) ((_rpack.Bytes[recordOffset++] << 8) + _rpack.Bytes[recordOffset++]));
              int temperatureCount = _rpack.Bytes[recordOffset++];
              for (int index = 0; index < temperatureCount; ++index)
              {
                // The 16-bit value is masked to 0xFFFF, and 2730 is subtracted before dividing by
                // 10. Bytes 0x0B 0xBA give 3002, which becomes 27.2.
                double temperature = (double) (((_rpack.Bytes[recordOffset++] << 8) + _rpack.Bytes[recordOffset++] & 65535) - 2730) / 10.0;
                data.Temperatures.Add(temperature);
              }
              // The (short) cast makes the current signed: 0xFF 0x38 gives -200, which becomes
              // -2.0. Total voltage is unsigned and divided by 1000, and both capacities are
              // multiplied by 10.
              data.Current = (double) (short) ((_rpack.Bytes[recordOffset++] << 8) + _rpack.Bytes[recordOffset++]) / 100.0;
              data.TotalVoltage = (double) (ushort) ((_rpack.Bytes[recordOffset++] << 8) + _rpack.Bytes[recordOffset++]) / 1000.0;
              data.RemainingCapacity = (double) (ushort) ((_rpack.Bytes[recordOffset++] << 8) + _rpack.Bytes[recordOffset++]) * 10.0;
              data.FullCapacity = (double) (ushort) ((_rpack.Bytes[recordOffset++] << 8) + _rpack.Bytes[recordOffset++]) * 10.0;
              // SOC is rounded to a whole percent and clamped to 0 to 100; 4800 of 5000 gives 96.
              // A full capacity of 0 gives Infinity when remaining is above 0, which clamps to
              // 100, or NaN when both are 0, which passes both checks and stays NaN.
              double soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
              if (soc > 100.0)
                soc = 100.0;
              if (soc < 0.0)
                soc = 0.0;
              data.SOC = soc;
              byte protect1 = _rpack.Bytes[recordOffset++];
              byte protect2 = _rpack.Bytes[recordOffset++];
              byte fault = _rpack.Bytes[recordOffset++];
              byte alarm1 = _rpack.Bytes[recordOffset++];
              byte alarm2 = _rpack.Bytes[recordOffset++];
              byte instruction = 0;
              // The instruction byte is read only if at least one byte remains; otherwise 0 is
              // passed to GetProtectStr.
              if (_rpack.Bytes.Count<byte>() >= recordOffset + 1)
                instruction = _rpack.Bytes[recordOffset++];
              // Max and Min throw on an empty list, so a record with a cell count of 0 ends in the
              // catch, which stops the record read.
              data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
              data.SingleMinVoltage = data.SingleBMSVoltages.Min();
              data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
              // Only one fault byte is stored per record, so GetFaultStr gets 0 as its second
              // byte.
              data.ErrMsg = GetFaultStr(fault, 0);
              data.ProtectMsg = GetProtectStr(protect1, protect2, new byte?(instruction));
              data.WarnningMsg = GetAlarmStr(alarm1, alarm2);
              // The request to generate the grid columns is sized from this record's cell and
              // temperature counts. This case only reads isGenedSaveRecordsCloumn and never sets
              // it.
              if (!BmsInstance.isGenedSaveRecordsCloumn)
                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count<double>(), data.Temperatures.Count<double>()), "GenBoardColumn");
              // The record is added on the UI thread, and ScrollLast1 is sent after the add so the
              // view can move to the newest row.
              DispatcherHelper.CheckBeginInvokeOnUI(() =>
              {
                BmsInstance.BoardData.Add(data);
                Messenger.Default.Send<object>(new object(), "ScrollLast1");
              });
              break;
            }
            catch (Exception)
            {
              BmsInstance.IsReadBoardRecords = false;
              break;
            }
          }
          else
          {
            BmsInstance.IsReadBoardRecords = false;
            break;
          }
        // Capacity reply. Three 16-bit values (remaining, full and design capacity) are each
        // multiplied by 10 before being stored; 0x01 0xF4 = 500 becomes 5000.
        case 166:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          int capacityOffset = 0;
          int remainingCapacity = (_rpack.Bytes[capacityOffset++] << 8) + _rpack.Bytes[capacityOffset++];
          BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
          int fullCapacity = (_rpack.Bytes[capacityOffset++] << 8) + _rpack.Bytes[capacityOffset++];
          BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
          int designCapacity = (_rpack.Bytes[capacityOffset++] << 8) + _rpack.Bytes[capacityOffset++];
          BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
          Task.Factory.StartNew(() =>
          {
            BmsInstance.ShowSuccess = true;
            Thread.Sleep(1000);
            BmsInstance.ShowSuccess = false;
          });
          break;
        // Write acknowledgement, step 13 of 15. A nonzero num shows the error, and the progress
        // text advances either way.
        case 168:
          if (_rpack.Bytes == null)
            break;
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
          break;
        // Write acknowledgement, step 8 of 15, for the values that case 175 reads.
        case 174:
          if (_rpack.Bytes == null)
            break;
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
          break;
        // Parameter read, step 8 of 15. The cut-off voltage is divided by 1000. The cut-off
        // current is stored raw. The low warning is a single byte.
        case 175:
          if (_rpack.Bytes == null)
            break;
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
          int batteryOffset = 0;
          int cutOffVoltage = (_rpack.Bytes[batteryOffset++] << 8) + _rpack.Bytes[batteryOffset++];
          BmsInstance.BmsCfgs[1].Configs[0].SetValue((double) cutOffVoltage / 1000.0);
          int cutOffCurrent = (_rpack.Bytes[batteryOffset++] << 8) + _rpack.Bytes[batteryOffset++];
          BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
          int lowWarning = _rpack.Bytes[batteryOffset++];
          BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
          break;
        // Clock reply. Six bytes are read: the year byte is added to 2000, and the month, day,
        // hour, minute and second are zero-padded to two digits.
        case 177:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          string year = (_rpack.Bytes[0] + 2000).ToString();
          string bmsTime = year + "-" + _rpack.Bytes[1].ToString("D2") + "-" + _rpack.Bytes[2].ToString("D2") + " " + _rpack.Bytes[3].ToString("D2") + ":" + _rpack.Bytes[4].ToString("D2") + ":" + _rpack.Bytes[5].ToString("D2");
          BmsInstance.BMSTime = bmsTime;
          Task.Factory.StartNew(() =>
          {
            BmsInstance.ShowSuccess = true;
            Thread.Sleep(1000);
            BmsInstance.ShowSuccess = false;
          });
          break;
        // Write acknowledgement, step 12 of 15.
        case 181:
          if (_rpack.Bytes == null)
            break;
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
          break;
        // Parameter read, step 12 of 15. The balance start voltage is divided by 1000, and the
        // balance voltage difference is stored raw.
        case 182:
          if (_rpack.Bytes == null)
            break;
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
          int balanceOffset = 0;
          int balanceVoltage = (_rpack.Bytes[balanceOffset++] << 8) + _rpack.Bytes[balanceOffset++];
          BmsInstance.BmsCfgs[3].Configs[0].SetValue((double) balanceVoltage / 1000.0);
          int balanceVoltageDiff = (_rpack.Bytes[balanceOffset++] << 8) + _rpack.Bytes[balanceOffset++];
          BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
          break;
        // Software version reply. Exactly the first 20 bytes are decoded as ASCII, and NULs and
        // spaces are removed.
        case 193:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          string softWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
          BmsInstance.SoftWareVersion = softWareVersion;
          break;
        // Info reply. It reads InfoLen / 2 characters: the first 20 go to BMSInfo, and any beyond
        // that go to PACKInfo. An InfoLen of 60 gives 30 characters, 20 for BMSInfo and 10 for
        // PACKInfo. PACKInfo is set only when more than 20 characters are read.
        case 194:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          int infoLength = _rpack.InfoLen / 2;
          bool hasPackInfo = false;
          int packInfoLength = infoLength - 20;
          byte[] buffer1 = new byte[Math.Max(packInfoLength, 0)];
          string bmsInfoRaw = string.Empty;
          string packInfoRaw = string.Empty;
          for (int startIndex = 0; startIndex < infoLength; ++startIndex)
          {
            if (startIndex <= 19)
            {
              string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(startIndex, 1);
              bmsInfoRaw += character;
            }
            else
            {
              hasPackInfo = true;
              if (startIndex - 20 < packInfoLength)
              {
                string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(startIndex, 1);
                packInfoRaw += character;
              }
            }
          }
          string bmsInfo = bmsInfoRaw.Replace("\0", "").Replace(" ", "");
          if (hasPackInfo)
          {
            string packInfo = packInfoRaw.Replace("\0", "").Replace(" ", "");
            BmsInstance.PACKInfo = packInfo;
          }
          BmsInstance.BMSInfo = bmsInfo;
          break;
        // Version reply. The last 10 bytes are the hardware version, and everything before them is
        // the software version. A 30-byte payload gives 20 bytes of software and 10 of hardware.
        // Both are stripped of NULs and spaces.
        case 198:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          int softwareLength = _rpack.Bytes.Length - 10;
          string paceSoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, softwareLength).Replace("\0", "").Replace(" ", "");
          BmsInstance.PACESoftWareVersion = paceSoftWareVersion;
          string hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, softwareLength, 10).Replace("\0", "").Replace(" ", "");
          BmsInstance.HardwareVersion = hardwareVersion;
          break;
        // Write acknowledgement, step 1 of 15, for the values that case 209 reads.
        case 208:
          if (_rpack.Bytes == null)
            break;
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
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
          break;
        // Parameter read, step 1 of 15, cell over-charge, FormCfg1[0]. The layout is an enable
        // byte, then warning, protect and recovery values in thousandths shown with three
        // decimals, then a delay byte multiplied by 100. For example, 3600 shows as "3.600", and a
        // delay of 10 shows as "1000".
        case 209:
          if (_rpack.Bytes == null)
            break;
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
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
          int cellOverChargeOffset = 0;
          BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[cellOverChargeOffset++] != 0;
          int cellOverChargeWarning = (_rpack.Bytes[cellOverChargeOffset++] << 8) + _rpack.Bytes[cellOverChargeOffset++];
          BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double) cellOverChargeWarning / 1000.0, 3).ToString("F3"));
          int cellOverChargeProtect = (_rpack.Bytes[cellOverChargeOffset++] << 8) + _rpack.Bytes[cellOverChargeOffset++];
          BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double) cellOverChargeProtect / 1000.0, 3).ToString("F3"));
          int cellOverChargeRecovery = (_rpack.Bytes[cellOverChargeOffset++] << 8) + _rpack.Bytes[cellOverChargeOffset++];
          BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double) cellOverChargeRecovery / 1000.0, 3).ToString("F3"));
          int cellOverChargeDelay = _rpack.Bytes[cellOverChargeOffset++];
          BmsInstance.FormCfg1[0].SetProtectionDelayValue((cellOverChargeDelay * 100).ToString());
          break;
        // Write acknowledgement, step 2 of 15.
        case 210:
          if (_rpack.Bytes == null)
            break;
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
          break;
        // Parameter read, step 2 of 15, cell over-discharge, into FormCfg1[1]; same layout and
        // scaling as case 209.
        case 211:
          if (_rpack.Bytes == null)
            break;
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
          int cellOverDischargeOffset = 0;
          BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[cellOverDischargeOffset++] != 0;
          int cellOverDischargeWarning = (_rpack.Bytes[cellOverDischargeOffset++] << 8) + _rpack.Bytes[cellOverDischargeOffset++];
          BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double) cellOverDischargeWarning / 1000.0, 3).ToString("F3"));
          int cellOverDischargeProtect = (_rpack.Bytes[cellOverDischargeOffset++] << 8) + _rpack.Bytes[cellOverDischargeOffset++];
          BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double) cellOverDischargeProtect / 1000.0, 3).ToString("F3"));
          int cellOverDischargeRecovery = (_rpack.Bytes[cellOverDischargeOffset++] << 8) + _rpack.Bytes[cellOverDischargeOffset++];
          BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double) cellOverDischargeRecovery / 1000.0, 3).ToString("F3"));
          int cellOverDischargeDelay = _rpack.Bytes[cellOverDischargeOffset++];
          BmsInstance.FormCfg1[1].SetProtectionDelayValue((cellOverDischargeDelay * 100).ToString());
          break;
        // Write acknowledgement, step 4 of 15.
        case 212:
          if (_rpack.Bytes == null)
            break;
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
          break;
        // Parameter read, step 4 of 15, total over-discharge, into FormCfg1[2]; same layout as
        // case 209. Note that step 4 fills index 2 and step 3 fills index 3.
        case 213:
          if (_rpack.Bytes == null)
            break;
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
          int totalOverDischargeOffset = 0;
          BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[totalOverDischargeOffset++] != 0;
          int totalOverDischargeWarning = (_rpack.Bytes[totalOverDischargeOffset++] << 8) + _rpack.Bytes[totalOverDischargeOffset++];
          BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double) totalOverDischargeWarning / 1000.0, 3).ToString("F3"));
          int totalOverDischargeProtect = (_rpack.Bytes[totalOverDischargeOffset++] << 8) + _rpack.Bytes[totalOverDischargeOffset++];
          BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double) totalOverDischargeProtect / 1000.0, 3).ToString("F3"));
          int totalOverDischargeRecovery = (_rpack.Bytes[totalOverDischargeOffset++] << 8) + _rpack.Bytes[totalOverDischargeOffset++];
          BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double) totalOverDischargeRecovery / 1000.0, 3).ToString("F3"));
          int totalOverDischargeDelay = _rpack.Bytes[totalOverDischargeOffset++];
          BmsInstance.FormCfg1[2].SetProtectionDelayValue((totalOverDischargeDelay * 100).ToString());
          break;
        // Write acknowledgement, step 3 of 15.
        case 214:
          if (_rpack.Bytes == null)
            break;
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
          break;
        // Parameter read, step 3 of 15, total over-charge, into FormCfg1[3]; same layout and
        // scaling as case 209.
        case 215:
          if (_rpack.Bytes == null)
            break;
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
          int totalOverChargeOffset = 0;
          BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[totalOverChargeOffset++] != 0;
          int totalOverChargeWarning = (_rpack.Bytes[totalOverChargeOffset++] << 8) + _rpack.Bytes[totalOverChargeOffset++];
          BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double) totalOverChargeWarning / 1000.0, 3).ToString("F3"));
          int totalOverChargeProtect = (_rpack.Bytes[totalOverChargeOffset++] << 8) + _rpack.Bytes[totalOverChargeOffset++];
          BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double) totalOverChargeProtect / 1000.0, 3).ToString("F3"));
          int totalOverChargeRecovery = (_rpack.Bytes[totalOverChargeOffset++] << 8) + _rpack.Bytes[totalOverChargeOffset++];
          BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double) totalOverChargeRecovery / 1000.0, 3).ToString("F3"));
          int totalOverChargeDelay = _rpack.Bytes[totalOverChargeOffset++];
          BmsInstance.FormCfg1[3].SetProtectionDelayValue((totalOverChargeDelay * 100).ToString());
          break;
        // Write acknowledgement, step 5 of 15.
        case 216:
          if (_rpack.Bytes == null)
            break;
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
          break;
        // Parameter read, step 5 of 15, charge over-current, BmsCfgs[0]. The warning and protect
        // values are stored unscaled, and the delay byte is multiplied by 100.
        case 217:
          if (_rpack.Bytes == null)
            break;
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
          int chargeCurrentOffset = 0;
          BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[chargeCurrentOffset++] != 0;
          int chargeCurrentWarning = (_rpack.Bytes[chargeCurrentOffset++] << 8) + _rpack.Bytes[chargeCurrentOffset++];
          BmsInstance.BmsCfgs[0].Configs[0].SetValue(chargeCurrentWarning);
          int chargeCurrentProtect = (_rpack.Bytes[chargeCurrentOffset++] << 8) + _rpack.Bytes[chargeCurrentOffset++];
          BmsInstance.BmsCfgs[0].Configs[1].SetValue(chargeCurrentProtect);
          int chargeCurrentDelay = _rpack.Bytes[chargeCurrentOffset++];
          BmsInstance.BmsCfgs[0].Configs[2].SetValue(chargeCurrentDelay * 100);
          break;
        // Write acknowledgement, step 6 of 15.
        case 218:
          if (_rpack.Bytes == null)
            break;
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
          break;
        // Parameter read, step 6 of 15, discharge over-current, BmsCfgs[2]. Each 16-bit value is
        // cast to short and then made positive, so 0xFF 0x38 (-200) is stored as 200.
        case 219:
          if (_rpack.Bytes == null)
            break;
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
          int dischargeCurrentOffset = 0;
          BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[dischargeCurrentOffset++] != 0;
          int dischargeCurrentWarning = (_rpack.Bytes[dischargeCurrentOffset++] << 8) + _rpack.Bytes[dischargeCurrentOffset++];
          BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs((short) dischargeCurrentWarning));
          int dischargeCurrentProtect = (_rpack.Bytes[dischargeCurrentOffset++] << 8) + _rpack.Bytes[dischargeCurrentOffset++];
          BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs((short) dischargeCurrentProtect));
          int dischargeCurrentDelay = _rpack.Bytes[dischargeCurrentOffset++];
          BmsInstance.BmsCfgs[2].Configs[2].SetValue(dischargeCurrentDelay * 100);
          break;
        // Write acknowledgement, step 9 of 15.
        case 220:
          if (_rpack.Bytes == null)
            break;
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
          break;
        // Parameter read, step 9 of 15, high temperature. One enable byte is shared by charge-high
        // FormCfg2[0] and discharge-high FormCfg2[2]. Each value is divided by 10, rounded to two
        // decimals, and has 273 subtracted, then is shown with two decimals; 3231 becomes "50.10".
        case 221:
          if (_rpack.Bytes == null)
            break;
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
          int highTemperatureOffset = 0;
          BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[highTemperatureOffset++] != 0;
          int chargeHighWarning = (_rpack.Bytes[highTemperatureOffset++] << 8) + _rpack.Bytes[highTemperatureOffset++];
          BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double) chargeHighWarning / 10.0, 2) - 273.0).ToString("F2"));
          int chargeHighProtect = (_rpack.Bytes[highTemperatureOffset++] << 8) + _rpack.Bytes[highTemperatureOffset++];
          BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double) chargeHighProtect / 10.0, 2) - 273.0).ToString("F2"));
          int chargeHighRecovery = (_rpack.Bytes[highTemperatureOffset++] << 8) + _rpack.Bytes[highTemperatureOffset++];
          BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double) chargeHighRecovery / 10.0, 2) - 273.0).ToString("F2"));
          BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
          int dischargeHighWarning = (_rpack.Bytes[highTemperatureOffset++] << 8) + _rpack.Bytes[highTemperatureOffset++];
          BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double) dischargeHighWarning / 10.0, 2) - 273.0).ToString("F2"));
          int dischargeHighProtect = (_rpack.Bytes[highTemperatureOffset++] << 8) + _rpack.Bytes[highTemperatureOffset++];
          BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double) dischargeHighProtect / 10.0, 2) - 273.0).ToString("F2"));
          int dischargeHighRecovery = (_rpack.Bytes[highTemperatureOffset++] << 8) + _rpack.Bytes[highTemperatureOffset++];
          BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double) dischargeHighRecovery / 10.0, 2) - 273.0).ToString("F2"));
          break;
        // Write acknowledgement, step 10 of 15.
        case 222:
          if (_rpack.Bytes == null)
            break;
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
          break;
        // Parameter read, step 10 of 15, low temperature, with the same shared enable byte for
        // charge-low FormCfg2[1] and discharge-low FormCfg2[3]. The conversion is the same as case
        // 221, so 2631 becomes "-9.90".
        case 223:
          if (_rpack.Bytes == null)
            break;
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
          int lowTemperatureOffset = 0;
          BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[lowTemperatureOffset++] != 0;
          int chargeLowWarning = (_rpack.Bytes[lowTemperatureOffset++] << 8) + _rpack.Bytes[lowTemperatureOffset++];
          BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double) chargeLowWarning / 10.0, 2) - 273.0).ToString("F2"));
          int chargeLowProtect = (_rpack.Bytes[lowTemperatureOffset++] << 8) + _rpack.Bytes[lowTemperatureOffset++];
          BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double) chargeLowProtect / 10.0, 2) - 273.0).ToString("F2"));
          int chargeLowRecovery = (_rpack.Bytes[lowTemperatureOffset++] << 8) + _rpack.Bytes[lowTemperatureOffset++];
          BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double) chargeLowRecovery / 10.0, 2) - 273.0).ToString("F2"));
          BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
          int dischargeLowWarning = (_rpack.Bytes[lowTemperatureOffset++] << 8) + _rpack.Bytes[lowTemperatureOffset++];
          BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double) dischargeLowWarning / 10.0, 2) - 273.0).ToString("F2"));
          int dischargeLowProtect = (_rpack.Bytes[lowTemperatureOffset++] << 8) + _rpack.Bytes[lowTemperatureOffset++];
          BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double) dischargeLowProtect / 10.0, 2) - 273.0).ToString("F2"));
          int dischargeLowRecovery = (_rpack.Bytes[lowTemperatureOffset++] << 8) + _rpack.Bytes[lowTemperatureOffset++];
          BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double) dischargeLowRecovery / 10.0, 2) - 273.0).ToString("F2"));
          break;
        // Write acknowledgement, step 14 of 15.
        case 224:
          if (_rpack.Bytes == null)
            break;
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
          break;
        // Parameter read, step 14 of 15, MOS high temperature, into FormCfg2[4]. It holds a single
        // set of values with the same conversion as case 221.
        case 225:
          if (_rpack.Bytes == null)
            break;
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
          int mosTemperatureOffset = 0;
          BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[mosTemperatureOffset++] != 0;
          int mosHighWarning = (_rpack.Bytes[mosTemperatureOffset++] << 8) + _rpack.Bytes[mosTemperatureOffset++];
          BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double) mosHighWarning / 10.0, 2) - 273.0).ToString("F2"));
          int mosHighProtect = (_rpack.Bytes[mosTemperatureOffset++] << 8) + _rpack.Bytes[mosTemperatureOffset++];
          BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double) mosHighProtect / 10.0, 2) - 273.0).ToString("F2"));
          int mosHighRecovery = (_rpack.Bytes[mosTemperatureOffset++] << 8) + _rpack.Bytes[mosTemperatureOffset++];
          BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double) mosHighRecovery / 10.0, 2) - 273.0).ToString("F2"));
          break;
        // Write acknowledgement, step 7 of 15.
        case 226:
          if (_rpack.Bytes == null)
            break;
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
          break;
        // Parameter read, step 7 of 15, second-level discharge over-current. The value is made
        // positive as in case 219, but its delay byte is multiplied by 25 rather than 100, so 8
        // becomes 200.
        case 227:
          if (_rpack.Bytes == null)
            break;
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
          int overCurrent2Offset = 0;
          int dischargeCurrentProtect2 = (_rpack.Bytes[overCurrent2Offset++] << 8) + _rpack.Bytes[overCurrent2Offset++];
          BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs((short) dischargeCurrentProtect2));
          int dischargeCurrentDelay2 = _rpack.Bytes[overCurrent2Offset++];
          BmsInstance.BmsCfgs[2].Configs[4].SetValue(dischargeCurrentDelay2 * 25);
          break;
        // Write acknowledgement, step 11 of 15.
        case 228:
          if (_rpack.Bytes == null)
            break;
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
          break;
        // Parameter read, step 11 of 15. A single byte holds the short-circuit delay, which is
        // multiplied by 25 into BmsCfgs[2].Configs[5].
        case 229:
          if (_rpack.Bytes == null)
            break;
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
          int shortCircuitDelay = _rpack.Bytes[0];
          BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
          break;
        // The last write acknowledgement. It clears ShowExecuting at once, whatever num is, and
        // empties the progress text, which ends the write sequence.
        case 230:
          if (_rpack.Bytes == null)
            break;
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
          BmsInstance.ReadStatu = string.Empty;
          break;
        // The last parameter read, with the same ending as case 230. The ambient values are parsed
        // high first into FormCfg2[6], then low into FormCfg2[5], with one shared enable byte and
        // the conversion from case 221.
        case 231:
          if (_rpack.Bytes == null)
            break;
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
          int ambientTemperatureOffset = 0;
          BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[ambientTemperatureOffset++] != 0;
          int ambientHighWarning = (_rpack.Bytes[ambientTemperatureOffset++] << 8) + _rpack.Bytes[ambientTemperatureOffset++];
          BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double) ambientHighWarning / 10.0, 2) - 273.0).ToString("F2"));
          int ambientHighProtect = (_rpack.Bytes[ambientTemperatureOffset++] << 8) + _rpack.Bytes[ambientTemperatureOffset++];
          BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double) ambientHighProtect / 10.0, 2) - 273.0).ToString("F2"));
          int ambientHighRecovery = (_rpack.Bytes[ambientTemperatureOffset++] << 8) + _rpack.Bytes[ambientTemperatureOffset++];
          BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double) ambientHighRecovery / 10.0, 2) - 273.0).ToString("F2"));
          BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
          int ambientLowWarning = (_rpack.Bytes[ambientTemperatureOffset++] << 8) + _rpack.Bytes[ambientTemperatureOffset++];
          BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double) ambientLowWarning / 10.0, 2) - 273.0).ToString("F2"));
          int ambientLowProtect = (_rpack.Bytes[ambientTemperatureOffset++] << 8) + _rpack.Bytes[ambientTemperatureOffset++];
          BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double) ambientLowProtect / 10.0, 2) - 273.0).ToString("F2"));
          int ambientLowRecovery = (_rpack.Bytes[ambientTemperatureOffset++] << 8) + _rpack.Bytes[ambientTemperatureOffset++];
          BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double) ambientLowRecovery / 10.0, 2) - 273.0).ToString("F2"));
          break;
        // Protocol setting reply. With exactly three bytes, the values are stored directly as
        // CanProtocol, RS485Protocol and Mode, without the serial-to-index lookup that case 98
        // does. Any other length sets all three to -1.
        case 235:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          int protocolOffset = 0;
          if (_rpack.Bytes.Length == 3)
          {
            BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[protocolOffset++];
            BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[protocolOffset++];
            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[protocolOffset++];
            break;
          }
          BmsInstance.ProtocolSetting.CanProtocol = -1;
          BmsInstance.ProtocolSetting.RS485Protocol = -1;
          BmsInstance.ProtocolSetting.Mode = -1;
          break;
        // Start-up current reply. A single 16-bit value is stored unscaled in
        // SystemCfgs[3].Configs[0].
        case 237:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          int startUpOffset = 0;
          int startUpCurrent = (_rpack.Bytes[startUpOffset++] << 8) + _rpack.Bytes[startUpOffset++];
          BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
          Task.Factory.StartNew(() =>
          {
            BmsInstance.ShowSuccess = true;
            Thread.Sleep(1000);
            BmsInstance.ShowSuccess = false;
          });
          break;
        // The reply is checked only when num is 0 and the payload has more than 25 bytes and
        // starts with 229. Its first 25 bytes are compared with the fixed table below: a match
        // shows success and a mismatch shows the error. Any other payload shows nothing.
        case 255:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num == 0)
          {
            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 229)
            {
              byte[] second = new byte[25]
              {
                (byte) 229,
                (byte) 164,
                (byte) 141,
                (byte) 228,
                (byte) 189,
                (byte) 141,
                (byte) 229,
                (byte) 175,
                (byte) 132,
                (byte) 229,
                (byte) 173,
                (byte) 152,
                (byte) 229,
                (byte) 153,
                (byte) 168,
                (byte) 231,
                (byte) 154,
                (byte) 132,
                (byte) 229,
                (byte) 128,
                (byte) 188,
                (byte) 230,
                (byte) 152,
                (byte) 175,
                (byte) 58
              };
              if (_rpack.Bytes.Take<byte>(25).SequenceEqual<byte>(second))
              {
                Task.Factory.StartNew(() =>
                {
                  BmsInstance.ShowSuccess = true;
                  Thread.Sleep(1000);
                  BmsInstance.ShowSuccess = false;
                });
                break;
              }
              Task.Factory.StartNew(() =>
              {
                BmsInstance.ShowErr = true;
                Thread.Sleep(2000);
                BmsInstance.ShowErr = false;
              });
              break;
            }
          }
          break;
        // Any other command code that has a payload is treated as a plain acknowledgement: a
        // nonzero num shows the error for 2 seconds, otherwise success shows for 1 second.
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
            break;
          }
          break;
      }
    }
  }
}
