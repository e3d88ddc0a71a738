/*
 * Decodes hand-built 0x44 alarm payloads through both PACKAlarms constructors and checks where
 * each byte lands. A payload has a flag and a pack count, then per pack a count-prefixed list of
 * cell codes, a count-prefixed list of temperature codes, three pack alarm codes and the state
 * bytes.
 */
using LorlaTec.Interface;
using LorlaTec.Interface.PACKData;
using Xunit;

namespace LorlaTec.Tests
{
    public class PACKAlarmsTests
    {
        // 0x44 payload of one pack: flag, pack count, 3 cells, 2 temperatures, 3 pack alarms, then state bytes.
        private static readonly byte[] OnePack =
        {
            0x00, 0x01,
            0x03, 0x00, 0x01, 0x07,
            0x02, 0x02, 0x00,
            0x00, 0x01, 0x02,
            0x11, 0x80, 0x26, 0x08, 0x04, 0x05, 0x80, 0x21, 0x22, 0x09, 0x81
        };

        [Fact]
        public void OnePackFillsAlarmsAndStatesInOrder()
        {
            // The last argument is the info length in characters, two per byte, so OnePack's 23
            // bytes pass as 46.
            var alarms = new PACKAlarms(OnePack, false, 1, OnePack.Length * 2);
            var pack = alarms.packs[0];

            // Codes 0, 1, 2 and 7 come out as Nomal, LowerLimit, HigherLimit and OtherErr.
            Assert.Equal(new[] { AlarmEnum.Nomal, AlarmEnum.LowerLimit, AlarmEnum.OtherErr }, pack.SingleBatteryAlarms);
            Assert.Equal(new[] { AlarmEnum.HigherLimit, AlarmEnum.Nomal }, pack.TemperatureAlarms);
            Assert.Equal(AlarmEnum.LowerLimit, pack.PACKAllVoltage);
            Assert.Equal(AlarmEnum.HigherLimit, pack.PACKDisChargeCurrent);
            // The fixed positions match the AlarmStates indexes the protocols read.
            Assert.Equal(0x11, pack.ProtectStates1);
            Assert.Equal(0x80, pack.ProtectStates2);
            Assert.Equal(0x26, pack.InstructionsStates);
            Assert.Equal(0x08, pack.ControlStates);
            Assert.Equal(0x04, pack.ErrStates);
            Assert.Equal(0x05, pack.EqualisationStates1);
            Assert.Equal(0x80, pack.EqualisationStates2);
            Assert.Equal(0x21, pack.AlarmStates1);
            Assert.Equal(0x22, pack.AlarmStates2);
            Assert.Equal(0x09, pack.ErrStates2);
            Assert.Equal(0x81, pack.ProtectStates3);
            // AlarmStates keeps the state bytes from index 0 in arrival order, so the eleventh
            // state byte, 0x81, is index 10.
            Assert.Equal(pack.ErrStates2, pack.AlarmStates[9]);
            Assert.Equal(pack.ProtectStates3, pack.AlarmStates[10]);
            // Missing trailing state bytes stay 0.
            Assert.Equal(0, pack.ErrStates3);
        }

        [Fact]
        public void FFSplitsThePayloadEvenlyPerPack()
        {
            byte[] bytes =
            {
                0x00, 0x02,
                0x01, 0x01, 0x01, 0x00, 0x00, 0x00, 0x00, 0x11, 0x22,
                0x01, 0x00, 0x01, 0x02, 0x00, 0x00, 0x00, 0x33, 0x44
            };
            // With 0xFF every pack is read: the 18 bytes after the header split into two 9-byte
            // packs, and each pack's AlarmStates holds only its last two bytes.
            var alarms = new PACKAlarms(bytes, true, 0xFF, bytes.Length * 2);

            Assert.Equal(2, alarms.packs.Length);
            Assert.Equal(AlarmEnum.LowerLimit, alarms.packs[0].SingleBatteryAlarms[0]);
            Assert.Equal(new byte[] { 0x11, 0x22 }, alarms.packs[0].AlarmStates);
            Assert.Equal(AlarmEnum.HigherLimit, alarms.packs[1].TemperatureAlarms[0]);
            Assert.Equal(0x33, alarms.packs[1].ProtectStates1);
            Assert.Equal(0x44, alarms.packs[1].ProtectStates2);
        }

        /// <summary>
        /// A null pack marks rejection. 0x21 is 33 cells against a limit of 32, and 5 cells need
        /// more than the one byte that follows the count. An info length of 4 passes no data.
        /// </summary>
        [Fact]
        public void BadFramesLeaveThePackNull()
        {
            // More cells than the caller allows.
            Assert.Null(new PACKAlarms(new byte[] { 0x00, 0x01, 0x21, 0x00 }, 1, 8, 32).packs[0]);
            // A cell count longer than the payload.
            Assert.Null(new PACKAlarms(new byte[] { 0x00, 0x01, 0x05, 0x00 }, false, 1, 8).packs[0]);
            // An info length of 4 or less carries no pack data.
            Assert.Null(new PACKAlarms(OnePack, false, 1, 4).packs[0]);
        }

        [Fact]
        public void ThirtyTwoCellLayoutHasFourEqualisationBytes()
        {
            // Zero cells, zero temperatures and three zero pack alarms come first, then five state
            // bytes 1 to 5. In this layout four equalisation bytes come before AlarmStates1.
            byte[] bytes = { 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 1, 2, 3, 4, 5, 0x0A, 0x0B, 0x0C, 0x0D, 0x21 };
            var pack = new PACKAlarms(bytes, 1, bytes.Length * 2, 32).packs[0];

            Assert.Equal(0x0A, pack.EqualisationStates1);
            Assert.Equal(0x0D, pack.EqualisationStates4);
            Assert.Equal(0x21, pack.AlarmStates1);
        }
    }
}
