/*
 * Builds and queues the serial frames that write or read the fifteen protection-parameter groups
 * of a battery management unit, composes the 0x00 and 0xFF command frames, and decodes an
 * analog-data reply into a PACKAnalog. The write and read methods both resolve the TaskManager,
 * reset BmsInstance.ReadStatu to a localized label with a 0/15 counter, and push one frame per
 * group through Transfer_Enqueue. Every frame is wrapped by GenCommand with an address and a
 * command byte, and the bytes and the command are stored together in a SendPack. The anti-theft
 * properties keep no state of their own: they read and write shared system-configuration entries,
 * and C_0xFFH reads the threshold from there when it builds its payload.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LorlaTec.Protocols._232Protocol {
    public partial class BS_PACE_232_LS_V14 : RS232Protocal {
        public override void SetParamSetting() {
            var taskMgr = BootStrapper.Resolve<TaskManager>();
            // The counter text is set to 0/15 here and isn't advanced by this method.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";

            // Each Set helper builds one frame from BmsInstance, and the frame is enqueued at
            // once. There are fifteen in all, matching the 0/15 counter.
            var cmd1 = SetSingleOverChargeParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(cmd1);
            var cmd2 = SetSingleOverDisChargeParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(cmd2);
            var cmd3 = SetTotalOverChargeParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(cmd3);
            var cmd4 = SetTotalOverDisChargeParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(cmd4);
            var cmd5 = SetChargeOverCurrentParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(cmd5);
            var cmd6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskMgr.Transfer_Enqueue(cmd6);
            var cmd7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskMgr.Transfer_Enqueue(cmd7);
            var cmd8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskMgr.Transfer_Enqueue(cmd8);
            var cmd9 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(cmd9);
            var cmd10 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(cmd10);
            var cmd11 = SetShortCircuitDelayParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(cmd11);
            var cmd12 = SetEqualizationParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(cmd12);
            var cmd13 = SetSingleHibernateParameter(BmsInstance);
            taskMgr.Transfer_Enqueue(cmd13);
            var cmd14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(cmd14);
            var cmd15 = SetAmbientTemperatureParameters(BmsInstance);
            taskMgr.Transfer_Enqueue(cmd15);

        }

        public override void GetParamSetting() {
            var taskMgr = BootStrapper.Resolve<TaskManager>();
            // Same counter scheme as the write path, with the Reading label.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";

            // Reads need only the device address. This sequence queues total over-discharge before
            // total over-charge, the reverse of the write order.
            var cmd1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(cmd1);
            var cmd2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(cmd2);
            var cmd3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(cmd3);
            var cmd4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(cmd4);
            var cmd5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(cmd5);
            var cmd6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(cmd6);
            var cmd7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(cmd7);
            var cmd8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(cmd8);
            var cmd9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(cmd9);
            var cmd10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(cmd10);
            var cmd11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(cmd11);
            var cmd12 = GetEqualizationParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(cmd12);
            var cmd13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(cmd13);
            var cmd14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(cmd14);
            var cmd15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskMgr.Transfer_Enqueue(cmd15);
        }

        #region Get

        /// <summary>
        /// The payload is empty and the command byte is 0x00, so frames differ only by address.
        /// </summary>
        public override SendPack GetProtocolSerials(byte adr) {
            SendPack sendCmd = new SendPack();
            byte command = 0x00;
            byte[] cmd = GenCommand(new byte[] { }, adr, command);
            sendCmd.Command = cmd;
            sendCmd.Cmd = command;
            return sendCmd;
        }

        /// <summary>
        /// language, protocolType, start and end don't affect the frame, so this returns the same
        /// 0x00 frame as GetProtocolSerials for a given address.
        /// </summary>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end) {
            SendPack sendCmd = new SendPack();
            byte command = 0x00;
            byte[] cmd = GenCommand(new byte[] { }, adr, command);
            sendCmd.Command = cmd;
            sendCmd.Cmd = command;
            return sendCmd;
        }

        #endregion Get

        /// <summary>
        /// No frame is built for this query, so callers receive null instead of a SendPack.
        /// </summary>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr) {
            return null;
        }

        /// <summary>
        /// 通信防盗阈值，单位：A
        /// </summary>
        public double CommunicationAntiTheftThreshold {
            // Each get and set looks the entry up by key instead of using a field, so other code
            // using the same key shares the value. C_0xFFH serializes this value for subcommand
            // 0xEE.
            get => GlobalMaster.GetSystemConfig("CommlockThreshold").SetValue;
            set => GlobalMaster.GetSystemConfig("CommlockThreshold").SetValue = value;
        }

        /// <summary>
        /// 防盗功能使能状态
        /// </summary>
        public string CommunicationAntiTheftEnableState {
            // Backed by the shared configuration entry, as with the threshold above.
            get => GlobalMaster.GetSystemConfig("CommlockEnabledStatus").SetStrValue;
            set => GlobalMaster.GetSystemConfig("CommlockEnabledStatus").SetStrValue = value;
        }

        /// <summary>
        /// 防盗功能保护状态
        /// </summary>
        public string CommunicationAntiTheftProtectedState {
            // Also stored as a string in shared configuration, not in this instance.
            get => GlobalMaster.GetSystemConfig("CommlockProtectStatus").SetStrValue;
            set => GlobalMaster.GetSystemConfig("CommlockProtectStatus").SetStrValue = value;
        }

        public override object C_0xFFH(object data) {
            SendPack sendCmd = new SendPack();

            #region 发送数据段数据

            byte command = 0xFF;
            byte[] cmd = new byte[1];
            // data arrives boxed and is converted to byte at run time through dynamic. A value the
            // binder can't convert, such as null, throws here. Subcommands 0xEC and 0xED send
            // their byte followed by the RandomChar bytes.
            if ((byte)(dynamic)data == 0xEC || (byte)(dynamic)data == 0xED) {
                cmd = new byte[] { (byte)(dynamic)data }.Concat(RandomChar).ToArray();
            } else if ((byte)(dynamic)data == 0xEE) {
                // For 0xEE, the threshold, converted by Int2ByteArray, follows the subcommand
                // byte. Any other subcommand is sent alone as a one-byte payload.
                cmd = new byte[] { (byte)(dynamic)data }.Concat(GlobalMaster.Int2ByteArray(CommunicationAntiTheftThreshold)).ToArray();
            } else
                cmd[0] = (byte)(dynamic)data;

            #endregion 发送数据段数据
            // The address comes from BmsInstance rather than a parameter, so the frame targets the
            // current unit.
            cmd = GenCommand(cmd, BmsInstance.Adr, command);
            sendCmd.Command = cmd;
            sendCmd.Cmd = command;
            return sendCmd;
        }

        /// <summary>
        /// Decodes one pack's analog values from a reply. The first two bytes of the reply are
        /// skipped, and the rest is read in order through cursor i. A read past the end throws, and
        /// the method then returns null. A cell count above 32 also returns null.
        /// </summary>
        public PACKAnalog PACKAnalog(bool isBS, byte[] bytes, byte adr, int infoLen) {
            var packAnalog = new PACKAnalog();
            try {

                // pkCount is fixed at 1, so there is one PACKAnalogData slot and Pacch_Length
                // equals the whole payload length.
                packAnalog.pkCount = 1;

                packAnalog.pkCount = 1;

                byte Command = bytes[1];
                packAnalog.packs = new PACKData.PACKAnalogData[packAnalog.pkCount];
                byte[] allpack = new byte[bytes.Length - 2];

                Array.Copy(bytes, 2, allpack, 0, allpack.Length);

                int Pacch_Length = allpack.Length / packAnalog.pkCount;
                int i = 0;

                for (int k = 0; k < packAnalog.pkCount; k++) {
                    // With pkCount 1 the loop runs once with k equal to 0, so pkadr is 0 whatever
                    // address is given.
                    int pkadr = adr == 0xFF ? k : 0;
                    // When infoLen is 4 or less, nothing is parsed. The single slot stays null,
                    // but the object is still returned.
                    if (infoLen > 4) {
                        try {

                            int num = allpack[i++];
                            // The check also caps the voltage array at 32 entries.
                            if (num > 32) return null; //电池数太大表示解析通信数据格式应当出错了，不解析

                            packAnalog.packs[pkadr] = new PACKData.PACKAnalogData();

                            packAnalog.packs[pkadr].BatteryNum = num;

                            packAnalog.packs[pkadr].SingleBatteryVoltages = new double[num];
                            for (int j = 0; j < num; j++) {
                                // Two-byte fields are big-endian. For example, 0x0C, 0xE4 gives
                                // 3072 + 228 = 3300, which is stored raw with no unit scaling.
                                ushort volt = (ushort)((allpack[i++] << 8) + allpack[i++]);
                                packAnalog.packs[pkadr].SingleBatteryVoltages[j] = volt;
                            }

                            int cellNum = (int)allpack[i++];

                            packAnalog.packs[pkadr].TemperatureNum = cellNum;

                            packAnalog.packs[pkadr].Temperatures = new ushort[cellNum];

                            for (int j = 0; j < cellNum; j++) {
                                ushort temper = (ushort)((allpack[i++] << 8) + allpack[i++]);
                                packAnalog.packs[pkadr].Temperatures[j] = temper;
                            }

                            // Current is signed. For example, 0xFF, 0x38 gives 65336, and the
                            // Int16 cast turns that into -200.
                            Int16 amper = (Int16)((allpack[i++] << 8) + allpack[i++]);
                            packAnalog.packs[pkadr].PackCurrent = amper;

                            ushort volt1 = (ushort)((allpack[i++] << 8) + allpack[i++]);
                            packAnalog.packs[pkadr].PackAllVoltage = volt1;

                            int rem = (ushort)((allpack[i++] << 8) + allpack[i++]);
                            // Capacity arrives in units of ten. For example, 0x03, 0xE8 is 1000
                            // and is stored as 10000.
                            rem *= 10;
                            packAnalog.packs[pkadr].PackRemainingCapacity = rem;
                            // The byte between remaining and full capacity is skipped without
                            // being read.
                            i++;

                            int full = (ushort)((allpack[i++] << 8) + allpack[i++]);
                            full *= 10;
                            packAnalog.packs[pkadr].PackFullyCapacity = full;

                            ushort cycle = (ushort)((allpack[i++] << 8) + allpack[i++]);
                            packAnalog.packs[pkadr].Cycles = cycle;

                            double design = (allpack[i++] << 8) + allpack[i++];
                            // Design capacity is scaled by ten like the other capacities, and its
                            // scaled value later decides whether SOH is kept.
                            design *= 10;
                            packAnalog.packs[pkadr].PackDesignCapacity = design;

                            byte soc = allpack[i++];
                            // SOC is clamped, so a raw 0x7F (127) is stored as 100.
                            if (soc > 100) soc = 100;
                            ushort soc1 = soc;
                            packAnalog.packs[pkadr].SOC = soc1;


                            // The trailing fields are optional. SOH needs one unread byte.
                            // Independent voltage and current are checked only when SOH was
                            // present, and each needs two more bytes.
                            if ((int)allpack.Count() >= i + 1) {
                                //不一定有SOH数据
                                {
                                    var soh = 0.0;
                                    byte sohByte = allpack[i++];
                                    // The SOH byte is always consumed, but its value is used only
                                    // when the design capacity is nonzero; otherwise SOH stays 0.0.
                                    if (design != 0) {
                                        soh = sohByte;
                                    }

                                    packAnalog.packs[pkadr].SOH = soh;
                                }

                                if ((int)allpack.Count() >= i + 2) {
                                    //不一定有独立电压数据
                                    UInt16 unpower = (UInt16)((allpack[i++] << 8) + allpack[i++]);

                                    packAnalog.packs[pkadr].IndependentVoltage = unpower;
                                }

                                if ((int)allpack.Count() >= i + 2) {
                                    //不一定有独立电流数据
                                    Int16 unele = (Int16)((allpack[i++] << 8) + allpack[i++]);
                                    packAnalog.packs[pkadr].IndependentCurrent = unele;
                                }
                            }
                        } catch (Exception) {
                            // A failure anywhere in the pack discards the whole result instead of
                            // returning partial data.
                            return null;
                        }
                    }

                    // Moves i forward to Pacch_Length * pkadr when it lags behind, and never moves
                    // it back. With pkadr equal to 0, i stays where it is.
                    while (i < Pacch_Length * pkadr)
                        i++;
                }
            } catch {
                // Catches failures outside the pack loop as well. For example, a reply shorter
                // than two bytes makes the allpack length negative, and the array allocation
                // throws.
                return null;
            }
            return packAnalog;
        }

    }
}
