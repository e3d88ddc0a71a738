using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace BMS_Upgrade
{
    /// <summary>
    /// UI helpers and frame builders used by FrmMain. The UI helpers are called from worker
    /// threads, so each one runs its work on the control's UI thread.
    /// </summary>
    public class UiMethod
    {
        /// <summary>
        /// Language of the message boxes; FrmMain keeps it in step with its own flag.
        /// </summary>
        public bool IsEnglish { get; set; }

        private void OnUiThread(Control control, Action action)
        {
            if (control != null && control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }

        public void MessageBox(IWin32Window owner, string text, string caption = null)
        {
            OnUiThread(owner as Control, () => System.Windows.Forms.MessageBox.Show(owner, text, caption ?? (IsEnglish ? "Message" : "提示")));
        }

        /// <summary>
        /// OK/Cancel question; returns DialogResult.OK or DialogResult.Cancel.
        /// </summary>
        public DialogResult AskMsgBox(IWin32Window owner, string text)
        {
            DialogResult result = DialogResult.Cancel;
            OnUiThread(owner as Control, () => result = System.Windows.Forms.MessageBox.Show(owner, text, IsEnglish ? "Question" : "询问", MessageBoxButtons.OKCancel, MessageBoxIcon.Question));
            return result;
        }

        /// <summary>
        /// Appends a line to the log and scrolls to it.
        /// </summary>
        public void SetListBoxAdd(ListBox listBox, string text)
        {
            OnUiThread(listBox, () =>
            {
                listBox.Items.Add(text);
                listBox.TopIndex = listBox.Items.Count - 1;
            });
        }

        public void SetControlText(Control control, string text)
        {
            OnUiThread(control, () => control.Text = text);
        }

        public void SetControlEnabled(Control control, bool enabled)
        {
            OnUiThread(control, () => control.Enabled = enabled);
        }

        public void SetControlForeColor(Control control, Color color)
        {
            OnUiThread(control, () => control.ForeColor = color);
        }

        public void SetProgressBarValue(ProgressBar progressBar, int value)
        {
            OnUiThread(progressBar, () => progressBar.Value = value);
        }

        public void ComboxItemClear(ComboBox comboBox)
        {
            OnUiThread(comboBox, () => comboBox.Items.Clear());
        }

        public void ComboxItemAdd(ComboBox comboBox, string item)
        {
            OnUiThread(comboBox, () => comboBox.Items.Add(item));
        }

        /// <summary>
        /// Draws a thin border round the panel.
        /// </summary>
        public void Panel_Paint(object sender, PaintEventArgs e)
        {
            if (sender is Control panel)
            {
                ControlPaint.DrawBorder(e.Graphics, panel.ClientRectangle, Color.LightGray, ButtonBorderStyle.Solid);
            }
        }

        /// <summary>
        /// CHKSUM of a 7E ... 0D frame: the sum of the ASCII body bytes mod 65536, negated, as 4
        /// ASCII hex digits.
        /// </summary>
        public byte[] ChkSum(byte[] buf, int start, int count)
        {
            int sum = 0;
            for (int i = start; i < start + count; i++)
            {
                sum += buf[i];
            }
            UInt16 chksum = (UInt16)(~(sum % 65536) + 1);
            return Encoding.ASCII.GetBytes(chksum.ToString("X4"));
        }

        /// <summary>
        /// LENGTH field of a 7E ... 0D frame: the LCHKSUM nibble and the 12-bit length, as 4 hex
        /// characters. 24 gives "7018".
        /// </summary>
        public string InfoLength(int len)
        {
            int sum = (len & 0x0F) + ((len & 0xF0) >> 4) + ((len & 0xF00) >> 8);
            byte lchksum = (byte)(~(sum % 16) + 1);
            UInt16 s = (UInt16)((lchksum << 12) | len);
            return s.ToString("X4");
        }

        /// <summary>
        /// Builds ~ VER ADR CID1 CID2 LENGTH INFO CHKSUM \r in ASCII hex, with VER 25 and CID1 46
        /// as in the P/R jump frames. A null info gives LENGTH 0000.
        /// </summary>
        public byte[] GetFrame_7E0D(byte[] info, byte addr, byte cid2)
        {
            StringBuilder body = new StringBuilder("25" + addr.ToString("X2") + "46" + cid2.ToString("X2"));
            int infoLength = info == null ? 0 : info.Length * 2;
            body.Append(InfoLength(infoLength));
            if (info != null)
            {
                foreach (byte b in info) body.Append(b.ToString("X2"));
            }
            byte[] bodyBytes = Encoding.ASCII.GetBytes(body.ToString());
            byte[] chksum = ChkSum(bodyBytes, 0, bodyBytes.Length);
            byte[] frame = new byte[bodyBytes.Length + chksum.Length + 2];
            frame[0] = 0x7e;
            Array.Copy(bodyBytes, 0, frame, 1, bodyBytes.Length);
            Array.Copy(chksum, 0, frame, 1 + bodyBytes.Length, chksum.Length);
            frame[frame.Length - 1] = 0x0d;
            return frame;
        }

        /// <summary>
        /// Modbus CRC-16 of the first len bytes.
        /// </summary>
        public ushort GetCRC16_Calc(byte[] data, ushort len)
        {
            return CRC16_Calc(data, len);
        }

        /// <summary>
        /// Modbus CRC-16 of the first len bytes, as STMEntity_HAS computes it for HAS files.
        /// </summary>
        public static ushort CRC16_Calc(byte[] data, ushort len)
        {
            byte[] part = new byte[len];
            Array.Copy(data, part, len);
            return new STMEntity_HAS().GetBin_CRC16_Calc(part);
        }

        /// <summary>
        /// Wraps a frame in the EA envelope that FrmMain.Received unwraps: EA, addr, function 800
        /// (big-endian), ID 0, frame length (big-endian), the frame, the CRC16_Calc of every
        /// preceding byte (big-endian) and ED.
        /// </summary>
        public static byte[] GetFrame_Trans(byte[] frame, byte addr)
        {
            byte[] buffer = new byte[frame.Length + 10];
            buffer[0] = 0xea;
            buffer[1] = addr;
            buffer[2] = 0x03;
            buffer[3] = 0x20;
            buffer[4] = 0x00;
            buffer[5] = (byte)(frame.Length >> 8);
            buffer[6] = (byte)frame.Length;
            Array.Copy(frame, 0, buffer, 7, frame.Length);
            ushort crc = CRC16_Calc(buffer, (ushort)(frame.Length + 7));
            buffer[frame.Length + 7] = (byte)(crc >> 8);
            buffer[frame.Length + 8] = (byte)crc;
            buffer[frame.Length + 9] = 0xed;
            return buffer;
        }
    }
}
