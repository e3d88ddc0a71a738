/*
 * Runs a one-shot communication check on a chosen port: a button click opens the port for the
 * selected protocol, sends or waits for traffic, closes it and posts a success or fault notice.
 * Serial checks send an ASCII-hex frame with a start byte, length field, 16-bit checksum and end
 * byte, then validate one reply. Modbus listens as RTU slave 1 for a read or write register
 * request, and CAN waits up to three seconds for a frame with one of a fixed set of IDs. The
 * outcome travels through _isCheck, and the IsCheck setter raises the fault notice whenever it is
 * set false.
 */
using LorlaTec.Common;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using GalaSoft.MvvmLight.Threading;
using Modbus.Data;
using Modbus.Device;
using Panuon.UI.Silver;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace LorlaTec.View.Monitoring
{
    /// <summary>
    /// PortSwitchControl.xaml 的交互逻辑
    /// </summary>
    public partial class PortSwitchControl
    {
        /// <summary>
        /// Rebuilt by SerialPortOpen on every serial or Modbus check; the Modbus slave is created
        /// on this same instance.
        /// </summary>
        private SerialPort _serialPort;
        /// <summary>
        /// CAN wrapper that supplies the init config and takes the baud rate index in CanOpen;
        /// init, start, receive and close then go through CANHelper with device type 1, index 0.
        /// </summary>
        private readonly ECAN _can = new ECAN();
        /// <summary>
        /// Result of the current check. It is written directly, bypassing the IsCheck setter so no
        /// notice is raised, at the start of each click, by the Modbus request handler on the
        /// listener task, and by CanDataReceive.
        /// </summary>
        private bool _isCheck;
        /// <summary>
        /// Created in ModbusDataReceive and disposed in ModbusClose, so it lives for one check
        /// only.
        /// </summary>
        private ModbusSerialSlave _slave;

        public PortSwitchControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 协议集合
        /// </summary>
        public List<ProtocolType> ProtocolNames => new List<ProtocolType>((ProtocolType[])Enum.GetValues(typeof(ProtocolType)));

        /// <summary>
        /// With the default None a click shows nothing: that case leaves the result false without
        /// going through the IsCheck setter, so neither notice fires.
        /// </summary>
        public static readonly DependencyProperty SelectProtocolProperty =
            DependencyProperty.Register("SelectProtocol", typeof(ProtocolType), typeof(PortSwitchControl), new PropertyMetadata(ProtocolType.None));

        /// <summary>
        /// 选择协议
        /// </summary>
        public ProtocolType SelectProtocol
        {
            get => (ProtocolType)GetValue(SelectProtocolProperty);
            set => SetValue(SelectProtocolProperty, value);
        }

        /// <summary>
        /// CAN端口集合
        /// </summary>
        public List<string> CanNames => new List<string> { "CAN1", "CAN2" };

        /// <summary>
        /// Passed as the channel argument to CANHelper's init, start and receive calls.
        /// </summary>
        public static readonly DependencyProperty SelectCanProperty = DependencyProperty.Register("SelectCan", typeof(int), typeof(PortSwitchControl), new PropertyMetadata(0));

        /// <summary>
        /// 选择CAN端口
        /// </summary>
        public int SelectCan
        {
            get => (int)GetValue(SelectCanProperty);
            set => SetValue(SelectCanProperty, value);
        }

        /// <summary>
        /// CAN波特率集合
        /// </summary>
        public List<string> CanBaudRates => new List<string> { "50", "80", "100", "125", "200", "250", "400", "500", "666", "800", "1000" };

        /// <summary>
        /// Holds an index, not a rate value: CanOpen copies it into Can_BaudrateIndex on the ECAN
        /// wrapper.
        /// </summary>
        public static readonly DependencyProperty SelectCanBaudRateProperty = DependencyProperty.Register("SelectCanBaudRate", typeof(int), typeof(PortSwitchControl), new PropertyMetadata(0));

        /// <summary>
        /// 选择CAN波特率
        /// </summary>
        public int SelectCanBaudRate
        {
            get => (int)GetValue(SelectCanBaudRateProperty);
            set => SetValue(SelectCanBaudRateProperty, value);
        }

        /// <summary>
        /// 波特率集合
        /// </summary>
        public List<string> BaudRates => new List<string> { "1200", "2400", "4800", "9600", "14400", "19200", "38400", "56000", "57600", "115200" };

        /// <summary>
        /// Kept as text and converted with Convert.ToInt32 when SerialPortOpen builds the port, so
        /// "9600" becomes BaudRate 9600.
        /// </summary>
        public static readonly DependencyProperty SelectBaudRateProperty =
            DependencyProperty.Register("SelectBaudRate", typeof(string), typeof(PortSwitchControl), new PropertyMetadata(null));

        /// <summary>
        /// 选择波特率
        /// </summary>
        public string SelectBaudRate
        {
            get => (string)GetValue(SelectBaudRateProperty);
            set => SetValue(SelectBaudRateProperty, value);
        }

        public static readonly DependencyProperty SerialPortNamesProperty =
            DependencyProperty.Register("SerialPortNames", typeof(List<string>), typeof(PortSwitchControl), new PropertyMetadata(null));

        /// <summary>
        /// 端口集合
        /// </summary>
        public List<string> SerialPortNames
        {
            get => (List<string>)GetValue(SerialPortNamesProperty);
            set => SetValue(SerialPortNamesProperty, value);
        }

        /// <summary>
        /// Port name handed to the SerialPort constructor; used by the Modbus, 232 and both 485
        /// checks.
        /// </summary>
        public static readonly DependencyProperty SelectSerialPortProperty =
            DependencyProperty.Register("SelectSerialPort", typeof(string), typeof(PortSwitchControl), new PropertyMetadata(null));

        /// <summary>
        /// 选择端口
        /// </summary>
        public string SelectSerialPort
        {
            get => (string)GetValue(SelectSerialPortProperty);
            set => SetValue(SelectSerialPortProperty, value);
        }

        /// <summary>
        /// Setting false posts a localized warning notice naming the protocol in Info; setting true
        /// is silent, so the success notice comes only from the end of the click handler. Each
        /// false assignment posts its own notice, so a failed send followed by a failed read shows
        /// two.
        /// </summary>
        public bool IsCheck
        {
            get { return _isCheck; }
            set
            {
                _isCheck = value;
                if (!value)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show($"{Info}:{ResourceManager.Current.GetStringResourceByKey("Fault")}",
                        ResourceManager.Current.GetStringResourceByKey("TestSetting"), 3, MessageBoxIcon.Warning));
                }
            }
        }

        /// <summary>
        /// Protocol label used in both notices; set by the click handler before its check runs.
        /// </summary>
        private string Info { get; set; }

        private static BMS Bms => BootStrapper.Resolve<BMS>();

        private void ShowExecuting()
        {

        }

        private void CloseExecuting()
        {

        }

        /// <summary>
        /// The work is queued onto the UI dispatcher, so the whole check, including its sleeps and
        /// blocking serial reads, runs on the UI thread.
        /// </summary>
        private void ButtonBase_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Reset through the field rather than the property, so starting a check never
                // raises the fault notice.
                _isCheck = false;
                ShowExecuting();
                switch (SelectProtocol)
                {
                    case ProtocolType.None:
                        Info = "None";
                        break;
                    case ProtocolType.Modbus:
                        Info = "Modbus";
                        // A failed open sets IsCheck false, which shows the fault notice, and the
                        // return then skips the success notice and the close calls.
                        IsCheck = SerialPortOpen();
                        if (!IsCheck) return;
                        // ModbusDataReceive returns after a 500 ms listen window; ModbusClose then
                        // waits another 500 ms before closing the port and disposing the slave.
                        IsCheck = ModbusDataReceive();
                        ModbusClose();
                        CloseExecuting();
                        break;
                    case ProtocolType.Can:
                        Info = "CAN";
                        IsCheck = CanOpen();
                        if (!IsCheck) return;
                        // Passes only if a frame with a listed ID arrives within three seconds;
                        // CanClose then waits 500 ms before closing the device.
                        IsCheck = CanDataReceive();
                        CanClose();
                        CloseExecuting();
                        break;
                    case ProtocolType._232:
                        Info = "232";
                        IsCheck = SerialPortOpen();
                        if (!IsCheck) return;
                        // The send result is overwritten by the read result, so only
                        // DataReceive_Method decides success; a failed send still shows its own
                        // fault notice through the setter.
                        IsCheck = SerialPortDataSend(0xC1);
                        IsCheck = DataReceive_Method();
                        SerialPortClose();
                        break;
                    // Same send-then-read check as the 232 case; only the label in Info differs,
                    // and the same holds for 485_2.
                    case ProtocolType._485_1:
                        Info = "485_1";
                        IsCheck = SerialPortOpen();
                        if (!IsCheck) return;
                        IsCheck = SerialPortDataSend(0xC1);
                        IsCheck = DataReceive_Method();
                        SerialPortClose();
                        break;
                    case ProtocolType._485_2:
                        Info = "485_2";
                        IsCheck = SerialPortOpen();
                        if (!IsCheck) return;
                        IsCheck = SerialPortDataSend(0xC1);
                        IsCheck = DataReceive_Method();
                        SerialPortClose();
                        break;
                }

                // Reached only when no early return fired; true here means the last step of the
                // chosen protocol passed.
                if (IsCheck)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show($"{Info}:{ResourceManager.Current.GetStringResourceByKey("Successful")}",
                        ResourceManager.Current.GetStringResourceByKey("TestSetting"), 3, MessageBoxIcon.Success));
                }
            });
        }

        #region Port Method

        /// <summary>
        /// Closes any port still open from an earlier check, then opens SelectSerialPort at
        /// SelectBaudRate with 8 data bits, no parity, one stop bit and 3 s read and write
        /// timeouts. Any exception, such as a busy port or baud text that does not parse, gives
        /// false.
        /// </summary>
        private bool SerialPortOpen()
        {
            try
            {
                if (_serialPort != null && _serialPort.IsOpen)
                {
                    _serialPort.Close();
                }

                _serialPort = new SerialPort(SelectSerialPort)
                {
                    BaudRate = Convert.ToInt32(SelectBaudRate),
                    Parity = Parity.None,
                    StopBits = StopBits.One,
                    DataBits = 8,
                    ReadTimeout = 3000,
                    WriteTimeout = 3000
                };
                _serialPort.Open();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool SerialPortClose()
        {
            try
            {
                // Waits one second, then closes the port only if it exists and is open; any
                // exception gives false.
                Thread.Sleep(1000);
                if (_serialPort != null && _serialPort.IsOpen)
                {
                    _serialPort.Close();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sums bytes from index 1, just after the 0x7E start byte, up to but not including the
        /// four ASCII checksum characters, takes the two's complement of the 16-bit sum and
        /// compares it numerically with those four hex characters just before the trailing 0x0D.
        /// </summary>
        private bool ChkResponseData(byte[] data)
        {
            int ret = 0;
            string chk_str = System.Text.Encoding.ASCII.GetString(data, data.Length - 5, 4);
            int data_chk;

            for (int i = 1; i < data.Length - 5; i++)
            {
                ret = (int)((ushort)(data[i] + ret));
            }
            // Two's complement modulo 65536: a sum of 0x266 gives 0xFD9A, so sum plus checksum is
            // zero in 16 bits.
            var returns = ((ushort)(~(int)((ushort)(ret % 65536)) + 1)).ToString("X2");
            data_chk = Convert.ToInt32(chk_str, 16);
            return Convert.ToInt32(returns, 16) == data_chk;
        }

        /// <summary>
        /// 生成发送指令
        /// </summary>
        /// <param name="data">发送包</param>
        /// <param name="adr">地址</param>
        /// <param name="cmd">指令号</param>
        /// <returns></returns>
        private byte[] GenCommand(byte[] data, byte adr, byte cmd)
        {
            // Frame built here: 0x7E, ASCII "25", the address as two hex digits, "46", the command
            // as two hex digits, a four-digit length field, the data bytes as hex text, a
            // four-digit checksum and 0x0D. Null or empty data keeps the length field "0000".
            string info_length = "0000";
            string info_s = "";
            string sedata;
            byte[] comm;
            byte[] write;

            if (data != null && data.Length != 0)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    info_s += data[i].ToString("X2");
                }

                // The length counts ASCII characters, two per data byte; InfoLength puts a check
                // nibble above the 12-bit count.
                info_length = InfoLength(System.Text.Encoding.ASCII.GetBytes(info_s).Length);
                // Hex formatting drops leading zeros: a 68-byte payload gives 136 characters
                // (0x088) with check nibble 0, comes back as "88" and is padded to "0088".
                if (info_length.Length < 4)
                {
                    string length = info_length;
                    for (int i = 0; i < 4 - info_length.Length; i++)
                    {
                        length = "0" + length;
                    }

                    info_length = length;
                }
            }

            // Emitted as the decimal text "25", not as a hex form of 25.
            int vit = 25;
            sedata = vit.ToString() + adr.ToString("X2") + "46" + cmd.ToString("X2");
            comm = System.Text.Encoding.ASCII.GetBytes(sedata + info_length + info_s);
            // With no data, address 1 and command 0xC1 the body is "250146C10000"; its ASCII bytes
            // sum to 0x266, giving checksum "FD9A" and an 18-byte frame.
            byte[] chk = ChkSum(comm, 0, comm.Length);
            // Six extra bytes: the start byte, four checksum characters and the end byte.
            write = new byte[comm.Length + 6];
            write[0] = 0x7e;
            write[write.Length - 1] = 0x0d;
            Array.Copy(comm, 0, write, 1, comm.Length);
            Array.Copy(chk, 0, write, write.Length - 5, 4);
            return write;
        }

        /// <summary>
        /// 生成info_length信息包的长度
        /// </summary>
        /// <returns></returns>
        private static string InfoLength(int leng)
        {
            // Adds the three low nibbles of the 12-bit length, takes mod 16 and negates; only the
            // low four bits survive the ushort cast below. For leng 2: sum 2, negated 0xFE, top
            // nibble 0xE, so the field reads "E002".
            byte chksum = (byte)(~(byte)(((leng & 0x000f) + ((leng & 0x00f0) >> 4) + ((leng & 0x0f00) >> 8)) % 16) + 1);
            return ((ushort)(chksum << 12 | leng)).ToString("X2");
        }

        /// <summary>
        /// Same 16-bit two's-complement sum as ChkResponseData, taken over leng bytes from start
        /// and returned as ASCII hex text for copying into the frame.
        /// </summary>
        private static byte[] ChkSum(byte[] chk, int start, int leng)
        {
            int ret = 0;

            for (int i = 0; i < leng; i++)
            {
                ret = (int)((ushort)(chk[i + start] + ret));
            }

            var returnStr = ((ushort)(~(int)((ushort)(ret % 65536)) + 1)).ToString("X2");
            return System.Text.Encoding.ASCII.GetBytes(returnStr);
        }

        /// <summary>
        /// 串口数据发送
        /// </summary>
        /// <param name="nowCmd"></param>
        /// <param name="adr"></param>
        private bool SerialPortDataSend(byte nowCmd, byte adr = 1)
        {
            try
            {
                // Sends a frame with an empty data field, so only the command and address vary;
                // the one-second pause comes before DataReceive_Method reads. A closed port or a
                // write that exceeds the 3 s timeout gives false.
                byte[] sendData = GenCommand(new byte[] { }, adr, nowCmd);
                _serialPort.Write(sendData, 0, sendData.Length);
                Thread.Sleep(1000);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 321协议
        /// </summary>
        /// <returns></returns>
        private bool DataReceive_Method()
        {
            try
            {
                byte[] ncache = new byte[1024 * 4 + 2];
                byte[] bBufferR = new byte[0];
                // A single Read of at most 1024 bytes; if nothing arrives within the 3 s
                // ReadTimeout the exception makes the check return false.
                int count = _serialPort.Read(ncache, 0, 1024);

                if (count < 1)
                {
                    return false;
                }

                // bBufferR starts empty, so after this concatenation it equals the bytes just
                // read; the whole reply has to arrive in this one read.
                byte[] ncahceTmp = new byte[count];
                Array.Copy(ncache, 0, ncahceTmp, 0, count);
                byte[] bufferTmp = new byte[bBufferR.Length];
                Array.Copy(bBufferR, 0, bufferTmp, 0, bBufferR.Length);
                bBufferR = new byte[count + bBufferR.Length];
                Array.Copy(bufferTmp, 0, bBufferR, 0, bufferTmp.Length);
                Array.Copy(ncahceTmp, 0, bBufferR, bufferTmp.Length, ncahceTmp.Length);
                // Eighteen bytes is the smallest frame: start byte, twelve header characters
                // including the length field, four checksum characters and the end byte.
                if (bBufferR.Length < 18)
                {
                    return false;
                }

                //协议头取出长度，分析出整个包的长度再进行解析
                ushort info_length = ushort.Parse(System.Text.Encoding.ASCII.GetString(bBufferR, 9, 4), System.Globalization.NumberStyles.HexNumber);
                // The length field sits at characters 9 to 12; its top nibble must equal the check
                // nibble InfoLength would build for its low 12 bits, so "E002" passes because 0xE
                // matches a count of 2.
                byte id = (byte)(info_length >> 12);
                byte length_chk = (byte)((~(((info_length & 0x000f) + ((info_length & 0x00f0) >> 4) + ((info_length & 0x0f00) >> 8)) % 16) + 1) & 0xf);

                if (id != length_chk)
                {
                    return false;
                }

                // The low 12 bits give the number of data characters, which must fit after the 18
                // framing bytes.
                int info_len = (info_length & 0x0fff);

                if (bBufferR.Length < 18 + info_len)
                {
                    return false;
                }

                // The last byte read must be the end byte, so a read that also picked up bytes
                // after 0x0D fails here.
                if (bBufferR[0] != 0x7e || bBufferR[bBufferR.Length - 1] != 0x0d)
                {
                    return false;
                }

                if (!ChkResponseData(bBufferR))
                {
                    return false;
                }
                byte[] bytedata = new byte[bBufferR.Length];
                Array.Copy(bBufferR, 0, bytedata, 0, bBufferR.Length);
                RecivePack pack = new RecivePack(0, new byte[1]);
                var copy = new byte[bytedata.Length];
                bytedata.CopyTo(copy, 0);
                var b = copy;
                // The raw frame is logged as dash-separated hex only when logging is on in the
                // system config.
                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                {
                    LogHelper.WriteLog("接收到通讯帧:" + BitConverter.ToString(b));
                }

                if (b.Length != 0 && b[0] != 0)
                {
                    // Fields come from fixed character positions: the address at 3–4, num at 7–8
                    // and the length field again at 9–12.
                    byte adr = byte.Parse(System.Text.Encoding.ASCII.GetString(b, 3, 2), System.Globalization.NumberStyles.HexNumber);
                    byte num = byte.Parse(System.Text.Encoding.ASCII.GetString(b, 7, 2), System.Globalization.NumberStyles.HexNumber);
                    ushort len = ushort.Parse(System.Text.Encoding.ASCII.GetString(b, 9, 4), System.Globalization.NumberStyles.HexNumber);
                    int infoLen = (info_length & 0x0fff);
                    pack.adr = adr;
                    pack.num = num;
                    pack.len = len;
                    pack.InfoLen = infoLen;
                    // Everything between the length field and the checksum, b.Length − 18
                    // characters, is decoded two hex digits at a time; an odd trailing character
                    // is dropped and a pair that fails to parse leaves a zero byte.
                    string recData = System.Text.Encoding.ASCII.GetString(b, 13, b.Length - 18);
                    byte[] bRecData = new byte[recData.Length / 2];

                    for (int k = 0; k < recData.Length / 2; k++)
                    {
                        try
                        {
                            bRecData[k] = byte.Parse(recData.Substring(2 * k, 2), System.Globalization.NumberStyles.HexNumber);
                        }
                        catch
                        {
                        }
                    }

                    pack.Bytes = bRecData;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region Modbus Method

        private void ModbusClose()
        {
            try
            {
                // Waits half a second, closes the shared port and disposes the slave; an exception
                // from either step is swallowed.
                Thread.Sleep(500);
                _serialPort.Close();
                _slave.Dispose();
            }
            catch (Exception)
            {
            }
        }

        private void ModbusSlaveRequestReceivedHandle(object obj, ModbusSlaveRequestEventArgs e)
        {
            // Runs on the listener task for each request the slave gets. In an RTU frame byte 0 is
            // the slave address and byte 1 the function code; only 0x03 and 0x06 count as a pass,
            // while an empty or shorter-than-three-byte frame counts as failure.
            byte[] frame = e.Message.MessageFrame;

            if (frame.Length == 0)
            {
                _isCheck = false;
                return;
            }

            // 数据长度检查
            if (frame.Length < 3)
            {
                Console.WriteLine("无效的消息帧长度");
                _isCheck = false;
                return;
            }

            byte function = frame[1];

            switch (function)
            {
                case 0x03: // 读保持寄存器
                case 0x06: // 写单个寄存器
                    _isCheck = true;
                    break;
                default:
                    Console.WriteLine($"无效的功能码: {function}");
                    _isCheck = false;
                    break;
            }
        }

        private bool ModbusDataReceive()
        {
            _isCheck = false;
            // Turns the open port into a Modbus RTU slave with address 1 and a default data store.
            _slave = ModbusSerialSlave.CreateRtu(0x01, _serialPort);
            _slave.DataStore = DataStoreFactory.CreateDefaultDataStore();
            Task.Factory.StartNew(() =>
            {
                // The handler is attached on the task just before Listen starts.
                _slave.ModbusSlaveRequestReceived += ModbusSlaveRequestReceivedHandle;
                _slave.Listen();
            });
            // The result is whatever the handler has written after 500 ms, so the master has to
            // send its request within that window.
            Thread.Sleep(500);
            return _isCheck;
        }


        private ushort CalculateCRC(byte[] data, int length)
        {
            // CRC-16 as used by Modbus RTU: start at 0xFFFF, XOR each byte into the low byte, then
            // shift right eight times, XORing 0xA001 whenever a 1 bit drops out. Over the ASCII
            // text "123456789" it yields 0x4B37.
            ushort crc = 0xFFFF;

            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];

                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x0001) != 0)
                    {
                        crc >>= 1;
                        crc ^= 0xA001;
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
            }

            return crc;
        }

        #endregion

        #region CAN Method

        private bool CanOpen()
        {
            var initConfig = _can.GetInitConfig();
            // The selected baud index is copied into the ECAN wrapper before Open.
            _can.Can_BaudrateIndex = SelectCanBaudRate;
            var status = _can.Open();

            if (status == ECANStatus.StatusOk)
            {
                // On a successful open the selected channel is initialized on device type 1, index
                // 0; if init fails the device is closed again and false returned.
                status = CANHelper.InitCAN(1, 0, (uint)SelectCan, ref initConfig);
                if (status != ECANStatus.StatusOk)
                {
                    CANHelper.CloseDevice(1, 0);
                    return false;
                }

                CANHelper.StartCAN(1, 0, (uint)SelectCan);
                return true;
            }
            return false;
        }

        private void CanClose()
        {
            // Waits half a second, then closes device type 1, index 0 opened by CanOpen.
            Thread.Sleep(500);
            CANHelper.CloseDevice(1, 0);
        }

        private bool CanDataReceive()
        {
            try
            {
                // Polls the selected channel for up to three seconds, one frame per Receive call,
                // and passes as soon as a frame carries one of the listed IDs. Any other frame or
                // failed receive resets the result to false, and polling goes on until the
                // deadline.
                var targetTime = DateTime.Now.AddMilliseconds(3 * 1000);
                while (DateTime.Now < targetTime)
                {
                    var status = CANHelper.Receive(1, 0, (uint)SelectCan, out CAN_OBJ m, 1, 1);
                    if (status == ECANStatus.StatusOk)
                    {
                        if (m.ID == 0x351u || m.ID == 0x355u || m.ID == 0x356u || m.ID == 0x359u || m.ID == 0x35C || m.ID == 0X35E
                            || m.ID == 0x373 || m.ID == 0x379)
                        {
                            _isCheck = true;
                            break;
                        }
                    }

                    _isCheck = false;
                }
            }
            catch (Exception)
            {
            }
            return _isCheck;
        }

        #endregion
    }
}
