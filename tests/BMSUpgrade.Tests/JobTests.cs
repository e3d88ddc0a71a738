/*
 * Runs the main form's Update, Check, Flash light and Export jobs through a Bench on a UI thread,
 * then checks the board image, the labels, the progress bar, the pack grid, the message boxes and
 * the log. Each test first writes a file into the bench folder and drops it on the form. It then
 * clicks a button and pumps the message loop until a condition holds or the given bound runs out.
 * The using block disposes the bench even when an assertion throws.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static BMS_Upgrade.EnumObjs;

namespace BMSUpgrade.Tests
{
    /// <summary>
    /// The jobs of FrmMain against the BMS device stand-in, as a user runs them.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Expected confirmation text. Messages is compared element by element, so the CRLF and the
        /// spacing must match exactly.
        /// </summary>
        private const string Ask = "The upgrade is ready. \r\nAre you sure you want to upgrade?";

        /// <summary>
        /// Turns a grid row into its cell values as strings, in column order, so a whole row can be
        /// checked with one array; an empty cell gives null instead of throwing.
        /// </summary>
        private static string[] Row(DataGridViewRow row)
        {
            return row.Cells.Cast<DataGridViewCell>().Select(c => c.Value?.ToString()).ToArray();
        }

        /// <summary>
        /// The name's first letter picks the protocol: M and G/L/K jump with Modbus, G and K shake
        /// hands first, P/R/T jump with a 7E frame, T wraps every frame in the EA envelope.
        /// </summary>
        [Theory]
        [InlineData("MABC1234567.bin")]
        [InlineData("GABC1234567.bin")]
        [InlineData("LABC1234567.bin")]
        [InlineData("PABC1234567.bin")]
        [InlineData("RABC1234567.bin")]
        [InlineData("KABC1234567.bin")]
        [InlineData("TABC1234567.bin")]
        public void Upgrade_writes_the_file_to_the_board_and_reports_success(string name)
        {
            // WinForms controls must be used from the thread that created them, so the whole body
            // goes through UiThread.Run.
            UiThread.Run(() =>
            {
                using (var bench = new Bench())
                {
                    // Keeps the written bytes so that the board image can be compared with them
                    // once the job ends.
                    byte[] file = bench.WriteFile(name, 300);
                    bench.Drop(name);
                    bench.Click("btnUpdate");
                    bench.PumpUntil(() => bench.Finished, 60);

                    // Byte-for-byte equality shows that the whole file arrived in order, not only
                    // that the form reported success.
                    Assert.Equal(file, File.ReadAllBytes(bench.ImagePath));
                    Assert.StartsWith("Successful upgrade", bench.Get<Label>("lblPercent").Text);
                    Assert.Equal(Color.Green, bench.Get<Label>("lblPercent").ForeColor);
                    Assert.Equal(100, bench.Get<ProgressBar>("pbar").Value);
                    // G and L skip the prompt: "MABC1234567.bin" expects [Ask, success], while
                    // "GABC1234567.bin" expects only [success].
                    bool g = name[0] == 'G' || name[0] == 'L';
                    Assert.Equal(g ? new[] { "Successful upgrade" } : new[] { Ask, "Successful upgrade" }, bench.Messages);
                    // The handshake reply is logged only for G and K, so for every other letter
                    // this log line must be absent.
                    Assert.Equal(name[0] == 'G' || name[0] == 'K', bench.LogLines.Contains("BMS responsed ."));
                }
            });
        }

        [Fact]
        public void Upgrade_of_a_HAS_file_downloads_it_and_follows_the_packs_to_their_new_version()
        {
            UiThread.Run(() =>
            {
                using (var bench = new Bench())
                {
                    // A larger file than in the single-board tests, sent with HAS framing.
                    byte[] file = bench.WriteFile("HASCC60ABCDE.bin", 1000);
                    bench.Drop("HASCC60ABCDE.bin");
                    bench.Click("btnUpdate");
                    bench.PumpUntil(() => bench.Finished, 60);

                    Assert.Equal(file, File.ReadAllBytes(bench.ImagePath));
                    Assert.StartsWith("Successful download", bench.Get<Label>("lblPercent").Text);
                    Assert.Equal(Color.Green, bench.Get<Label>("lblPercent").ForeColor);
                    // Only the prompt appears as a message; success shows in the label and not in
                    // a message box.
                    Assert.Equal(new[] { Ask }, bench.Messages);
                    Assert.Equal(100, bench.Get<ProgressBar>("pbar").Value);
                    DataGridViewRowCollection rows = bench.Get<DataGridView>("dataGridView1").Rows;
                    // After the download both packs report V1.01, while Check run before any
                    // upgrade reads V1.00.
                    Assert.Equal(new[] { "1", "SN0000000001", "V1.01", "Upgrade completed" }, Row(rows[0]));
                    Assert.Equal(new[] { "2", "SN0000000002", "V1.01", "Upgrade completed" }, Row(rows[1]));
                }
            });
        }

        /// <summary>
        /// HAS content replies reach the grid through Invoke: with the cross-thread check on, the whole
        /// file still reaches the board (Dispose turns the check off).
        /// </summary>
        [Fact]
        public void HAS_content_replies_mark_the_grid_on_its_own_thread()
        {
            UiThread.Run(() =>
            {
                using (var bench = new Bench())
                {
                    // Set after the bench is built, so any grid update made off the UI thread
                    // would throw and the file would not arrive whole.
                    Control.CheckForIllegalCrossThreadCalls = true;
                    byte[] file = bench.WriteFile("HASCC60ABCDE.bin", 1000);
                    bench.Drop("HASCC60ABCDE.bin");
                    bench.Click("btnUpdate");
                    bench.PumpUntil(() => bench.Finished, 60);

                    Assert.Equal(file, File.ReadAllBytes(bench.ImagePath));
                }
            });
        }

        /// <summary>
        /// Check talks HAS framing; the file imported before it keeps its own type for Upgrade.
        /// </summary>
        [Fact]
        public void Check_fills_the_pack_grid_from_the_pack_queries()
        {
            UiThread.Run(() =>
            {
                using (var bench = new Bench())
                {
                    bench.WriteFile("PABC1234567.bin", 300);
                    bench.Drop("PABC1234567.bin");
                    bench.Click("btnOpen");
                    // Check is started by btnOpen and is over when the RuningType member, read by
                    // name, reaches Exit.
                    bench.PumpUntil(() => bench.Get<RuningType>("RuningType") == RuningType.Exit, 60);

                    DataGridViewRowCollection rows = bench.Get<DataGridView>("dataGridView1").Rows;
                    Assert.Equal(3, rows.Count);
                    Assert.Equal(new[] { "1", "SN0000000001", "V1.00", "Upgrade completed" }, Row(rows[0]));
                    Assert.Equal(new[] { "2", "SN0000000002", "V1.00", "Upgrade completed" }, Row(rows[1]));
                    // A Check that succeeds shows no message box.
                    Assert.Empty(bench.Messages);
                    // The imported file's type stays P after Check, so the later Upgrade uses the
                    // P protocol.
                    Assert.Equal(UpdateType.P, bench.Get<UpdateType>("UpdateType_File"));

                    // Flash light takes over the port Check left open; Upgrade then opens it again.
                    bench.Click("btnFind");
                    Assert.Equal("Stop", bench.Get<Button>("btnFind").Text);
                    bench.Click("btnFind");
                    // Stopping is not immediate, so the test waits for the button text to return.
                    bench.PumpUntil(() => bench.Get<Button>("btnFind").Text == "Flash light", 5);
                    bench.Click("btnUpdate");
                    bench.PumpUntil(() => bench.Finished, 30);
                    Assert.Equal(new[] { Ask, "Successful upgrade" }, bench.Messages);
                }
            });
        }

        /// <summary>
        /// With the device gone the pack query fails; Check ends, so it can run again and the form can close.
        /// </summary>
        [Fact]
        public void Check_without_a_device_ends()
        {
            UiThread.Run(() =>
            {
                using (var bench = new Bench())
                {
                    bench.Click("btnOpen");
                    // Unplugging right after the click makes the pack query fail while Check is
                    // running.
                    bench.Unplug();
                    bench.PumpUntil(() => bench.Messages.Count > 0, 60);
                    // Extra pumping lets the job unwind after its failure message, so RuningType
                    // is read in its final state.
                    bench.Pump(500);

                    Assert.Equal(new[] { "Upgrade Failure: Check Slave Failure." }, bench.Messages);
                    Assert.Equal(RuningType.Exit, bench.Get<RuningType>("RuningType"));
                }
            });
        }

        [Fact]
        public void Flash_light_sends_zero_bytes_until_it_is_stopped()
        {
            UiThread.Run(() =>
            {
                using (var bench = new Bench())
                {
                    bench.Click("btnFind");
                    Assert.Equal("Stop", bench.Get<Button>("btnFind").Text);
                    // Runs long enough to send several bursts.
                    bench.Pump(1000);
                    bench.Click("btnFind");
                    bench.PumpUntil(() => bench.Get<Button>("btnFind").Text == "Flash light", 5);
                    bench.Pump(200);
                    string sent = bench.DeviceLog;
                    // The log is captured after a short settle and compared again 500 later;
                    // equality shows that nothing more is sent once stopped.
                    bench.Pump(500);

                    Assert.Equal(sent, bench.DeviceLog);
                    // Gathers every byte from the "dropped " lines; Substring(8) skips that
                    // prefix, so "dropped 00 00" yields two "00".
                    string[] bytes = sent.Split('\n').Where(l => l.StartsWith("dropped ")).SelectMany(l => l.Substring(8).Trim().Split(' ')).ToArray();
                    Assert.DoesNotContain("<-", sent);
                    Assert.All(bytes, b => Assert.Equal("00", b));
                    // Bursts are 51 bytes each and at least two must be sent: 153 bytes passes as
                    // three bursts, 150 fails.
                    Assert.True(bytes.Length >= 2 * 51 && bytes.Length % 51 == 0, bytes.Length + " bytes");
                    // The port is read as object and IsOpen through reflection, so the test needs
                    // no reference to the port type; the port must be closed after stopping.
                    object port = bench.Get<object>("serialPort1");
                    Assert.False((bool)port.GetType().GetProperty("IsOpen").GetValue(port));
                }
            });
        }

        /// <summary>
        /// The board refuses the file (return code 09 to the jump); the log then goes to a file.
        /// </summary>
        [Fact]
        public void Bin_file_error_from_the_board_is_shown_and_the_log_exports()
        {
            UiThread.Run(() =>
            {
                // "--bin-error" makes the board answer the jump with code 09.
                using (var bench = new Bench("--bin-error"))
                {
                    bench.WriteFile("PABC1234567.bin", 300);
                    bench.Drop("PABC1234567.bin");
                    bench.Click("btnUpdate");
                    bench.PumpUntil(() => bench.Finished, 30);

                    Assert.Equal(new[] { "Bin File Error. Error\u00A0Code=0x09" }, bench.Messages);
                    Assert.Equal("Upgrade failure", bench.Get<Label>("lblPercent").Text);
                    Assert.Equal(Color.Red, bench.Get<Label>("lblPercent").ForeColor);
                    // Matching "uccess" catches both "Success" and "success".
                    Assert.DoesNotContain(bench.LogLines, l => l.Contains("uccess"));
                    Assert.False(File.Exists(bench.ImagePath));

                    // The log is captured before the export so the written file can be checked
                    // against it.
                    string[] log = bench.LogLines;
                    bench.SaveAs = Path.Combine(bench.Folder, "log.txt");
                    bench.Click("btnExport");
                    Assert.Equal("Export success.", bench.Messages.Last());
                    // Expected layout: the imported path, "Tools:" plus the form title, a blank
                    // line, the log lines, then a final blank line.
                    string[] expected = new[] { bench.Get<TextBox>("txtPath").Text, "Tools:" + bench.Form.Text, "" }.Concat(log).Concat(new[] { "" }).ToArray();
                    Assert.Equal(expected, File.ReadAllLines(bench.SaveAs));
                }
            });
        }

        /// <summary>
        /// A HAS request carries the first 12 characters of the name, so an 11-character HAS name
        /// is refused on import; the upgrade then has no file and sends nothing.
        /// </summary>
        [Fact]
        public void Too_short_a_file_name_is_refused_and_nothing_is_sent()
        {
            UiThread.Run(() =>
            {
                using (var bench = new Bench())
                {
                    bench.WriteFile("HASCC60ABCD.bin", 300);
                    bench.Drop("HASCC60ABCD.bin");
                    bench.Click("btnUpdate");
                    // No job starts, so a short fixed pump replaces waiting for Finished.
                    bench.Pump(300);

                    // The refusal comes at import; Update then finds no file and asks for one.
                    Assert.Equal(new[] { "BIN filename length should not be less than 10", "Please select the BIN file " }, bench.Messages);
                    Assert.Equal("", bench.Get<TextBox>("txtPath").Text);
                    // Trim makes a log holding only whitespace count as nothing sent.
                    Assert.Equal("", bench.DeviceLog.Trim());
                }
            });
        }
    }
}
