/*
 * Builds the request frames a BMS link sends, each as a SendPack holding the command code, the
 * data bytes and the framed Command. Every real frame goes through GenSendPack, which asks the
 * link's GenCommand to wrap the data; requests a protocol does not support return NoFrame's empty
 * pack. Write frames take their values from the BMS's SystemCfgs and ProtocolSetting. The C_0x…H
 * methods build frames for a given code using the address of BmsInstance. The MES read queues its
 * two reads straight onto the TaskManager instead of returning packs.
 */
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Linq;
using System.Text;

namespace LorlaTec.Abstract
{
    /// <summary>
    /// IBMS 请求帧。命令码和数据布局取自各协议 AnalyseData 对应答的解析：
    /// 0x42 模拟量、0x44 告警、0x90 PACK 数、0x99 控制、0xA6/0xA7 容量、0xB1 时间、0xC1/0xC2 版本与生产信息、
    /// 0xED 启动电流、0xEB 逆变器协议，以及 0xD0~0xE7、0xA0/0xA8、0xAE/0xAF、0xB5/0xB6 的 15 组参数（写/读）。
    /// 代码未给出命令码的请求返回 Cmd 为 0 的 SendPack：按 MainViewModel 的约定，表示所选协议不组这一帧。
    /// </summary>
    public abstract partial class CommunicationLink
    {
        /// <summary>
        /// 用本链路的帧格式组一帧；PackCommand 为数据区，TaskManager 把它带回应答的 PACKCOMMAND。
        /// </summary>
        protected SendPack GenSendPack(byte cmd, byte adr, params byte[] data)
        {
            SendPack pack = new SendPack();
            pack.Cmd = cmd;
            // An explicit null is turned into an empty array, so PackCommand is not null after
            // this line.
            pack.PackCommand = data ?? new byte[0];
            // Must come after the PackCommand assignment, since the framed bytes are built from
            // it. GenCommand supplies this link's own frame format.
            pack.Command = GenCommand(pack.PackCommand, adr, cmd);
            return pack;
        }

        /// <summary>
        /// 所选协议不组的帧：Cmd 为 0，没有数据。
        /// </summary>
        protected static SendPack NoFrame()
        {
            // GenCommand is not called here, so no frame bytes are built and every SendPack field
            // keeps its default.
            return new SendPack();
        }

        #region 轮询
        /// <summary>读模拟量，command 为 PACK 号，0xFF 为全部</summary>
        public virtual SendPack GetPACKAnalog(byte adr, byte command)
        {
            // The PACK number is the only data byte, for example 0x01 for PACK 1.
            return GenSendPack(0x42, adr, command);
        }

        /// <summary>读告警信息，command 同 GetPACKAnalog</summary>
        public virtual SendPack GetPACKAlarms(byte adr, byte command)
        {
            return GenSendPack(0x44, adr, command);
        }

        /// <summary>读 PACK 数量，应答首字节为数量</summary>
        public virtual SendPack GetPACKNum(byte adr)
        {
            // Sends no data bytes; the reply alone carries the count.
            return GenSendPack(0x90, adr);
        }

        /// <summary>
        /// 读全部 PACK 的汇总数据（汇总页）：由解析汇总应答的协议组帧，默认不组
        /// </summary>
        public virtual SendPack GetSummaryData(byte adr)
        {
            return NoFrame();
        }
        #endregion

        #region 控制
        /// <summary>
        /// 控制命令 0x99，数据为控制类别，如 0x08/0x09 对应配置项 "0x99_0809"。
        /// </summary>
        public virtual SendPack ControlCommand(ControlCategory category, byte adr)
        {
            // The enum's numeric value becomes the single data byte, so a category value must fit
            // in a byte.
            return GenSendPack(0x99, adr, (byte)category);
        }

        /// <summary>
        /// The MOSFET, hibernate, reset and test-mode controls have no common frame. Each default
        /// returns NoFrame, and a protocol class overrides the ones it supports.
        /// </summary>
        public virtual SendPack ChargingMOSFETControl(bool MOSCtrl, byte adr)
        {
            return NoFrame();
        }

        public virtual SendPack DisChargingMOSFETControl(bool MOSCtrl, byte adr)
        {
            return NoFrame();
        }

        public virtual SendPack Hibernate(byte adr)
        {
            return NoFrame();
        }

        public virtual SendPack ResetDefault(byte adr)
        {
            return NoFrame();
        }

        public virtual SendPack TestMode(byte adr)
        {
            return NoFrame();
        }
        #endregion

        #region 校准与系统设定（SystemCfgs）
        /// <summary>
        /// Calibration and system-setting writes likewise default to NoFrame until a protocol
        /// overrides them.
        /// </summary>
        public virtual SendPack CalibrationReferenceVoltage(BMS bms)
        {
            return NoFrame();
        }

        public virtual SendPack CalibrationTotalVoltage(BMS bms)
        {
            return NoFrame();
        }

        public virtual SendPack CurrentZeroCalibration(BMS bms)
        {
            return NoFrame();
        }

        public virtual SendPack CalibrationChargingCurrent(BMS bms)
        {
            return NoFrame();
        }

        public virtual SendPack CalibrationDisChargingCurrent(BMS bms)
        {
            return NoFrame();
        }

        public virtual SendPack SetNumberOfBattery(BMS bms)
        {
            return NoFrame();
        }

        public virtual SendPack SetNumberOfCharges(BMS bms)
        {
            return NoFrame();
        }

        public virtual SendPack SetCapacityReleasePercentage(BMS bms)
        {
            return NoFrame();
        }

        /// <summary>读容量 0xA6：剩余、满充、设计容量，各两字节，单位 10</summary>
        public virtual SendPack GetPACKCapacityInfo(byte adr)
        {
            return GenSendPack(0xA6, adr);
        }

        /// <summary>写容量 0xA7：SystemCfgs[5] 的三个容量除以 10，各两字节高位在前</summary>
        public virtual SendPack SetPACKCapacityInfo(BMS bms)
        {
            // SystemCfgs[5] must hold at least three rows, in the order remaining, full, design,
            // matching the 0xA6 reply.
            var configs = bms.SystemCfgs[5].Configs;
            // Each capacity is divided by 10 before conversion, so 1000 is sent as 100.
            return GenSendPack(0xA7, bms.Adr, GlobalMaster.Int2ByteArray(configs[0].SetValue / 10)
                .Concat(GlobalMaster.Int2ByteArray(configs[1].SetValue / 10)).Concat(GlobalMaster.Int2ByteArray(configs[2].SetValue / 10)).ToArray());
        }

        /// <summary>写启动电流 0xED：SystemCfgs[3].Configs[0]，两字节</summary>
        public virtual SendPack SetCurrentLimitParameters(BMS bms)
        {
            // The start-up current is sent unscaled, unlike the capacities.
            return GenSendPack(0xED, bms.Adr, GlobalMaster.Int2ByteArray(bms.SystemCfgs[3].Configs[0].SetValue));
        }

        /// <summary>读启动电流 0xED</summary>
        public virtual SendPack ReadCurrentLimitParameters(byte adr)
        {
            // Read and write share 0xED; in this code the read differs only in having empty data.
            return GenSendPack(0xED, adr);
        }

        /// <summary>写逆变器协议 0xEB：CAN 协议号、RS485 协议号、模式；协议号按列表位置取，列表为空时位置即协议号</summary>
        public virtual SendPack SetInverterProtocal(BMS bms)
        {
            var setting = bms.ProtocolSetting;
            // The mode is cast straight to a byte after the two looked-up protocol codes, making
            // three data bytes in all.
            return GenSendPack(0xEB, bms.Adr, ProtocolCodeAt(CANProtocolCodes, setting.CanProtocol),
                ProtocolCodeAt(RS485ProtocolCodes, setting.RS485Protocol), (byte)setting.Mode);
        }

        /// <summary>读逆变器协议 0xEB</summary>
        public virtual SendPack ReadInverterProtocal(byte adr)
        {
            return GenSendPack(0xEB, adr);
        }

        private static byte ProtocolCodeAt(System.Collections.Generic.IList<ProtocolCode> codes, int index)
        {
            // An index in range returns the listed code: with codes {0x10, 0x20}, index 1 gives
            // 0x20. An out-of-range index, including any index into an empty list, is cast itself,
            // so index 3 gives 3.
            return index >= 0 && index < codes.Count ? codes[index].Code : (byte)index;
        }
        #endregion

        #region 时间、历史记录
        /// <summary>读 BMS 时间 0xB1</summary>
        public virtual SendPack GetBMSDateTime(byte adr)
        {
            // 0xB1 is shared by the time read and write: the read has no data, the write has six
            // bytes.
            return GenSendPack(0xB1, adr);
        }

        /// <summary>设置 BMS 时间 0xB1：年-2000、月、日、时、分、秒</summary>
        public virtual SendPack SetBMSDateTime(byte adr, DateTime dateTime)
        {
            // The year is sent as one byte counting from 2000, so year 2000 + n gives n. Month,
            // day, hour, minute and second are sent as they are.
            return GenSendPack(0xB1, adr, (byte)(dateTime.Year - 2000), (byte)dateTime.Month, (byte)dateTime.Day,
                (byte)dateTime.Hour, (byte)dateTime.Minute, (byte)dateTime.Second);
        }

        /// <summary>读历史记录 0xA1，记录号两字节；空应答表示读完</summary>
        public virtual SendPack ReadHistoryRecord(byte adr, int No)
        {
            return GenSendPack(0xA1, adr, GlobalMaster.Int2ByteArray(No));
        }

        /// <summary>读单板特殊记录 0xFD，记录号两字节</summary>
        public virtual SendPack ReadSpecialHistoryRecord(byte adr, int No)
        {
            // Same layout as the 0xA1 history read, on a different command code.
            return GenSendPack(0xFD, adr, GlobalMaster.Int2ByteArray(No));
        }

        /// <summary>
        /// Clearing records and the timed-storage settings have no common frame and default to
        /// NoFrame.
        /// </summary>
        public virtual SendPack ClearHistoryRecord(byte adr)
        {
            return NoFrame();
        }

        public virtual SendPack ClearSpecialHistoryRecord(byte adr)
        {
            return NoFrame();
        }

        public virtual SendPack SetTimedStorageInterval(BMS bms)
        {
            return NoFrame();
        }

        public virtual SendPack GetTimedStorageInterval()
        {
            return NoFrame();
        }

        public virtual SendPack SetTimedStorageStartTime(DateTime startTime)
        {
            return NoFrame();
        }

        public virtual SendPack GetTimedStorageStartTime()
        {
            return NoFrame();
        }

        public virtual SendPack SetTimedStorageEndTime(DateTime endTime)
        {
            return NoFrame();
        }

        public virtual SendPack GetTimedStorageEndTime()
        {
            return NoFrame();
        }
        #endregion

        #region 版本与生产信息
        /// <summary>读软件版本 0xC1，应答 20 字节 ASCII</summary>
        public virtual SendPack GetSoftwareVersionInformation(byte adr)
        {
            return GenSendPack(0xC1, adr);
        }

        /// <summary>读生产信息 0xC2，应答前 20 字节为 BMS 信息，其后为 PACK 信息</summary>
        public virtual SendPack GetProductInformation(byte adr)
        {
            return GenSendPack(0xC2, adr);
        }

        /// <summary>读 PACE 版本号 0xC6</summary>
        public virtual SendPack GetPaceSoftwareVersionInformation(byte adr)
        {
            return GenSendPack(0xC6, adr);
        }

        /// <summary>写 BMS 生产信息 0xC3：SystemCfgs[7].Configs[0]，20 字节 ASCII，不足补 0</summary>
        public virtual SendPack SetBMSProductInformation(BMS bms)
        {
            // Uses the first row of SystemCfgs[7]; Ascii20 treats a null text as empty.
            return GenSendPack(0xC3, bms.Adr, Ascii20(bms.SystemCfgs[7].Configs[0].SetStrValue));
        }

        /// <summary>写 PACK 生产信息 0xC4：SystemCfgs[7].Configs[1]，20 字节 ASCII，不足补 0</summary>
        public virtual SendPack SetPACKProductInformation(BMS bms)
        {
            // Delegates to the overload with the second row, so both paths frame the text the same
            // way.
            return SetPACKProductInformation(bms, bms.SystemCfgs[7].Configs[1]);
        }

        /// <summary>写 PACK 生产信息 0xC4：所给行的文本（生产信息页只有一行的协议传该行）</summary>
        public SendPack SetPACKProductInformation(BMS bms, SystemConfig config)
        {
            // Not virtual, so every protocol frames 0xC4 text through the same Ascii20 padding.
            return GenSendPack(0xC4, bms.Adr, Ascii20(config.SetStrValue));
        }

        /// <summary>
        /// 读 MCU 信息 0x80。
        /// </summary>
        public virtual SendPack GetMCUInfo(byte adr)
        {
            return GenSendPack(0x80, adr);
        }

        /// <summary>
        /// Protocol serials, protocol names and special parameters default to NoFrame.
        /// </summary>
        public virtual SendPack GetProtocolSerials(byte adr)
        {
            return NoFrame();
        }

        public virtual SendPack GetProtocolNames(LanguageTypeEnum language, ProtocolTypeEnum protocolType, byte adr, int start, int end)
        {
            return NoFrame();
        }

        public virtual SendPack GetSpecialPara(byte adr)
        {
            return NoFrame();
        }

        private static byte[] Ascii20(string text)
        {
            // Null is treated as empty. Encoding.ASCII replaces characters outside 0–127 with '?'.
            byte[] bytes = Encoding.ASCII.GetBytes(text ?? string.Empty);
            // The buffer is at least 20 bytes: 5 characters give 5 text bytes followed by 15
            // zeros. Text longer than 20 bytes is copied whole, so the data field grows.
            byte[] result = new byte[Math.Max(20, bytes.Length)];
            Array.Copy(bytes, result, bytes.Length);
            return result;
        }
        #endregion

        #region 协议专有的帧（默认不组）
        /// <summary>
        /// Protocol-specific reads and writes; only protocols that define these frames override
        /// them.
        /// </summary>
        public virtual SendPack GetCloudKey(byte adr) { return NoFrame(); }
        public virtual SendPack SetCloudKey(BMS bms) { return NoFrame(); }
        public virtual SendPack GetMileage(byte adr) { return NoFrame(); }
        public virtual SendPack SetMileage(BMS bms) { return NoFrame(); }
        public virtual SendPack GetSatelliteNumOfBoard(byte adr) { return NoFrame(); }
        public virtual SendPack GetCalibrateSmallCurrent(byte adr) { return NoFrame(); }
        public virtual SendPack GetIPParameter(byte adr) { return NoFrame(); }
        public virtual SendPack SetIPParameter(BMS bms) { return NoFrame(); }
        public virtual SendPack GetSendIntervalOfBoard(byte adr) { return NoFrame(); }
        public virtual SendPack SetSendIntervalOfBoard(BMS bms) { return NoFrame(); }
        public virtual SendPack GetSoldershtsStatus(byte adr) { return NoFrame(); }
        public virtual SendPack SetSoldershtsStatus(BMS bms) { return NoFrame(); }
        public virtual SendPack GetCalibrationParameters(byte adr) { return NoFrame(); }
        public virtual SendPack SetCalibrationParameters(BMS bms) { return NoFrame(); }
        public virtual SendPack GetHighBatteryCutOffParameters(byte adr) { return NoFrame(); }
        public virtual SendPack SetHighBatteryCutOffParameters(BMS bms) { return NoFrame(); }
        public virtual SendPack GetLowBatteryCutOffParameters(byte adr) { return NoFrame(); }
        public virtual SendPack SetLowBatteryCutOffParameters(BMS bms) { return NoFrame(); }
        public virtual SendPack GetFanTemperature(byte adr) { return NoFrame(); }
        public virtual SendPack SetFanTemperature(BMS bms) { return NoFrame(); }
        #endregion

        #region 按命令码发送（C_0xXXH）
        /// <summary>
        /// 命令码即方法名里的码，数据为 data：null（或不给）为空，byte[] 原样，数值取一个字节。
        /// </summary>
        protected SendPack GenCodeCommand(byte cmd, object data)
        {
            byte[] info;
            if (data == null)
            {
                // A null argument means the frame has no data bytes.
                info = new byte[0];
            }
            else if (data is byte[] bytes)
            {
                // The array is passed on as is, so PackCommand refers to the caller's array.
                info = bytes;
            }
            else
            {
                // Any other value becomes one byte through Convert.ToByte: 5 gives 0x05, while 256
                // or a negative number throws OverflowException.
                info = new byte[] { Convert.ToByte(data) };
            }
            // The address comes from BmsInstance here, not from the caller.
            return GenSendPack(cmd, BmsInstance.Adr, info);
        }

        /// <summary>命令码 data，数据区为空</summary>
        public virtual object C_0xXXHDefault0x00(object data)
        {
            // Here data is the command code itself, so 0x6C builds an empty 0x6C frame; a value
            // above 255 throws.
            return GenSendPack(Convert.ToByte(data), BmsInstance.Adr);
        }

        /// <summary>
        /// 0xFF 命令，data 为子命令，作为首个数据字节；0xEC/0xED 其后带防盗应答 RandomChar，0xEE 其后带阈值，
        /// 同各协议类自己的 C_0xFFH。
        /// </summary>
        public virtual dynamic C_0xFFH(dynamic data = null)
        {
            // Holding the dynamic argument as object makes the checks below ordinary type tests.
            object sub = data;
            // Null and byte arrays carry no sub-command, so they fall to the default branch and
            // are passed through unchanged.
            byte code = sub == null || sub is byte[] ? (byte)0 : Convert.ToByte(sub);
            switch (code)
            {
                case 0xEC:
                case 0xED:
                    // The sub-command comes first, followed by the RandomChar bytes of the
                    // anti-theft reply.
                    return GenCodeCommand(0xFF, new[] { code }.Concat(RandomChar).ToArray());
                case 0xEE:
                    // The threshold follows the sub-command after conversion by
                    // GlobalMaster.Int2ByteArray.
                    return GenCodeCommand(0xFF, new[] { code }.Concat(GlobalMaster.Int2ByteArray(CommunicationAntiTheftThreshold)).ToArray());
                default:
                    // Other numbers become one byte through GenCodeCommand, so 0x10 gives data
                    // {0x10}; a byte array is sent as it is.
                    return GenCodeCommand(0xFF, sub);
            }
        }
        /// <summary>
        /// The cast to object makes GenCodeCommand bind statically while still seeing the runtime
        /// type; each method's code is the one in its name.
        /// </summary>
        public virtual dynamic C_0xF0H(dynamic data = null) { return GenCodeCommand(0xF0, (object)data); }
        public virtual dynamic C_0xF1H(dynamic data = null) { return GenCodeCommand(0xF1, (object)data); }
        public virtual dynamic C_0xF2H(dynamic data = null) { return GenCodeCommand(0xF2, (object)data); }
        public virtual dynamic C_0xF3H(dynamic data = null) { return GenCodeCommand(0xF3, (object)data); }
        public virtual dynamic C_0xF4H(dynamic data = null) { return GenCodeCommand(0xF4, (object)data); }
        public virtual dynamic C_0xF5H(dynamic data = null) { return GenCodeCommand(0xF5, (object)data); }
        public virtual dynamic C_0xFAH(dynamic data = null) { return GenCodeCommand(0xFA, (object)data); }
        public virtual dynamic C_0xFBH(dynamic data = null) { return GenCodeCommand(0xFB, (object)data); }
        public virtual dynamic C_0x6CH(dynamic data = null) { return GenCodeCommand(0x6C, (object)data); }
        public virtual dynamic C_0x6DH(dynamic data = null) { return GenCodeCommand(0x6D, (object)data); }
        public virtual dynamic C_0x6EH(dynamic data = null) { return GenCodeCommand(0x6E, (object)data); }
        public virtual dynamic C_0x6FH(dynamic data = null) { return GenCodeCommand(0x6F, (object)data); }
        public virtual dynamic C_0x70H(dynamic data = null) { return GenCodeCommand(0x70, (object)data); }
        public virtual dynamic C_0x71H(dynamic data = null) { return GenCodeCommand(0x71, (object)data); }
        public virtual dynamic C_0x72H(dynamic data = null) { return GenCodeCommand(0x72, (object)data); }

        /// <summary>0x68 命令，MainViewModel 再交给 CheckConnect2TransferEnqueue</summary>
        public virtual dynamic C_0x68H(int data)
        {
            // Unlike C_0x69H, this only builds the frame; int data outside 0–255 makes
            // Convert.ToByte throw.
            return GenCodeCommand(0x68, data);
        }

        /// <summary>0x69 命令，连接时直接入队</summary>
        public virtual void C_0x69H(int data)
        {
            // Builds and queues in one step and returns nothing, so the caller never sees the
            // pack.
            GlobalMaster.CheckConnect2TransferEnqueue(GenCodeCommand(0x69, data));
        }
        #endregion

        #region MES
        /// <summary>
        /// MES 读取：读软件版本和生产信息（0xC1、0xC2），应答由 AnalyseData 填入 BMS。
        /// </summary>
        public virtual void GetMesReadInfo(byte adr)
        {
            // The queue is resolved from the container on each call.
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            // The reads are queued in this order: software version first, then production
            // information.
            taskManager.Transfer_Enqueue(GetSoftwareVersionInformation(adr));
            taskManager.Transfer_Enqueue(GetProductInformation(adr));
        }

        /// <summary>
        /// MES 上传：有 MES 页面的协议自己实现，默认无上传目标。
        /// </summary>
        public virtual void GetMesUpLoadInfo(byte adr)
        {
        }
        #endregion
    }
}
