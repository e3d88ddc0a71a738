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
using SystemCfg = LorlaTec.Model.Setting.SystemSettingPack;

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
          var packs = base.GenSystemSettingPack();
          packs.Add(SystemPage(Text("SysConfig_Circle"), new[] { "-20℃-0℃", "0℃-15℃", "15℃-35℃", "35℃-50℃", "50℃-60℃" }
              .Select(band => SystemRow("SysConfig_Circle" + band, band + Text("SysConfig_CircleTimes"))).ToArray()));
          return packs;
      }

    public override void AnalyseData(Interface.RecivePack _rpack)
    {
      switch (_rpack.cmd)
      {
        case 0:
          // A reply shorter than 20 bytes is ignored. Otherwise the whole payload is read as ASCII
          // with nulls and spaces removed.
          if (_rpack.Bytes == null || _rpack.Bytes.Length < 20)
            break;
          // Each accepted reply restores the global status before its payload is used.
          GlobalMaster.RestoreStatus();
          string str1 = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
          BmsInstance.OldProtocol = str1;
          break;
        case 66:
          if (_rpack.Bytes == null)
            break;
          PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
          if (packAnalog != null && packAnalog.packs[0] != null)
          {
            double num1 = 0.0;
            BmsInstance.CurrentAdr = _rpack.adr;
            foreach (double singleBatteryVoltage in packAnalog.packs[0].SingleBatteryVoltages)
              num1 += singleBatteryVoltage;
            // The cell voltages are summed and compared directly with the pack total, so both must
            // use the same scale. The sum must fall within 80 % to 120 % of the total; for a total
            // of 52000 that is 41600 to 62400. Outside that band the whole reply is dropped and
            // nothing is updated.
            if (num1 < (double) packAnalog.packs[0].PackAllVoltage * 0.8 || num1 > (double) packAnalog.packs[0].PackAllVoltage * 1.2)
            {
              if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
              // errIndex counts discarded replies.
              BootStrapper.Resolve<TaskManager>().errIndex += 1;
              break;
            }
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = (double) packAnalog.packs[0].PackAllVoltage / 1000.0;
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (double) packAnalog.packs[0].PackCurrent / 100.0;
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = (double) packAnalog.packs[0].PackRemainingCapacity;
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = (double) packAnalog.packs[0].PackFullyCapacity;
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = (double) packAnalog.packs[0].IndependentVoltage / 1000.0;
            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = (double) packAnalog.packs[0].IndependentCurrent / 100.0;
            if (packAnalog.packs[0].BatteryNum > 0)
            {
              // Cells are rebuilt on the UI thread because the collection is bound to the view.
              // The previous alarm and balance flags carry over only when the new cell count is no
              // larger than the old list. If the count grows, every cell restarts as Unkonow and
              // not balanced until the next 44 reply.
              DispatcherHelper.CheckBeginInvokeOnUI((Action) (() =>
              {
                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                {
                  List<PACKData.AlarmEnum> alarmEnumList = new List<PACKData.AlarmEnum>();
                  List<bool> boolList = new List<bool>();
                  foreach (SingleBatteryVoltage singleBattery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                  {
                    alarmEnumList.Add(singleBattery.Alarm);
                    boolList.Add(singleBattery.IsBalanced);
                  }
                  BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                  for (int index = 0; index < (int) packAnalog.packs[0].BatteryNum; ++index)
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(index + 1, packAnalog.packs[0].SingleBatteryVoltages[index], packAnalog.packs[0].BatteryNum <= alarmEnumList.Count ? alarmEnumList[index] : PACKData.AlarmEnum.Unkonow, packAnalog.packs[0].BatteryNum <= boolList.Count ? boolList[index] : false, false));
                }
                else
                {
                  BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                  for (int index = 0; index < (int) packAnalog.packs[0].BatteryNum; ++index)
                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(index + 1, packAnalog.packs[0].SingleBatteryVoltages[index]));
                }
              }));
              // Max, min and difference are computed at once from the packet array, not from the
              // collection rebuilt later on the UI thread. Array.IndexOf returns the first match,
              // so on a tie the lowest cell number wins. The +1 makes the index 1-based to match
              // the cell labels.
              BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = ((IEnumerable<double>) packAnalog.packs[0].SingleBatteryVoltages).Max();
              BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = ((IEnumerable<double>) packAnalog.packs[0].SingleBatteryVoltages).Min();
              BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf<double>(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
              BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf<double>(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
              BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
            }
            if (packAnalog.packs[0].TemperatureNum > 0)
            {
              DispatcherHelper.CheckBeginInvokeOnUI((Action) (() =>
              {
                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                {
                  List<PACKData.AlarmEnum> alarmEnumList = new List<PACKData.AlarmEnum>();
                  foreach (TemperatureInfo temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                    alarmEnumList.Add(temperature.Alarm);
                  BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                  for (int index = 0; index < (int) packAnalog.packs[0].TemperatureNum; ++index)
                  {
                    // The last two temperature entries are always MOS and environment, and only
                    // the ones before them get numbered headers. The raw value is in tenths with
                    // an offset of 2730, so 2980 becomes (2980 - 2730) * 0.1 = 25.0. With
                    // TemperatureNum 1 the only entry is the environment sensor; with 2 the
                    // entries are MOS and environment.
                    if (index < (int) packAnalog.packs[0].TemperatureNum - 2)
                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (index + 1).ToString(), Math.Round(((double) packAnalog.packs[0].Temperatures[index] - 2730.0) * 0.1, 1), index < alarmEnumList.Count<PACKData.AlarmEnum>() ? alarmEnumList[index] : PACKData.AlarmEnum.Unkonow));
                    else if (index == (int) packAnalog.packs[0].TemperatureNum - 2)
                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((double) packAnalog.packs[0].Temperatures[index] - 2730.0) * 0.1, 1), index < alarmEnumList.Count<PACKData.AlarmEnum>() ? alarmEnumList[index] : PACKData.AlarmEnum.Unkonow));
                    else if (index == (int) packAnalog.packs[0].TemperatureNum - 1)
                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((double) packAnalog.packs[0].Temperatures[index] - 2730.0) * 0.1, 1), index < alarmEnumList.Count<PACKData.AlarmEnum>() ? alarmEnumList[index] : PACKData.AlarmEnum.Unkonow));
                  }
                }
                else
                {
                  BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                  for (int index = 0; index < (int) packAnalog.packs[0].TemperatureNum; ++index)
                  {
                    if (index < (int) packAnalog.packs[0].TemperatureNum - 2)
                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (index + 1).ToString(), Math.Round(((double) packAnalog.packs[0].Temperatures[index] - 2730.0) * 0.1, 1)));
                    else if (index == (int) packAnalog.packs[0].TemperatureNum - 2)
                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((double) packAnalog.packs[0].Temperatures[index] - 2730.0) * 0.1, 1)));
                    else if (index == (int) packAnalog.packs[0].TemperatureNum - 1)
                      BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((double) packAnalog.packs[0].Temperatures[index] - 2730.0) * 0.1, 1)));
                  }
                }
              }));
            }
            // The current data points at the selected pack now. Its cell and temperature lists are
            // filled later, once the UI thread runs the queued rebuilds.
            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
            GlobalMaster.RestoreStatus();
            break;
          }
          if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
          BootStrapper.Resolve<TaskManager>().errIndex += 1;
          break;
        case 68:
          if (_rpack.Bytes == null)
            break;
          try
          {
            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
            if (packAlarms != null && packAlarms.packs[0] != null)
            {
              BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
              bool[] flagArray = BalancedStatus2Array(new byte[2]
              {
                packAlarms.packs[0].EqualisationStates1,
                packAlarms.packs[0].EqualisationStates2
              });
              // Alarms are applied only when the cell count equals the list built from the last 42
              // reply. The rebuild runs asynchronously on the UI thread, so a size mismatch means
              // the lists are not in step, and this reply's cell alarms are skipped. flagArray
              // holds one balance flag per cell, taken from the two equalisation bytes.
              if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
              {
                for (int index = 0; index < packAlarms.packs[0].SingleBatteryAlarms.Length; ++index)
                {
                  BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[index].Alarm = packAlarms.packs[0].SingleBatteryAlarms[index];
                  BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[index].IsBalanced = flagArray[index];
                }
              }
              // The same count check applies to temperatures, so temperature alarms are dropped
              // until the sensor list matches.
              if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
              {
                for (int index = 0; index < packAlarms.packs[0].TemperatureAlarms.Length; ++index)
                  BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[index].Alarm = packAlarms.packs[0].TemperatureAlarms[index];
              }
              // Each state comes from one bit of the status bytes. ProtectStates2 bit 0x80 means
              // fully charged.
              BmsInstance.PackStates.FullyCharge = ((int) packAlarms.packs[0].ProtectStates2 & 128) == 128;
              // In InstructionsStates, bit 0x02 is the charge MOS, 0x04 the discharge MOS, 0x80
              // the heater, 0x20 AC in and 0x01 limit.
              BmsInstance.PackStates.UpdateChargeMOSState(((int) packAlarms.packs[0].InstructionsStates & 2) == 2);
              BmsInstance.PackStates.UpdateDisChargeMOSState(((int) packAlarms.packs[0].InstructionsStates & 4) == 4);
              BmsInstance.PackStates.UpdateHeaterEnable(((int) packAlarms.packs[0].InstructionsStates & 128) == 128);
              BmsInstance.PackStates.ACin = ((int) packAlarms.packs[0].InstructionsStates & 32) == 32;
              BmsInstance.PackStates.Limit = ((int) packAlarms.packs[0].InstructionsStates & 1) == 1;
              BmsInstance.PackStates.UpdateSystemLockEnable(((int) packAlarms.packs[0].ErrStates2 & 64) == 64);
              // Charge and discharge direction come from the sign of the current stored by the
              // last 42 reply, not from this packet.
              BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
              BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
              // These two ControlStates bits are inverted: the LED alarm and the limit are enabled
              // when their bit is clear. The beep bit below is not inverted.
              BmsInstance.PackStates.UpdateLEDAlarmEnable(((int) packAlarms.packs[0].ControlStates & 32) != 32);
              BmsInstance.PackStates.UpdateLimitEnable(((int) packAlarms.packs[0].ControlStates & 16) != 16);
              BmsInstance.PackStates.UpdateBeepAlarmEnable(((int) packAlarms.packs[0].ControlStates & 1) == 1);
              BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
              BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, new byte?(packAlarms.packs[0].InstructionsStates));
              BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
              BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
              BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
              BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
              // The config switch is seeded from the first 44 reply only, so later replies never
              // overwrite a value the user has changed. It is on when ControlStates bit 0x08 is
              // clear.
              if (this.DefaultStatus)
              {
                GlobalMaster.GetSystemConfig("0x99_0809").BValue = ((int) packAlarms.packs[0].ControlStates & 8) != 8;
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
              LogHelper.WriteLog("解析44命令失败,丢弃，" + (object) ex);
            BootStrapper.Resolve<TaskManager>().errIndex += 1;
            break;
          }
        case 96:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          byte[] bytes1 = _rpack.Bytes;
          int index1 = 0;
          // The payload holds a CAN count, that many one-byte serials, an RS485 count, then that
          // many serials. Items are added to the existing lists.
          byte length1 = bytes1[index1++];
          BmsInstance.CANProtocolNumber = length1;
          for (int index2 = 0; index2 < (int) length1; ++index2)
            BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes1[index1++]));
          byte length2 = bytes1[index1++];
          BmsInstance.RS485ProtocolNumber = length2;
          for (int index3 = 0; index3 < (int) length2; ++index3)
            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes1[index1++]));
          break;
        case 97:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          byte[] bytes2 = _rpack.Bytes;
          int num2 = 0;
          string empty = string.Empty;
          byte num3 = bytes2[num2++];
          // PACKCOMMAND holds the request this reply answers. [0] == 0 means names are
          // null-terminated ASCII. [1] == 1 selects the RS485 list, otherwise the CAN list. [2] is
          // the number of names requested.
          bool flag = (int) _rpack.PACKCOMMAND[0] == 0;
          // The reply is used only if its leading count equals the count requested; otherwise
          // every name is ignored.
          if ((int) num3 == (int) _rpack.PACKCOMMAND[2])
          {
            ObservableCollection<ProtocolItem> observableCollection = (int) _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
            for (int index4 = 0; index4 < (int) num3; ++index4)
            {
              byte protocolNumber = bytes2[num2++];
              string str2 = "";
              if (flag)
              {
                while (num2 < bytes2.Length)
                {
                  string str3 = Encoding.ASCII.GetString(bytes2, num2++, 1);
                  if (!(str3 == "\0"))
                    str2 += str3;
                  else
                    break;
                }
              }
              else
              {
                List<byte> list = new List<byte>();
                while (num2 < bytes2.Length)
                {
                  byte num4 = bytes2[num2++];
                  if ((int) num4 == 0)
                    break;
                  list.Add(num4);
                }
                // A name whose first byte is 0xE0 to 0xEF, meaning the hex string starts with "E",
                // is decoded as UTF-8. Any other name is decoded as GB2312. A name runs until a
                // zero byte or the end of the payload.
                str2 = !BitConverter.ToString(list.ToArray()).Replace("-", "").StartsWith("E") ? Encoding.GetEncoding("GB2312").GetString(list.ToArray()) : Encoding.UTF8.GetString(list.ToArray());
              }
              // Names are matched to items by protocol serial, not by position. A serial that is
              // not in the list has its name discarded.
              ProtocolItem protocolItem = ((IEnumerable<ProtocolItem>) observableCollection).FirstOrDefault<ProtocolItem>((Func<ProtocolItem, bool>) (n => (int) n.ProtocolSerial == (int) protocolNumber));
              if (protocolItem != null)
                protocolItem.ProtocolName = str2;
            }
            break;
          }
          break;
        case 98:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          byte[] bytes3 = _rpack.Bytes;
          int index5 = 0;
          // Only a 2-byte reply (CAN serial, RS485 serial) is used. The settings store the
          // position in the list, not the serial. A serial not found leaves the previous position
          // unchanged.
          if (bytes3.Length == 2)
          {
            byte canProtocol = bytes3[index5++];
            for (int index6 = 0; index6 < BmsInstance.CANProtocolList.Count<ProtocolItem>(); ++index6)
            {
              if ((int) BmsInstance.CANProtocolList[index6].ProtocolSerial == (int) canProtocol)
              {
                BmsInstance.ProtocolSetting.CanProtocol = index6;
                break;
              }
            }
            byte rs485Protocol = bytes3[index5++];
            for (int index7 = 0; index7 < BmsInstance.RS485ProtocolList.Count<ProtocolItem>(); ++index7)
            {
              if ((int) BmsInstance.RS485ProtocolList[index7].ProtocolSerial == (int) rs485Protocol)
              {
                BmsInstance.ProtocolSetting.RS485Protocol = index7;
                break;
              }
            }
            BmsInstance.ProtocolSetting.Mode = -2;
            break;
          }
          // Any other length marks both protocols unknown with -1. Mode is -2 here, which differs
          // from the -1 that reply 235 uses for a bad length.
          BmsInstance.ProtocolSetting.CanProtocol = -1;
          BmsInstance.ProtocolSetting.RS485Protocol = -1;
          BmsInstance.ProtocolSetting.Mode = -2;
          break;
        case 123:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          byte[] bytes4 = _rpack.Bytes;
          int index8 = 0;
          int num5 = (int) bytes4[index8++];
          SystemCfg systemCfg1 = BmsInstance.SystemCfgs[8];
          // Values are 16-bit big-endian, high byte first: 0x01, 0xF4 gives 500. The first byte
          // was read into num5 and is not applied.
          int num6 = ((int) bytes4[index8++] << 8) + (int) bytes4[index8++];
          systemCfg1.Configs[0].SetValue = (double) num6;
          SystemCfg systemCfg2 = BmsInstance.SystemCfgs[8];
          int num7 = ((int) bytes4[index8++] << 8) + (int) bytes4[index8++];
          systemCfg2.Configs[1].SetValue = (double) num7;
          SystemCfg systemCfg3 = BmsInstance.SystemCfgs[8];
          int num8 = ((int) bytes4[index8++] << 8) + (int) bytes4[index8++];
          systemCfg3.Configs[2].SetValue = (double) num8;
          SystemCfg systemCfg4 = BmsInstance.SystemCfgs[8];
          int num9 = ((int) bytes4[index8++] << 8) + (int) bytes4[index8++];
          systemCfg4.Configs[3].SetValue = (double) num9;
          SystemCfg systemCfg5 = BmsInstance.SystemCfgs[8];
          int num10 = ((int) bytes4[index8++] << 8) + (int) bytes4[index8++];
          systemCfg5.Configs[4].SetValue = (double) num10;
          break;
        case 128:
          if (_rpack.Bytes == null)
            break;
          // This resets the communication counter of the selected pack, so the reply counts as
          // answered.
          BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
          BootStrapper.Resolve<TaskManager>().Analysed = true;
          if (_rpack.num != 0)
          {
            // Notices are fire-and-forget: a pool thread shows the flag and clears it after 2 s
            // for an error or 1 s for success. On an error the payload is not parsed.
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
            break;
          }
          byte[] bytes5 = _rpack.Bytes;
          int index9 = 0;
          // A zero byte means an external clock and any other value an internal one. For the next
          // status, zero means normal.
          BmsInstance.MCUFreqClockType = bytes5[index9++] == (byte) 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
          BmsInstance.AbnormalStatusOfMCU = bytes5[index9++] == (byte) 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
          int num11 = ((int) bytes5[index9++] << 8) + (int) bytes5[index9++];
          BmsInstance.InternalMCUOperatingTime = num11.ToString();
          Task.Factory.StartNew((Action) (() =>
          {
            BmsInstance.ShowSuccess = true;
            Thread.Sleep(1000);
            BmsInstance.ShowSuccess = false;
          }));
          break;
        case 144:
          if (_rpack.Bytes == null)
            break;
          // The first byte gives the number of packs to set up. The counters reset next are per
          // selected pack.
          BmsInstance.InitPACKS(_rpack.Bytes[0]);
          BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
          BootStrapper.Resolve<TaskManager>().Analysed = true;
          BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
          break;
        case 160:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          // ReadStatu shows the step within the 15-step read/write sequence. Even when the reply
          // carries an error code (num != 0), the step text is set and the payload is still
          // parsed.
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
          byte[] bytes6 = _rpack.Bytes;
          int index10 = 0;
          int num12 = ((int) bytes6[index10++] << 8) + (int) bytes6[index10++];
          BmsInstance.BmsCfgs[3].Configs[2].SetValue((double) num12 / 1000.0);
          int num13 = ((int) bytes6[index10++] << 8) + (int) bytes6[index10++];
          BmsInstance.BmsCfgs[3].Configs[3].SetValue((double) num13);
          break;
        case 161:
          if (_rpack.Bytes != null)
          {
            GlobalMaster.RestoreStatus();
            // An empty reply marks the end of the stored records and stops reading.
            if (_rpack.Bytes.Length == 0)
            {
              BmsInstance.IsReadBoardRecords = false;
              break;
            }
            try
            {
              byte[] bytes7 = _rpack.Bytes;
              SinglePackData data = new SinglePackData();
              data.PackNo = 1;
              int num14 = 0;
              // The year is stored as an offset from 2000 and no fields are zero-padded, so 24, 3,
              // 5, 9, 7, 2 gives "2024-3-5 9:7:2".
              data.DataTime = ((ushort) bytes7[num14++] + 2000).ToString() + "-" + bytes7[num14++].ToString() + "-" + bytes7[num14++].ToString() + " " + bytes7[num14++].ToString() + ":" + bytes7[num14++].ToString() + ":" + bytes7[num14++].ToString();
              data.Index = BmsInstance.BoardData.Count<SinglePackData>() + 1;
              int num15 = (int) bytes7[num14++];
              // The layout is a cell count followed by 16-bit cell values, then a temperature
              // count followed by 16-bit temperatures.
              for (int index11 = 0; index11 < num15; ++index11)
                data.SingleBMSVoltages.Add((double) (ushort) (((int) bytes7[num14++] << 8) + (int) bytes7[num14++]));
              int num16 = (int) bytes7[num14++];
              for (int index12 = 0; index12 < num16; ++index12)
              {
                // Temperatures are in tenths with an offset of 2730: 2980 gives (2980 - 2730) / 10
                // = 25.0.
                double num17 = (double) ((((int) bytes7[num14++] << 8) + (int) bytes7[num14++] & 65535) - 2730) / 10.0;
                data.Temperatures.Add(num17);
              }
              // Current is signed, so 0xFF38 gives -200, which is -2.00. Voltage is unsigned in
              // thousandths. Both capacities are multiplied by 10.
              data.Current = (double) (short) (((int) bytes7[num14++] << 8) + (int) bytes7[num14++]) / 100.0;
              data.TotalVoltage = (double) (ushort) (((int) bytes7[num14++] << 8) + (int) bytes7[num14++]) / 1000.0;
              data.RemainingCapacity = (double) (ushort) (((int) bytes7[num14++] << 8) + (int) bytes7[num14++]) * 10.0;
              data.FullCapacity = (double) (ushort) (((int) bytes7[num14++] << 8) + (int) bytes7[num14++]) * 10.0;
              // SOC is derived rather than read from the record: remaining 5000 of full 10000
              // gives 50. The result is clamped to 0 to 100.
              double num18 = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
              if (num18 > 100.0)
                num18 = 100.0;
              if (num18 < 0.0)
                num18 = 0.0;
              data.SOC = num18;
              // Next come five status bytes in this order: protect 1, protect 2, fault, alarm 1,
              // alarm 2.
              byte num19 = bytes7[num14++];
              byte num20 = bytes7[num14++];
              byte num21 = bytes7[num14++];
              byte num22 = bytes7[num14++];
              byte num23 = bytes7[num14++];
              byte num24 = 0;
              // The trailing instruction byte is optional. When it is absent, 0 is passed on as
              // the instruction state.
              if (((IEnumerable<byte>) bytes7).Count<byte>() >= num14 + 1)
                num24 = bytes7[num14++];
              // Max and Min throw on a record with no cells. The catch below then stops record
              // reading.
              data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
              data.SingleMinVoltage = data.SingleBMSVoltages.Min();
              data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
              data.ErrMsg = GetFaultStr(num21, (byte) 0);
              data.ProtectMsg = GetProtectStr(num19, num20, new byte?(num24));
              data.WarnningMsg = GetAlarmStr(num22, num23);
              // Grid columns are generated once, sized by this first record's cell and temperature
              // counts.
              if (!BmsInstance.isGenedSaveRecordsCloumn)
                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count<double>(), data.Temperatures.Count<double>()), "GenBoardColumn");
              // Records are added on the UI thread, and the grid is told to scroll to the newest
              // row.
              DispatcherHelper.CheckBeginInvokeOnUI((Action) (() =>
              {
                BmsInstance.BoardData.Add(data);
                Messenger.Default.Send<object>(new object(), "ScrollLast1");
              }));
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
        case 166:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          byte[] bytes8 = _rpack.Bytes;
          int index13 = 0;
          int num25 = ((int) bytes8[index13++] << 8) + (int) bytes8[index13++];
          // Each of the three 16-bit values is multiplied by 10, so 0x0064 is stored as 1000.
          BmsInstance.SystemCfgs[5].Configs[0].SetValue = (double) (num25 * 10);
          int num26 = ((int) bytes8[index13++] << 8) + (int) bytes8[index13++];
          BmsInstance.SystemCfgs[5].Configs[1].SetValue = (double) (num26 * 10);
          int num27 = ((int) bytes8[index13++] << 8) + (int) bytes8[index13++];
          BmsInstance.SystemCfgs[5].Configs[2].SetValue = (double) (num27 * 10);
          Task.Factory.StartNew((Action) (() =>
          {
            BmsInstance.ShowSuccess = true;
            Thread.Sleep(1000);
            BmsInstance.ShowSuccess = false;
          }));
          break;
        case 168:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
          break;
        case 174:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
          break;
        case 175:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
          byte[] bytes10 = _rpack.Bytes;
          int index15 = 0;
          int num31 = ((int) bytes10[index15++] << 8) + (int) bytes10[index15++];
          BmsInstance.BmsCfgs[1].Configs[0].SetValue((double) num31 / 1000.0);
          int num32 = ((int) bytes10[index15++] << 8) + (int) bytes10[index15++];
          BmsInstance.BmsCfgs[1].Configs[1].SetValue((double) num32);
          int num33 = (int) bytes10[index15++];
          BmsInstance.BmsCfgs[1].Configs[2].SetValue((double) num33);
          break;
        case 177:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          byte[] bytes11 = _rpack.Bytes;
          // The year offset is 2000 and the other fields are zero-padded to two digits: 24, 3, 5,
          // 9, 7, 2 gives "2024-03-05 09:07:02".
          string str4 = ((ushort) bytes11[0] + 2000).ToString();
          string str5 = str4 + "-" + bytes11[1].ToString("D2") + "-" + bytes11[2].ToString("D2") + " " + bytes11[3].ToString("D2") + ":" + bytes11[4].ToString("D2") + ":" + bytes11[5].ToString("D2");
          BmsInstance.BMSTime = str5;
          Task.Factory.StartNew((Action) (() =>
          {
            BmsInstance.ShowSuccess = true;
            Thread.Sleep(1000);
            BmsInstance.ShowSuccess = false;
          }));
          break;
        case 181:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
          break;
        case 182:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
          byte[] bytes27 = _rpack.Bytes;
          int index30 = 0;
          int num82 = ((int) bytes27[index30++] << 8) + (int) bytes27[index30++];
          BmsInstance.BmsCfgs[3].Configs[0].SetValue((double) num82 / 1000.0);
          int num83 = ((int) bytes27[index30++] << 8) + (int) bytes27[index30++];
          BmsInstance.BmsCfgs[3].Configs[1].SetValue((double) num83);
          break;
        case 193:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          // Exactly the first 20 bytes are read, so a shorter payload throws. Nulls and spaces are
          // stripped.
          string str6 = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
          BmsInstance.SoftWareVersion = str6;
          break;
        case 194:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          // Half of InfoLen is taken as the byte count. The first 20 bytes are BMS info and the
          // remainder is pack info.
          int length3 = _rpack.InfoLen / 2;
          bool flag1 = false;
          int num34 = length3 - 20;
          byte[] buffer1 = new byte[Math.Max(num34, 0)];
          string str7 = string.Empty;
          string str8 = string.Empty;
          for (int startIndex = 0; startIndex < length3; ++startIndex)
          {
            if (startIndex <= 19)
            {
              string str9 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(startIndex, 1);
              str7 += str9;
            }
            else
            {
              flag1 = true;
              if (startIndex - 20 < num34)
              {
                string str10 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(startIndex, 1);
                str8 += str10;
              }
            }
          }
          string str11 = str7.Replace("\0", "").Replace(" ", "");
          // Pack info is replaced only when the reply is longer than 20 bytes; otherwise the
          // previous value stays.
          if (flag1)
          {
            string str12 = str8.Replace("\0", "").Replace(" ", "");
            BmsInstance.PACKInfo = str12;
          }
          BmsInstance.BMSInfo = str11;
          break;
        case 198:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          // The last 10 bytes are the hardware version and everything before them is the software
          // version.
          int length4 = _rpack.Bytes.Length - 10;
          string str13 = Encoding.ASCII.GetString(_rpack.Bytes, 0, length4).Replace("\0", "").Replace(" ", "");
          BmsInstance.PACESoftWareVersion = str13;
          string str14 = Encoding.ASCII.GetString(_rpack.Bytes, length4, 10).Replace("\0", "").Replace(" ", "");
          BmsInstance.HardwareVersion = str14;
          break;
        case 208:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
          break;
        case 209:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
          byte[] bytes12 = _rpack.Bytes;
          int index16 = 0;
          // The layout is an enable byte, three 16-bit values in thousandths (warning, protect,
          // recovery), then a delay byte in units of 100. For example, 3650 becomes "3.650" and a
          // delay of 10 becomes "1000".
          BmsInstance.FormCfg1[0].IsEnable = (int) bytes12[index16++] != 0;
          int num35 = ((int) bytes12[index16++] << 8) + (int) bytes12[index16++];
          BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double) num35 / 1000.0, 3).ToString("F3"));
          int num36 = ((int) bytes12[index16++] << 8) + (int) bytes12[index16++];
          BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double) num36 / 1000.0, 3).ToString("F3"));
          int num37 = ((int) bytes12[index16++] << 8) + (int) bytes12[index16++];
          BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double) num37 / 1000.0, 3).ToString("F3"));
          int num38 = (int) bytes12[index16++];
          BmsInstance.FormCfg1[0].SetProtectionDelayValue((num38 * 100).ToString());
          break;
        case 210:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
          break;
        case 211:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
          byte[] bytes13 = _rpack.Bytes;
          int index17 = 0;
          BmsInstance.FormCfg1[1].IsEnable = (int) bytes13[index17++] != 0;
          int num39 = ((int) bytes13[index17++] << 8) + (int) bytes13[index17++];
          BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double) num39 / 1000.0, 3).ToString("F3"));
          int num40 = ((int) bytes13[index17++] << 8) + (int) bytes13[index17++];
          BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double) num40 / 1000.0, 3).ToString("F3"));
          int num41 = ((int) bytes13[index17++] << 8) + (int) bytes13[index17++];
          BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double) num41 / 1000.0, 3).ToString("F3"));
          int num42 = (int) bytes13[index17++];
          BmsInstance.FormCfg1[1].SetProtectionDelayValue((num42 * 100).ToString());
          break;
        case 212:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
          break;
        case 213:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
          byte[] bytes14 = _rpack.Bytes;
          int index18 = 0;
          BmsInstance.FormCfg1[2].IsEnable = (int) bytes14[index18++] != 0;
          int num43 = ((int) bytes14[index18++] << 8) + (int) bytes14[index18++];
          BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double) num43 / 1000.0, 3).ToString("F3"));
          int num44 = ((int) bytes14[index18++] << 8) + (int) bytes14[index18++];
          BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double) num44 / 1000.0, 3).ToString("F3"));
          int num45 = ((int) bytes14[index18++] << 8) + (int) bytes14[index18++];
          BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double) num45 / 1000.0, 3).ToString("F3"));
          int num46 = (int) bytes14[index18++];
          BmsInstance.FormCfg1[2].SetProtectionDelayValue((num46 * 100).ToString());
          break;
        case 214:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
          break;
        case 215:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
          byte[] bytes15 = _rpack.Bytes;
          int index19 = 0;
          BmsInstance.FormCfg1[3].IsEnable = (int) bytes15[index19++] != 0;
          int num47 = ((int) bytes15[index19++] << 8) + (int) bytes15[index19++];
          BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double) num47 / 1000.0, 3).ToString("F3"));
          int num48 = ((int) bytes15[index19++] << 8) + (int) bytes15[index19++];
          BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double) num48 / 1000.0, 3).ToString("F3"));
          int num49 = ((int) bytes15[index19++] << 8) + (int) bytes15[index19++];
          BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double) num49 / 1000.0, 3).ToString("F3"));
          int num50 = (int) bytes15[index19++];
          BmsInstance.FormCfg1[3].SetProtectionDelayValue((num50 * 100).ToString());
          break;
        case 216:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
          break;
        case 217:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
          byte[] bytes16 = _rpack.Bytes;
          int index20 = 0;
          // The same layout as the form configs, except that the two 16-bit values are stored
          // unscaled and only the delay is multiplied by 100.
          BmsInstance.BmsCfgs[0].IsEnable = (int) bytes16[index20++] != 0;
          int num51 = ((int) bytes16[index20++] << 8) + (int) bytes16[index20++];
          BmsInstance.BmsCfgs[0].Configs[0].SetValue((double) num51);
          int num52 = ((int) bytes16[index20++] << 8) + (int) bytes16[index20++];
          BmsInstance.BmsCfgs[0].Configs[1].SetValue((double) num52);
          int num53 = (int) bytes16[index20++];
          BmsInstance.BmsCfgs[0].Configs[2].SetValue((double) (num53 * 100));
          break;
        case 218:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
          break;
        case 219:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
          byte[] bytes17 = _rpack.Bytes;
          int index21 = 0;
          BmsInstance.BmsCfgs[2].IsEnable = (int) bytes17[index21++] != 0;
          int num54 = ((int) bytes17[index21++] << 8) + (int) bytes17[index21++];
          // The value is read as signed and stored as its magnitude: 0xFF9C is -100, stored as
          // 100.
          BmsInstance.BmsCfgs[2].Configs[0].SetValue((double) Math.Abs((short) num54));
          int num55 = ((int) bytes17[index21++] << 8) + (int) bytes17[index21++];
          BmsInstance.BmsCfgs[2].Configs[1].SetValue((double) Math.Abs((short) num55));
          int num56 = (int) bytes17[index21++];
          BmsInstance.BmsCfgs[2].Configs[2].SetValue((double) (num56 * 100));
          break;
        case 220:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
          break;
        case 221:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
          byte[] bytes18 = _rpack.Bytes;
          int index22 = 0;
          BmsInstance.FormCfg2[0].IsEnable = (int) bytes18[index22++] != 0;
          int num57 = ((int) bytes18[index22++] << 8) + (int) bytes18[index22++];
          // Values are in tenths of a kelvin: 3230 gives 323.0 - 273 = "50.00".
          BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double) num57 / 10.0, 2) - 273.0).ToString("F2"));
          int num58 = ((int) bytes18[index22++] << 8) + (int) bytes18[index22++];
          BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double) num58 / 10.0, 2) - 273.0).ToString("F2"));
          int num59 = ((int) bytes18[index22++] << 8) + (int) bytes18[index22++];
          BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double) num59 / 10.0, 2) - 273.0).ToString("F2"));
          // One enable byte covers both entries, so FormCfg2[2] copies the enable state of [0]. In
          // the same way [3] follows [1], and [5] follows [6].
          BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
          int num60 = ((int) bytes18[index22++] << 8) + (int) bytes18[index22++];
          BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double) num60 / 10.0, 2) - 273.0).ToString("F2"));
          int num61 = ((int) bytes18[index22++] << 8) + (int) bytes18[index22++];
          BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double) num61 / 10.0, 2) - 273.0).ToString("F2"));
          int num62 = ((int) bytes18[index22++] << 8) + (int) bytes18[index22++];
          BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double) num62 / 10.0, 2) - 273.0).ToString("F2"));
          break;
        case 222:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
          break;
        case 223:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
          byte[] bytes19 = _rpack.Bytes;
          int index23 = 0;
          BmsInstance.FormCfg2[1].IsEnable = (int) bytes19[index23++] != 0;
          int num63 = ((int) bytes19[index23++] << 8) + (int) bytes19[index23++];
          BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double) num63 / 10.0, 2) - 273.0).ToString("F2"));
          int num64 = ((int) bytes19[index23++] << 8) + (int) bytes19[index23++];
          BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double) num64 / 10.0, 2) - 273.0).ToString("F2"));
          int num65 = ((int) bytes19[index23++] << 8) + (int) bytes19[index23++];
          BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double) num65 / 10.0, 2) - 273.0).ToString("F2"));
          BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
          int num66 = ((int) bytes19[index23++] << 8) + (int) bytes19[index23++];
          BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double) num66 / 10.0, 2) - 273.0).ToString("F2"));
          int num67 = ((int) bytes19[index23++] << 8) + (int) bytes19[index23++];
          BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double) num67 / 10.0, 2) - 273.0).ToString("F2"));
          int num68 = ((int) bytes19[index23++] << 8) + (int) bytes19[index23++];
          BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double) num68 / 10.0, 2) - 273.0).ToString("F2"));
          break;
        case 224:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
          break;
        case 225:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
          byte[] bytes20 = _rpack.Bytes;
          int index24 = 0;
          BmsInstance.FormCfg2[4].IsEnable = (int) bytes20[index24++] != 0;
          int num69 = ((int) bytes20[index24++] << 8) + (int) bytes20[index24++];
          BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double) num69 / 10.0, 2) - 273.0).ToString("F2"));
          int num70 = ((int) bytes20[index24++] << 8) + (int) bytes20[index24++];
          BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double) num70 / 10.0, 2) - 273.0).ToString("F2"));
          int num71 = ((int) bytes20[index24++] << 8) + (int) bytes20[index24++];
          BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double) num71 / 10.0, 2) - 273.0).ToString("F2"));
          break;
        case 226:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
          break;
        case 227:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
          byte[] bytes21 = _rpack.Bytes;
          int index25 = 0;
          int num72 = ((int) bytes21[index25++] << 8) + (int) bytes21[index25++];
          BmsInstance.BmsCfgs[2].Configs[3].SetValue((double) Math.Abs((short) num72));
          int num73 = (int) bytes21[index25++];
          // The single-byte value is stored multiplied by 25, so 4 becomes 100.
          BmsInstance.BmsCfgs[2].Configs[4].SetValue((double) (num73 * 25));
          break;
        case 228:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
          break;
        case 229:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
          byte[] bytes22 = _rpack.Bytes;
          int index26 = 0;
          // Only the first byte is used, multiplied by 25.
          int num74 = (int) bytes22[index26];
          BmsInstance.BmsCfgs[2].Configs[5].SetValue((double) (num74 * 25));
          break;
        case 230:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          // Replies 230 and 231 close the sequence. They clear the executing flag and the step
          // text before any error notice.
          BmsInstance.ShowExecuting = false;
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowExecuting = false;
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = string.Empty;
          break;
        case 231:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          BmsInstance.ShowExecuting = false;
          if (_rpack.num != 0)
          {
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowErr = true;
              Thread.Sleep(2000);
              BmsInstance.ShowErr = false;
            }));
          }
          BmsInstance.ReadStatu = string.Empty;
          byte[] bytes23 = _rpack.Bytes;
          int index27 = 0;
          BmsInstance.FormCfg2[6].IsEnable = (int) bytes23[index27++] != 0;
          int num75 = ((int) bytes23[index27++] << 8) + (int) bytes23[index27++];
          BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double) num75 / 10.0, 2) - 273.0).ToString("F2"));
          int num76 = ((int) bytes23[index27++] << 8) + (int) bytes23[index27++];
          BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double) num76 / 10.0, 2) - 273.0).ToString("F2"));
          int num77 = ((int) bytes23[index27++] << 8) + (int) bytes23[index27++];
          BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double) num77 / 10.0, 2) - 273.0).ToString("F2"));
          // [6] is read before [5] here, so [5] takes its enable state from [6].
          BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
          int num78 = ((int) bytes23[index27++] << 8) + (int) bytes23[index27++];
          BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double) num78 / 10.0, 2) - 273.0).ToString("F2"));
          int num79 = ((int) bytes23[index27++] << 8) + (int) bytes23[index27++];
          BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double) num79 / 10.0, 2) - 273.0).ToString("F2"));
          int num80 = ((int) bytes23[index27++] << 8) + (int) bytes23[index27++];
          BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double) num80 / 10.0, 2) - 273.0).ToString("F2"));
          break;
        case 235:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          byte[] bytes26 = _rpack.Bytes;
          int index29 = 0;
          // Only a 3-byte reply (CAN, RS485, mode) is used as is. Any other length sets all three
          // to -1.
          if (bytes26.Length == 3)
          {
            BmsInstance.ProtocolSetting.CanProtocol = (int) bytes26[index29++];
            BmsInstance.ProtocolSetting.RS485Protocol = (int) bytes26[index29++];
            BmsInstance.ProtocolSetting.Mode = (int) bytes26[index29++];
            break;
          }
          BmsInstance.ProtocolSetting.CanProtocol = -1;
          BmsInstance.ProtocolSetting.RS485Protocol = -1;
          BmsInstance.ProtocolSetting.Mode = -1;
          break;
        case 237:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          byte[] bytes24 = _rpack.Bytes;
          int index28 = 0;
          int num81 = ((int) bytes24[index28++] << 8) + (int) bytes24[index28++];
          // The 16-bit value is stored unscaled.
          BmsInstance.SystemCfgs[3].Configs[0].SetValue = (double) num81;
          Task.Factory.StartNew((Action) (() =>
          {
            BmsInstance.ShowSuccess = true;
            Thread.Sleep(1000);
            BmsInstance.ShowSuccess = false;
          }));
          break;
        case 255:
          if (_rpack.Bytes == null)
            break;
          GlobalMaster.RestoreStatus();
          if (_rpack.num == 0)
          {
            byte[] bytes25 = _rpack.Bytes;
            // A success reply is recognised by its first 25 bytes matching a fixed prefix, and
            // anything else gives an error notice. A payload of 25 bytes or fewer, or one with a
            // different first byte, produces no notice at all.
            if (bytes25.Length > 25 && (int) bytes25[0] == 229)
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
              if (((IEnumerable<byte>) bytes25).Take<byte>(25).SequenceEqual<byte>((IEnumerable<byte>) second))
              {
                Task.Factory.StartNew((Action) (() =>
                {
                  BmsInstance.ShowSuccess = true;
                  Thread.Sleep(1000);
                  BmsInstance.ShowSuccess = false;
                }));
                break;
              }
              Task.Factory.StartNew((Action) (() =>
              {
                BmsInstance.ShowErr = true;
                Thread.Sleep(2000);
                BmsInstance.ShowErr = false;
              }));
              break;
            }
          }
          break;
        // Replies to any other command show only a notice: an error when num != 0, success
        // otherwise.
        default:
          if (_rpack.Bytes != null)
          {
            if (_rpack.num != 0)
            {
              GlobalMaster.RestoreStatus();
              Task.Factory.StartNew((Action) (() =>
              {
                BmsInstance.ShowErr = true;
                Thread.Sleep(2000);
                BmsInstance.ShowErr = false;
              }));
              break;
            }
            GlobalMaster.RestoreStatus();
            Task.Factory.StartNew((Action) (() =>
            {
              BmsInstance.ShowSuccess = true;
              Thread.Sleep(1000);
              BmsInstance.ShowSuccess = false;
            }));
            break;
          }
          break;
      }
    }
  }
}
