using System.Xml.Serialization;

namespace LorlaTec.Interface.PACKData
{
    /// <summary>
    /// PACK模拟量数据信息
    /// </summary>
    public class PACKAnalogData
    {
        /// <summary>
        /// 电池节数 1~32
        /// </summary>
        public int BatteryNum;

        /// <summary>
        /// 单体模拟量
        /// </summary>
        public double[] SingleBatteryVoltages;

        /// <summary>
        /// 温度个数
        /// </summary>
        public int TemperatureNum;

        /// <summary>
        /// 温度值(-50.0~350.0(单位K))
        /// </summary>
        public ushort[] Temperatures;
        // 单体平均温度
        public double AverageCellTemp;
        /// <summary>
        /// 环境温度
        /// </summary>
        public double AmbientTemperature;

        /// <summary>
        /// PACK电流(-3200.0~3200.0 (单位A))
        /// </summary>
        public double PackCurrent;

        /// <summary>
        /// PACK总电压(0.00~1000.00 (单位V)
        /// </summary>
        public double PackAllVoltage;

        /// <summary>
        /// PACK剩余容量 0.0~500.0 (单位Ah)
        /// </summary>
        public double PackRemainingCapacity;

        /// <summary>
        /// PACK满充容量 (0.0~500.0 (单位Ah)
        /// </summary>
        public double PackFullyCapacity;

        /// <summary>
        /// 循环次数
        /// </summary>
        public int Cycles;

        /// <summary>
        /// PACK设计容量(0.0~500.0 (单位Ah)
        /// </summary>
        public double PackDesignCapacity;

        /// <summary>
        /// SOC(0.0~100.0 (单位%)
        /// </summary>
        public double SOC;

        /// <summary>
        /// SOH(0.0~100.0 (单位%)
        /// </summary>
        public double SOH;

        /// <summary>
        /// 主从动态组合-主机电池电压
        /// </summary>
        public double IndependentVoltage;

        /// <summary>
        /// 主从动态组合-主机电池电流
        /// </summary>
        public double IndependentCurrent;

        /// <summary>
        /// 主从动态组合-多机满充总容量
        /// </summary>
        public double AllFullyCapacity;

        /// <summary>
        /// 主从动态组合-多机剩余总容量
        /// </summary>
        public double AllRemainingCapacity;

        /// <summary>
        /// 锂电池总SOC
        /// </summary>
        public double TNSOC;

        /// <summary>
        /// 锂电池实际SOC
        /// </summary>
        public double RealSOC;

        /// <summary>
        /// 锂电池实际剩余容量
        /// </summary>
        public double RealRemainCapacity;

        /// <summary>
        /// 锂电池实际满充容量
        /// </summary>
        public double RealFullyCapacity;

        /// <summary>
        /// 锂电池修正SOC
        /// </summary>
        public double CaliSOC;

        /// <summary>
        /// 锂电池修正剩余容量
        /// </summary>
        public double CaliRemainCapacity;

        /// <summary>
        /// 锂电池修正满充容量
        /// </summary>
        public double CaliFullyCapacity;

        /// <summary>
        /// 负载电流
        ///  No Hi-end charging,charger plugged in: -3276.7~3276.7(unit:A)
        ///  Hi-end charging,Hi-end charger plugged in: 0.0~3276.7(unit:A)
        ///  Hi-end charging,charger not plugged in: 0.0~3276.7(unit:A)
        ///  Hi-end charging,charger plugged in://UpdateDataIndex=0；new pack;current(0.0~3276.7)(unit:A)
        ///  Hi-end charging,charger plugged in://UpdateDataIndex=1/// load current(-3276.7~0.0)(unit:A)
        /// </summary>
        public double LoadCurrent;

        /// <summary>
        /// 总充电容量(0.0~ (单位Ah)
        /// </summary>
        public double TotalCHGCapacity;

        /// <summary>
        /// 总放电容量((0.0 (单位Ah)
        /// </summary>
        public double TotalDSGCapacity;

        /// <summary>
        /// 预计充电时间(0.0~1440.0 (单位min)
        /// </summary>
        public double EstimatedCHGTime;

        /// <summary>
        /// 预计放电时间(0.0~1440.0 (单位min)
        /// </summary>
        public double EstimatedDSGTime;

        /// <summary>
        /// 累计充电电量(0.0~ 9999999.9 (单位KWh)
        /// </summary>
        public double TotalCHGEctronic;

        /// <summary>
        /// 累计放电电量(-9999999.9~0.0(单位KWh))
        /// </summary>
        public double TotalDSGEctronic;

        /// <summary>
        /// 总放电容量
        /// </summary>
        public double TotalDischargeCapacity;

        /// <summary>
        /// 总放电电量
        /// </summary>
        public double TotalDischargeElectronic;

        // 总充电容量
        public double TotalChargeCapacity;
        /// <summary>
        /// 总充电电量
        /// </summary>
        public double TotalChargeElectronic;


        /// <summary>
        /// The only field with an initializer, so each new instance starts at 3. Every other
        /// numeric field starts at 0, and both arrays start null until a reader assigns them.
        /// Nothing here keeps BatteryNum equal to the length of SingleBatteryVoltages, or
        /// TemperatureNum equal to the length of Temperatures. Code that walks the arrays should
        /// use their lengths rather than the counts.
        /// </summary>
        public int UserNumber = 3; 

    }
}
