/*
 * Decodes reply frames from a battery management unit on a serial link and writes the decoded
 * values into the shared BmsInstance model. AnalyseData takes one already-framed RecivePack and
 * switches on its command byte, with one handler per code. The handlers cover live measurements,
 * alarm and switch bits, version and info strings, board records, the device clock, and protocol
 * lists and names. They also cover a numbered run of parameter write acknowledgements and read
 * replies, which move ReadStatu through "Writing"/"Reading" n/15. Most handlers clear the
 * TaskManager entries kept per SerialConnectViewModel.SelectPack, while rejected measurement
 * frames raise errIndex instead; cell and temperature alarms from 0x44 land only after a 0x42
 * reply has built lists of matching length.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xaml;

namespace LorlaTec.Protocols._232Protocol
{
    //串口通讯协议解析。
    public partial class OT018_JS_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Commands of the replies: the codes OT019_YL_UART_HS001_V10 switches on for the same replies (the same
        /// handlers, in the same order, reading and writing the same entries and showing the same n/15 steps).
        /// </summary>
        private enum PACKCommand : byte
        {
            /// <summary>
            /// Each value is one command byte compared with RecivePack.cmd. Every member is a case
            /// label in AnalyseData, so two members with equal values would stop the switch from
            /// compiling. 0x63 is a status reply: num 0x09 raises an error notice, and any other
            /// num raises a one-second success banner.
            /// </summary>
            CUSTORM = 0x63,
            /// <summary>
            /// 0x00 carries ASCII protocol text for OldProtocol; replies shorter than 20 bytes are
            /// ignored.
            /// </summary>
            BMS_COM_GET_PROTOCOLINFO = 0x00,
            /// <summary>
            /// 0x90 hands its first payload byte to InitPACKS.
            /// </summary>
            BMS_COM_GET_CAN_INFO = 0x90,
            /// <summary>
            /// 0x42 is the measurement reply. It is dropped and counted in errIndex when the
            /// cell-voltage sum falls outside 0.8 to 1.2 times the pack voltage.
            /// </summary>
            BMS_COM_GET_ANALOG = 0x42,
            /// <summary>
            /// 0x44 carries alarm, balance, switch and control bits; its per-cell and per-sensor
            /// alarms apply only after a matching 0x42.
            /// </summary>
            BMS_COM_GET_ALARM_INFO = 0x44,
            /// <summary>
            /// 0xC1 fills SoftWareVersion from at most the first 20 payload bytes.
            /// </summary>
            BMS_COM_GET_MODE2_INFO = 0xC1,
            /// <summary>
            /// 0xC6 splits its payload into a leading software version and a trailing ten-byte
            /// hardware version.
            /// </summary>
            BMS_COM_GET_DOC1_INFO = 0xC6,
            /// <summary>
            /// 0xC2 splits its payload into BMSInfo (the first 20 characters) and PACKInfo (the
            /// rest).
            /// </summary>
            BMS_COM_GET_DOC2_INFO = 0xC2,
            /// <summary>
            /// 0xA1 appends one decoded board record to BoardData per reply.
            /// </summary>
            BMS_COM_GET_BOARD_RECORD = 0xA1,
            /// <summary>
            /// 0xB1 turns six clock bytes into the BMSTime text.
            /// </summary>
            BMS_COM_GET_BMS_TIME = 0xB1,
            /// <summary>
            /// Parameter codes come in pairs: the write acknowledgement only sets the "Writing"
            /// step, and the read reply also parses values. 0xD0 and 0xD1 form step 1, read into
            /// FormCfg1[0].
            /// </summary>
            BMS_COM_SET_PARAM1 = 0xD0,
            BMS_COM_GET_PARAM1 = 0xD1,
            /// <summary>
            /// 0xD2 and 0xD3 form step 2, read into FormCfg1[1].
            /// </summary>
            BMS_COM_PARAM2 = 0xD2,
            BMS_COM_GET_PARAM2 = 0xD3,
            /// <summary>
            /// 0xD4 is handled as the write acknowledgement of step 4 and 0xD5 as its read reply
            /// into FormCfg1[2]. 0xD6 and 0xD7 below form step 3 into FormCfg1[3].
            /// </summary>
            BMS_COM_GET_PARAM3 = 0xD4,
            BMS_COM_GET_PARAM4 = 0xD5,
            BMS_COM_GET_PARAM5 = 0xD6,
            BMS_COM_GET_PARAM6 = 0xD7,
            /// <summary>
            /// 0xD8 and 0xD9 form step 5, read into BmsCfgs[0].
            /// </summary>
            BMS_COM_PARAM7 = 0xD8,
            BMS_COM_GET_PARAM7 = 0xD9,
            /// <summary>
            /// 0xDC and 0xDD form step 9, read into FormCfg2[0] and FormCfg2[2].
            /// </summary>
            BMS_COM_PARAM9 = 0xDC,
            BMS_COM_GET_PARAM9 = 0xDD,
            /// <summary>
            /// 0xDE and 0xDF form step 10, read into FormCfg2[1] and FormCfg2[3].
            /// </summary>
            BMS_COM_PARAM10 = 0xDE,
            BMS_COM_GET_PARAM10 = 0xDF,
            /// <summary>
            /// 0xDA and 0xDB form step 6, read into BmsCfgs[2] entries 0 to 2.
            /// </summary>
            BMS_COM_GET_PARAM0A = 0xDA,
            BMS_COM_GET_PARAM0B = 0xDB,
            /// <summary>
            /// 0xE2 and 0xE3 form step 7, read into BmsCfgs[2] entries 3 and 4.
            /// </summary>
            BMS_COM_GET_PARAM0D = 0xE2,
            BMS_COM_GET_PARAM0E = 0xE3,
            /// <summary>
            /// 0xE4 acknowledges the write of step 11, and 0xE5 is its read reply into
            /// BmsCfgs[2].Configs[5].
            /// </summary>
            BMS_COM_GET_PARAM13 = 0xE4,
            BMS_COM_SET_PARAM13 = 0xE5,
            /// <summary>
            /// 0xA8 acknowledges step 13, and 0xA0 reads BmsCfgs[3] entries 2 and 3.
            /// </summary>
            BMS_COM_GET_PARAM12 = 0xA8,
            BMS_COM_SET_PARAM12 = 0xA0,
            /// <summary>
            /// 0xB5 acknowledges step 12, and 0xB6 reads BmsCfgs[3] entries 0 and 1.
            /// </summary>
            BMS_COM_GET_PARAM11 = 0xB5,
            BMS_COM_SET_PARAM11 = 0xB6,
            /// <summary>
            /// 0xAE acknowledges step 8, and 0xAF reads BmsCfgs[1] entries 0 to 2.
            /// </summary>
            BMS_COM_GET_PARAM0C = 0xAE,
            BMS_COM_SET_PARAM10 = 0xAF,
            /// <summary>
            /// 0xE0 and 0xE1 form step 14, read into FormCfg2[4].
            /// </summary>
            BMS_COM_GET_PARAM14 = 0xE0,
            BMS_COM_GET_PARAM15 = 0xE1,
            /// <summary>
            /// 0xE6 and 0xE7 close the run by clearing ReadStatu; 0xE7 also reads FormCfg2[6] and
            /// FormCfg2[5].
            /// </summary>
            BMS_COM_PARAM16 = 0xE6,
            BMS_COM_GET_PARAM16 = 0xE7,
            /// <summary>
            /// 0xA6 and 0xED fill SystemCfgs entries and show the success banner without looking at
            /// num.
            /// </summary>
            BMS_COM_GET_PARAM1A = 0xA6,
            BMS_COM_SET_PARAM1D = 0xED,
            /// <summary>
            /// 0xEB is expected to carry exactly three protocol-setting bytes.
            /// </summary>
            BMS_COM_GET_PROTOCOL = 0xEB,
            /// <summary>
            /// 0x60 lists the CAN and RS485 protocol serials, 0x61 supplies their names, and 0x62
            /// reports the active pair.
            /// </summary>
            BMS_COM_GET_LIST = 0x60,
            BMS_COM_GET_NAME = 0x61,
            BMS_COM_GET_NOWCAN = 0x62,
            /// <summary>
            /// For 0xFF, the success banner appears only when the payload starts with a fixed
            /// 25-byte sequence.
            /// </summary>
            BMS_COM_FACTORY_RESET = 0xFF,
        }

        /// <summary>
        /// BMS收到垃圾数据,条件为电压存在0.8-1.2倍范围上下浮动
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Codes not listed fall to the default branch, which treats num 0 as a plain
            // acknowledgement and anything else as an error. Nearly every branch leaves on a null
            // Bytes without touching state; CUSTORM reads only num and has no such check.
            byte cmd = _rpack.cmd;
            switch (cmd)
            {
                case (byte)PACKCommand.CUSTORM:

                    // Any num other than 0x09 counts as success. Both the return here and the
                    // break below end AnalyseData, since nothing follows the switch.
                    if (_rpack.num != 0x09)
                    {
                        GlobalMaster.RestoreStatus();
                        // The task keeps the one-second Thread.Sleep off the calling thread, so
                        // ShowSuccess stays true for about a second after AnalyseData has
                        // returned. The same pattern, with ShowErr held for two seconds, recurs in
                        // the branches below.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        return;
                    }

                    GlobalMaster.RestoreStatus();
                    // CheckBeginInvokeOnUI runs the lambda at once when already on the UI thread
                    // and otherwise queues it to the dispatcher, so the notice is always created
                    // on the UI thread. Both texts are looked up from string resources at show
                    // time.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                    });
                    break;
                case (byte)PACKCommand.BMS_COM_GET_PROTOCOLINFO:
                    {
                        // At least 20 payload bytes are required. A shorter reply is ignored
                        // entirely, including the RestoreStatus call.
                        if (_rpack.Bytes == null || _rpack.Bytes.Length < 20)
                        {
                            break;
                        }
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, then every NUL and space is
                        // removed. For example, "AB 12" followed by zero bytes is stored as
                        // "AB12".
                        BmsInstance.OldProtocol = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?? "").Replace("\0", "").Replace(" ","");
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_CAN_INFO:
                {

                    // Only a null payload is rejected here. An empty array would throw
                    // IndexOutOfRangeException when byte 0 is read below, and this method does not
                    // catch it.
                    if (_rpack.Bytes == null)
                    {
                        break;
                    }

                    BmsInstance.InitPACKS(_rpack.Bytes[0]);
                    // Unlike most later branches, this one clears the communication counter and
                    // sets Analysed but leaves TimeOutTimes as it is.
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    break;
                }
                case (byte)PACKCommand.BMS_COM_GET_ANALOG:
                    {

                        if (_rpack.Bytes == null)
                        {
                            break;
                        }

                        // PACKAnalog does the byte-level decoding from the payload, the sender
                        // address and InfoLen; only its first pack entry is used below.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                        // The branch proceeds only when decoding produced a first pack; otherwise
                        // the else branch logs (when enabled) and counts one error.
                        if (analog != null && analog.packs[0] != null)
                        {
                            //判断总电压和单体的值是否有效值
                            double singlevoltage = 0;

                            // CurrentAdr is set before the plausibility check, so it changes even
                            // when the frame is then discarded.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var i in analog.packs[0].SingleBatteryVoltages)
                            {
                                singlevoltage = singlevoltage + i;
                            }
                            // The summed cell voltages must lie within 80 to 120 percent of the
                            // reported pack voltage, in the same raw units. Example: 16 cells of
                            // 3300 sum to 52800. A pack value of 53000 gives the window 42400 to
                            // 63600, so the frame passes; 30000 gives 24000 to 36000, so it is
                            // dropped. With no cells the sum is 0, which fails for any positive
                            // pack voltage. Returning here also skips the TaskManager reset at the
                            // end.
                            if (singlevoltage < analog.packs[0].PackAllVoltage * 0.8 || singlevoltage > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }

                            // Values go into the slot MonitoringData[BmsInstance.SelectPack - 1],
                            // so that SelectPack is 1-based and 0 would index -1 and throw.
                            // Voltages are divided by 1000 and currents by 100: raw 53000 gives
                            // 53, and raw current -1200 gives -12.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100;


                            // The cell list is rebuilt only when the frame reports at least one
                            // cell; otherwise the previous list and the max/min fields keep their
                            // values.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The ObservableCollection is edited through the dispatcher. The
                                // lambda captures analog and may run after the max/min lines and
                                // the TaskManager reset below have already executed.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Alarm and balance flags of the old list are saved first so
                                    // the rebuilt entries can keep them. All old flags carry over
                                    // only when the new cell count is no larger than the old one;
                                    // if the count grew, every cell starts with alarm 0 and not
                                    // balanced. Example: 16 old and 16 new cells keep their flags,
                                    // while 15 old and 16 new reset them all.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var alarms = new ObservableCollection<Interface.PACKData.AlarmEnum>();
                                        var banll = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            banll.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0, analog.packs[0].BatteryNum <= banll.Count ? banll[i] : false, false));

                                        }


                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }



                                });

                                // Max, min and their positions come straight from the decoded
                                // array, not from the rebuilt list. Array.IndexOf returns the
                                // first match, so voltages 3300, 3350, 3280, 3350 give maximum
                                // 3350 at cell 2, minimum 3280 at cell 3, and a difference of 70.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();

                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // All entries but the last two are numbered sensors; the
                            // second-to-last is labelled MOS and the last ENV. Six entries give
                            // sensors 1 to 4, then MOS and ENV; two entries give MOS and ENV; one
                            // entry gives only ENV.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Unlike the cells, old alarms carry over per index: entry
                                        // i keeps its alarm whenever the old list had more than i
                                        // entries, and any new trailing entries start at 0.
                                        var ms = new ObservableCollection<Interface.PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            ms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // Each value is (raw - 2730) * 0.1 rounded to one
                                                // decimal, so 2980 gives 25.0 and 2700 gives -3.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < ms.Count() ? ms[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < ms.Count() ? ms[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < ms.Count() ? ms[i] : 0));
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // With no previous entries, the two-argument
                                        // TemperatureInfo constructor is used and alarms keep
                                        // their default.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {

                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));

                                            }
                                        }

                                    }
                                });
                            }
                            // CurrentMonitoringData is set from the slot just filled. The
                            // TaskManager entries are then cleared only on this accepted path,
                            // keyed by SerialConnectViewModel.SelectPack rather than by the
                            // BmsInstance.SelectPack used for the data slot.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        else
                        {

                            // This branch is reached when decoding produced no first pack. The log
                            // line is written only when SysConfig.Log is on, and errIndex grows by
                            // one as in the voltage check above.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }


                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_ALARM_INFO:

                    if (_rpack.Bytes == null)
                    {
                        break;
                    }

                    // Decoding and applying the 0x44 bits share one try block. Any exception logs
                    // (when enabled) and adds one to errIndex, and assignments made before the
                    // throw stay in effect.
                    try
                    {
                        PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // Since alarms comes from new, the check that decides here is the first
                        // pack. A missing pack counts one error and leaves every state unchanged.
                        if (alarms == null || alarms.packs[0] == null)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            break;
                        }

                        BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;

                        // The two balance bytes are expanded into one bool per cell. bclist is
                        // indexed by cell position below, so it needs at least as many entries as
                        // SingleBatteryAlarms, or the catch block runs.
                        var bclist = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                        // Cell alarms apply only when the list built by the last 0x42 reply has
                        // exactly as many cells as this frame reports. A 0x44 before any 0x42, or
                        // after the cell count changed, leaves cell alarms untouched; the same
                        // rule governs temperatures below.
                        if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                        {
                            for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                            {
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = bclist[i];
                            }
                        }

                        if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                        {
                            for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                            {
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                            }
                        }

                        // Each flag tests one bit with (x & (1 << n)) == (1 << n). Example:
                        // InstructionsStates 0x86 (binary 1000 0110) has bits 1, 2 and 7 set, so
                        // the charge switch, discharge switch and heater read as on, while ACin
                        // (bit 5) and Limit (bit 0) read as off.
                        BmsInstance.PackStates.FullyCharge = ((alarms.packs[0].ProtectStates2 & (1 << 7)) == (1 << 7)) ? true : false;

                        BmsInstance.PackStates.UpdateChargeMOSState(((alarms.packs[0].InstructionsStates & (1 << 1)) == (1 << 1)) ? true : false);//0X44灯1:充电开关状态
                        BmsInstance.PackStates.UpdateDisChargeMOSState(((alarms.packs[0].InstructionsStates & (1 << 2)) == (1 << 2)) ? true : false);//0X44灯2:放电开关状态
                        BmsInstance.PackStates.UpdateHeaterEnable(((alarms.packs[0].InstructionsStates & (1 << 7)) == (1 << 7)) ? true : false);//0X44灯7:加热状态
                        BmsInstance.PackStates.ACin = ((alarms.packs[0].InstructionsStates & (1 << 5)) == (1 << 5)) ? true : false;//0X44灯5:内控充电器接入标志
                        BmsInstance.PackStates.Limit = ((alarms.packs[0].InstructionsStates & (1 << 0)) == (1 << 0)) ? true : false;

                        // Direction comes from the sign of SelectCurrent as stored by the last
                        // accepted 0x42 reply; a current of exactly zero sets both flags to false.
                        BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                        BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                        //设备控制状态
                        BmsInstance.PackStates.UpdateLEDAlarmEnable(((alarms.packs[0].ControlStates & (1 << 5)) == (1 << 5)) ? false : true);
                        // ControlStates bit 5 (the LED line just above) and bit 4 here are
                        // inverted, so a set bit means disabled, while bit 0 for the beeper is
                        // taken as is. Example: ControlStates 0x11 gives limit disabled, LED
                        // enabled and beeper enabled.
                        BmsInstance.PackStates.UpdateLimitEnable(((alarms.packs[0].ControlStates & (1 << 4)) == (1 << 4)) ? false : true);
                        BmsInstance.PackStates.UpdateBeepAlarmEnable(((alarms.packs[0].ControlStates & (1 << 0)) == (1 << 0)) ? true : false);

                        //警告、保护、保险状态
                        BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                        // The fault, protection and warning texts are stored in the per-pack
                        // arrays at SelectPack - 1, then copied to the Current* properties. The
                        // protection text also takes InstructionsStates as a third input.
                        BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates);
                        BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
                        BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                        BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                        BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                        // Only the first 0x44 after DefaultStatus is raised writes this system
                        // config entry, taking ControlStates bit 3 inverted (a set bit gives
                        // false). Clearing DefaultStatus leaves the entry alone on later replies
                        // until the flag is raised again.
                        if (DefaultStatus)
                        {
                            GlobalMaster.GetSystemConfig("0x99_0809").BValue = ((alarms.packs[0].ControlStates & (1 << 3)) == (1 << 3)) ? false : true;

                            DefaultStatus = false;
                        }

                        // RestoreStatus runs only when every step above succeeded. This branch
                        // never touches the TaskManager entries.
                        GlobalMaster.RestoreStatus();
                    }
                    catch (Exception ex)
                    {
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                        }

                        BootStrapper.Resolve<TaskManager>().errIndex += 1;
                    }
                    break;
                case (byte)PACKCommand.BMS_COM_GET_MODE2_INFO:
                    {
                        
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // These three writes recur in most branches below. Both communication and
                        // TimeOutTimes are indexed by SerialConnectViewModel.SelectPack, and they
                        // run before parsing, so even a payload that later fails to parse clears
                        // them.
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // At most the first 20 bytes form the version: a 25-byte payload drops its
                        // last 5, and an empty payload yields an empty version.
                        string version = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length))
                                  .Replace("\0", "")
                                  .Replace(" ", "");

                        BmsInstance.SoftWareVersion = version;
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_DOC1_INFO:
                    {
                        
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The last ten bytes hold the hardware version and everything before them
                        // the software version. A 30-byte payload splits into bytes 0 to 19 and 20
                        // to 29. With ten bytes or fewer, len is 0, the software version is empty
                        // and every byte goes to the hardware version.
                        int len = Math.Max(_rpack.Bytes.Length - 10, 0);
                        string pacesoftwareversion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, len)
                           .Replace("\0", "")
                           .Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = pacesoftwareversion;
                        string hardwareversion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, len, _rpack.Bytes.Length - len)
                                  .Replace("\0", "")
                                  .Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareversion;
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_DOC2_INFO:
                    {
                       
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;


                        // count is InfoLen halved, capped at the payload length. Example: InfoLen
                        // 80 with a 50-byte payload gives 40, so bytes 0 to 19 form BMSInfo, bytes
                        // 20 to 39 form PACKInfo, and bytes 40 to 49 are ignored.
                        var count = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);

                        var data1 = new byte[20];
                        bool isdata2 = false;
                        var data2Len = Math.Max(count - 20, 0);
                        var data2 = new byte[data2Len];
                        string data1Str = string.Empty;
                        string data2Str = string.Empty;
                        for (int i = 0; i < count; i++)
                        {
                           
                            if (i <= 19)
                            {

                                // ASCII decoding maps every byte to exactly one character, so
                                // character i of the decoded string stands for byte i; the whole
                                // payload is decoded again on each pass.
                                string str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                data1Str = data1Str + str;
                            }
                            else
                            {
                                isdata2 = true;
                                if (i - 20 < data2Len)
                                {
                                    string str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    data2Str = data2Str + str;
                                }

                            }
                        }
                        data1Str = data1Str.Replace("\0", "")
                                  .Replace(" ", "");
                        // PACKInfo is written only when more than 20 characters were taken,
                        // otherwise it keeps its previous value; BMSInfo is always replaced.
                        if (isdata2)
                        {
                            data2Str = data2Str.Replace("\0", "")
                                    .Replace(" ", "");
                            BmsInstance.PACKInfo = data2Str;
                        }
                        BmsInstance.BMSInfo = data1Str;
                        break;
                    }
                //数据板调试 接受数据板实时数据
                case (byte)PACKCommand.BMS_COM_GET_BOARD_RECORD:
                    {
                        // A null or empty payload ends board-record reading by clearing
                        // IsReadBoardRecords. In the empty case the TaskManager entries have
                        // already been cleared.
                        if (_rpack.Bytes == null)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            byte[] tempbytes = _rpack.Bytes;
                            SinglePackData pack1data = new SinglePackData();
                            pack1data.PackNo = 1; //数据板号从1开始

                            int tt = 0;
                            var timestr = String.Empty;
                            // The record starts with six time bytes (year minus 2000, month, day,
                            // hour, minute, second), joined without zero padding, so 24, 3, 5, 9,
                            // 7, 2 becomes "2024-3-5 9:7:2".
                            timestr += tempbytes[tt++] + 2000;
                            timestr += "-" + tempbytes[tt++];
                            timestr += "-" + tempbytes[tt++];
                            timestr += " " + tempbytes[tt++];
                            timestr += ":" + tempbytes[tt++];
                            timestr += ":" + tempbytes[tt++];
                            pack1data.DataTime = timestr;//查看设备定义
                            // Index is the 1-based position computed from the count before this
                            // record's queued UI add.
                            pack1data.Index = BmsInstance.BoardData.Count() + 1;

                            // A count byte precedes the cell voltages. Each voltage is two bytes,
                            // high byte first, because C# evaluates the two tt++ reads left to
                            // right, so 0x0C 0xE4 gives 3300.
                            int singleVolNum = tempbytes[tt++];

                            for (int v = 0; v < singleVolNum; v++)
                            {

                                pack1data.SingleBMSVoltages.Add((ushort)(tempbytes[tt++] << 8 | tempbytes[tt++]));
                            }

                            int singleTempNum = tempbytes[tt++];


                            for (int t = 0; t < singleTempNum; t++)
                            {
                                // Temperatures use the same count-then-pairs layout with (raw -
                                // 2730) / 10.0, so 0x0B 0xA4 (2980) gives 25.0.
                                Double temperature = ((ushort)(tempbytes[tt++] << 8 | tempbytes[tt++]) - 2730) / 10.0;
                                pack1data.Temperatures.Add(temperature);
                            }
                            // Current is read as a signed 16-bit value, so 0xFF 0x38 is -200,
                            // which gives -2.0. Total voltage is unsigned and divided by 1000, and
                            // both capacities are the raw value times 10.
                            pack1data.Current = (short)(tempbytes[tt++] << 8 | tempbytes[tt++]) / 100.0;
                            pack1data.TotalVoltage = (ushort)(tempbytes[tt++] << 8 | tempbytes[tt++]) / 1000.0;

                            pack1data.RemainingCapacity = (ushort)(tempbytes[tt++] << 8 | tempbytes[tt++]) * 10;

                            pack1data.FullCapacity = (ushort)(tempbytes[tt++] << 8 | tempbytes[tt++]) * 10;
                            // SOC is remaining over full capacity times 100, rounded to a whole
                            // number and then clamped to the range 0 to 100.
                            double soc = Math.Round((pack1data.RemainingCapacity / pack1data.FullCapacity) * 100, 0);
                            if (soc > 100)
                                soc = 100;
                            if (soc < 0)
                                soc = 0;
                            pack1data.SOC = soc;
                            // Five status bytes follow. Both protection bytes and the first status
                            // byte feed the protection and fault texts; the other two status bytes
                            // feed the warning text.
                            byte protectinfo1 = tempbytes[tt++]; //板级信息
                            byte protectinfo2 = tempbytes[tt++];  //板级信息
                            byte status1 = tempbytes[tt++]; //板级信息
                            byte status2 = tempbytes[tt++]; //板级信息
                            byte status3 = tempbytes[tt++]; //板级信息
                            byte PACKCtl = 0;

                            // PACKCtl is read only when at least two bytes remain, which keeps at
                            // least one for the final byte; otherwise it stays 0. The next test
                            // also needs two remaining bytes and then consumes both.
                            if (tempbytes.Count() >= tt + 2)
                                PACKCtl = tempbytes[tt++];   //板级控制
                            if (tempbytes.Count() >= tt + 2)
                            {
                                byte reserved1 = tempbytes[tt++];
                                byte relaycheckstatus = tempbytes[tt++];
                            }


                            // The final byte goes to GetFaultStr together with status1.
                            byte end = tempbytes[tt++];

                            // Max and Min throw on an empty list, so a record with a zero cell
                            // count ends in the catch block and stops board-record reading.
                            pack1data.SingleMaxVoltage = pack1data.SingleBMSVoltages.Max();
                            pack1data.SingleMinVoltage = pack1data.SingleBMSVoltages.Min();
                            pack1data.SingleVoltageDiff = pack1data.SingleMaxVoltage - pack1data.SingleMinVoltage;
                            pack1data.ErrMsg = GetFaultStr(status1, end);
                            pack1data.ProtectMsg = GetProtectStr(protectinfo1, protectinfo2, PACKCtl);
                            pack1data.WarnningMsg = GetAlarmStr(status2, status3);



                            // The column-layout message uses this record's cell and temperature
                            // counts. This handler never sets isGenedSaveRecordsCloumn itself.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                //生成存储数据
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(pack1data.SingleBMSVoltages.Count(), pack1data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The add and the ScrollLast1 message run together in one dispatcher
                            // call on the UI thread, in that order.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(pack1data);
                                Messenger.Default.Send<Object>(new object(), "ScrollLast1");
                            });



                            
                        }
                        catch (Exception ex)
                        {
                            // Any decoding failure, such as a payload shorter than its counts
                            // imply, stops board-record reading and adds no record.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_BMS_TIME:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] data = _rpack.Bytes;
                        // Fewer than six bytes leaves BMSTime unchanged, although the TaskManager
                        // entries were already cleared above.
                        if (data.Length < 6)
                        {
                            break;
                        }
                        var timestr = String.Empty;
                        // Every field but the year is zero-padded with D2, so 24, 3, 5, 9, 7, 2
                        // gives "2024-03-05 09:07:02".
                        timestr += data[0] + 2000;
                        timestr += "-" + data[1].ToString("D2");
                        timestr += "-" + data[2].ToString("D2");
                        timestr += " " + data[3].ToString("D2");
                        timestr += ":" + data[4].ToString("D2");
                        timestr += ":" + data[5].ToString("D2");
                        BmsInstance.BMSTime = timestr;//查看设备定义

                        // The success banner follows every clock reply of six or more bytes.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_SET_PARAM1:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // A non-zero num is shown as failure: the executing indicator goes off and
                        // ShowErr holds for two seconds. ReadStatu below still advances to this
                        // step either way.
                        if (_rpack.num != 0)//写入结果
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // For this acknowledgement only the status text changes; the payload is
                        // not parsed.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM1:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Read replies are parsed even when num is non-zero. With no length check,
                        // a payload under 8 bytes throws IndexOutOfRangeException out of
                        // AnalyseData after ReadStatu was already set.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] databytes = _rpack.Bytes;

                        var len = 0;
                        // Layout: one enable byte (any non-zero value means true), then three
                        // big-endian 16-bit values divided by 1000 and shown with three decimals,
                        // then a delay byte times 100. Example: 0x0E 0x42 is 3650, shown as
                        // "3.650"; a delay byte of 20 gives "2000".
                        BmsInstance.FormCfg1[0].IsEnable = databytes[len++] == 0 ? false : true;

                        UInt16 tempValue1 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(tempValue1 / 1000.0, 3).ToString("F3"));

                        UInt16 tempValue2 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(tempValue2 / 1000.0, 3).ToString("F3"));

                        UInt16 tempValue3 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(tempValue3 / 1000.0, 3).ToString("F3"));

                        byte tempValue4 = databytes[len++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((tempValue4 * 100).ToString());//保护延时
                       
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_PARAM2:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM2:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                        byte[] databytes = _rpack.Bytes;

                        var len = 0;

                        // This is the same 8-byte layout as 0xD1, written into FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = databytes[len++] == 0 ? false : true;

                        UInt16 tempValue1 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(tempValue1 / 1000.0, 3).ToString("F3"));


                        UInt16 tempValue2 = (UInt16)(databytes[len++] << 8 | databytes[len++]);

                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(tempValue2 / 1000.0, 3).ToString("F3"));

                        UInt16 tempValue3 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(tempValue3 / 1000.0, 3).ToString("F3"));

                        byte tempValue4 = databytes[len++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((tempValue4 * 100).ToString());//保护延时

                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM3:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // This reports step 4 of 15; the 0xD6 acknowledgement further down reports
                        // step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM4:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                        byte[] databytes = _rpack.Bytes;

                        var len = 0;
                        // This is the same 8-byte layout as 0xD1, written into FormCfg1[2].
                        BmsInstance.FormCfg1[2].IsEnable = databytes[len++] == 0 ? false : true;

                        UInt16 tempValue1 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(tempValue1 / 1000.0, 3).ToString("F3"));

                        UInt16 tempValue2 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(tempValue2 / 1000.0, 3).ToString("F3"));

                        UInt16 tempValue3 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(tempValue3 / 1000.0, 3).ToString("F3"));

                        byte tempValue4 = databytes[len++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((tempValue4 * 100).ToString());//保护延时
                        break;

                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM5:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // This reports step 3 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM6:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                        byte[] databytes = _rpack.Bytes;

                        var len = 0;
                        // This is the same 8-byte layout as 0xD1, written into FormCfg1[3].
                        BmsInstance.FormCfg1[3].IsEnable = databytes[len++] == 0 ? false : true;
                        UInt16 tempValue1 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(tempValue1 / 1000.0, 3).ToString("F3"));

                        UInt16 tempValue2 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(tempValue2 / 1000.0, 3).ToString("F3"));

                        UInt16 tempValue3 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(tempValue3 / 1000.0, 3).ToString("F3"));

                        byte tempValue4 = databytes[len++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((tempValue4 * 100).ToString());//保护延时
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_PARAM7:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM7:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                        byte[] databytes = _rpack.Bytes;

                        var len = 0;
                        // Layout: an enable byte, two big-endian 16-bit values stored unscaled,
                        // then a delay byte times 100; six bytes in all. Example: 0x01 0xF4 gives
                        // 500, and a delay byte of 5 also gives 500.
                        BmsInstance.BmsCfgs[0].IsEnable = databytes[len++] == 0 ? false : true;

                        var tempValue1 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(tempValue1);

                        var tempValue2 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(tempValue2);

                        var tempValue3 = databytes[len++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(tempValue3 * 100);//延时

                        break;
                    }
                case (byte)PACKCommand.BMS_COM_PARAM9:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM9:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        if (_rpack.num != 0)//写入结果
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
                        byte[] databytes = _rpack.Bytes;

                        var len = 0;
                        // Layout: an enable byte, then six big-endian 16-bit temperatures, each
                        // divided by 10, rounded to two decimals, minus 273, and shown with two
                        // decimals. Example: 0x0C 0x9F is 3231, so 323.1 - 273 gives "50.10". The
                        // first three values go to FormCfg2[0] and the last three to FormCfg2[2];
                        // 13 bytes are read.
                        BmsInstance.FormCfg2[0].IsEnable = databytes[len++] == 0 ? false : true;
                        UInt16 tempValue1 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(tempValue1 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 tempValue2 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(tempValue2 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 tempValue3 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(tempValue3 / 10.0, 2) - 273).ToString("F2"));

                        // FormCfg2[2] has no enable byte of its own and copies the flag of
                        // FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 tempValue4 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(tempValue4 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 tempValue5 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(tempValue5 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 tempValue6 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(tempValue6 / 10.0, 2) - 273).ToString("F2"));

                        break;
                    }
                case (byte)PACKCommand.BMS_COM_PARAM10:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM10:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                        byte[] databytes = _rpack.Bytes;

                        var len = 0;
                        // This is the same 13-byte layout as 0xDD, written into FormCfg2[1] and
                        // then into FormCfg2[3], which shares its enable flag.
                        BmsInstance.FormCfg2[1].IsEnable = databytes[len++] == 0 ? false : true;
                        UInt16 tempValue1 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(tempValue1 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 tempValue2 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(tempValue2 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 tempValue3 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(tempValue3 / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 tempValue4 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(tempValue4 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 tempValue5 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(tempValue5 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 tempValue6 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(tempValue6 / 10.0, 2) - 273).ToString("F2"));
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM0A:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM0B:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                        byte[] databytes = _rpack.Bytes;

                        var len = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = databytes[len++] == 0 ? false : true;

                        // Both values are read as signed 16-bit and stored as absolute values, so
                        // 0xFF 0x38 (-200) and 0x00 0xC8 (200) both give 200.
                        var tempValue1 = (short)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(tempValue1));

                        var tempValue2 = (short)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(tempValue2));

                        // The delay byte sits at index 5 and is read without advancing len, then
                        // multiplied by 100, so a byte of 3 gives 300.
                        var tempValue3 = databytes[len];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(tempValue3 * 100);//延时
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM0D:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM0E:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                        byte[] databytes = _rpack.Bytes;

                        var len = 0;
                        // There is no enable byte here: a signed 16-bit value is stored as its
                        // absolute value, then a byte times 25 (8 gives 200). Configs[0] to [2] of
                        // the same BmsCfgs[2] are filled by 0xDB.
                        var tempValue1 = (short)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(tempValue1));
                        var tempValue2 = databytes[len];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(tempValue2 * 25);//延时
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM13:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                    }
                case (byte)PACKCommand.BMS_COM_SET_PARAM13:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                        byte[] databytes = _rpack.Bytes;

                        var len = 0;
                        // A single byte times 25 goes into Configs[5], so a one-byte payload is
                        // enough; 4 gives 100.
                        var tempValue1 = databytes[len];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(tempValue1 * 25);//延时

                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM12:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                    }
                case (byte)PACKCommand.BMS_COM_SET_PARAM12:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                        byte[] databytes = _rpack.Bytes;

                        var len = 0;
                        // The first value is divided by 1000.0, so 3450 becomes 3.45; the second
                        // is stored unscaled.
                        var tempValue1 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(tempValue1 / 1000.0);
                        var tempValue2 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(tempValue2);
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM11:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                    }
                case (byte)PACKCommand.BMS_COM_SET_PARAM11:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                        byte[] databytes = _rpack.Bytes;


                        var len = 0;

                        var tempValue1 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        // The (double) cast makes the division fractional, so 3450 gives 3.45
                        // where integer division by 1000 would give 3. The second value is stored
                        // unscaled.
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)tempValue1 / 1000);
                        var tempValue2 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(tempValue2);

                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM0C:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                    }
                case (byte)PACKCommand.BMS_COM_SET_PARAM10:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                        byte[] databytes = _rpack.Bytes;

                        var len = 0;

                        var tempValue1 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        // The first value is scaled the same way as for 0xB6; the second value is
                        // unscaled, and the third is a single byte stored without the ×100 used by
                        // other delay bytes.
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)tempValue1 / 1000);
                        var tempValue2 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(tempValue2);
                        var tempValue3 = databytes[len];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(tempValue3);
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM14:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM15:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)//写入结果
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
                        byte[] databytes = _rpack.Bytes;

                        var len = 0;
                        // FormCfg2[4] takes an enable byte and three temperatures in the same /10
                        // - 273 form, seven bytes in all.
                        BmsInstance.FormCfg2[4].IsEnable = databytes[len++] == 0 ? false : true;
                        UInt16 tempValue1 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(tempValue1 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 tempValue2 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(tempValue2 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 tempValue3 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(tempValue3 / 10.0, 2) - 273).ToString("F2"));
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_PARAM16:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // ShowExecuting is cleared right away here, not only in the error task.
                        // The empty ReadStatu ends the n/15 status text.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)//写入结果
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
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM16:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // ShowExecuting is cleared right away here too, so this error task only
                        // toggles ShowErr.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)//写入结果
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = string.Empty; //第十五命令可读可写

                        byte[] databytes = _rpack.Bytes;

                        var len = 0;

                        // This is the same 13-byte layout as 0xDD, but the first three values go
                        // to FormCfg2[6] and the last three to FormCfg2[5], which takes
                        // FormCfg2[6]'s enable flag.
                        BmsInstance.FormCfg2[6].IsEnable = databytes[len++] == 0 ? false : true;
                        UInt16 tempValue1 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(tempValue1 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 tempValue2 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(tempValue2 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 tempValue3 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(tempValue3 / 10.0, 2) - 273).ToString("F2"));


                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 tempValue4 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(tempValue4 / 10.0, 2) - 273).ToString("F2"));

                        
                        UInt16 tempValue5 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(tempValue5 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 tempValue6 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(tempValue6 / 10.0, 2) - 273).ToString("F2"));
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_PARAM1A:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] databytes = _rpack.Bytes;

                        var len = 0;

                        // Three big-endian 16-bit values, each times 10, are assigned to the
                        // SetValue property of SystemCfgs[5] entries 0 to 2; six bytes are needed.
                        // Example: 0x00 0x64 (100) gives 1000.
                        UInt16 tempValue1 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = tempValue1 * 10;

                        UInt16 tempValue2 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = tempValue2 * 10;

                        UInt16 tempValue3 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = tempValue3 * 10;


                        // The success banner shows whatever num holds, since this branch never
                        // tests it.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_SET_PARAM1D:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;


                        byte[] databytes = _rpack.Bytes;

                        var len = 0;

                        // One unscaled 16-bit value goes into SystemCfgs[3].Configs[0]; the
                        // payload needs at least two bytes.
                        UInt16 tempValue1 = (UInt16)(databytes[len++] << 8 | databytes[len++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = tempValue1;


                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        break;
                    }


                case (byte)PACKCommand.BMS_COM_GET_PROTOCOL:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        byte[] databytes = _rpack.Bytes;
                        int len = 0;

                        // Exactly three bytes give the CAN protocol, the RS485 protocol and the
                        // mode, in that order. Any other length sets all three to -1.
                        if (databytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = databytes[len++];
                            BmsInstance.ProtocolSetting.RS485Protocol = databytes[len++];
                            BmsInstance.ProtocolSetting.Mode = databytes[len++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }

                        break;
                    }
               
                case (byte)PACKCommand.BMS_COM_GET_LIST:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        byte[] databytes = _rpack.Bytes;
                        var index = 0;

                        // Layout: a CAN count byte and that many serial bytes, then an RS485 count
                        // byte and its serials. Example: 2, 5, 7, 1, 3 adds CAN serials 5 and 7
                        // and RS485 serial 3. Items are appended, so entries from an earlier reply
                        // stay in the lists.
                        if (databytes.Length == 0)
                        {
                            break;
                        }
                        var canLen = databytes[index++];
                        BmsInstance.CANProtocolNumber = canLen;
                        // Both loops stop at the end of the payload, so the stored counts can be
                        // larger than the number of items actually added.
                        for (int i = 0; i < canLen && index < databytes.Length; i++)
                        {

                            BmsInstance.CANProtocolList.Add(new ProtocolItem(databytes[index++]));

                        }

                        // If the payload ends after the CAN part, the RS485 count and list are
                        // left unchanged.
                        if (index >= databytes.Length)
                        {
                            break;
                        }
                        var rs485Len = databytes[index++];
                        BmsInstance.RS485ProtocolNumber = rs485Len;
                        for (int i = 0; i < rs485Len && index < databytes.Length; i++)
                        {

                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(databytes[index++]));
                        }


                        break;
                    }

                case (byte)PACKCommand.BMS_COM_GET_NAME:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }

                        // This branch calls RestoreStatus and does not clear the TaskManager
                        // entries.
                        GlobalMaster.RestoreStatus();
                        byte[] databytes = _rpack.Bytes;

                        var len = 0;
                        if (databytes.Length == 0)
                        {
                            break;
                        }
                        int num = databytes[len++];
                        //读取
                        bool read0 = _rpack.PACKCOMMAND[0] == 0;
                        // The first payload byte is the number of names and must equal
                        // PACKCOMMAND[2], or nothing is applied. PACKCOMMAND[1] equal to 1 selects
                        // the RS485 list and any other value the CAN list; PACKCOMMAND[0] equal to
                        // 0 selects byte-by-byte ASCII names.
                        if (num == _rpack.PACKCOMMAND[2])
                        {
                            var mode = _rpack.PACKCOMMAND[1];
                            var list = mode == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            //读取
                            for (int i = 0; i < num; i++)
                            {
                                if (len >= databytes.Length)
                                {
                                    break;
                                }
                                // Each entry is a serial byte, then a name ended by a zero byte or
                                // the payload end. Example: 2, 5, 'A', 'B', 0, 7, 'C', 0 names
                                // serial 5 "AB" and serial 7 "C".
                                var serial = databytes[len++];
                                var name = "";
                                if (read0)
                                {
                                    while (len < databytes.Length)
                                    {
                                        // ASCII mode decodes one byte at a time and stops at the
                                        // first NUL. That NUL is consumed, so the next serial is
                                        // read from the byte right after it.
                                        var temp = System.Text.Encoding.ASCII.GetString(databytes, len++, 1);
                                        if (temp == "\0")
                                        {
                                            break;
                                        }
                                        name += temp;
                                    }
                                }
                                else
                                {
                                    //报文编码可能为ascii码或任意编码
                                    var tempBytes = new List<byte>();
                                    while (len < databytes.Length)
                                    {
                                        var temp = databytes[len++];
                                        if (temp == 0)
                                        {
                                            break;
                                        }
                                        tempBytes.Add(temp);
                                    }
                                    //E开头认为utf8编码，否则为gb2312
                                    if (BitConverter.ToString(tempBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        // BitConverter.ToString yields hex pairs, so the test
                                        // checks whether the first byte's high nibble is E. Bytes
                                        // E4 B8 give "E4B8" and are decoded as UTF-8, while a
                                        // first byte of 0x41 or 0xC4 leads to GB2312.
                                        name = System.Text.Encoding.UTF8.GetString(tempBytes.ToArray());
                                    }
                                    else
                                    {
                                        name = System.Text.Encoding.GetEncoding("GB2312").GetString(tempBytes.ToArray());
                                    }


                                }

                                // Names are matched by serial, and only the first entry with that
                                // serial is renamed. A serial missing from the chosen list is
                                // skipped.
                                var curitem = list.FirstOrDefault(n => n.ProtocolSerial == serial);
                                if (curitem != null) curitem.ProtocolName = name;
                            }
                        }
                        break;
                    }
                case (byte)PACKCommand.BMS_COM_GET_NOWCAN:
                    {
                        if (_rpack.Bytes == null)
                        {
                            break;
                        }
                        //防止并机连续写入
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        byte[] databytes = _rpack.Bytes;
                        var index = 0;
                        // Exactly two bytes give the active CAN and RS485 serials. Each setting
                        // stores the position of the matching list entry rather than the serial:
                        // CAN serials 5, 7, 9 and reply serial 7 give CanProtocol 1. A serial that
                        // is not found leaves the previous value. Mode is set to -2 on both paths.
                        if (databytes.Length == 2)
                        {
                            var serial = databytes[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == serial)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var s232 = databytes[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == s232)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            // Any other payload length marks both protocols as -1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }


                        break;
                    }


                case (byte)PACKCommand.BMS_COM_FACTORY_RESET:

                    if (_rpack.Bytes == null)
                    {
                        break;
                    }
                    // RestoreStatus runs for every non-null reset reply. A banner appears only for
                    // num 0 with a payload longer than 25 bytes whose first byte is 0xE5, matching
                    // the table's first byte, so other replies skip the full comparison.
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num == 0)
                    {
                        var data = _rpack.Bytes;

                        if (data.Length > 25 && data[0] == (byte)0xe5)
                        {
                            byte[] bytes = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF,0x3A };
                            // The first 25 bytes are compared with the fixed table: a match shows
                            // the success banner, and any difference shows the error banner. A
                            // payload of exactly 25 bytes fails the length test above and shows
                            // neither banner.
                            if (data.Take(25).SequenceEqual(bytes))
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
            default:
                    // For codes not listed above, a null payload is ignored. A non-zero num gives
                    // RestoreStatus and the two-second error banner without clearing the
                    // TaskManager entries.
                    if (_rpack.Bytes == null)
                    {
                        break;
                    }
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

                    //防止并机连续写入
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    // num 0 counts as an acknowledgement: the TaskManager entries are cleared and
                    // the success banner is shown. This path does not call RestoreStatus.
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;

            }
        }
    }
}
