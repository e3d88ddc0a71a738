using BMS_Upgrade;
using System.Text;
using Xunit;

namespace BMSUpgrade.Tests
{
    public class FrameTests
    {
        [Fact]
        public void STMEntity_builds_and_parses_frames()
        {
            byte[] request = new STMEntity { CMD = 0x61 }.SetBuff();
            Assert.Equal(new byte[] { 0xAA, 0x55, 0x61, 0x00, 0x9E }, request);

            STMEntity empty = new STMEntity(request);
            Assert.Equal(0xAA55, empty.Head);
            Assert.Equal(0x61, empty.CMD);
            Assert.Null(empty.DataContent);
            Assert.Equal(0, STMEntity.GetCHKSUM(request));

            byte[] size = new STMEntity { CMD = 0x62, DataContent = new byte[] { 0x00, 0x00, 0x01, 0x2C } }.SetBuff();
            Assert.Equal(new byte[] { 0xAA, 0x55, 0x62, 0x04, 0x00, 0x00, 0x01, 0x2C, 0xB4 }, size);
            STMEntity parsed = new STMEntity(size);
            Assert.Equal(new byte[] { 0x00, 0x00, 0x01, 0x2C }, parsed.DataContent);
            Assert.Equal(0xB4, parsed.CHKSUM);
        }

        [Fact]
        public void STMEntity_HAS_builds_and_parses_frames()
        {
            byte[] query = new STMEntity_HAS { ADR = 0, CMD = 0x66, DataContent = new byte[] { 0x01 } }.GetFrameBytes;
            Assert.Equal(new byte[] { 0xAA, 0x55, 0x00, 0x66, 0x01, 0x01, 0x99 }, query);
            STMEntity_HAS parsed = new STMEntity_HAS(new byte[] { 0xAA, 0x55, 0x05, 0x66, 0x02, 0x03, 0x00, 0x99 });
            Assert.Equal(5, parsed.ADR);
            Assert.Equal(0x66, parsed.CMD);
            Assert.Equal(new byte[] { 0x03, 0x00 }, parsed.DataContent);

            byte[] progress = new STMEntity_HAS { CMD = 0x67 }.GetFrameBytes;
            Assert.Equal(new byte[] { 0xAA, 0x55, 0x00, 0x67, 0x00, 0x98 }, progress);
            Assert.Null(new STMEntity_HAS(progress).DataContent);

            // The file CRC is CRC-16/MODBUS; its check value is 0x4B37.
            Assert.Equal(0x4B37, new STMEntity_HAS().GetBin_CRC16_Calc(Encoding.ASCII.GetBytes("123456789")));
        }
    }
}
