/*
 * Checks that BMSConfig shows its start value as NewValue for three constructor forms.
 */
using LorlaTec.Model.Monitoring;
using Xunit;

namespace LorlaTec.Tests
{
    public class BMSConfigTests
    {
        [Fact]
        public void A_setting_row_shows_its_start_value_whatever_its_range()
        {
            // A double start value gets three decimals: 3.2 shows as "3.200".
            Assert.Equal("3.200", new BMSConfig(true, "Cell", 3.2, 2.5, 3.65).NewValue);
            Assert.Equal("100", new BMSConfig(true, "Delay", 100, 1, 300, true).NewValue);
            Assert.Equal("5", new BMSConfig("Delay", "Delay", 5).NewValue);
        }
    }
}
