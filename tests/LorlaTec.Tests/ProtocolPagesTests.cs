using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Protocols._232Protocol;
using LorlaTec.Protocols._485Protocol;
using Xunit;

namespace LorlaTec.Tests
{
    /// <summary>
    /// What the chosen protocol shows: the summary pages and their poll request, the pack states on the
    /// monitoring page, the fault bits' label, and the passwords that let a role be taken.
    /// </summary>
    public class ProtocolPagesTests
    {
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static string Source(string path)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "002_LorlaTec")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "002_LorlaTec", "src", path);
        }

        // The language dictionary is WPF's; its text is read from the file the program loads.
        private class Link232 : RS232Protocal
        {
            public string Language = "EN_US";

            protected override string ResourceText(string key) =>
                XDocument.Load(Source($"Assets/Languages/{Language}.xaml")).Root.Elements().Single(e => (string)e.Attribute(Xaml + "Key") == key).Value;
        }

        [Fact]
        public void The_links_that_read_a_summary_build_its_request_and_the_others_none()
        {
            SendPack summary = new HS001_PC_232_BP_UN_DATA_V32().GetSummaryData(1);
            // ver 25, address 01, 46, command 43, no info.
            Assert.Equal(0x43, summary.Cmd);
            Assert.StartsWith("250146430000", Encoding.ASCII.GetString(summary.Command, 1, summary.Command.Length - 2));
            // The 485 classes ask with their own 0x43 request.
            Assert.Equal(0x43, new VALLETRO_485_HS002_V14().GetSummaryData(1).Cmd);
            // The BS summary page is the 0x60 reply.
            Assert.Equal(0x60, new BS_PACE_232_ARS_V10().GetSummaryData(1).Cmd);
            // A link that reads no summary shows no summary page and polls none.
            Assert.Equal(0, new HS001_PC_232_BP_UN_DATA_V40().GetSummaryData(1).Cmd);
        }

        [Fact]
        public void Fault_bits_are_labelled_as_faults_in_both_languages()
        {
            var link = new Link232();
            Assert.Equal("Fault1.0,Fault2.7", link.GetFaultStr(0x01, 0x80));
            link.Language = "ZH_CN";
            Assert.Equal("故障1.0", link.GetFaultStr(0x01));
        }

        [Fact]
        public void Each_pack_state_on_the_monitoring_page_is_bound_to_its_state_and_shown_by_its_flag()
        {
            XNamespace wpf = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            XElement group = XDocument.Load(Source("View/BusinessControls/RealTimeMonitoringUserControl.xaml")).Descendants(wpf + "GroupBox")
                .Single(g => (string)g.Attribute("DataContext") == "{Binding PackStates}");
            string BindingPath(XElement box, string attribute) => ((string)box.Attribute(attribute)).Split(' ', ',', '}')[1];
            var boxes = group.Descendants(wpf + "CheckBox").ToList();

            foreach (XElement box in boxes)
            {
                Assert.Equal(typeof(bool), typeof(PACKStates).GetProperty(BindingPath(box, "IsChecked"))?.PropertyType);
                Assert.Equal(typeof(bool), typeof(PACKStates).GetProperty(BindingPath(box, "Visibility"))?.PropertyType);
            }
            // Every Show* flag has its state on the page, but the two that name no state (no reply fills one).
            var shown = typeof(PACKStates).GetProperties().Select(p => p.Name).Where(n => n.StartsWith("Show"))
                .Except(new[] { nameof(PACKStates.ShowForcedSleep), nameof(PACKStates.ShowReset) });
            Assert.Equal(shown.OrderBy(n => n), boxes.Select(b => BindingPath(b, "Visibility")).Distinct().OrderBy(n => n));

            // Most protocols hand the 0x44 heating bit to UpdateHeaterEnable: the heater box, which every link shows, shows it.
            var states = new PACKStates();
            states.UpdateHeaterEnable(true);
            XElement heater = boxes.Single(b => BindingPath(b, "Visibility") == nameof(PACKStates.Showheater));
            Assert.Equal(true, typeof(PACKStates).GetProperty(BindingPath(heater, "IsChecked")).GetValue(states));
        }

        [Fact]
        public void A_password_typed_in_the_settings_file_tab_is_stored_encrypted_and_an_emptied_one_stays_empty()
        {
            string file = Path.GetTempFileName();
            File.Delete(file);
            try
            {
                var configManager = new ConfigManager(file);
                configManager.SetSetting(nameof(SystemSetting.APassword), "admin123");
                configManager.SetSetting(nameof(SystemSetting.Password), "");
                configManager.SetSetting(nameof(SystemSetting.Log), "True");
                configManager.Save(false);

                var next = new ConfigManager(file).SysConfig;

                // The role switch compares StrEncrypt.Encrypt of the typed password with it.
                Assert.Equal(StrEncrypt.Encrypt("admin123"), next.APassword);
                // An empty password box takes no role.
                Assert.Equal(string.Empty, next.Password);
                Assert.True(next.Log);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
