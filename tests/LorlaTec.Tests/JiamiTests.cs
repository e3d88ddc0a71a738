using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Protocols._232Protocol;
using System.Linq;
using System.Text;
using Xunit;

namespace LorlaTec.Tests
{
    public class JiamiTests
    {
        // The answer as the first commit computes it (Protocals/BS_PACE_232_XH_V10.cs): a = m[2] % 3 (0 gives 3),
        // b = m[5] % 4 (0 gives 2); byte i is m[i] + m[i + b] for odd i and m[i] + m[i + a] for even i, except
        // i = b + 1, which is |m[i] - m[i + b]|; a partner index past 5 wraps by 5, a sum past 255 wraps at 256;
        // then 0..35 gets +48 and 126..255 gets -90.
        [Theory]
        // a = 3, b = 2 (difference at 3): 1+4 = 5 -> 53, 2+4 = 6 -> 54, 3+6 = 9 -> 57, |4-6| = 2 -> 50,
        // 5+m[2] = 8 -> 56, 6+m[2] = 9 -> 57.
        [InlineData(new byte[] { 1, 2, 3, 4, 5, 6 }, new byte[] { 53, 54, 57, 50, 56, 57 })]
        // a = 1, b = 3 (difference at 4): 200+100 = 300 -> 44, 100+150 = 250 -> 160, 10+60 = 70, 60+m[1] = 160 -> 70,
        // |150-m[2]| = 140 -> 50, 7+m[3] = 67.
        [InlineData(new byte[] { 200, 100, 10, 60, 150, 7 }, new byte[] { 44, 160, 70, 70, 50, 67 })]
        public void ChallengeGetsTheSixByteAnswer(byte[] challenge, byte[] answer)
        {
            Assert.Equal(answer, GlobalMaster.Jiami(challenge).ToArray());
        }

        [Fact]
        public void UnlockRequestCarriesTheAnswerOnce()
        {
            var link = new BS_PACE_232_XH_V10();
            // What the 0xFF reply handler keeps from a 6-byte challenge.
            link.RandomChar = GlobalMaster.Jiami(new byte[] { 1, 2, 3, 4, 5, 6 }).ToArray();

            SendPack pack = link.GetCloudKey(0x01);

            Assert.Equal(0xFF, pack.Cmd);
            // ver 25, address 01, 46, command FF, length, then info: sub-command EC and the answer 35 36 39 32 38 39.
            Assert.Matches("^250146FF....EC353639323839", Encoding.ASCII.GetString(pack.Command, 1, pack.Command.Length - 2));
            Assert.Empty(link.RandomChar);
        }
    }
}
