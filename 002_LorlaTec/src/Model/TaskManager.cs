using LorlaTec.Abstract;
using LorlaTec.Common;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace LorlaTec.Model
{
    /// <summary>
    /// Owns the serial exchange with the packs. Commands and poll requests wait in one transfer queue
    /// and go out one at a time: each frame is written, its reply frame is cut from the received bytes,
    /// checked, and handed to the selected link's AnalyseData. A polling thread asks the link for its
    /// heartbeat, or polls the packs in turn itself, while polling is not stopped.
    /// </summary>
    public class TaskManager : IDisposable
    {
        /// <summary>
        /// A reply that has not begun within this time counts as a timeout.
        /// </summary>
        public int ReplyTimeout = 1000;

        /// <summary>
        /// Pause between two polling cycles; while parallel monitoring runs, the interval chosen on its
        /// page (BMS.ParallelCommunicationRateSelectedValue) instead.
        /// </summary>
        private const int PollInterval = 200;

        /// <summary>
        /// After this many requests without a usable reply the link counts as broken.
        /// </summary>
        private const int BreakLimit = 5;

        /// <summary>
        /// Per pack (indexed by SerialConnectViewModel.SelectPack): requests sent since the last usable
        /// reply. RestoreStatus and the protocols set it back to 0.
        /// </summary>
        public int[] communication = new int[256];

        /// <summary>
        /// Per pack: requests whose reply never came within ReplyTimeout.
        /// </summary>
        public int[] TimeOutTimes = new int[256];

        /// <summary>
        /// Set by the link once it has consumed the reply to the request in flight.
        /// </summary>
        public bool Analysed { get; set; }

        /// <summary>
        /// Replies discarded: bad checksum or length here, rejected values in the protocols.
        /// </summary>
        public int errIndex { get; set; }

        public bool IsPassThrough { get; set; }
        public bool IsInitPack { get; set; }
        public bool IsModbusAnd485 { get; set; }

        /// <summary>
        /// True while a written frame waits for its reply; clearing it ends the wait.
        /// </summary>
        public bool waitingForResponse { get; set; }

        /// <summary>
        /// Position in BMS.PACKS of the next pack polled in turn.
        /// </summary>
        public int currntIndex { get; set; }

        public DateTime lastSendTime { get; set; }

        /// <summary>
        /// Polling runs while this is true (ContinuePolling) and stops while it is false (StopPolling).
        /// </summary>
        public bool PollingControl { get; private set; }

        /// <summary>
        /// True while frames wait in the transfer queue or one taken from it is being sent or answered.
        /// </summary>
        public bool IsRun => !queue.IsEmpty || inFlight != null;

        public bool IsOpen => port != null && port.IsOpen;

        private readonly ConcurrentQueue<SendPack> queue = new ConcurrentQueue<SendPack>();
        private readonly AutoResetEvent queued = new AutoResetEvent(false);
        private readonly List<byte> received = new List<byte>();
        private SerialPort port;
        private SendPack inFlight;
        private volatile bool pollBusy;
        private volatile bool inFlightIsPoll;
        private volatile bool running = true;
        private Thread sender;
        private Thread poller;

        private static BMS Bms => BootStrapper.Resolve<BMS>();
        private static byte SelectedPack => BootStrapper.Resolve<SerialConnectViewModel>().SelectPack;
        private static CommunicationLink Link => BootStrapper.Resolve<CommunicationLink>(BootStrapper.Resolve<ConfigManager>().SelectedProtocolName);

        /// <summary>
        /// Opens the port for the selected link, hands it to the link (its _SerialPort, which
        /// CheckConnect looks at) and starts polling. False when the port cannot be opened or no protocol
        /// class of that name is in the build.
        /// </summary>
        public bool Open(string portName, int baudRate)
        {
            Close();
            string protocolName = BootStrapper.Resolve<ConfigManager>().SelectedProtocolName;
            if (!BootStrapper.IsRegistered<CommunicationLink>(protocolName))
            {
                Log("没有协议:" + protocolName);
                return false;
            }
            try
            {
                port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One)
                {
                    ReadTimeout = 3000,
                    WriteTimeout = 3000
                };
                port.Open();
            }
            catch (Exception e)
            {
                Log("打开串口失败:" + e.Message);
                port = null;
                return false;
            }
            CommunicationLink link = Link;
            link.GetType().GetField("_SerialPort")?.SetValue(link, port);
            CheckFrame = link is RS485Protocal ? RS485Protocal.ChkResponseData
                : link is _ModbusProtocal ? _ModbusProtocal.ChkResponseData
                : (Func<byte[], bool>)RS232Protocal.ChkResponseData;
            lock (received)
            {
                received.Clear();
            }
            IsInitPack = false;
            Bms.IsRun = RunStatusEnum.INIT;
            Bms.IsConnect = true;
            StartThreads();
            ContinuePolling();
            return true;
        }

        /// <summary>
        /// Stops polling, drops the queued frames and closes the port.
        /// </summary>
        public void Close()
        {
            PollingControl = false;
            if (ClosePort())
            {
                Bms.IsConnect = false;
                Bms.IsRun = RunStatusEnum.BREAK;
            }
        }

        private bool ClosePort()
        {
            waitingForResponse = false;
            while (queue.TryDequeue(out _))
            {
            }
            if (port == null)
            {
                return false;
            }
            try
            {
                port.Close();
            }
            catch (Exception e)
            {
                Log("关闭串口失败:" + e.Message);
            }
            port = null;
            return true;
        }

        public void Dispose()
        {
            running = false;
            PollingControl = false;
            ClosePort();
            queued.Set();
        }

        private void StartThreads()
        {
            if (sender != null)
            {
                return;
            }
            sender = new Thread(SendLoop) { IsBackground = true, Name = "TaskManager.Send" };
            poller = new Thread(PollLoop) { IsBackground = true, Name = "TaskManager.Poll" };
            sender.Start();
            poller.Start();
        }

        /// <summary>
        /// Queues a frame; frames go out in the order queued.
        /// </summary>
        public void Transfer_Enqueue(SendPack pack)
        {
            if (pack?.Command == null || pack.Command.Length == 0)
            {
                return;
            }
            queue.Enqueue(pack);
            queued.Set();
        }

        /// <summary>
        /// Stops polling so that a command does not interleave with poll traffic. Returns false when the
        /// pause could not be had.
        /// sync, enforce, isWriteLock: also wait until the polling step in progress has ended and its
        /// requests have been answered or timed out; false if that takes longer than six ReplyTimeouts,
        /// and polling goes on as before (the callers give up and do not resume it).
        /// isInterrupted, force: drop the poll requests still queued and the wait for a reply, so the
        /// pause takes at once.
        /// checkLinkState: false when the port is not open.
        /// </summary>
        public bool StopPolling(bool sync = false, bool enforce = false, bool checkLinkState = false, bool isWriteLock = false, bool isInterrupted = false, bool force = false)
        {
            if (checkLinkState && !IsOpen)
            {
                return false;
            }
            bool wasPolling = PollingControl;
            PollingControl = false;
            if (isInterrupted || force)
            {
                DropPollRequests();
                waitingForResponse = false;
            }
            if ((sync || enforce || isWriteLock) && !WaitWhile(() => pollBusy || !pollRequests.IsEmpty || inFlightIsPoll, ReplyTimeout * 6))
            {
                PollingControl = wasPolling;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resumes polling. checkLinkState: only while the port is open. The other flags need no step
        /// of their own: frames go out in the order queued, so a command queued before this call is
        /// answered before the next poll request goes out.
        /// </summary>
        public void ContinuePolling(bool sync = false, bool enforce = false, bool checkLinkState = false, bool isReadLock = false, bool force = false)
        {
            if (checkLinkState && !IsOpen)
            {
                return;
            }
            PollingControl = true;
        }

        /// <summary>
        /// Waits while busy holds; false when it still holds after the given time.
        /// </summary>
        private static bool WaitWhile(Func<bool> busy, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (busy())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(10);
            }
            return true;
        }

        private void DropPollRequests()
        {
            var kept = new List<SendPack>();
            while (queue.TryDequeue(out SendPack pack))
            {
                if (!pollRequests.ContainsKey(pack))
                {
                    kept.Add(pack);
                }
            }
            pollRequests.Clear();
            kept.ForEach(queue.Enqueue);
        }

        /// <summary>
        /// Frames queued by the polling step (as against commands).
        /// </summary>
        private readonly ConcurrentDictionary<SendPack, bool> pollRequests = new ConcurrentDictionary<SendPack, bool>();

        private void EnqueuePoll(SendPack pack)
        {
            if (pack != null && pack.Cmd != 0)
            {
                pollRequests[pack] = true;
                Transfer_Enqueue(pack);
            }
        }

        /// <summary>
        /// Reads the parameters of the selected protocol (the link queues its read requests and starts its
        /// "Reading(0/n)" progress; the replies count it up and clear ShowExecuting at the last step).
        /// </summary>
        public void ReadParameter()
        {
            Bms.ShowExecuting = true;
            Link.GetParamSetting();
        }

        /// <summary>
        /// Writes the parameters of the selected protocol (the link queues its write requests, progress as above).
        /// </summary>
        public void WriteParameter()
        {
            Bms.ShowExecuting = true;
            Link.SetParamSetting();
        }

        /// <summary>
        /// Asks the pack how many packs it leads while the pack list is not built (BMS.IsInitPacks).
        /// </summary>
        public void CheckPACKNUM()
        {
            if (!Bms.IsInitPacks)
            {
                EnqueuePoll(Link.GetPACKNum(Bms.Adr));
            }
        }

        /// <summary>
        /// Zeroes the counters of the pack now addressed, so the switch is not taken for a lost link.
        /// </summary>
        public void InitData()
        {
            communication[SelectedPack] = 0;
            TimeOutTimes[SelectedPack] = 0;
        }

        /// <summary>
        /// Drops the poll requests still queued for the previous pack.
        /// </summary>
        public void InitTask()
        {
            DropPollRequests();
        }

        /// <summary>
        /// Clears the summary of the packs (OT027_LS_UART_HS001_V10 does so when it does not ask for it).
        /// </summary>
        public void InitSummaryData()
        {
            Bms.SummaryData = new SummaryData();
        }

        /// <summary>
        /// The pack addressed in a poll request: 0xFF when the pack list is not known yet (every pack
        /// answers), otherwise the selected pack's address.
        /// </summary>
        private byte PollTarget => Bms.IsInitPacks ? Bms.SelectPack : (byte)0xFF;

        /// <summary>
        /// Analog values (0x42) of the pack addressed.
        /// </summary>
        public void StartGetData1()
        {
            EnqueuePoll(Link.GetPACKAnalog(Bms.Adr, PollTarget));
        }

        /// <summary>
        /// Alarm and status bits (0x44) of the pack addressed.
        /// </summary>
        public void StartGetData2()
        {
            EnqueuePoll(Link.GetPACKAlarms(Bms.Adr, PollTarget));
        }

        /// <summary>
        /// Software version of the pack, the request the protocols mark as polling.
        /// </summary>
        public void StartGetData3()
        {
            EnqueuePoll(Link.GetPaceSoftwareVersionInformation(Bms.Adr));
        }

        /// <summary>
        /// Capacity information of the pack.
        /// </summary>
        public void StartGetData4()
        {
            EnqueuePoll(Link.GetPACKCapacityInfo(Bms.Adr));
        }

        /// <summary>
        /// Summary of all packs (the link's GetSummaryData), for the summary pages.
        /// </summary>
        public void StartGetSummaryData()
        {
            EnqueuePoll(Link.GetSummaryData(Bms.Adr));
        }

        /// <summary>
        /// Adds a row for the pack addressed now to BMS.SinglePackDatas, the parallel monitoring list:
        /// the time, the pack number, its monitoring values and its warning, protection and fault texts;
        /// the list then scrolls to it ("ScrollLast").
        /// </summary>
        public void ParallerMonitoring()
        {
            BMS bms = Bms;
            int pack = bms.SelectPack;
            if (pack < 1 || pack > bms.MonitoringData.Length || bms.MonitoringData[pack - 1] == null)
            {
                return;
            }
            BMSMonitoringData data = bms.MonitoringData[pack - 1];
            var row = new SinglePackData
            {
                PackNo = pack,
                DataTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                Current = data.SelectCurrent,
                TotalVoltage = data.AllVoltage,
                RemainingCapacity = data.RemainingCapacity,
                FullCapacity = data.FullCapacity,
                SOC = data.SelectSOC,
                SingleMaxVoltage = data.MaxSingleBatteryVoltage,
                SingleMinVoltage = data.MinSingleBatteryVoltage,
                SingleVoltageDiff = data.MaxSingleBatteryVoltage - data.MinSingleBatteryVoltage,
                MO_TotalCHGCapacity = data.TotalChargeCapacity,
                MO_TotalDSGCapacity = data.TotalDischargeCapacity,
                MO_TotalCHGElectronic = data.TotalChargeElectronic,
                MO_TotalDSGElectronic = data.TotalDischargeElectronic,
                Cycles = data.Cycles,
                WarnningMsg = bms.WarnningState[pack - 1],
                ProtectMsg = bms.ProtectionState[pack - 1],
                ErrMsg = bms.MalfunctionState[pack - 1]
            };
            foreach (SingleBatteryVoltage cell in data.SingleBatteries.ToList())
            {
                row.SingleBMSVoltages.Add(cell.Voltage);
            }
            foreach (TemperatureInfo temperature in data.Temperatures.ToList())
            {
                row.Temperatures.Add(temperature.Temperature);
            }
            // The protocols' average cell temperature: of the first four sensors.
            row.AverageCellTemp = row.Temperatures.Take(4).DefaultIfEmpty().Average();
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                row.Index = bms.SinglePackDatas.Count + 1;
                bms.SinglePackDatas.Add(row);
                Messenger.Default.Send(new object(), "ScrollLast");
            });
        }

        /// <summary>
        /// The polling step used when the link has no heartbeat of its own: when polling all packs
        /// (BMS.IsPolling) the next pack of BMS.PACKS in turn is addressed, then its data is requested.
        /// </summary>
        private void PollStep()
        {
            BMS bms = Bms;
            if (bms.IsPolling && bms.PACKS != null && bms.PACKS.Count > 0)
            {
                currntIndex = currntIndex < bms.PACKS.Count ? currntIndex : 0;
                BootStrapper.Resolve<SerialConnectViewModel>().SelectPack = (byte)currntIndex;
                bms.SelectPack = byte.Parse(bms.PACKS[currntIndex]);
                currntIndex = (currntIndex + 1) % bms.PACKS.Count;
                InitData();
                InitTask();
            }
            if ((bms.ShowSummaryPage || bms.ShowBSSummaryPage) && bms.Adr <= 1)
            {
                StartGetSummaryData();
            }
            CheckPACKNUM();
            StartGetData1();
            StartGetData2();
            StartGetData3();
            StartGetData4();
        }

        private void PollLoop()
        {
            while (running)
            {
                if (!PollingControl || !IsOpen)
                {
                    Thread.Sleep(50);
                    continue;
                }
                bool standardStep = false;
                pollBusy = true;
                try
                {
                    if (Link.Heartbeat() == null)
                    {
                        PollStep();
                        standardStep = true;
                    }
                }
                catch (Exception e)
                {
                    Log("轮询失败:" + e.Message);
                }
                finally
                {
                    pollBusy = false;
                }
                WaitWhile(() => IsRun, ReplyTimeout * 8);
                if (standardStep && PollingControl && Bms.ParallerMonitoringEnable && Bms.IsRun == RunStatusEnum.RUNNING)
                {
                    ParallerMonitoring();
                }
                if (communication[SelectedPack] >= BreakLimit && IsOpen)
                {
                    Bms.IsRun = RunStatusEnum.BREAK;
                }
                Thread.Sleep(Bms.ParallerMonitoringEnable ? Bms.ParallelCommunicationRateSelectedValue : PollInterval);
            }
        }

        private void SendLoop()
        {
            while (running)
            {
                if (!queue.TryDequeue(out SendPack pack))
                {
                    queued.WaitOne(100);
                    continue;
                }
                inFlight = pack;
                inFlightIsPoll = pollRequests.TryRemove(pack, out _);
                try
                {
                    if (IsOpen)
                    {
                        Exchange(pack);
                    }
                }
                catch (Exception e)
                {
                    errIndex++;
                    Log("通讯异常:" + e.Message);
                }
                finally
                {
                    waitingForResponse = false;
                    inFlight = null;
                    inFlightIsPoll = false;
                }
            }
        }

        /// <summary>
        /// Writes one frame and waits for its reply: the first checked frame received is handed to the
        /// link. No frame within ReplyTimeout counts a timeout for the selected pack.
        /// </summary>
        private void Exchange(SendPack pack)
        {
            byte packIndex = SelectedPack;
            lock (received)
            {
                received.Clear();
            }
            port.DiscardInBuffer();
            Analysed = false;
            waitingForResponse = true;
            port.Write(pack.Command, 0, pack.Command.Length);
            lastSendTime = DateTime.Now;
            communication[packIndex]++;
            Log("发送通讯帧:" + BitConverter.ToString(pack.Command));
            var buffer = new byte[4096];
            while (waitingForResponse && IsOpen)
            {
                int count = port.BytesToRead;
                if (count > 0)
                {
                    count = port.Read(buffer, 0, Math.Min(count, buffer.Length));
                    foreach (RecivePack reply in Receive(buffer.Take(count).ToArray()))
                    {
                        // The wait ends once the reply is decoded, so a waiter on IsRun reads its result.
                        Link.AnalyseData(reply);
                        waitingForResponse = false;
                        break;
                    }
                }
                else if ((DateTime.Now - lastSendTime).TotalMilliseconds > ReplyTimeout)
                {
                    TimeOutTimes[packIndex]++;
                    Log("等待回复超时:" + BitConverter.ToString(pack.Command));
                    break;
                }
                else
                {
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Adds received bytes and cuts every complete frame out of them: 0x7E, ASCII hex text, four
        /// checksum characters, 0x0D. A frame whose length field or checksum does not hold is dropped and
        /// counted in errIndex; bytes before a 0x7E are skipped. Each good frame is decoded for the request
        /// in flight: cmd, PACKCOMMAND and IsPolling come from that request; adr, num (the pack's return
        /// code), len, InfoLen and the info bytes from the reply.
        /// </summary>
        public List<RecivePack> Receive(byte[] bytes)
        {
            var replies = new List<RecivePack>();
            lock (received)
            {
                received.AddRange(bytes);
                while (true)
                {
                    int start = received.IndexOf(0x7E);
                    if (start < 0)
                    {
                        received.Clear();
                        break;
                    }
                    received.RemoveRange(0, start);
                    int end = received.IndexOf(0x0D);
                    if (end < 0)
                    {
                        break;
                    }
                    byte[] frame = received.Take(end + 1).ToArray();
                    received.RemoveRange(0, end + 1);
                    RecivePack reply = Decode(frame);
                    if (reply == null)
                    {
                        errIndex++;
                        Log("丢弃通讯帧:" + BitConverter.ToString(frame));
                        continue;
                    }
                    Log("接收到通讯帧:" + BitConverter.ToString(frame));
                    replies.Add(reply);
                }
            }
            return replies;
        }

        /// <summary>
        /// The checksum rule of the link's kind: RS485Protocal and _ModbusProtocal have their own,
        /// every other link uses RS232Protocal's.
        /// </summary>
        private Func<byte[], bool> CheckFrame = RS232Protocal.ChkResponseData;

        private bool ChecksumHolds(byte[] frame)
        {
            try
            {
                return CheckFrame(frame);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private RecivePack Decode(byte[] frame)
        {
            // Start byte, twelve header characters, four checksum characters and the end byte.
            if (frame.Length < 18)
            {
                return null;
            }
            string text = Encoding.ASCII.GetString(frame, 1, frame.Length - 2);
            if (!ushort.TryParse(text.Substring(8, 4), NumberStyles.HexNumber, null, out ushort length)
                || !byte.TryParse(text.Substring(2, 2), NumberStyles.HexNumber, null, out byte adr)
                || !byte.TryParse(text.Substring(6, 2), NumberStyles.HexNumber, null, out byte num))
            {
                return null;
            }
            int infoLen = length & 0x0FFF;
            int lengthCheck = (~(((length & 0x000F) + ((length & 0x00F0) >> 4) + ((length & 0x0F00) >> 8)) % 16) + 1) & 0x0F;
            if (length >> 12 != lengthCheck || frame.Length != 18 + infoLen || !ChecksumHolds(frame))
            {
                return null;
            }
            var info = new byte[infoLen / 2];
            for (int k = 0; k < info.Length; k++)
            {
                if (!byte.TryParse(text.Substring(12 + 2 * k, 2), NumberStyles.HexNumber, null, out info[k]))
                {
                    return null;
                }
            }
            SendPack request = inFlight;
            return new RecivePack(request?.Cmd ?? 0, request?.PackCommand)
            {
                adr = adr,
                num = num,
                len = length,
                InfoLen = infoLen,
                Bytes = info,
                IsPolling = request?.IsPolling ?? false
            };
        }

        private static void Log(string message)
        {
            try
            {
                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                {
                    LogHelper.WriteLog(message);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
