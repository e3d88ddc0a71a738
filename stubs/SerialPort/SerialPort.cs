// Stand-in for System.IO.Ports.SerialPort (System.dll) in the Mono build of BMS_Upgrade on Linux.
// Mono's own SerialPort never raises DataReceived and cannot open a pseudo-terminal, so this class
// takes its place there. It holds only the members FrmMain and FrmMain.Designer use. It opens the
// tty device through libc, sets raw mode, baud and parity with termios, and a reader thread keeps
// the received bytes and raises DataReceived when bytes arrive, as Windows does.
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.IO.Ports
{
    public class SerialPort : Component
    {
        private const int O_RDWR = 0x2;
        private const int O_NOCTTY = 0x100;
        private const short POLLIN = 0x1;
        private const int TCSANOW = 0;
        // termios is passed as an opaque buffer; c_cflag is its third 32-bit field on Linux.
        private const int TermiosSize = 256;
        private const int CflagOffset = 8;
        private const uint CREAD = 0x80, PARENB = 0x100, PARODD = 0x200, CLOCAL = 0x800, CMSPAR = 0x40000000;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, uint nfds, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] private static extern int cfsetispeed(byte[] termios, uint speed);
        [DllImport("libc")] private static extern int cfsetospeed(byte[] termios, uint speed);
        [DllImport("libc")] private static extern IntPtr strerror(int errnum);

        private static readonly Dictionary<int, uint> Speeds = new Dictionary<int, uint>
        {
            { 1200, 9 }, { 2400, 11 }, { 4800, 12 }, { 9600, 13 }, { 19200, 14 }, { 38400, 15 },
            { 57600, 0x1001 }, { 115200, 0x1002 }
        };

        private string portName = "COM1";
        private int baudRate = 9600;
        private Parity parity = Parity.None;
        private int fd = -1;
        private Thread reader;
        private readonly List<byte> received = new List<byte>();
        // What DataReceived carries: characters arrived. Its constructor is internal.
        private static readonly SerialDataReceivedEventArgs CharsReceived = (SerialDataReceivedEventArgs)Activator.CreateInstance(
            typeof(SerialDataReceivedEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { SerialData.Chars }, null);

        public event SerialDataReceivedEventHandler DataReceived;

        public SerialPort(IContainer container)
        {
            container.Add(this);
        }

        public string PortName
        {
            get { return this.portName; }
            set
            {
                if (this.IsOpen) throw new InvalidOperationException("The port is already open.");
                this.portName = value;
            }
        }

        public int BaudRate
        {
            get { return this.baudRate; }
            set
            {
                if (value <= 0) throw new ArgumentOutOfRangeException(nameof(BaudRate));
                this.baudRate = value;
                if (this.IsOpen) this.Configure();
            }
        }

        public Parity Parity
        {
            get { return this.parity; }
            set
            {
                this.parity = value;
                if (this.IsOpen) this.Configure();
            }
        }

        public bool IsOpen
        {
            get { return this.fd >= 0; }
        }

        /// <summary>
        /// /dev/ttyS*, /dev/ttyUSB* and /dev/ttyACM*, each group in number order.
        /// </summary>
        public static string[] GetPortNames()
        {
            var names = new List<string>();
            foreach (string prefix in new[] { "ttyS", "ttyUSB", "ttyACM" })
            {
                names.AddRange(Directory.GetFiles("/dev", prefix + "*")
                    .Where(f => int.TryParse(Path.GetFileName(f).Substring(prefix.Length), out _))
                    .OrderBy(f => int.Parse(Path.GetFileName(f).Substring(prefix.Length))));
            }
            return names.ToArray();
        }

        public void Open()
        {
            if (this.IsOpen) throw new InvalidOperationException("The port is already open.");
            int handle = open(this.portName, O_RDWR | O_NOCTTY);
            if (handle < 0) throw Error("The port '" + this.portName + "' cannot be opened");
            this.fd = handle;
            try
            {
                this.Configure();
            }
            catch
            {
                this.Close();
                throw;
            }
            lock (this.received) this.received.Clear();
            this.reader = new Thread(this.ReadLoop) { IsBackground = true, Name = "SerialPort " + this.portName };
            this.reader.Start(handle);
        }

        public void Close()
        {
            int handle = this.fd;
            if (handle < 0) return;
            this.fd = -1;
            if (this.reader != null && this.reader != Thread.CurrentThread) this.reader.Join();
            this.reader = null;
            close(handle);
            lock (this.received) Monitor.PulseAll(this.received);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (!this.IsOpen) throw new InvalidOperationException("The port is closed.");
            byte[] rest = new byte[count];
            Array.Copy(buffer, offset, rest, 0, count);
            while (rest.Length > 0)
            {
                long n = (long)write(this.fd, rest, (IntPtr)rest.Length);
                if (n < 0) throw Error("Write to " + this.portName + " failed");
                rest = rest.Skip((int)n).ToArray();
            }
        }

        /// <summary>
        /// Waits for at least one byte, then returns up to count of the bytes received so far.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            lock (this.received)
            {
                while (this.received.Count == 0)
                {
                    if (!this.IsOpen) throw new InvalidOperationException("The port is closed.");
                    Monitor.Wait(this.received, 100);
                }
                int n = Math.Min(count, this.received.Count);
                this.received.CopyTo(0, buffer, offset, n);
                this.received.RemoveRange(0, n);
                return n;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) this.Close();
            base.Dispose(disposing);
        }

        private void Configure()
        {
            if (!Speeds.TryGetValue(this.baudRate, out uint speed)) throw new ArgumentOutOfRangeException(nameof(BaudRate));
            byte[] termios = new byte[TermiosSize];
            if (tcgetattr(this.fd, termios) != 0) throw Error("tcgetattr on " + this.portName);
            cfmakeraw(termios);
            cfsetispeed(termios, speed);
            cfsetospeed(termios, speed);
            uint cflag = BitConverter.ToUInt32(termios, CflagOffset) & ~(PARENB | PARODD | CMSPAR);
            cflag |= CREAD | CLOCAL;
            switch (this.parity)
            {
                case Parity.Odd: cflag |= PARENB | PARODD; break;
                case Parity.Even: cflag |= PARENB; break;
                case Parity.Mark: cflag |= PARENB | PARODD | CMSPAR; break;
                case Parity.Space: cflag |= PARENB | CMSPAR; break;
            }
            if (this.parity == Parity.Even)
            {
                // A Linux pseudo-terminal refuses the step from no parity straight to even parity
                // (EINVAL) but takes it by way of odd parity.
                BitConverter.GetBytes(cflag | PARODD).CopyTo(termios, CflagOffset);
                tcsetattr(this.fd, TCSANOW, termios);
            }
            BitConverter.GetBytes(cflag).CopyTo(termios, CflagOffset);
            if (tcsetattr(this.fd, TCSANOW, termios) != 0) throw Error("tcsetattr on " + this.portName);
        }

        private void ReadLoop(object state)
        {
            int handle = (int)state;
            var fds = new[] { new PollFd { fd = handle, events = POLLIN } };
            byte[] chunk = new byte[4096];
            while (this.fd == handle)
            {
                fds[0].revents = 0;
                if (poll(fds, 1, 100) <= 0) continue;
                long n = (fds[0].revents & POLLIN) != 0 ? (long)read(handle, chunk, (IntPtr)chunk.Length) : 0;
                if (n <= 0)
                {
                    // Hang-up or error (the far end is gone): look again later.
                    Thread.Sleep(100);
                    continue;
                }
                lock (this.received)
                {
                    this.received.AddRange(chunk.Take((int)n));
                    Monitor.PulseAll(this.received);
                }
                this.DataReceived?.Invoke(this, CharsReceived);
            }
        }

        private static IOException Error(string what)
        {
            int errno = Marshal.GetLastWin32Error();
            return new IOException(what + ": " + Marshal.PtrToStringAnsi(strerror(errno)));
        }
    }
}
