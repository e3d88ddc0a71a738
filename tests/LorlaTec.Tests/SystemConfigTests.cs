using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using LorlaTec.Model.Setting;
using Xunit;

namespace LorlaTec.Tests
{
    public class SystemConfigTests
    {
        [Fact]
        public void An_item_source_whose_end_lies_on_a_step_offers_the_end_value()
        {
            // The constructors reach for the BMS and the WPF language dictionary; the list is all SetItemSource needs.
            var config = (SystemConfig)FormatterServices.GetUninitializedObject(typeof(SystemConfig));
            config.NewValueArray = new ObservableCollection<double>();

            // (3.65 - 2.5) / 0.05 is 22.999… in binary.
            config.SetItemSource(2.5, 0.05, 3.65);

            Assert.Equal(24, config.NewValueArray.Count);
            Assert.Equal(3.65, config.NewValueArray[23]);
        }
    }
}
