using System.Text;
using LorlaTec.Model;
using Xunit;

namespace LorlaTec.Tests
{
    /// <summary>
    /// TaskManager.Receive: cutting reply frames (0x7E, ASCII hex, checksum, 0x0D) out of the bytes a serial port
    /// hands over in pieces, and dropping the frames that do not check.
    /// </summary>
    public class TaskManagerTests
    {
        // Address 01, return code 09, length field C004 (4 info characters), info 0A 0B, checksum FCAB.
        private const string Reply = "~25014609C0040A0BFCAB\r";

        private static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

        [Fact]
        public void A_reply_split_over_two_reads_after_line_noise_is_cut_and_decoded()
        {
            var taskManager = new TaskManager();

            Assert.Empty(taskManager.Receive(Ascii("\0\u0011" + Reply.Substring(0, 9))));
            var reply = Assert.Single(taskManager.Receive(Ascii(Reply.Substring(9) + "~2501")));

            Assert.Equal(1, reply.adr);
            Assert.Equal(9, reply.num);
            Assert.Equal(0xC004, reply.len);
            Assert.Equal(4, reply.InfoLen);
            Assert.Equal(new byte[] { 0x0A, 0x0B }, reply.Bytes);
            Assert.Equal(0, taskManager.errIndex);
        }

        [Fact]
        public void Frames_with_a_wrong_checksum_or_length_check_are_dropped_and_counted()
        {
            var taskManager = new TaskManager();

            var replies = taskManager.Receive(Ascii("~25014609C0040A0BFCAC\r" + "~25014600D0040A0BFCB3\r" + "~2501\r" + Reply));

            Assert.Single(replies);
            Assert.Equal(3, taskManager.errIndex);
        }
    }
}
