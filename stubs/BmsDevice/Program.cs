// Stand-in for a BMS board (main board, sub-board, GPS board, T board behind its gateway, or HAS
// parallel packs) on the far end of BMS_Upgrade's serial line. It reads the line on standard input
// and answers on standard output, so socat joins it to a pseudo-terminal, for example:
//   socat PTY,link=/dev/ttyUSB9,raw,echo=0 EXEC:'mono BmsDevice.exe image.bin'
// Every answer is computed from the frames received: the 7E...0D handshake and jump frames, the
// Modbus jump frames, the AA 55 upgrade frames 0x61-0x64 (plain and HAS layout), the EA envelope
// of T boards and the HAS pack queries 0x66-0x68. The image assembled from 0x63 is written to the
// file named on the command line once 0x64 finds it whole. Bytes that form no frame (the 0xFF and
// 0x00 bursts, the bare AA 55 pings) are dropped after 50 ms of silence.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace BmsDevice
{
    public class Program
    {
        private enum Scan { Complete, Incomplete, Invalid }

        private readonly string imagePath;
        private readonly bool binError;
        private readonly Stream output;
        private bool jumped;
        private bool has;
        private byte[] image = new byte[0];
        private int expectedLength = -1;
        private int expectedCrc = -1;
        private int filled;
        // HAS packs: status and progress as 0x67 reports them, version as 0x66/0x68 report it.
        private readonly byte[] packStatus;
        private readonly int[] packProgress;
        private readonly string[] packVersion;
        private int upgrades;

        public static int Main(string[] args)
        {
            if (args.Length < 1 || args[0].StartsWith("-"))
            {
                Console.Error.WriteLine("usage: BmsDevice IMAGE_FILE [--bin-error]");
                Console.Error.WriteLine("  --bin-error  answer jumps and upgrade frames with return code 09 (BIN file error)");
                return 2;
            }
            // Two HAS packs in parallel.
            var device = new Program(args[0], args.Contains("--bin-error"), 2, Console.OpenStandardOutput());
            device.Run(Console.OpenStandardInput());
            return 0;
        }

        public Program(string imagePath, bool binError, int packs, Stream output)
        {
            this.imagePath = imagePath;
            this.binError = binError;
            this.output = output;
            // A new device reports its last upgrade as completed, at version V1.00.
            this.packStatus = Enumerable.Repeat((byte)7, packs).ToArray();
            this.packProgress = Enumerable.Repeat(100, packs).ToArray();
            this.packVersion = Enumerable.Repeat("V1.00", packs).ToArray();
        }

        private void Run(Stream input)
        {
            var chunks = new BlockingCollection<byte[]>();
            new Thread(() =>
            {
                byte[] b = new byte[4096];
                int n;
                while ((n = input.Read(b, 0, b.Length)) > 0) chunks.Add(b.Take(n).ToArray());
                chunks.CompleteAdding();
            }) { IsBackground = true }.Start();

            var buffer = new List<byte>();
            var dropped = new List<byte>();
            while (!chunks.IsCompleted)
            {
                if (!chunks.TryTake(out byte[] chunk, 50))
                {
                    dropped.AddRange(buffer);
                    buffer.Clear();
                    if (dropped.Count > 0) Log("dropped", dropped.ToArray());
                    dropped.Clear();
                    continue;
                }
                buffer.AddRange(chunk);
                while (buffer.Count > 0)
                {
                    byte[] b = buffer.ToArray();
                    Scan s = Measure(b, out int length);
                    if (s == Scan.Incomplete) break;
                    if (s == Scan.Invalid)
                    {
                        dropped.Add(buffer[0]);
                        buffer.RemoveAt(0);
                        continue;
                    }
                    if (dropped.Count > 0) Log("dropped", dropped.ToArray());
                    dropped.Clear();
                    byte[] frame = b.Take(length).ToArray();
                    buffer.RemoveRange(0, length);
                    Log("<-", frame);
                    byte[] reply;
                    try
                    {
                        reply = Answer(frame);
                    }
                    catch (Exception e)
                    {
                        // A frame whose check is good but whose fields make no sense gets no answer.
                        Console.Error.WriteLine("unreadable: " + e.Message);
                        continue;
                    }
                    if (reply == null) continue;
                    Log("->", reply);
                    this.output.Write(reply, 0, reply.Length);
                    this.output.Flush();
                }
            }
        }

        private static void Log(string what, byte[] bytes)
        {
            Console.Error.WriteLine(what + " " + BitConverter.ToString(bytes).Replace("-", " "));
        }

        /// <summary>
        /// Length of the frame at the start of b, if one is there whole and its check is good.
        /// </summary>
        private Scan Measure(byte[] b, out int length)
        {
            length = 0;
            if (b.Length < 2) return Scan.Incomplete;
            if (b[0] == 0x7E)
            {
                int end = Array.IndexOf(b, (byte)0x0D);
                if (end < 0) return b.Length < 300 ? Scan.Incomplete : Scan.Invalid;
                length = end + 1;
                return end >= 17 && AsciiSum(b, 1, end - 5) == Hex(b, end - 4, 4) ? Scan.Complete : Scan.Invalid;
            }
            if (b[0] == 0xAA && b[1] == 0x55)
            {
                // Plain layout AA 55 CMD LEN DATA CHK, HAS layout AA 55 ADR CMD LEN DATA CHK.
                bool waiting = false;
                foreach (int lengthAt in new[] { 3, 4 })
                {
                    if (b.Length <= lengthAt) { waiting = true; continue; }
                    int n = b[lengthAt] + lengthAt + 2;
                    if (b.Length < n) { waiting = true; continue; }
                    if (Xor(b, n) == 0 && b[lengthAt - 1] >= 0x61 && b[lengthAt - 1] <= 0x68)
                    {
                        length = n;
                        return Scan.Complete;
                    }
                }
                return waiting ? Scan.Incomplete : Scan.Invalid;
            }
            if (b[0] == 0xEA)
            {
                if (b.Length < 7) return Scan.Incomplete;
                length = (b[5] << 8 | b[6]) + 10;
                if (b.Length < length) return Scan.Incomplete;
                return b[length - 1] == 0xED && Crc16(b, length - 3) == (b[length - 3] << 8 | b[length - 2]) ? Scan.Complete : Scan.Invalid;
            }
            if (b[1] == 0x10)
            {
                // Modbus write of multiple registers: ADR 10 REG(2) QTY(2) COUNT DATA CRC(lo, hi).
                if (b.Length < 7) return Scan.Incomplete;
                length = 9 + b[6];
                if (b.Length < length) return Scan.Incomplete;
                return Crc16(b, length - 2) == (b[length - 1] << 8 | b[length - 2]) ? Scan.Complete : Scan.Invalid;
            }
            return Scan.Invalid;
        }

        private byte[] Answer(byte[] f)
        {
            if (f[0] == 0x7E) return AnswerAscii(f);
            if (f[0] == 0xEA)
            {
                byte[] inner = Answer(f.Skip(7).Take(f.Length - 10).ToArray());
                if (inner == null) return null;
                // Function 800 and ID 0, as the gateway answers.
                var e = new List<byte> { 0xEA, f[1], 0x03, 0x20, 0x00, (byte)(inner.Length >> 8), (byte)inner.Length };
                e.AddRange(inner);
                int crc = Crc16(e.ToArray(), e.Count);
                e.AddRange(new[] { (byte)(crc >> 8), (byte)crc, (byte)0xED });
                return e.ToArray();
            }
            if (f[0] == 0xAA)
            {
                // The layout Measure found: plain first, then HAS.
                this.has = !(f.Length == f[3] + 5 && f[2] >= 0x61 && f[2] <= 0x68);
                byte cmd = this.has ? f[3] : f[2];
                byte[] data = this.has ? f.Skip(5).Take(f[4]).ToArray() : f.Skip(4).Take(f[3]).ToArray();
                byte[] replyData = Upgrade(cmd, data);
                if (replyData == null) return null;
                var r = new List<byte> { 0xAA, 0x55 };
                if (this.has) r.Add(f[2]);
                r.Add(cmd);
                r.Add((byte)replyData.Length);
                r.AddRange(replyData);
                r.Add(Xor(r.ToArray(), r.Count));
                return r.ToArray();
            }
            // Modbus jump: M and G/L write 6 registers at 0xFFF0, K writes 0x1000 to 0xFFFF.
            int register = f[2] << 8 | f[3];
            if (register != 0xFFF0 && register != 0xFFFF) return ModbusCrc(new byte[] { f[0], 0x90, 0x02 });
            if (this.binError) return ModbusCrc(new byte[] { f[0], 0x90, 0x09 });
            this.jumped = true;
            Console.Error.WriteLine(register == 0xFFFF ? "jump (K)" : "jump (" + (f[7] == 0xAA ? "M" : "G") + ") " + Encoding.ASCII.GetString(f, 9, 10));
            return ModbusCrc(f.Take(6).ToArray());
        }

        /// <summary>
        /// 7E frames: VER ADR CID1 CID2 LENGTH INFO CHKSUM in ASCII hex. CID2 C1 asks whether the
        /// board works; FF carries the jump (INFO "5" board flags name for P/R, "5050" name for T).
        /// </summary>
        private byte[] AnswerAscii(byte[] f)
        {
            int cid2 = Hex(f, 7, 2);
            int lengthField = Hex(f, 9, 4);
            int infoLength = lengthField & 0xFFF;
            int lchksum = (-((infoLength & 0xF) + (infoLength >> 4 & 0xF) + (infoLength >> 8 & 0xF))) & 0xF;
            string rtn = "00";
            if (13 + infoLength + 5 != f.Length || lengthField >> 12 != lchksum) rtn = "03";
            else if (cid2 == 0xFF)
            {
                string info = Encoding.ASCII.GetString(f, 13, infoLength);
                string name = Encoding.ASCII.GetString(Enumerable.Range(0, (infoLength - 4) / 2)
                    .Select(i => (byte)Convert.ToInt32(info.Substring(4 + 2 * i, 2), 16)).ToArray());
                if (this.binError) rtn = "09";
                else
                {
                    this.jumped = true;
                    Console.Error.WriteLine("jump (" + (info.StartsWith("5050") ? "T" : info[1] == '0' ? "P" : "R") + ", flags " + info.Substring(2, 2) + ") " + name);
                }
            }
            else if (cid2 != 0xC1) rtn = "04";
            // Answer: VER ADR CID1 as received, RTN, LENGTH 0000 (no INFO).
            string body = Encoding.ASCII.GetString(f, 1, 6) + rtn + "0000";
            byte[] bodyBytes = Encoding.ASCII.GetBytes(body);
            return Encoding.ASCII.GetBytes("~" + body + AsciiSum(bodyBytes, 0, bodyBytes.Length).ToString("X4") + "\r");
        }

        /// <summary>
        /// The upgrade commands; the last data byte of each answer is the return code.
        /// </summary>
        private byte[] Upgrade(byte cmd, byte[] data)
        {
            byte rtn = 0;
            switch (cmd)
            {
                case 0x61:
                    // The bootloader answers only after a jump; HAS boards need none.
                    if (!this.has && !this.jumped) return null;
                    this.image = new byte[0];
                    this.filled = 0;
                    this.expectedLength = -1;
                    this.expectedCrc = -1;
                    if (this.has)
                    {
                        Console.Error.WriteLine("request " + Encoding.ASCII.GetString(data));
                        for (int i = 0; i < this.packStatus.Length; i++) this.packStatus[i] = 0;
                    }
                    break;
                case 0x62:
                    this.expectedLength = data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3];
                    this.expectedCrc = data.Length >= 8 ? data[6] << 8 | data[7] : -1;
                    break;
                case 0x63:
                    int offset = data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3];
                    int n = data.Length - 4;
                    if (offset > this.filled || this.expectedLength < 0) { rtn = 3; break; }
                    if (offset + n > this.image.Length) Array.Resize(ref this.image, offset + n);
                    Array.Copy(data, 4, this.image, offset, n);
                    this.filled = Math.Max(this.filled, offset + n);
                    if (this.has)
                    {
                        this.packStatus[0] = 1;
                        this.packProgress[0] = this.filled * 100 / Math.Max(1, this.expectedLength);
                    }
                    break;
                case 0x64:
                    if (this.filled != this.expectedLength || this.image.Length != this.expectedLength) rtn = 4;
                    else if (this.has && Crc16(this.image, this.image.Length) != this.expectedCrc) rtn = 1;
                    if (rtn == 0)
                    {
                        if (this.has) this.upgrades++;
                        File.WriteAllBytes(this.imagePath, this.image);
                        Console.Error.WriteLine("image saved: " + this.image.Length + " bytes to " + this.imagePath);
                    }
                    for (int i = 0; this.has && i < this.packStatus.Length; i++)
                    {
                        this.packStatus[i] = (byte)(rtn == 0 ? 3 : 8);
                        this.packProgress[i] = 0;
                    }
                    this.jumped = false;
                    break;
                case 0x66:
                    int index = data.Length > 0 ? data[0] : 0;
                    if (index < 1 || index > this.packStatus.Length) { rtn = 3; break; }
                    var pack = new List<byte> { (byte)this.packStatus.Length, 12, (byte)index };
                    pack.AddRange(Encoding.ASCII.GetBytes(string.Format("SN{0:D10}", index)));
                    pack.AddRange(Encoding.ASCII.GetBytes(this.packVersion[index - 1]));
                    pack.Add(0);
                    return pack.ToArray();
                case 0x67:
                    // Each poll moves a forwarding pack on by half; at 100 % it is upgraded.
                    var progress = new List<byte> { (byte)this.packStatus.Length };
                    for (int i = 0; i < this.packStatus.Length; i++)
                    {
                        if (this.packStatus[i] == 3 && (this.packProgress[i] += 50) >= 100)
                        {
                            this.packStatus[i] = 7;
                            this.packVersion[i] = string.Format("V1.{0:D2}", this.upgrades % 100);
                        }
                        progress.AddRange(new[] { (byte)(i + 1), this.packStatus[i], (byte)Math.Min(100, this.packProgress[i]) });
                    }
                    progress.Add(0);
                    return progress.ToArray();
                case 0x68:
                    var versions = new List<byte> { (byte)this.packStatus.Length };
                    for (int i = 0; i < this.packStatus.Length; i++)
                    {
                        versions.Add((byte)(i + 1));
                        versions.AddRange(Encoding.ASCII.GetBytes(this.packVersion[i]));
                    }
                    versions.Add(0);
                    return versions.ToArray();
                default:
                    rtn = 4;
                    break;
            }
            if (this.binError && cmd <= 0x64) rtn = 9;
            return new[] { rtn };
        }

        private static byte[] ModbusCrc(byte[] frame)
        {
            int crc = Crc16(frame, frame.Length);
            return frame.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        /// <summary>
        /// CRC-16/MODBUS: reflected polynomial 0xA001, initial value 0xFFFF.
        /// </summary>
        private static int Crc16(byte[] b, int count)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1;
            }
            return crc;
        }

        private static byte Xor(byte[] b, int count)
        {
            byte x = 0;
            for (int i = 0; i < count; i++) x ^= b[i];
            return x;
        }

        /// <summary>
        /// CHKSUM of a 7E frame: the byte sum of the ASCII body, mod 65536, negated.
        /// </summary>
        private static int AsciiSum(byte[] b, int start, int count)
        {
            int sum = 0;
            for (int i = start; i < start + count; i++) sum += b[i];
            return -sum & 0xFFFF;
        }

        /// <summary>
        /// The value of count ASCII hex digits, or -1 if they are not hex digits.
        /// </summary>
        private static int Hex(byte[] b, int start, int count)
        {
            return int.TryParse(Encoding.ASCII.GetString(b, start, count), NumberStyles.HexNumber, null, out int v) ? v : -1;
        }
    }
}
