/*
 * Builds the request packs for this BMS protocol over RS232 and decodes the analog-data reply into
 * a PACKAnalog. SetParamSetting and GetParamSetting each set BmsInstance.ReadStatu to a "(0/15)"
 * progress text, then enqueue fifteen packs on the shared TaskManager in a fixed order: write
 * packs are built from BmsInstance, and read packs use only its Adr. The protocol-serial and
 * protocol-name requests both frame command 0x00 with an empty payload through GenCommand.
 * PACKAnalog walks the reply byte by byte as big-endian fields and returns null on any parse
 * error.
 */
using Aspose.Cells;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Linq;
using System.Xaml;
using UnitsNet.Units;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 485和232协议完全一致，只是用不同的串口来区分
    /// </summary>
    public partial class BS_PACE_232_GALNETIX_V10 : RS232Protocal
    {
        /// <summary>
        /// Builds the fifteen write packs from the current BmsInstance and hands each one to the
        /// TaskManager queue in the order it is built, so the device receives them in the sequence
        /// listed below.
        /// </summary>
        public override void SetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            // The "(0/15)" suffix matches the fifteen packs enqueued below, so the status starts
            // at zero of fifteen.
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(0/15)";
            SendPack cell1 = SetSingleOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(cell1);
            SendPack cell2 = SetSingleOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(cell2);
            SendPack cell3 = SetTotalOverChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(cell3);
            SendPack cell4 = SetTotalOverDisChargeParameters(BmsInstance);
            taskManager.Transfer_Enqueue(cell4);
            SendPack cell5 = SetChargeOverCurrentParameters(BmsInstance);
            taskManager.Transfer_Enqueue(cell5);
            SendPack cell6 = SetDisChargeOverCurrent1Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(cell6);
            SendPack cell7 = SetDisChargeOverCurrent2Parameters(BmsInstance);
            taskManager.Transfer_Enqueue(cell7);
            SendPack cell8 = SetFullParametersAndBatteryAlarm(BmsInstance);
            taskManager.Transfer_Enqueue(cell8);
            SendPack cell9 = SetBatteryHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(cell9);
            SendPack cell10 = SetBatteryLowTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(cell10);
            SendPack cell11 = SetShortCircuitDelayParameters(BmsInstance);
            taskManager.Transfer_Enqueue(cell11);
            SendPack cell12 = SetEqualizationParameters(BmsInstance);
            taskManager.Transfer_Enqueue(cell12);
            SendPack cell13 = SetSingleHibernateParameter(BmsInstance);
            taskManager.Transfer_Enqueue(cell13);
            SendPack cell14 = SetMOSFETHighTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(cell14);
            SendPack cell15 = SetAmbientTemperatureParameters(BmsInstance);
            taskManager.Transfer_Enqueue(cell15);

        }

        /// <summary>
        /// Read counterpart of SetParamSetting: enqueues fifteen read requests that carry only the
        /// device address, with the status text switched to the "Reading" resource.
        /// </summary>
        public override void GetParamSetting()
        {
            var taskManager = BootStrapper.Resolve<TaskManager>();
            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(0/15)";
            SendPack cell1 = ReadSingleOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(cell1);
            SendPack cell2 = ReadSingleOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(cell2);
            SendPack cell3 = ReadTotalOverDisChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(cell3);
            SendPack cell4 = ReadTotalOverChargeParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(cell4);
            SendPack cell5 = ReadChargeOverCurrentParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(cell5);
            SendPack cell6 = ReadDisChargeOverCurrent1Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(cell6);
            SendPack cell7 = ReadDisChargeOverCurrent2Parameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(cell7);
            SendPack cell8 = ReadFullParametersAndBatteryAlarm(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(cell8);
            SendPack cell9 = ReadBatteryHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(cell9);
            SendPack cell10 = ReadBatteryLowTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(cell10);
            SendPack cell11 = ReadShortCircuitDelayParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(cell11);
            SendPack cell12 = GetEqualizationParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(cell12);
            SendPack cell13 = ReadSingleHibernateParameter(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(cell13);
            SendPack cell14 = ReadMOSFETHighTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(cell14);
            SendPack cell15 = ReadAmbientTemperatureParameters(BmsInstance.Adr);
            taskManager.Transfer_Enqueue(cell15);          
        }

        /// <summary>
        /// 获取协议序列号
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolSerials(byte adr)
        {
            // An empty payload with command byte 0x00 is framed for the given address, and the
            // command byte is also kept on the pack's Cmd next to the framed bytes.
            SendPack pack = new SendPack();
            byte cmd = 0x00;
            byte[] command = GenCommand(new byte[] { },adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// 获取协议名称
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr,int start,int end)
        {
            // Produces the same empty-payload 0x00 frame as GetProtocolSerials for the given
            // address.
            SendPack pack = new SendPack();
            byte cmd = 0x00;
            byte[] command = GenCommand(new byte[] { }, adr, cmd);
            pack.Command = command;
            pack.Cmd = cmd;
            return pack;
        }

        /// <summary>
        /// 获取PACE版本信息
        /// </summary>
        /// <param name="adr"></param>
        /// <returns></returns>
        public override SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return null;
        }


        /// <summary>
        /// 解析实时数据和历史数据
        /// </summary>        
        /// <param name="isBS">主从机器</param>
        /// <param name="bytes">byte数组</param>
        /// <param name="adr">地址</param>
        /// <param name="infoLen">包长</param>
        public PACKAnalog PACKAnalog(bool isBS, byte[] bytes, byte adr, int infoLen)
        {
            // Decodes one pack from a reply in this order: cell count, cell voltages, temperature
            // count, temperatures, current, total voltage, remaining capacity, one skipped byte,
            // full capacity, cycles, design capacity, SOC, then an optional SOH, MOS status and
            // failure status. Multi-byte values are read high byte first.
            PACKAnalog anas = new PACKAnalog();
            try
            {
                anas.pkCount = 1;
                // Fixing the count at one means the outer loop runs once, and pklen equals the
                // whole of pk.
                anas.pkCount = 1;//因为不一定和列表中的电池数量一致，故以返回的为准

                int realLen = bytes[1];//数据长度
                anas.packs = new LorlaTec.Interface.PACKData.PACKAnalogData[anas.pkCount];
                // The first two bytes of the reply are dropped, so the field walk starts at
                // bytes[2]; bytes[1] is only read into realLen.
                byte[] pk = new byte[bytes.Length - 2];
                Array.Copy(bytes, 2, pk, 0, pk.Length);
                int pklen = pk.Length / anas.pkCount;//包长度
                int ind = 0;//包内指针
                for (int i = 0; i < anas.pkCount; i++)
                {
                    // When infoLen is 4 or less, nothing is parsed, but anas is still returned
                    // with a one-element packs array whose entry is null.
                    if (infoLen > 4)//长度小于5说明未上电
                    {
                        while (ind < (pklen * (i + 1)))//包指针小于包长
                        {
                            try
                            {
                                int num = pk[ind++];
                                // A cell count above 32 makes the whole result null, not just this
                                // pack.
                                if (num > 32)//保护
                                {
                                    return null;
                                }
                                // Because i is only ever 0 here, bt is 0 whether or not adr is
                                // 0xff.
                                int bt = adr == 0xff ? i : 0;
                                anas.packs[bt] = new LorlaTec.Interface.PACKData.PACKAnalogData();
                                anas.packs[bt].BatteryNum = (int)num;
                                anas.packs[bt].SingleBatteryVoltages = new double[num];
                                for (int j = 0; j < num; j++)
                                {
                                    //单体电压
                                    ushort u = (ushort)(pk[ind++] << 8 | pk[ind++]);
                                    // Each cell voltage is two bytes, high byte first; for
                                    // example, 0x0C then 0x80 gives 0x0C80 = 3200, stored as a raw
                                    // count.
                                    anas.packs[bt].SingleBatteryVoltages[j] = u;
                                }
                                int tempnum = pk[ind++];
                                anas.packs[bt].TemperatureNum = tempnum;
                                anas.packs[bt].Temperatures = new ushort[tempnum];
                                for (int j = 0; j < tempnum; j++)
                                {
                                    //温度
                                    ushort t = (ushort)(pk[ind++] << 8 | pk[ind++]);
                                    anas.packs[bt].Temperatures[j] = t;
                                }
                                // The current is cast to a signed short, so 0xFF then 0x9C gives
                                // -100, while the pack voltage that follows is unsigned.
                                short current = (short)(pk[ind++] << 8 | pk[ind++]);
                                anas.packs[bt].PackCurrent = current;
                                ushort voltage = (ushort)(pk[ind++] << 8 | pk[ind++]);
                                anas.packs[bt].PackAllVoltage = voltage;
                                int remainCap = (ushort)(pk[ind++] << 8 | pk[ind++]);
                                // The capacity is sent in units ten times smaller than the stored
                                // value; for example, 0x01 0xF4 = 500 becomes 5000.
                                remainCap = remainCap * 10;
                                anas.packs[bt].PackRemainingCapacity = remainCap;
                                // One byte between remaining and full capacity is stepped over
                                // without being stored.
                                ind++;

                                int cap = (ushort)(pk[ind++] << 8 | pk[ind++]);
                                cap *= 10;
                                anas.packs[bt].PackFullyCapacity = cap;
                                 
                                ushort cycles = (ushort)(pk[ind++] << 8 | pk[ind++]);
                                anas.packs[bt].Cycles = cycles;
                                // Design capacity gets the same ×10 scaling, and its value also
                                // decides below whether SOH is kept.
                                double nomCap = (int)(pk[ind++] << 8 | pk[ind++]) * 10;
                                anas.packs[bt].PackDesignCapacity = nomCap;
                                byte SOC = (byte)(pk[ind++]);
                                // SOC is clamped, so a byte of 0x6E (110) is stored as 100.
                                if (SOC > 100) SOC = 100;
                                ushort sw = SOC;
                                anas.packs[bt].SOC = sw;

                                // This check is true when at least one unread byte remains. With
                                // 16 cells and 4 temperatures, the fixed fields fill 1+32+1+8+14 =
                                // 56 bytes, so SOH is read from pk[56] only if pk holds 57 or more
                                // bytes.
                                if (Enumerable.Count(pk) >= ind + 1)
                                {
                                    double SOH = 0;
                                    byte sohByte = pk[ind++];
                                    // With no design capacity, SOH is left at 0, but its byte is
                                    // still consumed.
                                    if (nomCap != 0)
                                    {
                                        // The SOH byte is taken as is, with no scaling.
                                        SOH = sohByte;
                                    }
                                    anas.packs[bt].SOH = SOH;
                                }

                                if (Enumerable.Count(pk) >= ind + 2)
                                {
                                    // The two MOS status bytes are kept, unchanged, in the
                                    // IndependentVoltage field.
                                    ushort MOSStatus = (ushort)(pk[ind++] << 8 | pk[ind++]); //MOS状态
                                    anas.packs[bt].IndependentVoltage = MOSStatus;
                                }

                                if (Enumerable.Count(pk) >= ind + 2)
                                {
                                    // The failure status is read as a signed short and stored in
                                    // IndependentCurrent; like the MOS status, it is skipped if
                                    // fewer than two bytes remain.
                                    short FailureStatus = (short)(pk[ind++] << 8 | pk[ind++]); //故障信息
                                    anas.packs[bt].IndependentCurrent = FailureStatus;
                                }
                                // Leaving after the first pack means the while loop never reads a
                                // second pack, even if bytes remain in pk.
                                break;
                            }
                            catch (Exception e)
                            {
                                // A reply shorter than its counts imply throws when indexing pk,
                                // and that turns the whole result into null.
                                return null;
                            }
                        }
                    }
                }
            }
            catch
            {
                // Errors outside the field walk, such as a reply shorter than two bytes, also
                // yield null.
                return null;
            }
            // On success, the result holds one pack at index 0.
            return anas;
        }
    }
}
