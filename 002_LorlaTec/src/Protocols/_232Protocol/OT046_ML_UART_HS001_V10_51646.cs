/*
 * Defines a protocol variant that registers itself with the BMS when constructed and builds the
 * 0xC4 command carrying the pack product string as zero-padded ASCII bytes.
 */
using LorlaTec.Interface;
using LorlaTec.Model;
using System;
using System.Text;

namespace LorlaTec.Protocols._232Protocol
{
    public class OT046_ML_UART_HS001_V10_51646 : OT046_ML_UART_HS001_V10
    {
        public OT046_ML_UART_HS001_V10_51646(BMS bms) : base(bms)
        {
            ProtocolSerial = 0x46;
            ProtocolVersion = 0x10;
            CustomSerial = 51646;
            StringProtocol = "OT046-ML-UART-HS001-V1.00";
            // The Contains check stops an equal instance from being added to the protocol list a
            // second time.
            if (!BmsInstance.Protocols.Contains(this))
            {
                BmsInstance.Protocols.Add(this);
            }
        }
        public override SendPack SetPACKProductInformation(BMS Instance)
        {
            SendPack Packs = new SendPack();
            byte command = 0xC4;
            // The source string comes from SystemCfgs[7].Configs[1], and its last 13 characters
            // are copied into SystemCfgs[9].Configs[0] below.
            string configString = Instance.SystemCfgs[7].Configs[1].SetStrValue;
            byte[] dataBytes;

            // 计算数据字节长度（不足20补0）
            if (configString.Length <= 10)
                dataBytes = new byte[20];
            else
                dataBytes = new byte[((configString.Length + 9) / 10) * 10];

            // 转换字符串为ASCII字节
            byte[] strBytes = Encoding.ASCII.GetBytes(configString);
            // The buffer is at least as long as the string: 23 characters give (23+9)/10*10 = 30
            // bytes, and 7 characters give 20. Unused tail bytes stay zero.
            Array.Copy(strBytes, 0, dataBytes, 0, strBytes.Length);

            // 更新显示值（取后13字符）
            Instance.SystemCfgs[9].Configs[0].SetStrValue =
                (configString.Length <= 13) ? configString :
                configString.Substring(configString.Length - 13);

            // 生成指令
            byte[] command226 = GenCommand(dataBytes, Instance.Adr, command);
            // Cmd keeps the raw command byte next to the frame that GenCommand builds from the
            // address and the padded data.
            Packs.Command = command226;
            Packs.Cmd = command;
            return Packs;
        }
    }

}
