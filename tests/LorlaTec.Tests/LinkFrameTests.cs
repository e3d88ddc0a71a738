using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using System.Globalization;
using System.Linq;
using System.Text;
using Xunit;

namespace LorlaTec.Tests
{
    public class LinkFrameTests
    {
        // The protocol classes derive from these bases; a protocol with no overrides of its own is all a test needs.
        private class Link232 : RS232Protocal
        {
            // The language dictionary is WPF's; the key stands for its text here.
            protected override string ResourceText(string key) => key;

            public SendPack Frame(byte cmd, byte adr, params byte[] data) => GenSendPack(cmd, adr, data);
        }

        private class Link485 : RS485Protocal
        {
        }

        private class LinkModbus : _ModbusProtocal
        {
        }

        [Fact]
        public void PollRequestIsAnAsciiFrameTheCheckAccepts()
        {
            SendPack pack = new Link232().GetPACKAnalog(0x01, 0xFF);

            Assert.Equal(0x42, pack.Cmd);
            Assert.Equal(new byte[] { 0xFF }, pack.PackCommand);
            Assert.Equal(0x7E, pack.Command[0]);
            Assert.Equal(0x0D, pack.Command.Last());
            // ver 25, address 01, 46, command 42, length E002 (two characters, nibble check E), info FF.
            Assert.StartsWith("25014642E002FF", Encoding.ASCII.GetString(pack.Command, 1, pack.Command.Length - 2));
            Assert.True(RS232Protocal.ChkResponseData(pack.Command));

            pack.Command[5] ^= 0x01;
            Assert.False(RS232Protocal.ChkResponseData(pack.Command));
        }

        [Fact]
        public void EachLinkChecksTheFramesItBuilds()
        {
            Assert.True(RS485Protocal.ChkResponseData(new Link485().GetPACKAlarms(0x02, 0x02).Command));
            Assert.True(_ModbusProtocal.ChkResponseData(new LinkModbus().GetPACKNum(0x03).Command));
            // A frame without info keeps the length field 0000.
            Assert.Equal("25034690" + "0000", Encoding.ASCII.GetString(new LinkModbus().GetPACKNum(0x03).Command, 1, 12));
        }

        [Fact]
        public void ALongFrameWhoseChecksumIsBelow0x1000KeepsFourChecksumDigits()
        {
            // 870 info characters 'F' bring the byte sum to 0xF05A, so the checksum is 0x0FA6.
            byte[] data = Enumerable.Repeat((byte)0xFF, 435).ToArray();
            byte[] frame232 = new Link232().Frame(0xD0, 0x01, data).Command;
            byte[] frame485 = new Link485().GenCommand(data, 0x01, 0xD0);
            byte[] frameModbus = new LinkModbus().GenCommand(data, 0x01, 0xD0);

            foreach (byte[] frame in new[] { frame232, frame485, frameModbus })
            {
                Assert.Equal("0FA6\r", Encoding.ASCII.GetString(frame, frame.Length - 5, 5));
            }
            Assert.True(RS232Protocal.ChkResponseData(frame232));
            Assert.True(RS485Protocal.ChkResponseData(frame485));
            Assert.True(_ModbusProtocal.ChkResponseData(frameModbus));
        }

        [Fact]
        public void StateStringsNameEachSetBit()
        {
            var link = new Link232();

            Assert.Equal("fault1.0,fault1.7,fault2.1", link.GetFaultStr(0x81, 0x02));
            // A missing byte keeps its place in the numbering.
            Assert.Equal("Protect3.2", link.GetProtectStr(0x00, null, 0x04));
            Assert.Equal("None", link.GetAlarmStr(0x00, 0x00));
            Assert.Equal("None", link.GetStatusStr());
        }

        [Fact]
        public void BalanceBytesGiveOneFlagPerCellLowBitFirst()
        {
            bool[] flags = new Link232().BalancedStatus2Array(0x01, 0x80);

            Assert.Equal(16, flags.Length);
            Assert.True(flags[0]);
            Assert.True(flags[15]);
            Assert.Equal(2, flags.Count(f => f));
        }

        [Fact]
        public void AddressTextIsCheckedBeforeItIsSent()
        {
            var link = new Link232();

            Assert.Equal(new byte[] { 192, 168, 1, 10 }, link.IsIPAddress("192.168.1.10"));
            Assert.Null(link.IsIPAddress("192.168.1"));
            Assert.Null(link.IsIPAddress("192.168.1.300"));
            Assert.Equal(new byte[] { 0x00, 0x1A, 0xFF, 0x10, 0x20, 0x30 }, link.StringToByteArray("00:1A:FF:10:20:30"));
            Assert.Null(link.StringToByteArray("00:1A:F"));
            Assert.Null(link.StringToByteArray("00:1A:ZZ"));
        }

        [Fact]
        public void B35ModuleFrameCarriesLengthAndSubCommand()
        {
            byte[] frame = new Link232().GenB35CMD(new byte[] { 0x02, 0x41, 0x42 }, 0x0F04);

            Assert.Equal(new byte[] { 0x00, 0x00, 0x05, 0x0F, 0x04, 0x02, 0x41, 0x42 }, frame);
        }

        [Fact]
        public void VoltageRowsGoOutToTheNearestMillivolt()
        {
            // A row's "4.020" V is 4019.99… mV in binary; the 0xD0 frame's value is 4020 (0x0FB4), built as the rows' voltage groups are.
            SendPack pack = new Link232().Frame(0xD0, 0x01, GlobalMaster.Int2ByteArray(double.Parse("4.020", CultureInfo.InvariantCulture) * 1000));

            Assert.Equal("250146D0" + "C004" + "0FB4", Encoding.ASCII.GetString(pack.Command, 1, 16));
        }
    }
}
