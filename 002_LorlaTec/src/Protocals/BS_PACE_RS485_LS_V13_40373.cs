/*
 * Parses a battery-pack analog reply into a PACKAnalog that holds one PACKAnalogData per pack. The
 * first two payload bytes are a header, and when the combined flag is set the second one gives the
 * pack count. Everything after the header is read as packs laid end to end through one shared
 * cursor. Multi-byte fields are big-endian, and C#'s left-to-right evaluation of each expression
 * makes the high byte be read first. Any failed read abandons the whole parse and returns null,
 * never partial data.
 */
namespace LorlaTec.Protocals
{
    using Autofac;
    using LorlaTec.Abstract;
    using LorlaTec.Attributes;
    using LorlaTec.Configuration;
    using LorlaTec.Core;
    using LorlaTec.Extensions.ProtocalPlugins;
    using LorlaTec.Interface;
    using LorlaTec.Interface.PACKData;
    using LorlaTec.Interface.PyrolysisData;
    using System;
    using System.Windows.Controls;
    using UnitsNet;
    using UnitsNet.Units;

    /// <summary>
    /// BS锂电池RS485协议
    /// </summary>
    public partial class BS_PACE_RS485_LS_V13_40373 : RS485Protocal
    {
        /// <summary>
        /// 解析合并总数据
        /// </summary>    
        /// <param name="bytes"></param>
        /// <param name="_isFF"></param>
        /// <param name="infoLen"></param>
        /// <returns></returns>
        private PACKAnalog SumPackAnalog(byte[] bytes, bool _isFF, int infoLen)
        {
            //是否没有子命令

            int num = 1;

            // Only the combined all-packs reply carries a pack count. Otherwise exactly one pack
            // is assumed and bytes[1] is ignored.
            if (_isFF)
            {
                num = bytes[1];

                // A count of 0 is raised to 1 so that at least one pack slot exists.
                if (num < 1)
                {
                    num = 1;
                }

                // A count above 16 is rejected with null before anything is allocated.
                if (num > 16)
                {
                    //错误返回空
                    return null;
                }
            }

            PACKAnalogData[] analogDatas = new PACKAnalogData[num];

            // Drops the two header bytes. The input must be at least 2 bytes long, or the size
            // goes negative and this throws outside the try block.
            byte[] xfData = new byte[bytes.Length - 2];

            Array.Copy(bytes, 2, xfData, 0, xfData.Length);

            // The cursor keeps advancing across packs, so pack i+1 starts right after pack i's
            // last accumulator. Each pack takes 35 + 2×cells + 2×temperatures bytes.
            int xfPoint = 0;

            for (int i = 0; i < num; i++)
            {
                // In a single-pack reply num is 1, so both branches give slot 0.
                int index = _isFF ? i : 0;

                // When infoLen is 4 or less nothing is parsed and the slots stay null, but a
                // PACKAnalog is still returned.
                if (infoLen > 4)
                {
                    try
                    {
                        //  电池节数  
                        int batteryCount = xfData[xfPoint++];

                        // The leading cell-count byte sizes the voltage array and decides how many
                        // bytes are read next, so every later field depends on it.
                        analogDatas[index] = new PACKAnalogData()
                        {
                            BatteryNum = batteryCount,
                            SingleBatteryVoltages = new double[batteryCount],
                        };

                        //单体电压
                        for (int j = 0; j < batteryCount; j++)
                        {
                            // The raw cell voltage is stored unscaled, so bytes 0x0C 0xE4 give
                            // 3300.
                            ushort temp = (ushort)((xfData[xfPoint++] << 8) + xfData[xfPoint++]);
                            analogDatas[index].SingleBatteryVoltages[j] = (float)temp;
                        }
                        //总温度数个数
                        int tempCount = xfData[xfPoint++];
                        analogDatas[index].TemperatureNum = tempCount;
                        // Temperatures are kept as raw ushort values, with no offset or scaling
                        // applied here.
                        analogDatas[index].Temperatures = new ushort[tempCount];

                        //#### 温度，高字节在前
                        for (int k = 0; k < tempCount; k++)
                        {
                            ushort temp = (ushort)((xfData[xfPoint++] << 8) + xfData[xfPoint++]);
                            analogDatas[index].Temperatures[k] = temp;
                        }

                        //总电流，高字节在前
                        short packCurrent = (short)((xfData[xfPoint++] << 8) + xfData[xfPoint++]);
                        // The cast to short makes current signed: bytes 0xFF 0x38 give -200, and
                        // 0x00 0xC8 give 200.
                        analogDatas[index].PackCurrent = packCurrent;

                        //总电压，高字节在前
                        ushort packAllVoltage = (ushort)((xfData[xfPoint++] << 8) + xfData[xfPoint++]);
                        analogDatas[index].PackAllVoltage = packAllVoltage;

                        //剩余容量，高字节在前，单位10mAH
                        int packRemaCap = (ushort)((xfData[xfPoint++] << 8) + xfData[xfPoint++]);
                        // The raw value is in 10 mAh units, so raw 5000 becomes 50000. The
                        // protection-status byte that follows is skipped and not stored.
                        packRemaCap *= 10;
                        analogDatas[index].PackRemainingCapacity = packRemaCap;

                        // 保护状态
                        xfPoint++;

                        //满充电容量，高字节在前  单位10mAH
                        int packFullyCapacity = (ushort)((xfData[xfPoint++] << 8) + xfData[xfPoint++]);
                        // Uses the same ×10 scaling, so raw 10000 gives 100000.
                        packFullyCapacity *= 10;
                        analogDatas[index].PackFullyCapacity = packFullyCapacity;

                        //循环次数 （循环周期）
                        ushort cycles = (ushort)((xfData[xfPoint++] << 8) + xfData[xfPoint++]);
                        analogDatas[index].Cycles = cycles;

                        //设计容量，高字节在前
                        double packDesignCapacity = (ushort)((xfData[xfPoint++] << 8) + xfData[xfPoint++]);
                        packDesignCapacity *= 10;
                        analogDatas[index].PackDesignCapacity = packDesignCapacity;

                        //平均温度
                        ushort avgTemp = (ushort)((xfData[xfPoint++] << 8) + xfData[xfPoint++]);
                        analogDatas[index].AverageCellTemp = avgTemp;

                        //累计充电电量 从0开始 单位mAH
                        double totalChargeCapacity = (double)((xfData[xfPoint++] << 24) + (xfData[xfPoint++] << 16) + (xfData[xfPoint++] << 8) + xfData[xfPoint++]);
                        //累计充电电量 从0开始 单位mAH
                        analogDatas[index].TotalChargeCapacity = totalChargeCapacity;

                        //累计充电能量 从0开始 单位mWH
                        double totalChargeelectric = (double)((xfData[xfPoint++] << 24) + (xfData[xfPoint++] << 16) + (xfData[xfPoint++] << 8) + xfData[xfPoint++]);
                        // Each accumulator is four bytes, high byte first, combined into an int
                        // before it becomes a double.
                        analogDatas[index].TotalChargeElectronic = totalChargeelectric;

                        //累计放电电量 从0开始 单位mAH
                        double totalDischargeCapacity = (double)((xfData[xfPoint++] << 24) + (xfData[xfPoint++] << 16) + (xfData[xfPoint++] << 8) + xfData[xfPoint++]);
                        analogDatas[index].TotalDischargeCapacity = totalDischargeCapacity;

                        //累计放电能量 从0开始 单位mWH
                        double totalDischargeelectric = (double)((xfData[xfPoint++] << 24) + (xfData[xfPoint++] << 16) + (xfData[xfPoint++] << 8) + xfData[xfPoint++]);
                        analogDatas[index].TotalDischargeElectronic = totalDischargeelectric;

                        //SOC      (剩余容量/满充容量)
                        double curSOC = (double)packRemaCap / (double)packFullyCapacity * 100;
                        // SOC is remaining / full × 100, so 50000 of 100000 gives 50. Results
                        // above 100 are capped.
                        if (curSOC > 100)
                        {
                            curSOC = 100;
                        }
                        analogDatas[index].SOC = (ushort)Math.Round(curSOC, 0);

                        //SOH      (实际满充电容量除以设计容量)
                        double curSoh = 0;

                        // When design capacity is zero, SOH stays 0 and the cycle override below
                        // never runs.
                        if (packDesignCapacity != 0)
                        {
                            // For example, 95000 / 100000 × 100 gives 95.
                            curSoh = (packFullyCapacity / packDesignCapacity) * 100;
                            //循环小于10次，SoH为100
                            if (cycles < 10)
                            {
                                // Under 10 cycles SOH is forced to 100 whatever the ratio, so a
                                // 0.9 ratio at 5 cycles still reports 100.
                                curSoh = 100;
                            }
                            if (curSoh < 0)
                            {
                                curSoh = 0;
                            }
                            if (curSoh > 100)
                            {
                                curSoh = 100;
                            }
                        }

                        analogDatas[index].SOH = (ushort)Math.Round(curSoh, 0);
                    }
                    catch (Exception)
                    {
                        // Any exception, such as a read past the end of a short payload, throws
                        // away every pack parsed so far.
                        return null;
                    }
                }

            }

            // pkCount reports num, even when the slots were left null because infoLen was 4 or
            // less.
            return new PACKAnalog()
            {
                pkCount = num,
                packs = analogDatas,
            };
        }
    }
}
