using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LorlaTec.Abstract;
using LorlaTec.Model.Setting;
using Xunit;

namespace LorlaTec.Tests
{
    /// <summary>
    /// The voltage and temperature threshold rows of the parameter page (BMS.FormCfg1/FormCfg2) as the link builds them
    /// for ConfigManager.UpdateSettingParameters. BMS cannot even be loaded under Mono (its fields are WPF brushes), so
    /// the frames and MainViewModel.CheckParameter, which take it, are not run here.
    /// </summary>
    public class SettingRowsTests
    {
        private class Link232 : RS232Protocal
        {
            // The language dictionary is WPF's; the key stands for its text here.
            protected override string ResourceText(string key) => key;
        }

        [Fact]
        public void Rows_read_from_the_pack_are_exported_and_imported_with_their_checks()
        {
            var link = new Link232();
            var config = new ExportConfigFile { FormCfg1 = link.GenFormConfig1(), FormCfg2 = link.GenFormConfig2() };
            // As the replies fill them (0xD7 total over-charge, 0xE7 ambient: high group to 6, low group to 5).
            config.FormCfg1[3].IsEnable = true;
            config.FormCfg1[3].SetProtectValue("58.400");
            config.FormCfg1[3].SetProtectionRecoveryValue("54.000");
            config.FormCfg2[6].SetProtectValue("60.00");
            config.FormCfg2[5].SetProtectValue("-10.00");

            // As ExportParameter writes the file and IncludeParameter reads it back.
            var serializer = new XmlSerializer(typeof(ExportConfigFile));
            var file = new StringWriter();
            serializer.Serialize(file, config);
            var imported = (ExportConfigFile)serializer.Deserialize(new StringReader(file.ToString()));

            Assert.Equal(config.FormCfg1.Select(r => r.Title), imported.FormCfg1.Select(r => r.Title));
            Assert.Equal(new[] { false, true, true, false }, imported.FormCfg1.Select(r => r.CheckMethod));
            Assert.Equal(new[] { false, true, false, true, false, true, false }, imported.FormCfg2.Select(r => r.CheckMethod));
            Assert.Equal(new[] { 2, 3, 0, 1, -1, 6, 5 }, imported.FormCfg2.Select(r => r.CheckLink));
            Assert.True(imported.FormCfg1[3].IsEnable);
            Assert.Equal(58.4, double.Parse(imported.FormCfg1[3].ProtectValue));
            Assert.Equal(54, double.Parse(imported.FormCfg1[3].ProtectionRecoveryValue));
            Assert.Equal(60, double.Parse(imported.FormCfg2[6].ProtectValue));
            Assert.Equal(-10, double.Parse(imported.FormCfg2[5].ProtectValue));
        }
    }
}
