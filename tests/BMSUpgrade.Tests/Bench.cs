using BMS_Upgrade;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using static BMS_Upgrade.EnumObjs;
using Xunit;

namespace BMSUpgrade.Tests
{
    /// <summary>
    /// A FrmMain, logged in as super administrator in English, on the port of a BMS device
    /// stand-in (stubs/BmsDevice) that socat puts behind a pseudo-terminal linked at /dev/ttyUSBn.
    /// Message boxes are read and answered OK, as a user would. Create and use it on UiThread.
    /// </summary>
    internal sealed class Bench : IDisposable
    {
        [DllImport("libc")] private static extern int kill(int pid, int signal);

        private readonly Process socat;
        private readonly StringBuilder deviceLog = new StringBuilder();
        private readonly System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer { Interval = 10 };
        private readonly HashSet<Form> answered = new HashSet<Form>();

        public readonly FrmMain Form;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "bms-" + Guid.NewGuid().ToString("N"));
        public readonly string Port;
        /// <summary>Texts of the message boxes shown, in order.</summary>
        public readonly List<string> Messages = new List<string>();
        /// <summary>Path typed into the next save dialog.</summary>
        public string SaveAs;

        public Bench(params string[] deviceOptions)
        {
            Directory.CreateDirectory(this.Folder);
            string[] taken = Directory.GetFiles("/dev", "ttyUSB*");
            int n = 40;
            while (taken.Contains("/dev/ttyUSB" + n)) n++;
            this.Port = "/dev/ttyUSB" + n;
            string device = typeof(BmsDevice.Program).Assembly.Location;
            this.socat = Process.Start(new ProcessStartInfo("socat",
                $"PTY,link={this.Port},raw,echo=0 \"EXEC:mono '{device}' '{this.ImagePath}' {string.Join(" ", deviceOptions)}\"")
            { UseShellExecute = false, RedirectStandardError = true });
            this.socat.ErrorDataReceived += (s, e) => { lock (this.deviceLog) this.deviceLog.AppendLine(e.Data); };
            this.socat.BeginErrorReadLine();
            for (int i = 0; i < 100 && !File.Exists(this.Port); i++) Thread.Sleep(50);

            this.Form = new FrmMain();
            this.Form.Show();
            this.Get<ComboBox>("cmbxLanguge").SelectedIndex = 1;
            this.Get<TextBox>("txtPwd").Text = "<admin-password>";
            ComboBox port = this.Get<ComboBox>("cmbxPort");
            port.SelectedItem = this.Port;
            Assert.Equal(this.Port, port.SelectedItem);
            this.answerer.Tick += this.Answer;
            this.answerer.Start();
        }

        public string ImagePath => Path.Combine(this.Folder, "image.bin");

        /// <summary>What the device logged: received frames (&lt;-), answers (-&gt;), dropped bytes.</summary>
        public string DeviceLog
        {
            get { lock (this.deviceLog) return this.deviceLog.ToString(); }
        }

        public string[] LogLines => this.Get<ListBox>("lstbxMsg").Items.Cast<object>().Select(x => x.ToString()).ToArray();

        public T Get<T>(string field)
        {
            return (T)typeof(FrmMain).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this.Form);
        }

        /// <summary>True once an upgrade worker has ended and coloured the result.</summary>
        public bool Finished
        {
            get
            {
                Color color = this.Get<Label>("lblPercent").ForeColor;
                return this.Get<RuningType>("RuningType") == RuningType.None && (color == Color.Green || color == Color.Red);
            }
        }

        public byte[] WriteFile(string name, int length)
        {
            byte[] content = new byte[length];
            new Random(length + name[0]).NextBytes(content);
            File.WriteAllBytes(Path.Combine(this.Folder, name), content);
            return content;
        }

        /// <summary>Drops a file of the bench folder onto the path box.</summary>
        public void Drop(string name)
        {
            var data = new DataObject(DataFormats.FileDrop, new[] { Path.Combine(this.Folder, name) });
            typeof(FrmMain).GetMethod("TxtPath_DragDrop", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(this.Form, new object[] { this.Form, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Link, DragDropEffects.Link) });
        }

        public void Click(string button)
        {
            this.Get<Button>(button).PerformClick();
        }

        /// <summary>Runs the message loop until done holds.</summary>
        public void PumpUntil(Func<bool> done, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("Log:\n" + string.Join("\n", this.LogLines) + "\nDevice:\n" + this.DeviceLog);
                }
                Application.DoEvents();
                Thread.Sleep(2);
            }
        }

        public void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            this.PumpUntil(() => DateTime.Now > end, milliseconds / 1000 + 5);
        }

        private void Answer(object sender, EventArgs e)
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != this.Form && !this.answered.Contains(f)).ToList())
            {
                if (box.GetType().Name == "MessageBoxForm")
                {
                    // Mono's message box keeps its text in this field.
                    this.answered.Add(box);
                    this.Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                    box.DialogResult = DialogResult.OK;
                }
                else if (box.Text == "Save file" && this.SaveAs != null)
                {
                    // Mono's save dialog: type the name into the file name box, press Save.
                    this.answered.Add(box);
                    box.Controls.OfType<ComboBox>().First(c => c.Text == "BMS Upgrade").Text = this.SaveAs;
                    box.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
                }
            }
        }

        /// <summary>Ends the device, as if its cable were pulled.</summary>
        public void Unplug()
        {
            kill(this.socat.Id, 15);
            this.socat.WaitForExit(5000);
        }

        public void Dispose()
        {
            this.answerer.Dispose();
            this.Form.Hide();
            this.Form.Dispose();
            Control.CheckForIllegalCrossThreadCalls = false;
            if (!this.socat.HasExited) this.Unplug();
            Directory.Delete(this.Folder, true);
        }
    }
}
