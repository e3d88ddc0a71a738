/*
 * Drives firmware upgrades of battery boards over one serial port from a WinForms window:
 * ImportFile classifies a BIN file by its name and loads its bytes, and BtnUpdate_Click hands the
 * work to a pool thread running Upgrade_Common or Upgrade_HAS. Every request goes out through
 * PortWrite, which resets the shared receive state (SurplusByte, RecQue, UpdateRequestStatus)
 * before writing. Analysis then waits for Received, which runs on the serial event thread, to
 * assemble a frame, verify it and mark the request Success or Error. PortWrite must therefore come
 * before each Analysis call, and Received discards input unless a request is pending. RuningType
 * and ForwardStatus steer the long polling loops of the upgrade and of the Check button, while the
 * Flash light button streams zero bytes from its own thread.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using System.Threading; //引入线程所在命名空间
using System.IO; //引入I/O所在命名空间
using System.IO.Ports;
using System.Drawing;
using static BMS_Upgrade.EnumObjs;

namespace BMS_Upgrade
{
    public partial class FrmMain : Form
    {
        #region 变量
        /// <summary>
        /// 自定义界面对象
        /// </summary>
        public UiMethod My_UiMethod = new UiMethod();

        //浏览文件历史记录的默认路径
        private string HistoryDir = AppDomain.CurrentDomain.BaseDirectory;

        //并机新升级标识
        private bool isp = false;

        /// <summary>
        /// Protocol family chosen from the file name in ImportFile. It selects the jump frame in
        /// Upgrade_Common, the frame layout in SetSurplusByte, the HAS branch in Analysis, and
        /// whether PortWrite wraps frames with GetFrame_Trans (T only). BtnOpen_Click switches it
        /// to HAS for the length of a Check run and then puts the imported value back.
        /// </summary>
        private UpdateType UpdateType_File = UpdateType.None;

        /// <summary>
        /// Upper-cased file name without extension. Upgrade_HAS sends its first 12 characters in
        /// the 0x61 request, and Upgrade_Common compares it with a fixed name to decide whether the
        /// request is sent at 9600 baud.
        /// </summary>
        private string Bin_FileName = "";

        /// <summary>
        /// Set only for files whose name starts with L. They are handled as type G, but
        /// Upgrade_Common skips the board-alive check for them.
        /// </summary>
        private bool IsG_only = false;

        //已读取BIN文件的文件长度
        private int Bin_ContentLeng = 0;

        //已读取BIN文件的字节数据
        private byte[] Bin_ContentBytes = null;

        /// <summary>
        /// True while the port is held by Open_byBtn. While it is set, DefWndProc stops rebuilding
        /// the port list and the port, baud and address combos stay disabled; Close_byBtn clears
        /// it.
        /// </summary>
        private bool IsBtnOpened = false;

        //存储主板地址
        private byte Addr_byte = 0;

        /// <summary>
        /// Return code taken from a 7E…0D reply or an address/0x90 reply, stored as decimal text: a
        /// code byte of 0x09 becomes "9", and 0x0A becomes "10". PortWrite empties it before each
        /// send, and the jump step in Upgrade_Common stops the upgrade when it reads "9".
        /// </summary>
        public string FileCheckRtn = "";

        /// <summary>
        /// Receive buffer. Received appends each chunk read from the port until a whole frame can
        /// be recognised. PortWrite and the other send paths reset it to empty, so bytes left over
        /// from an earlier reply are never joined to the next one.
        /// </summary>
        public byte[] SurplusByte = new byte[0];

        /// <summary>
        /// Reply frames that passed their checksum, added by SetSurplusByte on the serial event
        /// thread and taken by Analysis on the worker thread; both sides lock on the queue object
        /// itself. PortWrite clears it before every send, so Analysis only sees replies to the
        /// latest frame.
        /// </summary>
        public Queue<ISTM> RecQue = new Queue<ISTM>();

        /// <summary>
        /// Handshake between sender and receiver: PortWrite sets Requesting, Received and
        /// SetSurplusByte set Success or Error, and Analysis sets None again in its finally block.
        /// Received returns at once unless the value is Requesting.
        /// </summary>
        public RequestStatus UpdateRequestStatus = RequestStatus.None;

        /// <summary>
        /// Number of packs, taken from the first data byte of every 0x66 reply. The step 6 loops
        /// query pack indexes 1 up to this value; starting at 1 makes sure at least one query is
        /// sent.
        /// </summary>
        private int SlaveNum = 1;

        /// <summary>
        /// Set when the form closes. Analysis stops waiting, PortWrite stops retrying and both
        /// content transfer loops return once it is true.
        /// </summary>
        private bool IsClosed = false;

        /// <summary>
        /// Mirrors whether the superadmin password is entered; only TxtPwd_TextChanged assigns it.
        /// </summary>
        private bool IsShowMsgBox = false;

        //共享码
        private byte[] AdrBytes = new byte[2];

        /// <summary>
        /// Baud rate used while sending the jump frame in Upgrade_Common. It follows the baud combo
        /// through CmbxBaudRate_SelectedIndexChanged, so the jump uses the rate chosen in the
        /// window even when the upgrade request later switches to another rate.
        /// </summary>
        private int Jump_Baudrate = 9600;

        /// <summary>
        /// Serialises PortWrite so that two threads cannot interleave resetting the shared receive
        /// state with writing a frame.
        /// </summary>
        private readonly object LockObj = new object();
        /// <summary>
        /// Run state of the worker: Runing while an upgrade or Check run is active, Success or Exit
        /// at its end, None when idle. SetSurplusByte queues replies only while it is Runing, the
        /// pack query and polling loops stop once it changes, and BtnUpdate_Click's finally block
        /// picks the final label text from it.
        /// </summary>
        private RuningType RuningType = RuningType.None;
        /// <summary>
        /// Tells Received how to treat incoming frames. None allows AA 55 frames and address/0x90
        /// frames through; G_askMain makes a 7E…0D frame only flag G_askMain_success during the
        /// board-alive check in Upgrade_Common.
        /// </summary>
        private RequestType RequestType = RequestType.None;

        /// <summary>
        /// Language flag for texts built in this form. CmbxLanguge_SelectedIndexChanged copies it
        /// into My_UiMethod.IsEnglish, which is the copy Analysis reads.
        /// </summary>
        private bool IsEnglish = false;
        /// <summary>
        /// Count of upgrades finished in this session, shown in lblSuccessNum after each successful
        /// finish command.
        /// </summary>
        private int SucceededCount = 0;

        /// <summary>
        /// True while FindCom is writing to the port. BtnUpdate_Click and BtnOpen_Click call
        /// BtnFind_Click first when it is set, because both share serialPort1.
        /// </summary>
        private bool IsFinding = false;
        /// <summary>
        /// Ends the step 7 and step 8 polling loops. Analysis sets it when every listed pack
        /// reports a finished state in a 0x67 reply, or when a 0x68 reply lists as many versions as
        /// there are pack rows.
        /// </summary>
        private bool ForwardStatus = false;
        /// <summary>
        /// Baud rate at which the upgrade request is first tried. Loading a G file sets it to
        /// 57600, and each successful request stores the rate that worked, so later upgrades in the
        /// session start from that rate.
        /// </summary>
        private int Upgrade_Default_Baudrate = 9600;
        /// <summary>
        /// Keeps the last request failure text in Upgrade_HAS that contained "0x08", so the final
        /// failure message can show it instead of a later timeout text.
        /// </summary>
        private string smg = string.Empty;
        /// <summary>
        /// Access level chosen by the password box. Superadmin shows every frame sent and received
        /// in the log (PortWrite, RecBytesToListBox) and the option checkboxes for P files.
        /// </summary>
        UserType LoginUserType = UserType.None;

        /// <summary>
        /// The upgrade confirmation dialog is shown until the user first answers OK; after that
        /// later upgrades in the session start sending content without asking.
        /// </summary>
        bool IsShowAsk = true;

        /// <summary>
        /// Parity chosen in comboBox1. Upgrade_Common applies it only for the board-alive check,
        /// and the jump step sets the port back to no parity.
        /// </summary>
        Parity MyParity = Parity.None;
        #endregion
        #region 窗口初始化

        public FrmMain()
        {
            InitializeComponent();
            // The parent culture's native name decides the start language: a name containing 中文
            // selects index 0, anything else English. Setting SelectedIndex raises
            // CmbxLanguge_SelectedIndexChanged, which relabels every control.
            var v = System.Threading.Thread.CurrentThread.CurrentUICulture.Parent.NativeName;
            this.cmbxLanguge.SelectedIndex = v.Contains("中文") ? 0 : 1;
        }
        /// <summary>
        /// Rebuilds the port list when a device arrives or is removed, but only while no port is
        /// held by Open_byBtn, so the selection cannot change under an open port. The message is
        /// always passed on to the base handler.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {

            switch (m.Msg)
            {
                // 0x0219 is the Windows WM_DEVICECHANGE message; 0x8000 and 0x8004 are its
                // device-arrival and remove-complete codes.
                case 0x0219:
                    switch (m.WParam.ToInt32())
                    {
                        case 0x8004:
                            if (!IsBtnOpened)
                            {
                                ShowPortNameList();
                            }
                          
                            break;
                        case 0x8000:
                            if (!IsBtnOpened)
                            {
                                ShowPortNameList();
                            }
                           
                            break;
                    }
                    break;
            }
            base.DefWndProc(ref m);
        }
        private delegate int ShowPortsCallBack();
        /// <summary>
        /// Refills cmbxPort from SerialPort.GetPortNames and returns the item count, or 0 if
        /// anything throws. When called from another thread it re-invokes itself through the
        /// combo's Invoke, so the list is only changed on the UI thread.
        /// </summary>
        private int ShowPortNameList()
        {

            if (cmbxPort.InvokeRequired)
            {
                ShowPortsCallBack scb = new ShowPortsCallBack(ShowPortNameList);
                return (int)this.cmbxPort.Invoke(scb);
            }
            else
            {
                try
                {
                    My_UiMethod.ComboxItemClear(this.cmbxPort);
                    string[] ports = SerialPort.GetPortNames();

                    foreach (string port in ports)
                    {
                        // Skips a name already in the list, so a port reported twice appears only
                        // once.
                        if (this.cmbxPort.Items.Contains(port)) continue;
                        My_UiMethod.ComboxItemAdd(this.cmbxPort, port);
                    }

                    if (ports.Length > 0)
                    {
                        // If nothing is selected after the rebuild, the last port in the list is
                        // picked: ports {COM1, COM3} select index 1, COM3.
                        if (this.cmbxPort.SelectedIndex < 0) this.cmbxPort.SelectedIndex = ports.Length - 1;
                    }
                    return this.cmbxPort.Items.Count;
                }
                catch
                {
                    return 0;
                }
            }
        }


        private void FrmMain_Load(object sender, EventArgs e)
        {
            // Fills the address combo with 0 to 255, so the selected index always equals the
            // address value; ImportFile relies on this when it selects index 0 or 1.
            for (int i = 0; i <= 255; i++)
            {
                this.cmbxAdr.Items.Add(i.ToString() ?? "");
            }
            // Index 0 sets MyParity to None through ComboBox1_SelectedIndexChanged.
            comboBox1.SelectedIndex = 0;
            ShowPortNameList();
            // Selecting "9600" also sets Jump_Baudrate through CmbxBaudRate_SelectedIndexChanged.
            this.cmbxBaudRate.SelectedItem = "9600";
            // Raises CmbxAdr_SelectedIndexChanged, so Addr_byte and AdrBytes hold address 0 before
            // any file is loaded.
            this.cmbxAdr.SelectedIndex = 0;
            this.txtPwd.Focus();
            // 543 is the compact height used without a password; TxtPwd_TextChanged and ImportFile
            // switch between 543, 693 and 743 as more controls are shown.
            this.Height = 543;
            this.Location = new System.Drawing.Point(this.Location.X, this.Location.Y - 50);
            this.tableLayoutPanel1.Paint += this.My_UiMethod.Panel_Paint;
        }
        #endregion

        #region BIN文件读取

        /// <summary>
        /// 浏览按钮点击
        /// </summary>
        private void BtnFileOpen_Click(object sender, EventArgs e)
        {
            #region ****验证文件选择****
            //检测文件历史记录默认路径是否有效，无效则使用桌面路径
            if (string.IsNullOrEmpty(this.HistoryDir) || !Directory.Exists(this.HistoryDir))
                this.HistoryDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            // Starts in the folder of the last loaded file, or the desktop when that folder no
            // longer exists.
            OpenFileDialog fileDialog = new OpenFileDialog()
            {
                //过滤器，限制用户只能选择"*.bin"的文件
                InitialDirectory = this.HistoryDir,
                Filter = "BIN File(*.bin)|*.bin",
                FilterIndex = 1
            };

            //没有选择文件就点击“打开”按钮，则直接返回
            if (fileDialog.ShowDialog() != DialogResult.OK) return;
            #endregion
            // Shares the validation and loading path with drag and drop.
            ImportFile(fileDialog.FileName);
        }
        /// <summary>
        /// Checks the name, sets the protocol type and address, reads the file, then derives the
        /// name bytes used by the jump frames. On a failed check it clears txtPath, shows a message
        /// and returns before the name bytes are rebuilt.
        /// </summary>
        private void ImportFile(string path)
        {
            // Hidden for every import; only a P file with superadmin access shows it again below.
            tblSelect.Visible = false;
            // Upper-casing makes the type letter and the HAS prefix case-insensitive.
            var fileName = Path.GetFileNameWithoutExtension(path).ToUpper(); //没有扩展名的文件名
            Bin_FileName = fileName;
            #region 文件名判断
            // At least 11 characters are needed: the type letter plus characters 1-10, which go
            // into the jump frames. HAS needs 12: its request carries the first 12.
            if (fileName.Length < (fileName.StartsWith("HAS") ? 12 : 11))
            {
                this.txtPath.Text = "";
                string msg = IsEnglish ? "BIN filename length should not be less than 10" : "文件名长度不能小10个字符";
                this.My_UiMethod.MessageBox(this, msg);
                return;
            }
            // Reset for each file so an earlier L file does not affect a G file.
            IsG_only = false;
            //HAS-CC60：在HAS-CC60更换开头，完成替代原先的G，M，R，P通用升级方式
            if (fileName.ToUpper().StartsWith("HAS"))
            {
                UpdateType_File = UpdateType.HAS;
                // HAS, P and R files select address 0; M, L, G, K and T files select address 1.
                // The change raises CmbxAdr_SelectedIndexChanged, which updates Addr_byte and
                // AdrBytes.
                this.cmbxAdr.SelectedIndex = 0;
            }
            else
            {
                // Only the first character decides the type; any letter not listed leaves
                // UpdateType.None and the file is rejected below.
                switch (fileName.Substring(0, 1))
                {
                    case "M":
                        UpdateType_File = UpdateType.M;
                        this.cmbxAdr.SelectedIndex = 1;
                        break;
                    case "L":
                        IsG_only = true;
                        UpdateType_File = UpdateType.G;
                        this.cmbxAdr.SelectedIndex = 1;
                        break;
                    case "G":
                        UpdateType_File = UpdateType.G;
                        this.cmbxAdr.SelectedIndex = 1;
                        break;
                    case "P":
                        UpdateType_File = UpdateType.P;
                        // Once a P file has been loaded this flag stays set, so TxtPwd_TextChanged
                        // keeps offering the option checkboxes for the rest of the session.
                        isp = true;
                        if (LoginUserType == UserType.Superadmin)
                        {
                            this.Height += 50;
                            tblSelect.Visible = true;
                            // 693 leaves room for the option checkboxes shown for P files.
                            this.Height = 693;
                        }
                        else
                        {
                            this.Height = 543;
                        }

                        this.cmbxAdr.SelectedIndex = 0;
                        break;
                    case "R":
                        UpdateType_File = UpdateType.R;
                        this.cmbxAdr.SelectedIndex = 0;
                        break;
                    case "K":
                        UpdateType_File = UpdateType.K;
                        this.cmbxAdr.SelectedIndex = 1;
                        break;
                    case "T":
                        UpdateType_File = UpdateType.T;
                        this.cmbxAdr.SelectedIndex = 1;
                        break;
                    default:
                        UpdateType_File = UpdateType.None;
                        break;
                }
            }

            // The name checks run before the file is read, so a file with an unknown type letter
            // is never opened.
            if (UpdateType_File == UpdateType.None)
            {

                this.lblPercent.Text = "";
                this.txtPath.Text = "";
                string msg = IsEnglish ? "BIN file error" : "BIN文件错误";
                this.My_UiMethod.MessageBox(this, msg);
                return;
            }
            #endregion

            // Cleared before reading so a failed read cannot leave the previous file's bytes in
            // place.
            this.Bin_ContentLeng = 0;
            this.Bin_ContentBytes = null;
            // ReadFile catches only FileNotFoundException; other I/O exceptions leave this method
            // through the caller.
            ReadFile(path); //读取BIN文件
            // A zero-length file gives length 0 and is rejected here.
            if (this.Bin_ContentLeng == 0 || this.Bin_ContentBytes == null)
            {
                this.txtPath.Text = "";

                string msg = IsEnglish ? "BIN file content is empty" : "BIN文件无内容数据";
                this.My_UiMethod.MessageBox(this, msg);
                return;
            }
            this.txtPath.Text = path;
            // Remembered so the next Browse dialog opens in the same folder.
            this.HistoryDir = Path.GetDirectoryName(path);//记录历史目录

            // Characters 1 to 10, after the type letter: a name "PABCDEFGHIJ" gives "ABCDEFGHIJ".
            // The length check above guarantees these 10 characters exist.
            string fileNameStart10 = fileName.Substring(1, 10);
            byte[] bytes_M = System.Text.Encoding.ASCII.GetBytes(fileNameStart10);
            // Raw ASCII bytes of those 10 characters, used as-is in the M and G jump frames.
            Bin_FileNameStart10_Modbus_Bytes = bytes_M;

            // Each character is turned into two hex digits: 'A' (0x41) becomes "41", so 10
            // characters give 20 ASCII bytes, used by the P, R and T jump frames.
            string sT = "";
            for (int i = 0; i < bytes_M.Length; i++)
            {
                // 格式化为两位数的16进制字符串
                sT += bytes_M[i].ToString("X2");
            }
            Bin_FileNameStart10_Bytes = System.Text.Encoding.ASCII.GetBytes(sT);

            // Resets the bar and shows that a file is loaded.
            ProgressInit();
            this.txtPwd.Focus();
        }
        /// <summary>
        /// Puts the progress bar back to 0 and the label in its blue colour, either cleared or
        /// showing the loaded-file text.
        /// </summary>
        private void ProgressInit(bool isClear = false)
        {
            if (isClear)
            {
                this.My_UiMethod.SetControlText(this.lblPercent, "");
            }
            else
            {
                this.My_UiMethod.SetControlText(this.lblPercent, IsEnglish ? "Upgrade file loaded" : "升级文件已加载");
            }

            this.My_UiMethod.SetControlForeColor(this.lblPercent, Color.DodgerBlue);
            this.My_UiMethod.SetProgressBarValue(this.pbar, 0);
        }

        /// <summary>
        /// Reads the whole file into Bin_ContentBytes and its length into Bin_ContentLeng. A
        /// missing file sets both back to 0 and null and shows the exception text.
        /// </summary>
        public void ReadFile(string name)
        {
            try
            {
                FileStream fs = new FileStream(name, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs); //根据指定流构造读取器
                // The stream length is taken before reading so ReadBytes asks for exactly the file
                // size.
                this.Bin_ContentLeng = (int)fs.Length; //获取流的长度
                this.Bin_ContentBytes = br.ReadBytes(this.Bin_ContentLeng); //读取指定的流中的数据
                br.Close();
                fs.Close();
            }
            catch (FileNotFoundException fnfEx)
            {
                this.Bin_ContentLeng = 0;
                this.Bin_ContentBytes = null;
                this.My_UiMethod.MessageBox(this, fnfEx.Message);
            }
        }
        #endregion

        #region 串口打开关闭相关
        /// <summary>
        /// 按钮打开: 1.按钮打开；2.下载BIN文件打开；3.切换波特率时打开
        /// </summary>
        /// <returns></returns>
        private bool Open_byBtn()
        {
            // Opens the port with the current combo values and disables those combos until
            // Close_byBtn, so the port, baud and address cannot change while a run holds the port.
            if (SerialPortOpen())
            {
                this.IsBtnOpened = true;
                this.My_UiMethod.SetControlEnabled(this.cmbxPort, false);
                this.My_UiMethod.SetControlEnabled(this.cmbxBaudRate, false);
                this.My_UiMethod.SetControlEnabled(this.cmbxAdr, false);
                return true;
            }
            else return false;
        }
        /// <summary>
        /// 按钮关闭
        /// </summary>
        private void Close_byBtn()
        {
            // Closes the port and re-enables the port, baud and address combos.
            SerialPortClose();
            this.IsBtnOpened = false;
            this.My_UiMethod.SetControlEnabled(this.cmbxPort, true);
            this.My_UiMethod.SetControlEnabled(this.cmbxBaudRate, true);
            this.My_UiMethod.SetControlEnabled(this.cmbxAdr, true);
        }
        #endregion

        /// <summary>
        /// Check button: asks the packs for their list, forwarding progress and versions without
        /// sending firmware. It refuses while an upgrade runs, stops the flashing writer, opens the
        /// port and runs the sequence on a pool thread.
        /// </summary>
        private void BtnOpen_Click(object sender, EventArgs e)
        {
            this.ForwardStatus = false;
            string msg = "";
            int tryNum_step8 = 0;
            int tryNum_step7 = 0;
            int tryNum_step6 = 0;
            this.dataGridView1.Rows.Clear();

            // Only one run may use the port and the shared receive state at a time.
            if (this.RuningType == RuningType.Runing)
            {
                msg = IsEnglish ? "Updating" : "升级中无法使用相关功能。\r\n";
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                this.My_UiMethod.MessageBox(this, msg);
                return;
            }

            // FindCom writes to the same port, so flashing is stopped before the port is reopened
            // here.
            if (this.IsFinding)
            {
                BtnFind_Click(this.btnFind, null);
            }

            //①先打开端口
            if (!this.IsBtnOpened && !Open_byBtn()) return;

            // Guards against a port that Open_byBtn left marked open but that is no longer open.
            if (this.serialPort1.IsOpen == false)
            {
                msg = IsEnglish ? "Please open the serial port" : "串口未打开";
                this.My_UiMethod.MessageBox(this, msg);
                return;
            }


            // The sequence sleeps for tens of seconds, so it runs off the UI thread; all control
            // updates go through My_UiMethod or Invoke.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                #region  线程逻辑
                #region 进度初始化

                // Forces HAS framing for reply parsing while Check runs; the imported file's type
                // is put back when it ends.
                UpdateType fileType = this.UpdateType_File;
                this.UpdateType_File = UpdateType.HAS;
                // None lets Received pass AA 55 frames on to SetSurplusByte.
                this.RequestType = RequestType.None;
                msg = IsEnglish ? "Query the parallel upgrade data after waiting for 16 seconds.." : "等待20s后查询并机升级数据。";
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                Thread.Sleep(100);
                #endregion
                //1. 等待20s 后 查询并机升级数据，间料发送 10次走休眠方式【继续开显，不休眠，数据不变】

                var ports8 = new byte[] { 0xaa, 0x55 };

                // Ten AA 55 writes two seconds apart make up the wait announced in the log; their
                // results are not checked. RuningType is not yet Runing, so any reply to them is
                // parsed but not queued.
                for (int i = 0; i < 10; i++)
                {
                    this.PortWrite(ports8, false);
                    Thread.Sleep(2000);
                }
                // From here SetSurplusByte queues replies and the loops below keep running until
                // the stop button sets Exit.
                this.RuningType = RuningType.Runing;
                Thread.Sleep(100);
                // The grid belongs to the UI thread, so it is cleared through Invoke from this
                // pool thread.
                if (dataGridView1.InvokeRequired)
                {
                    dataGridView1.Invoke(new ClearRowsDelegate(() =>
                    {
                        dataGridView1.Rows.Clear();
                    }));
                }
                else
                {
                    dataGridView1.Rows.Clear();
                }
                // The loop bound is read again on each pass, so the pack total in the first 0x66
                // reply, which Analysis stores in SlaveNum, decides how many more indexes are
                // queried. Each successful reply adds one grid row.
                for (int index = 1; index <= SlaveNum; index++)
                {
                    // Leaves the loop at once when the stop button has set Exit.
                    if (RuningType != RuningType.Runing) break;
                    byte[] dataBytes = new byte[] { (byte)index };
                    // The data byte is the pack index being asked for, counted from 1.
                    STMEntity_HAS e2 = new STMEntity_HAS() { ADR = this.Addr_byte, CMD = 0x66, DataContent = dataBytes };
                    while (true)
                    {
                        msg = IsEnglish ? "【step6】" : "【第6步】";
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        msg = IsEnglish ? "Check Slave..." : "查询从机信息...";
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        tryNum_step6++;
                        // A write that fails twice restores the file type and ends the run as
                        // Exit.
                        if (!this.PortWrite(e2.GetFrameBytes)) //串口发送数据
                        {
                            msg = IsEnglish ? "Upgrade Failure: Check Slave Failure." : "查询从机信息失败。";
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                            this.My_UiMethod.MessageBox(this, msg);
                            this.UpdateType_File = fileType;
                            this.RuningType = RuningType.Exit;
                            return;
                        }
                        // Waits up to 5 seconds; on success Analysis has already added the pack's
                        // row to the grid.
                        if (!this.Analysis(ref msg)) //只要返回成功退出循环
                        {

                            if (tryNum_step6 < 3)
                            {
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");
                                string msgTemp = string.Format(IsEnglish ? "{0} Retrying {1} ..." : "{0}正在重试 第{1}次……", msg, tryNum_step6);
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msgTemp);
                                Thread.Sleep(50);
                                continue;
                            }
                            else
                            {
                                msg = (IsEnglish ? "Response error when check slave command.\r\n" : "升级失败：发送 查询从机 时响应错误。\r\n") + msg;
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                                this.My_UiMethod.MessageBox(this, msg);
                                this.UpdateType_File = fileType;
                                this.RuningType = RuningType.Exit;
                                return;
                            }
                        }
                        break;
                    }
                    // One second between pack queries.
                    Thread.Sleep(1000);
                }
                // Polls forwarding progress every 2 seconds until Analysis reports every row
                // finished or the run is stopped. Each 0x67 reply rewrites the status column.
                ForwardStatus = false;
                while (!ForwardStatus)
                {
                    if (RuningType != RuningType.Runing) break;
                    byte[] dataBytes007 = new byte[0];
                    STMEntity_HAS e003 = new STMEntity_HAS() { ADR = this.Addr_byte, CMD = 0x67, DataContent = dataBytes007 };
                    while (true)
                    {
                        msg = IsEnglish ? "【step7】" : "【第7步】";
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        msg = IsEnglish ? "Forward progress query sending..." : "发送转发进度查询指令...";
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        tryNum_step7++;
                        // The write result is not checked here; a failed send surfaces in Analysis
                        // as a response timeout.
                        this.PortWrite(e003.GetFrameBytes); //串口发送数据
                        if (!this.Analysis(ref msg)) //只要返回成功退出循环
                        {
                            if (tryNum_step7 < 3)
                            {
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");
                                string msgTemp = string.Format(IsEnglish ? "{0} Retrying {1} ..." : "{0}正在重试 第{1}次……", msg, tryNum_step7);
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msgTemp);
                                Thread.Sleep(50);
                                continue;
                            }
                            else
                            {
                                msg = (IsEnglish ? "Response error when sending Forward progress query command.\r\n" : "升级失败：发送 转发进度查询 时响应错误。\r\n") + msg;
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                            }
                        }
                        // After the retries the inner loop is left anyway, so polling goes on
                        // until ForwardStatus or the stop button ends it.
                        break;
                    }
                    Thread.Sleep(2 * 1000);
                }
                ForwardStatus = false;
                msg = IsEnglish ? "Check Slave Status" : "查询从机状态。";
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                Thread.Sleep(100);
                // Polls pack versions every 2 seconds until a 0x68 reply lists one version per
                // grid row or the run is stopped.
                while (!ForwardStatus)
                {
                    if (RuningType != RuningType.Runing) break;


                    byte[] dataBytes008 = new byte[0];
                    STMEntity_HAS e008 = new STMEntity_HAS() { ADR = this.Addr_byte, CMD = 0x68, DataContent = dataBytes008 };
                    while (true)
                    {
                        msg = IsEnglish ? "【step8】" : "【第8步】";
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        msg = IsEnglish ? "Check Slave Status..." : "查询从机升级状态...";
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        tryNum_step8++;
                        // A failed send is reported but not treated as fatal; Analysis is still
                        // called and times out.
                        if (!this.PortWrite(e008.GetFrameBytes)) //串口发送数据
                        {
                            msg = IsEnglish ? "Upgrade Failure: Check Slave Failure." : "查询从机信息失败。";
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                            this.My_UiMethod.MessageBox(this, msg);
                        }
                        if (!this.Analysis(ref msg)) //只要返回成功退出循环
                        {

                            if (tryNum_step8 < 3)
                            {
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");
                                string msgTemp = string.Format(IsEnglish ? "{0} Retrying {1} ..." : "{0}正在重试 第{1}次……", msg, tryNum_step8);
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msgTemp);
                                Thread.Sleep(50);
                                continue;
                            }
                            else
                            {
                                msg = (IsEnglish ? "Response error when check slave command.\r\n" : "升级失败：发送 查询从机 时响应错误。\r\n") + msg;
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                            }
                        }
                        break;
                    }
                    Thread.Sleep(2 * 1000);
                }
                // Restores the imported file's type and marks the run finished. The port stays
                // open with IsBtnOpened set, and the next upgrade reuses it and closes it in its
                // finally block.
                this.UpdateType_File = fileType;
                this.RuningType = RuningType.Exit;

                #endregion
            });
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        private void SerialPortClose()
        {

            // Any exception from Close is ignored so callers can always reopen afterwards.
            try
            {
                if (this.serialPort1.IsOpen) this.serialPort1.Close();
            }
            catch { }
        }
        /// <summary>
        /// 打开串口
        /// </summary>
        /// <returns></returns>
        private bool SerialPortOpen()
        {
            // Closes first so the name and baud rate can be changed, then opens with the combo
            // values. With no port or baud selected the name is empty or Convert.ToInt32("")
            // throws; either failure is shown and false is returned.
            try
            {
                SerialPortClose();
                this.serialPort1.PortName = this.cmbxPort.SelectedItem?.ToString() ?? "";
                this.serialPort1.BaudRate = Convert.ToInt32(this.cmbxBaudRate.SelectedItem?.ToString() ?? "");
                this.serialPort1.Open();
                return true;
            }
            catch (Exception ex)
            {
                this.My_UiMethod.MessageBox(this, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 端口接收事件
        /// </summary>
        private void Received(object sender, SerialDataReceivedEventArgs e)
        {
            // Serial event handler on a thread-pool thread. It buffers incoming bytes in
            // SurplusByte and recognises four frame kinds: AA 55 binary frames, 7E…0D ASCII
            // frames, address/0x90 replies and 0xEA envelopes whose payload is unwrapped and
            // examined again. Exceptions are swallowed, so a frame that cannot yet be parsed
            // simply waits for more bytes.
            try
            {
                // Data arriving while no request is pending is not read here.
                if (!this.serialPort1.IsOpen || this.UpdateRequestStatus != RequestStatus.Requesting) return;
                Byte[] receivedData = new Byte[1024];
                // Reads at most 1024 bytes per event; larger replies arrive over several events
                // and are joined below.
                int leng = this.serialPort1.Read(receivedData, 0, 1024); //读内容读到receivedData里
                Byte[] validBytes = new Byte[leng];  //有效内容字节
                Array.Copy(receivedData, 0, validBytes, 0, leng);
                // Appends the new bytes after any partial frame kept from earlier events.
                if (this.SurplusByte.Length > 0)
                {
                    byte[] o1 = this.SurplusByte;
                    this.SurplusByte = new byte[o1.Length + leng];
                    Array.Copy(o1, 0, this.SurplusByte, 0, o1.Length);
                    Array.Copy(validBytes, 0, this.SurplusByte, o1.Length, leng);
                }
                else
                {
                    this.SurplusByte = validBytes;
                }
                if (this.SurplusByte.Length < 2) return;

                // Set after an 0xEA envelope has been unwrapped, so the inner frame is parsed
                // without being logged a second time.
                bool isReget = false;
                while (true)
                {
                    // AA 55 frames longer than 5 bytes go to SetSurplusByte, which reads the
                    // length byte. If fewer bytes have arrived than the length byte announces,
                    // GetRange throws, the catch below swallows it and SurplusByte keeps the
                    // partial frame, so the next chunk completes it.
                    if (this.RequestType == RequestType.None && this.SurplusByte.Length > 5 && this.SurplusByte[0] == 0xaa && this.SurplusByte[1] == 0x55)
                    {
                        this.SetSurplusByte(isReget, this.SurplusByte);
                        return;
                    }

                    // ASCII frames need at least 18 bytes, 7E first and 0D last; a frame split
                    // over several reads waits until its 0D arrives.
                    if (this.SurplusByte.Length >= 18 && this.SurplusByte[0] == 0x7e && this.SurplusByte[this.SurplusByte.Length - 1] == 0x0d)
                    {
                        if (this.RequestType == RequestType.G_askMain)
                        {
                            // During the board-alive check only RequestType changes;
                            // UpdateRequestStatus stays Requesting, and Upgrade_Common watches
                            // RequestType instead.
                            this.RequestType = RequestType.G_askMain_success;
                        }
                        else
                        {
                            List<byte> recDataList = new List<byte>();
                            recDataList.AddRange(this.SurplusByte);
                            if (!isReget) this.RecBytesToListBox(recDataList);
                            // The two characters at offsets 7 and 8 are read as a hex return code:
                            // "09" gives 9 and FileCheckRtn "9", "0A" gives 10.
                            byte rtn = byte.Parse(System.Text.Encoding.ASCII.GetString(recDataList.ToArray(), 7, 2), System.Globalization.NumberStyles.HexNumber);
                            this.FileCheckRtn = rtn.ToString() ?? "";
                            this.SurplusByte = new byte[0];
                            this.UpdateRequestStatus = RequestStatus.Success;  //改为成功
                        }
                        return;
                    }

                    //G-Only:644,可能有多个数据
                    if (this.RequestType == RequestType.None && this.SurplusByte.Length > 4 && this.SurplusByte[0] == this.Addr_byte && this.SurplusByte[1] == 0x90)
                    {
                        // Byte 2 of an address/0x90 reply is taken as the return code. This reply
                        // sets Success without queueing a frame.
                        List<byte> recDataList = new List<byte>();
                        recDataList.AddRange(this.SurplusByte);
                        this.SurplusByte = new byte[0];
                        if (!isReget) this.RecBytesToListBox(recDataList);
                        this.FileCheckRtn = recDataList[2].ToString() ?? "";
                        this.SurplusByte = new byte[0];
                        this.UpdateRequestStatus = RequestStatus.Success;  //改为成功
                        return;
                    }

                    // 0xEA envelope: function code in bytes 2-3 and data length in bytes 5-6, both
                    // big-endian, data from byte 7, a CRC16 in the two bytes before a closing
                    // 0xED. A data length of 6 gives a 16-byte envelope with the CRC at indexes
                    // 13-14 and 0xED at 15.
                    int waitLeng = 10;
                    List<byte> byteList = new List<byte>();
                    byteList.AddRange(this.SurplusByte);
                    if (byteList.Count >= waitLeng && this.SurplusByte[0] == 0xea)
                    {
                        int funCodeInt = (this.SurplusByte[2] << 8) + this.SurplusByte[3];

                        // Only the two function codes 800 and 369 are unwrapped; envelopes with
                        // other codes stay in the buffer untouched.
                        if (funCodeInt == 800 || funCodeInt == 369)
                        {

                            int receiveDataLeng = (this.SurplusByte[5] << 8) + this.SurplusByte[6]; //接收数据长度
                            int nlength = receiveDataLeng + 10;                //数据长度

                            // Waits for the rest of the envelope.
                            if (byteList.Count < nlength) return;

                            if (!isReget) this.RecBytesToListBox(byteList);

                            // The buffer must hold exactly one envelope ending in 0xED; otherwise
                            // the whole buffer is dropped.
                            if (byteList.Count == nlength && this.SurplusByte[nlength - 1] == 0xed)
                            {
                                int responseCrcInt = (this.SurplusByte[nlength - 3] << 8) + this.SurplusByte[nlength - 2];
                                // The CRC covers every byte before the CRC field, nlength - 3
                                // bytes, and is compared big-endian.
                                ushort nCrc16 = UiMethod.CRC16_Calc(byteList.ToArray(), (ushort)(nlength - 3));
                                if (responseCrcInt != nCrc16)
                                {
                                    this.SurplusByte = new byte[0];
                                    this.UpdateRequestStatus = RequestStatus.Error;
                                    return;
                                }
                                else
                                { //CRC16认证成功
                                    // Byte 4 must be zero; any other value marks the request Error
                                    // without unwrapping.
                                    byte MainControlID = this.SurplusByte[4];
                                    if (MainControlID == 0x00)
                                    {
                                        ///接收到的有效数生，除去点码，数据长度，功能号，校验和，结束符
                                        ///1）点码，两个字节，一般为0703,0201
                                        ///2）数据长度，两个字节，表示从功能号开始到校验和前一个字节为止，包含指令码
                                        ///3）功能号，两个字节

                                        List<byte> _neededBytes = byteList.GetRange(7, receiveDataLeng);//有效ASCII数据
                                        // The payload replaces the buffer and the loop runs again,
                                        // so the inner frame is matched by the checks above as if
                                        // it had arrived directly.
                                        this.SurplusByte = _neededBytes.ToArray();
                                        isReget = true;
                                        continue;
                                    }
                                    else
                                    {
                                        this.UpdateRequestStatus = RequestStatus.Error;
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                this.SurplusByte = new byte[0];
                                return;
                            }
                        }
                    }
                    // Anything not matched stays in SurplusByte until more bytes arrive or the
                    // next send clears it.
                    return;
                }
            }
            catch { }
        }


        /// <summary>
        /// Logs a received frame as spaced hex after an up arrow, only for superadmin: bytes 7E 0D
        /// become " ↑ 7E 0D ".
        /// </summary>
        private void RecBytesToListBox(List<byte> recDataList)
        {
            if (this.LoginUserType == UserType.Superadmin)
            {
                string baoStrList = "";
                for (int i = 0; i < recDataList.Count; i++)
                {
                    baoStrList += recDataList[i].ToString("X2") + " ";
                }
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, " ↑ " + baoStrList);
            }
        }
        /// <summary>
        /// Cuts one frame from the buffer, verifies its additive checksum and queues it while a run
        /// is active. The HAS layout has its data length at index 4 and 5 header bytes, the other
        /// layout at index 3 and 4 header bytes, each followed by the data and one checksum byte. A
        /// mismatch queues nothing and leaves the status Requesting, so Analysis times out.
        /// </summary>
        public void SetSurplusByte(bool isReget, byte[] list)
        {
            switch (this.UpdateType_File)
            {//数据长度：5个字节+DATA+1CHKSUM
                case UpdateType.HAS:
                    List<byte> recDataList = new List<byte>();
                    recDataList.AddRange(list);
                    byte dataLength = recDataList[4];
                    // Example: a data length of 3 gives a 9-byte frame whose checksum at index 8
                    // covers bytes 0 to 7. Bytes after the frame are ignored.
                    int len = dataLength + 5 + 1;
                    List<byte> _neededBytes = recDataList.GetRange(0, len);
                    byte chksumReceived = _neededBytes[len - 1];
                    byte valueExpected = STMEntity.GetCHKSUM(recDataList.GetRange(0, len - 1).ToArray());
                    if (isReget == false) this.RecBytesToListBox(_neededBytes);  //第二次是recdata转过来，无需再次打印
                    if (chksumReceived == valueExpected)
                    {
                        // Outside a run the frame is only logged; nothing is queued and the status
                        // is not changed.
                        if (RuningType == RuningType.Runing)
                        {
                            STMEntity_HAS t3 = new STMEntity_HAS(_neededBytes.ToArray());
                            lock (this.RecQue)
                            {
                                this.RecQue.Enqueue(t3);
                            }
                            this.UpdateRequestStatus = RequestStatus.Success;
                        }
                    }
                    break;
                default:
                    List<byte> recDataList1 = new List<byte>();
                    recDataList1.AddRange(list);
                    byte dataLength1 = recDataList1[3];
                    // Example: a data length of 2 gives a 7-byte frame whose checksum at index 6
                    // covers bytes 0 to 5.
                    int len1 = dataLength1 + 4 + 1;
                    List<byte> _neededBytes1 = recDataList1.GetRange(0, len1);
                    byte chksumReceived1 = _neededBytes1[len1 - 1];
                    byte valueExpected1 = STMEntity.GetCHKSUM(recDataList1.GetRange(0, len1 - 1).ToArray());
                    if (isReget == false) this.RecBytesToListBox(_neededBytes1);  //第二次是recdata转过来，无需再次打印
                    if (chksumReceived1 == valueExpected1)
                    {
                        if (RuningType == RuningType.Runing)
                        {
                            STMEntity t3 = new STMEntity(_neededBytes1.ToArray());
                            lock (this.RecQue)
                            {
                                this.RecQue.Enqueue(t3);
                            }
                            this.UpdateRequestStatus = RequestStatus.Success;
                        }
                    }
                    break;
            }
        }


        private delegate void UpdateCellDelegate(int rowIndex, int columnIndex, string value);
        /// <summary>
        /// Writes one grid cell, marshalled onto the UI thread when called from a worker. A row
        /// index outside the grid throws, and Invoke passes the exception back to the calling
        /// thread; inside Analysis that makes it return false.
        /// </summary>
        private void UpdateDataGridViewCell(int rowIndex, int columnIndex, string value)
        {
            if (dataGridView1.InvokeRequired)
            {
                dataGridView1.Invoke(new UpdateCellDelegate(UpdateDataGridViewCell), new object[] { rowIndex, columnIndex, value });
            }
            else
            {
                dataGridView1.Rows[rowIndex].Cells[columnIndex].Value = value;
            }
        }
        /// <summary>
        /// 分析
        /// </summary>
        private bool Analysis(ref string errorMsg, double waitTime = 5)
        {
            // Waits for the reply to the frame just sent by PortWrite and interprets it. It
            // returns false with errorMsg set on timeout, an Error status, an empty queue or a
            // nonzero return code in the last data byte; otherwise it returns true and, for HAS
            // frames 0x66, 0x67 and 0x68, fills the pack grid. The finally block always sets the
            // status back to None.
            try
            {
                errorMsg = "";
                DateTime endTime = DateTime.Now.AddSeconds(waitTime);
                // Polls every millisecond for up to waitTime seconds; closing the form ends the
                // wait early and is then reported as a timeout.
                while (!this.IsClosed && this.UpdateRequestStatus == RequestStatus.Requesting &&
                    DateTime.Now < endTime)
                {
                    Thread.Sleep(1);
                }
                if (this.UpdateRequestStatus == RequestStatus.Requesting)
                {
                    errorMsg = My_UiMethod.IsEnglish ? "Response timeout." : "响应超时。";
                    return false;
                }
                if (UpdateRequestStatus == RequestStatus.Error)
                {
                    errorMsg = My_UiMethod.IsEnglish ? "Response error." : "错误响应。";
                    return false;
                }

                // 7E…0D and address/0x90 replies set Success without queueing a frame, so here
                // they are reported as a timeout; only frames queued by SetSurplusByte get
                // further.
                if (this.RecQue.Count < 1)
                {
                    errorMsg = My_UiMethod.IsEnglish ? "Response timeout." : "响应超时。";
                    return false;
                }
                lock (this.RecQue)
                {
                    var stm = this.RecQue.Dequeue();
                    if (stm == null) return false;

                    // A frame without data counts as a correct response.
                    if (stm.DataContent != null && stm.DataContent.Length > 0)
                    {
                        // The last data byte is the return code: zero is success, and the values
                        // below are turned into readable error texts.
                        if (stm.DataContent[stm.DataContent.Length - 1] != 0)
                        {
                            var rtnByte = stm.DataContent[stm.DataContent.Length - 1];
                            string baoText = "";
                            switch (rtnByte)
                            {
                                case 0x01:
                                    errorMsg = "CHKSUM ERROR.  RTN=0x" + rtnByte.ToString("X2");
                                    break;
                                case 0x02:
                                    errorMsg = "WRITE FLASH ERROR. RTN=0x" + rtnByte.ToString("X2");
                                    break;
                                case 0x03:
                                    errorMsg = "FLASH ADDRESS ERROR. RTN=0x" + rtnByte.ToString("X2");
                                    break;
                                case 0x04:
                                    errorMsg = "UPGRAGE FAIL. RTN=0x" + rtnByte.ToString("X2");
                                    break;
                                case 0x08:
                                    errorMsg =   My_UiMethod.IsEnglish ?  "PARALLEL ADDRESS CONFLICT": "并机地址冲突. RTN=0x" + rtnByte.ToString("X2");
                                    break;
                                case 0x09:
                                    errorMsg = "BIN FILE ERROR. RTN=0x" + rtnByte.ToString("X2");
                                    break;
                                default:
                                    errorMsg = "OTHER ERROR. RTN=0x" + rtnByte.ToString("X2");
                                    break;


                            }
                            // A failed content frame marks row 0 as failed with the bar's current
                            // percent.
                            if (stm.CMD == 0x63)
                            {
                                baoText = My_UiMethod.IsEnglish ? "Download Failed" : "下载失败";
                                baoText = baoText + "," + this.pbar.Value.ToString() + "%";
                                UpdateDataGridViewCell(0, 3, baoText);
                            }
                            return false;
                        }
                        else
                        {

                            // Return code zero: only HAS frames carry data that is parsed further;
                            // other types just report a correct response.
                            switch (this.UpdateType_File)
                            {
                                case UpdateType.HAS:
                                    if (stm.CMD == 0x66 || stm.CMD == 0x67 || stm.CMD == 0x68)
                                    {
                                        switch (stm.CMD)
                                        {
                                            case 0x66:
                                                // 0x66 reply layout: pack total, SN length, pack
                                                // index, SN text of that length, then 5 bytes of
                                                // version text. Example: total 2 and SN length 4 put
                                                // the SN at bytes 3-6 and the version at bytes 7-11;
                                                // NUL characters and spaces are removed.
                                                byte[] myData = stm.DataContent;
                                                int dindex = 0;
                                                int total = myData[dindex++];
                                                // The total drives the pack query loops in
                                                // BtnOpen_Click and Upgrade_HAS.
                                                SlaveNum = total;

                                                byte B1 = myData[dindex++];

                                                byte packIndex = myData[dindex++];
                                                string strBMSSN = (System.Text.Encoding.ASCII.GetString(myData, dindex, B1) ?? "").Replace("\0", "").Replace(" ", "");
                                                dindex += B1;
                                                string strVersion = (System.Text.Encoding.ASCII.GetString(myData, dindex, 5) ?? "").Replace("\0", "").Replace(" ", "");
                                               dindex += 5;
                                                string strStatus = My_UiMethod.IsEnglish ? "idle" : "空闲";


                                                // Rows are appended in reply order, so grid row i
                                                // belongs to the i-th pack queried.
                                                if (dataGridView1.InvokeRequired)
                                                {
                                                    dataGridView1.Invoke(new AddRowDelegate((packIndex1, strBMSSN1, strVersion1, strStatus1) =>
                                                    {
                                                        dataGridView1.Rows.Add(packIndex1.ToString(), strBMSSN1, strVersion1, strStatus1);
                                                    }), packIndex.ToString(), strBMSSN, strVersion, strStatus);
                                                }
                                                else
                                                {
                                                    // 直接访问DataGridView对象
                                                    dataGridView1.Rows.Add(packIndex.ToString(), strBMSSN, strVersion, strStatus);
                                                }
                                                break;
                                            case 0x67:
                                                byte[] myData007 = stm.DataContent;
                                                int dindex007 = 0;
                                                // 0x67 reply layout: pack count, then three bytes
                                                // per pack (address, state, progress). Finished
                                                // flags are tracked only when the count equals
                                                // RowCount - 1; otherwise the empty array cannot
                                                // satisfy the length check below.
                                                int count007 = myData007[dindex007++];
                                                bool[] isAllEnd007 = new bool[0];
                                                if (count007 == this.dataGridView1.RowCount - 1)
                                                {
                                                    isAllEnd007 = new bool[count007];
                                                }
                                                var strList1 = string.Empty;
                                                for (int i = 0; i < count007; i++)
                                                {
                                                    byte bAddr = myData007[dindex007++];
                                                    byte bStatus = myData007[dindex007++];
                                                    byte bProgress = myData007[dindex007++];
                                                    // Progress above 100 is shown as 100.
                                                    if (bProgress > 100) bProgress = 100;
                                                    string strStatus1 = My_UiMethod.IsEnglish ? "idle" : "空闲";
                                                    switch (bStatus)
                                                    {
                                                        case 0x00:
                                                            strStatus1 = My_UiMethod.IsEnglish ? "idle" : "空闲";
                                                            break;
                                                        case 0x01:
                                                            strStatus1 = My_UiMethod.IsEnglish ? "Downloading" : "下载中";
                                                            strStatus1 = strStatus1 + "," + bProgress.ToString() + "%";
                                                            break;
                                                        case 0x02:
                                                            strStatus1 = My_UiMethod.IsEnglish ? "Download completed" : "下载完成";
                                                            strStatus1 = strStatus1 + "," + 100.ToString() + "%";
                                                            break;
                                                        case 0x03:
                                                            strStatus1 = My_UiMethod.IsEnglish ? "Forwarding" : "转发中";
                                                            strStatus1 = strStatus1 + "," + bProgress.ToString() + "%";
                                                            break;
                                                        case 0x04:
                                                            strStatus1 = My_UiMethod.IsEnglish ? "Forward completed" : "转发完成";
                                                            strStatus1 = strStatus1 + "," + 100.ToString() + "%";
                                                            break;
                                                        case 0x05:
                                                            strStatus1 = My_UiMethod.IsEnglish ? "Prepare to upgrade" : "准备升级";
                                                            break;
                                                        case 0x06:
                                                            strStatus1 = My_UiMethod.IsEnglish ? "Upgrading" : "正在升级";
                                                            break;
                                                        case 0x07:
                                                            strStatus1 = My_UiMethod.IsEnglish ? "Upgrade completed" : "升级完成";
                                                            // Both "upgrade completed" and "upgrade failed"
                                                            // count as finished for ending the step 7 poll.
                                                            if (count007 == this.dataGridView1.RowCount - 1)
                                                            {
                                                                isAllEnd007[i] = true;
                                                            }
                                                            break;
                                                        case 0x08:
                                                            strStatus1 = My_UiMethod.IsEnglish ? "Upgrade Failed" : "升级失败";
                                                            if (count007 == this.dataGridView1.RowCount - 1)
                                                            {
                                                                isAllEnd007[i] = true;
                                                            }
                                                            break;

                                                        default:
                                                            strStatus1 = My_UiMethod.IsEnglish ? "Error" : "异常";
                                                            break;
                                                    }
                                                    // Status is written by position in the reply, not by
                                                    // the pack address byte.
                                                    UpdateDataGridViewCell(i, 3, strStatus1);
                                                }
                                                // All tracked packs must be finished. With a count
                                                // of 0 and RowCount - 1 also 0, the empty array
                                                // passes TrueForAll and polling ends.
                                                if (isAllEnd007.Length == this.dataGridView1.RowCount - 1 &&
                                                     System.Array.TrueForAll(isAllEnd007, value => value == true))
                                                {
                                                    this.ForwardStatus = true;
                                                }
                                                break;
                                            case 0x68:
                                                byte[] myData008 = stm.DataContent;
                                                int dindex008 = 0;
                                                // 0x68 reply layout: pack count, then per pack one
                                                // address byte and 5 bytes of version text. Versions
                                                // are written by position, and polling ends once the
                                                // count equals RowCount - 1.
                                                int count008 = myData008[dindex008++];


                                                for (int i = 0; i < count008; i++)
                                                {
                                                    byte bAddr = myData008[dindex008++];
                                                    string strVersion1 = (System.Text.Encoding.ASCII.GetString(myData008, dindex008, 5) ?? "").Replace("\0", "").Replace(" ", "");
                                                    dindex008 += 5;
                                                    UpdateDataGridViewCell(i, 2, strVersion1);
                                                }
                                                if (count008 == this.dataGridView1.RowCount - 1)
                                                {
                                                    this.ForwardStatus = true;
                                                }

                                                break;

                                        }

                                        errorMsg = this.My_UiMethod.IsEnglish ? "Correct response." : "正确响应。";
                                    }

                                    else if (stm.CMD == 0x63)
                                    {
                                        // A successful content frame updates row 0 with the bar's
                                        // current percent.
                                        var baotext = My_UiMethod.IsEnglish ? "Downloading" : "下载中";
                                        baotext = baotext + "," + this.pbar.Value.ToString() + "%";
                                        UpdateDataGridViewCell(0, 3, baotext);
                                    }
                                    errorMsg = this.My_UiMethod.IsEnglish ? "Correct response." : "正确响应。";
                                    break;
                                default:
                                    errorMsg = this.My_UiMethod.IsEnglish ? "Correct response." : "正确响应。";
                                    break;
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                this.UpdateRequestStatus = RequestStatus.None;
            }
        }
        /// <summary>
        /// Format for the progress label: {0} bytes sent, {1} total bytes, {2} percent.
        /// </summary>
        private string ProgressBarMsg
        {
            get
            {
                return My_UiMethod.IsEnglish ? "{0}/{1}    {2}%" : "已完成{0}/{1}   {2}%";
            }
        }
        /// <summary>
        /// 升级按钮
        /// </summary>
        private void BtnUpdate_Click(object sender, EventArgs e)
        {
            // Starts an upgrade of the loaded file. It stops flashing, requires a loaded file and
            // an open port, then runs the protocol on a pool thread; the finally block there
            // re-enables buttons, closes the port and sets the result label from RuningType.
            this.dataGridView1.Rows.Clear();
            if (this.IsFinding)
            {
                BtnFind_Click(this.btnFind, null);
            }

            #region ****各种选择判断****
            string msg = "";
            // txtPath is only filled after a successful import, so an empty path means no usable
            // file.
            if (string.IsNullOrEmpty(this.txtPath.Text.Trim()))
            {
                msg = IsEnglish ? "Please select the BIN file " : "你还没有选择升级文件";
                this.My_UiMethod.MessageBox(this, msg);
                return;
            }
            //①先打开端口
            if (!this.IsBtnOpened && !Open_byBtn()) return;
            #endregion
            if (this.serialPort1.IsOpen == false)
            {
                msg = IsEnglish ? "Please open the serial port" : "串口未打开";
                this.My_UiMethod.MessageBox(this, msg);
                return;
            }
            // Each upgrade starts with an empty log, so Export contains only that run.
            this.lstbxMsg.Items.Clear();

            ThreadPool.QueueUserWorkItem(_ =>
            {
                #region  线程逻辑
                try
                {
                    // Buttons that would start another run or change the file are disabled until
                    // the finally block.
                    this.My_UiMethod.SetControlEnabled(this.btnFind, false);
                    // Runing lets SetSurplusByte queue replies and blocks closing the form.
                    this.RuningType = RuningType.Runing;
                    this.My_UiMethod.SetControlEnabled(this.btnFileOpen, false);
                    this.My_UiMethod.SetControlEnabled(this.btnUpdate, false);
                    // HAS files use their own framing and pack handling; every other type goes
                    // through the common sequence.
                    switch (this.UpdateType_File)
                    {
                        case UpdateType.HAS:
                            Upgrade_HAS();
                            break;
                        default:
                            Upgrade_Common();
                            break;
                    }
                }
                finally
                {
                    this.My_UiMethod.SetControlEnabled(this.btnFileOpen, true);
                    this.My_UiMethod.SetControlEnabled(this.btnUpdate, true);
                    // The port is always closed after a run, so the next run reopens it with the
                    // current combo values.
                    this.Close_byBtn();
                    string statusText = "";
                    // Success keeps the success text set by the upgrade; Exit shows an exit text,
                    // and every other state, including a run that returned early, shows a failure
                    // text.
                    switch (this.RuningType)
                    {
                        case RuningType.Success:
                            break;
                        case RuningType.Exit:
                            statusText = IsEnglish ? "Exit" : "退出升级"; 
                            this.My_UiMethod.SetControlText(this.lblPercent, statusText);
                            break;
                        default:
                            statusText = IsEnglish ? "Upgrade failure" : "升级失败";
                            this.My_UiMethod.SetControlText(this.lblPercent, statusText);
                            break;
                    }

                    this.My_UiMethod.SetControlForeColor(this.lblPercent, this.RuningType == RuningType.Success ? Color.Green : Color.Red);
                    // Back to None so the form can close and a new run can start.
                    this.RuningType = RuningType.None;
                    this.My_UiMethod.SetControlEnabled(this.btnFind, true);

                }
                #endregion
            });
        }
        private delegate void AddRowDelegate(string packIndex, string strBMSSN, string strVersion, string strStatus);
        private delegate void ClearRowsDelegate();
        /// <summary>
        /// Name-derived frame bytes set by ImportFile; being static, they are shared by every
        /// instance of the form.
        /// </summary>
        private static byte[] Bin_FileNameStart10_Bytes = new byte[0];
        private static byte[] Bin_FileNameStart10_Modbus_Bytes = new byte[0];
        /// <summary>
        /// 共享码选择发生改变
        /// </summary>
        private void CmbxAdr_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A failed parse leaves 0. Example: address 26 gives Addr_byte 26 for binary frames
            // and AdrBytes "1A" (0x31 0x41) for the ASCII frames of P, R and T files.
            byte.TryParse(this.cmbxAdr.SelectedItem?.ToString() ?? "", out byte bs);
            string HexString1 = bs.ToString("X2");
            this.AdrBytes = Encoding.ASCII.GetBytes(HexString1);
            this.Addr_byte = bs;
        }
        /// <summary>
        /// 跳转波特率发生改变，只在界面参数发生改变时起作用
        /// </summary>
        private void CmbxBaudRate_SelectedIndexChanged(object sender, EventArgs e)
        {
            // TryParse always writes its out argument, so Jump_Baudrate follows every selection
            // change.
            int.TryParse(this.cmbxBaudRate.SelectedItem?.ToString() ?? "", out this.Jump_Baudrate);
        }

        /// <summary>
        /// 端口串口发送数据
        /// </summary>
        public bool PortWrite(byte[] buffer, bool isExit = false)
        {
            // Sends one frame and prepares the shared receive state for its reply. The state is
            // reset before the write, so a fast reply is neither dropped for lack of a pending
            // request nor mixed with stale bytes. A failed write is retried once after 10 ms
            // unless isExit is set or the form is closing; false means both attempts failed.
            lock (LockObj)
            {
                #region  模组升级某些帧特殊处理
                // Only T files wrap each frame with GetFrame_Trans using the board address.
                if (this.UpdateType_File == UpdateType.T )
                {
                    buffer = UiMethod.GetFrame_Trans(buffer, this.Addr_byte);
                }
                #endregion

                #region

                // At most two attempts per call.
                int tryNum = 0;
                while (true)
                {
                    try
                    {

                        tryNum++;
                        //重置响应数据有效性
                        this.FileCheckRtn = "";//主板的响应
                                               //重置请求状态为正在请求
                        this.UpdateRequestStatus = RequestStatus.Requesting;
                        this.SurplusByte = new byte[0];

                        lock (this.RecQue)
                        {
                            this.RecQue.Clear();
                        }
                        // isExit frames are not logged, so the exit frame sent on close leaves the
                        // log unchanged.
                        if (this.LoginUserType == UserType.Superadmin)
                        {
                            if (!isExit)
                            {
                                string baoStrList = "";
                                for (int i = 0; i < buffer.Length; i++)
                                {
                                    baoStrList += buffer[i].ToString("X2") + " ";
                                }
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "↓  " + baoStrList);
                            }
                        }
                        this.SurplusByte = new byte[0];
                        // Any exception from the write, such as a closed port, goes to the catch
                        // and its retry rule.
                        this.serialPort1.Write(buffer, 0, buffer.Length); //①串口发送数据
                        return true;
                    }
                    catch
                    {
                        if (tryNum < 2 && !isExit && !IsClosed)
                        {
                            Thread.Sleep(10);
                            continue;
                        }
                        return false;
                    }
                }
                #endregion
            }
        }
        /// <summary>
        /// Writes 140 bytes of 0xFF (28 groups of 5) straight to the port, after the jump for M and
        /// P files. It bypasses PortWrite, so no reply is awaited and a write exception is not
        /// caught here.
        /// </summary>
        private void Send140ff()
        {
            List<byte> buffer = new List<byte>();
            for (int i = 1; i <= 28; i++)
            {
                buffer.AddRange(new List<byte>() { 0xff, 0xff, 0xff, 0xff, 0xff });
            }
            this.SurplusByte = new byte[0];
            this.serialPort1.Write(buffer.ToArray(), 0, buffer.Count); //①串口发送数据
            if (!IsEnglish) this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "已发送特殊帧140个0xff");
            Thread.Sleep(10);
        }

        /// <summary>
        /// Builds the length field of the ASCII jump frame: the length in the low 12 bits and, in
        /// the top 4 bits, the value that makes the sum of all four nibbles a multiple of 16. For
        /// 24 (0x018) the nibbles sum to 9, the check nibble is 7, and the result is "7018".
        /// </summary>
        private string InfoLength(int leng)
        {
            short sum = (short)((leng & 0x0F) + ((leng & 0xF0) >> 4) + ((leng & 0xF00) >> 8));
            byte lchksum = (byte)(~(sum % 16) + 1);
            // The shift is done on int and the cast to UInt16 keeps only the low 16 bits, so only
            // the low nibble of lchksum survives, e.g. 0xF7 contributes 7.
            UInt16 s = (UInt16)((lchksum << 12) | leng);
            string rs = s.ToString("X2");
            return rs;
        }
        /// <summary>
        /// 通用通信协议
        /// </summary>
        private void Upgrade_Common()
        {
            // Runs the common upgrade: optional board-alive check (G and K), jump frame, 0x61
            // request with baud rate search, 0x62 length, 0x63 content in 128-byte chunks, 0x64
            // finish. Each step returns early on failure, leaving RuningType Runing so
            // BtnUpdate_Click shows a failure; only the full sequence sets Success.
            byte restore_flag = 0;
            // Option bits sent in P and R jump frames: capacity 1, NTC 2, default protection 4,
            // default protocol 8. Capacity plus default protocol gives 0x09, sent as "09".
            if (chkCapacity.Checked)
            {
                restore_flag += 0x01;
            }
            if (chkNTC.Checked)
            {
                restore_flag += 0x02;
            }
            if (chkDefaultRestore.Checked)
            {
                restore_flag += 0x04;
            }
            if (chkDefaultProtocol.Checked)
            {
                restore_flag += 0x08;
            }
            #region ****进度初始化****
            // None so Received does not treat replies as part of the board-alive check.
            this.RequestType = RequestType.None;
            string msg = "";
            int tryNum_step2 = 0;
            this.My_UiMethod.SetControlForeColor(this.lblPercent, Color.DodgerBlue);
            this.My_UiMethod.SetControlText(this.lblPercent, IsEnglish ? "In preparation, please wait a moment.…" : "准备中，请稍候……");
            this.My_UiMethod.SetProgressBarValue(this.pbar, 0);
            #endregion
            bool isCheckMain = true;
            #region 确认主板是否工作(G-ONLY 通信)
            // L files skip this check; of the other types only G and K perform it.
            if (!IsG_only)
            {
                switch (this.UpdateType_File)
                {
                    case UpdateType.G:
                    case UpdateType.K:
                        msg = IsEnglish ? "Make sure BMS is working..." : "正在确认主板是否是工作的：";

                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        byte[] gsbytes0 = this.My_UiMethod.GetFrame_7E0D(null, this.Addr_byte, 0xc1);

                        // The check always runs at 9600 baud with the parity chosen in comboBox1.
                        this.serialPort1.BaudRate = 9600;
                        Thread.Sleep(100);
                        msg = IsEnglish ? "Set baudRate " + this.serialPort1.BaudRate.ToString() : "设置波特率为" + this.serialPort1.BaudRate.ToString();
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        int tryNum2 = 0;
                        // Up to five tries, each waiting 1.5 seconds for Received to set
                        // G_askMain_success.
                        while (true)
                        {
                            serialPort1.Parity = MyParity;
                            this.RequestType = RequestType.G_askMain;
                            tryNum2++;
                            // Written directly rather than through PortWrite, so the receive state
                            // is reset here by hand.
                            this.SurplusByte = new byte[0];
                            this.UpdateRequestStatus = RequestStatus.Requesting;
                            this.serialPort1.Write(gsbytes0, 0, gsbytes0.Length);
                            if (this.LoginUserType == UserType.Superadmin)
                            {
                                string baoStrList = "";
                                for (int i = 0; i < gsbytes0.Length; i++)
                                {
                                    baoStrList += gsbytes0[i].ToString("X2") + " ";
                                }
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "↓  " + baoStrList);
                            }

                            DateTime endTime = DateTime.Now.AddSeconds(1.5);

                            while (DateTime.Now < endTime && RequestType != RequestType.G_askMain_success)
                            {
                                Thread.Sleep(1);
                            }

                            // Stops Received from taking further data until the next request.
                            this.UpdateRequestStatus = RequestStatus.None;
                            if (RequestType != RequestType.G_askMain_success)
                            {
                                if (tryNum2 < 5)
                                {
                                    continue;
                                }
                                else
                                {
                                    isCheckMain = false;
                                    RequestType = RequestType.None;
                                    msg = IsEnglish ? "Failure: BMS does not respond correctly ." : "失败：主板未正确响应，判定主板未工作。";
                                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                                    // Reached only by G and K, so a board that never answers ends
                                    // the upgrade.
                                    if (this.UpdateType_File == UpdateType.G || this.UpdateType_File == UpdateType.K)
                                    {
                                        this.My_UiMethod.MessageBox(this, msg);
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                RequestType = RequestType.None;
                                msg = IsEnglish ? "BMS responsed ." : "收到主板响应，确认主板是工作的。";
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);

                                Thread.Sleep(50);
                            }

                            break;
                        }
                        break;
                    default:
                        break;
                }
            }
            #endregion
            #region ******************* 跳转命令构参 ************************
            // Jump frame that moves the board into its upgrade mode, built differently per type; L
            // files, treated as G, use the G frame.
            List<byte> bytelist_jump = new List<byte>();
            switch (UpdateType_File)
            {
                case UpdateType.P:
                case UpdateType.R:
                    // ASCII frame body with the two address characters at indexes 2-3; the four
                    // characters at indexes 8-11 are replaced by the computed length field below.
                    List<byte> lstBom = new List<byte> { 0x32, 0x35, AdrBytes[0], AdrBytes[1], 0x34, 0x36, 0x46, 0x46, 0x39, 0x30, 0x31, 0x38, 0x35 };
                    if (UpdateType_File == UpdateType.P)
                    {
                        // Selector character: '0' for P files, '1' for R files, as the comments
                        // name them main and sub board.
                        lstBom.Add(0x30);//0:主板
                    }
                    else
                    {
                        lstBom.Add(0x31);//1:副板
                    }
                    lstBom.AddRange(Encoding.ASCII.GetBytes(restore_flag.ToString("X2")));
                    lstBom.AddRange(Bin_FileNameStart10_Bytes);//bin文件名的前10个字节（除去bin后缀）
                    // Counts the bytes after the first 12; with 14 fixed bytes, 2 option
                    // characters and 20 name characters that is 24, giving the field "7018".
                    int length = lstBom.Count - 12;   //根据长度实时计算
                                                      //------------------实时计算长度值  start ---------------------
                    byte[] lengtFieldTempBytes = System.Text.Encoding.ASCII.GetBytes(InfoLength(length));
                    for (int i = 0; i < lengtFieldTempBytes.Length; i++)
                    {
                        lstBom[8 + i] = lengtFieldTempBytes[i];
                    }
                    //------------------实时计算长度值  suceend ---------------------
                    byte[] retrunBuff = this.My_UiMethod.ChkSum(lstBom.ToArray(), 0, lstBom.Count);
                    bytelist_jump.AddRange(lstBom);
                    bytelist_jump.Insert(0, 0x7e);
                    bytelist_jump.AddRange(retrunBuff);
                    bytelist_jump.Add(0x0d);
                    break;
                case UpdateType.T:
                    List<byte> lstBom1 = new List<byte> { 0x32, 0x35, AdrBytes[0], AdrBytes[1], 0x34, 0x36, 0x46, 0x46 };
                    int infoLen = 6 + 10 + 8;   //实时计算长度值
                    var infoLength = Encoding.ASCII.GetBytes(this.My_UiMethod.InfoLength(infoLen));
                    lstBom1.AddRange(infoLength);
                    //数据版本
                    lstBom1.AddRange(new byte[] { 0x35, 0x30, 0x35, 0x30 });
                    //bin文件名的前10个字节（除去bin后缀）
                    lstBom1.AddRange(Bin_FileNameStart10_Bytes);
                    byte[] retrunBuff1 = this.My_UiMethod.ChkSum(lstBom1.ToArray(), 0, lstBom1.Count);
                    bytelist_jump.AddRange(lstBom1);
                    bytelist_jump.Insert(0, 0x7e);
                    bytelist_jump.AddRange(retrunBuff1);
                    bytelist_jump.Add(0x0d);
                    break;
                // Binary write-multiple-registers frame (function 0x10): register FFF0, 6
                // registers, 12 data bytes, namely a 2-byte flag and the 10 raw name bytes. The
                // CRC16 is appended low byte first.
                case UpdateType.M:
                case UpdateType.G:

                    if (UpdateType_File == UpdateType.G)
                    {
                        // Persists for the session, so any later upgrade also starts its request
                        // at 57600.
                        Upgrade_Default_Baudrate = 57600;
                    }
                    var flagCode = this.UpdateType_File == UpdateType.M ? new byte[] { 0xAA, 0x55 } : new byte[] { 0x10, 0x00 };
                    if (UpdateType_File == UpdateType.G)
                    {
                        // G frames always go to address 1; M frames use the selected address.
                        bytelist_jump = new List<byte> { 0x01, 0x10, 0xFF, 0xF0, 0x00, 0x06, 0x0C };
                    }
                    else
                    {
                        bytelist_jump = new List<byte> { this.Addr_byte, 0x10, 0xFF, 0xF0, 0x00, 0x06, 0x0C };
                    }
                    bytelist_jump.AddRange(flagCode);
                    bytelist_jump.AddRange(Bin_FileNameStart10_Modbus_Bytes);
                    uint Modbus_crc16 = this.My_UiMethod.GetCRC16_Calc(bytelist_jump.ToArray(), (ushort)(bytelist_jump.Count));
                    bytelist_jump.Add((byte)(Modbus_crc16 & 0xFF));
                    bytelist_jump.Add((byte)((Modbus_crc16 >> 8) & 0xFF));
                    break;
                case UpdateType.K:
                    // K files send a fixed frame with no name or address bytes.
                    bytelist_jump = new List<byte> { 0xff, 0x10, 0xFF, 0xFF, 0x00, 0x01, 0x02, 0x10, 0x00, 0xf8, 0xf4 };
                    break;
            }
            #endregion
              #region 跳转指令
            // Rate for the 0x61 request; it rotates 57600 → 19200 → 9600 → 57600 on timeouts.
            int Up_flag = Upgrade_Default_Baudrate;
            int tryOutNum = 0;
            int FindByBaudRate = 1;//G-ONLY 自动波特率
            bool isRequested = false;
            bool isFailed = false;

            // Outer round: jump, then request. G files may restart a round at a new rate
            // (isRestart); other types get at most two rounds.
            while (true)
            {
                tryOutNum++;
                int tryNum_request = 1;
                int tryNum_jump = 0;
                bool isRestart = false;
                while (true)
                {
                    tryNum_jump++;
                    if (isCheckMain)
                    {
                        #region *****发送主板跳转命令******
                        // The jump is sent at the rate from the baud combo, whatever the request
                        // rate is.
                        this.serialPort1.BaudRate = this.Jump_Baudrate;
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, IsEnglish ? "【step1】" : "【第1步】");
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, IsEnglish ? "Set baudRate=" + Jump_Baudrate.ToString() : "设置跳转的波特率=" + Jump_Baudrate.ToString());
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, IsEnglish ? "Jumping ..." : "正在跳转……");
                        if (!this.PortWrite(bytelist_jump.ToArray()))
                        {
                            msg = IsEnglish ? "Upgrade failure: send failure ." : "升级失败：跳转时数据发送失败。";
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                            this.My_UiMethod.MessageBox(this, msg);
                            return;
                        }

                        // Waits up to 3 seconds. Silence is not an error; only an Error status or
                        // return code "9" stops here.
                        DateTime endTime = DateTime.Now.AddSeconds(3);
                        while (this.UpdateRequestStatus == RequestStatus.Requesting &&
                        DateTime.Now < endTime)
                        {
                            Thread.Sleep(1);
                        }
                        //收到响应，但是不正确
                        if (this.UpdateRequestStatus == RequestStatus.Error)
                        {
                            msg = IsEnglish ? "False response." : "错误的响应。";
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                            this.My_UiMethod.MessageBox(this, msg);
                            return;
                        }
                        //收到响应，判定为不正确
                        if (this.UpdateRequestStatus == RequestStatus.Success)
                        {
                            if (FileCheckRtn == "9")
                            {
                                msg = IsEnglish ? "Bin File Error. Error\u00A0Code=0x09" : "Bin文件错误,响应码=0x09";
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                                this.My_UiMethod.MessageBox(this, msg);
                                return;
                            }
                        }
                        // Undoes the parity used for the board-alive check before the request.
                        serialPort1.Parity = Parity.None;
                        msg = IsEnglish ? "No wrong response when jumping, requesting MCU upgrade..." : "跳转时无错误的响应，正在请求MCU升级……";
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        #endregion

                        #region 140个0xff
                        switch (this.UpdateType_File)
                        {
                            case UpdateType.M:
                            case UpdateType.P:
                                Send140ff();
                                break;
                        }
                        #endregion
                    }
                   
                    #region *****请求MCU升级******
                    // Request frame 0x61 in the common framing.
                    STMEntity e002 = new STMEntity { CMD = 0x61 };
                    if (this.UpdateType_File == UpdateType.HAS)
                    {
                        e002 = new STMEntity { CMD = 0x61 };
                        var binfilename = this.Bin_FileName.Substring(0, 12);
                        byte[] dataBytes = System.Text.Encoding.ASCII.GetBytes(binfilename);
                        e002.DataContent = dataBytes;
                    }
                    byte[] buffer = e002.SetBuff();
                    bool isRetryJump = false;
                    while (true)
                    {
                        Thread.Sleep(100);
                        // For this one file name the request always uses 9600 baud.
                        if (Bin_FileName.ToUpper() == "PBTLOADEROO")
                        {
                            this.serialPort1.BaudRate = 9600;
                        }
                        else
                        {
                            this.serialPort1.BaudRate = Up_flag;
                        }

                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, IsEnglish ? "Change to baudRate " + serialPort1.BaudRate.ToString() : "波特率切换为" + serialPort1.BaudRate.ToString());

                        Thread.Sleep(200);

                        if (!this.PortWrite(buffer)) //串口发送数据
                        {
                            msg = IsEnglish ? "Send failure ." : "数据发送失败。";
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                            this.My_UiMethod.MessageBox(this, msg);
                            return;
                        }
                        // On a G timeout the first attempt repeats the jump; later ones move to
                        // the next rate and restart the round. Traced: 57600 twice, 19200 twice,
                        // 9600 twice, each attempt preceded by a jump, then the upgrade fails.
                        if (!this.Analysis(ref msg)) //只要返回成功退出循环
                        {
                            if (UpdateType_File == UpdateType.G)
                            {
                                if (tryNum_jump < 2)
                                {
                                    msg = IsEnglish ? "Time out , retrying……" : "响应超时，正在重试 ……";
                                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");
                                    Thread.Sleep(100);
                                    isRetryJump = true;
                                    break;
                                }
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, IsEnglish ? "Time out . BaudRate " + Up_flag.ToString() + " failed" : "响应超时。波特率" + Up_flag.ToString() + "尝试失败");
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");

                                FindByBaudRate++;
                                if (FindByBaudRate < 4)
                                {
                                    switch (Up_flag)
                                    {
                                        case 57600:
                                            Up_flag = 19200;
                                            break;
                                        case 19200:
                                            Up_flag = 9600;
                                            break;
                                        case 9600:
                                            Up_flag = 57600;
                                            break;
                                    }
                                    isRestart = true;
                                    break;
                                }
                                isFailed = true;
                            }
                            else
                            {
                                // Other types try three rates within one jump; starting at 9600
                                // that is 9600, 57600, 19200, after which the round ends.
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, IsEnglish ? "Time out . BaudRate " + Up_flag.ToString() + " failed" : "响应超时，波特率" + Up_flag.ToString() + "尝试失败");
                                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");
                                tryNum_request++;
                                if (tryNum_request < 4)
                                {
                                    switch (Up_flag)
                                    {
                                        case 57600:
                                            Up_flag = 19200;
                                            break;
                                        case 19200:
                                            Up_flag = 9600;
                                            break;
                                        case 9600:
                                            Up_flag = 57600;
                                            break;
                                    }
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            isRequested = true;
                        }
                        break;
                    }
                    #endregion
                    // Repeats the jump and request at the same rate.
                    if (isRetryJump) continue;
                    break;
                }
                if (isRequested) break;
                if (isRestart) continue;
                if (isFailed || tryOutNum >= 2) break;
                msg = IsEnglish ? "Time out , retrying……" : "响应超时，正在重试 ……";
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");
                Thread.Sleep(100);

                // A second round starts again from the default rate.
                Up_flag = Upgrade_Default_Baudrate;
            }
            if (!isRequested)
            {
                msg = IsEnglish ? "Failed to request MCU upgrade command." : "升级失败：请求MCU升级命令失败。\r\n" + msg;
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                this.My_UiMethod.MessageBox(this, msg);
                return;
            }

            // Keeps the rate that answered for the next upgrade.
            Upgrade_Default_Baudrate = Up_flag;
            #endregion



            msg = IsEnglish ? "Successfully, the length command is being sent..." : "请求成功，正在发送长度命令……";
            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
            Thread.Sleep(100);
            //2. 构参 长度命令
            STMEntity e003 = new STMEntity() { CMD = 0x62, DataContent = new byte[4] };
            e003.DataContent[0] = (byte)(this.Bin_ContentLeng >> 24);
            e003.DataContent[1] = (byte)(this.Bin_ContentLeng >> 16);
            e003.DataContent[2] = (byte)(this.Bin_ContentLeng >> 8);
            e003.DataContent[3] = (byte)(this.Bin_ContentLeng);
            byte[] buffer2 = e003.SetBuff();
            //3. 发送长度命令
            while (true)
            {
                msg = IsEnglish ? "【step2】" : "【第2步】";
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                msg = IsEnglish ? "Length sending..." : "发送长度指令...";
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                tryNum_step2++;
                if (!this.PortWrite(buffer2)) //串口发送数据
                {
                    msg = IsEnglish ? "Upgrade Failure: Send Failure." : "数据发送失败。";
                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                    this.My_UiMethod.MessageBox(this, msg);
                    return;
                }
                if (!this.Analysis(ref msg)) //只要返回成功退出循环
                {
                    if (tryNum_step2 < 3)
                    {
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");
                        string msgTemp = string.Format(IsEnglish ? "{0} Retrying {1} ..." : "{0}正在重试 第{1}次……", msg, tryNum_step2);
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msgTemp);
                        Thread.Sleep(50);
                        continue;
                    }
                    else
                    {
                        msg = (IsEnglish ? "Response error when sending length command.\r\n" : "升级失败：发送 长度命令 时响应错误。\r\n") + msg;
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        this.My_UiMethod.MessageBox(this, msg);
                        // Sends the finish frame 0x64 so the board leaves its waiting state.
                        UpgradeExit();
                        return;
                    }
                }
                break;
            }
            #region 请求成功
            msg = IsEnglish ? "Correct response." : "响应正确。";
            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
            Thread.Sleep(100);

            //询问升级
            if (this.IsShowAsk && UpdateType_File != UpdateType.G)
            {
                msg = IsEnglish ? "The upgrade is ready. \r\nAre you sure you want to upgrade?" : "升级已准备好，确定要升级吗？";
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                DialogResult dialogResult = this.My_UiMethod.AskMsgBox(this, msg);
                if (dialogResult == DialogResult.OK)
                {
                    this.IsShowAsk = false;
                    msg = IsEnglish ? "OK. Sending Content Data ..." : "确定升级。正在发送内容数据……";
                }
                else
                {
                    UpgradeExit();
                    msg = IsEnglish ? "Cancel and quit upgrade" : "取消并退出升级";
                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                    this.My_UiMethod.MessageBox(this, msg);
                    this.RuningType = RuningType.Exit;
                    return;
                }             
            }
            else
            {
                msg = IsEnglish ? "Sending Content Data ..." : "正在发送内容数据……";
            }
            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
            #endregion


            DateTime startTime = DateTime.Now;


            //4. 发送内容数据
            msg = IsEnglish ? "【step3】" : "【第3步】";
            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
            msg = IsEnglish ? "Content sending..." : "发送内容...";
            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
            // Each content frame carries a 4-byte big-endian offset followed by up to 128 file
            // bytes. A 300-byte file goes out at offsets 0, 128 and 256 with 128, 128 and 44
            // bytes.
            int pp = 0;
            int chunkNumber = 0;

            int successEndIndex = 0;
            int maxlen = 128;
            while (pp < this.Bin_ContentLeng)
            {
                chunkNumber++;


                // Closing the form stops the transfer between chunks.
                if (this.IsClosed) return;
                //无论20个字节，还是128个字节只包含一个数据内容，的偏上偏移量
                List<byte> content_floaList = new List<byte> { (byte)((pp) >> 24), (byte)((pp) >> 16), (byte)((pp) >> 8), (byte)(pp) };
                //6个字节后就是内容，先按20个字节放内容，并修改数据长度点码
                int x = this.Bin_ContentLeng - pp;


                if (x >= maxlen)
                {
                    int nn = 0;
                    nn = pp;
                    for (int i = 1; i <= maxlen; i++)
                    {
                        content_floaList.Add(this.Bin_ContentBytes[nn++]);
                    }
                    pp = pp + maxlen;
                }
                else
                {
                    int nn = 0;
                    nn = pp;
                    for (int i = 1; i <= x; i++)
                    {
                        content_floaList.Add(this.Bin_ContentBytes[nn++]);
                    }
                    pp = pp + x;
                }


                e003 = new STMEntity { CMD = 0x63, DataContent = content_floaList.ToArray() };

                byte[] buffer3 = e003.SetBuff();
                int tryNumber0013 = 0;
                while (true)
                {
                    tryNumber0013++;
                    if (!this.PortWrite(buffer3)) //串口发送数据
                    {
                        msg = IsEnglish ? "Upgrade failure: Send Failure." : "升级失败。内容数据发送失败。";
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        this.My_UiMethod.MessageBox(this, msg);
                        return;
                    }
                    // The first chunk gets 15 seconds and later chunks 20 seconds; each chunk is
                    // sent at most twice.
                    if (!this.Analysis(ref msg, chunkNumber == 1 ? 15 : 20)) //只要返回成功退出循环
                    {
                        if (tryNumber0013 < 2)
                        {
                            msg = string.Format(IsEnglish ? "{0} Retrying {1} ……" : "{0}正在重试 第{1}次……", msg, tryNumber0013);
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                            Thread.Sleep(50);
                            continue;
                        }
                        else
                        {
                            msg = (IsEnglish ? "Failed to send content data.\r\n" : "升级失败。位置：发送内容数据时 \r\n") + msg;
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                            this.My_UiMethod.MessageBox(this, msg);
                        }
                        return;
                    }

                    successEndIndex++;
                    break;
                }
                #region 进度
                DateTime endTime = DateTime.Now;
                // Percent of bytes sent, truncated: 256 of 300 bytes gives 85.
                int percent = (int)(pp / (this.Bin_ContentLeng * 1.0) * 100);

                string newProgress = string.Format(ProgressBarMsg, pp, this.Bin_ContentLeng, percent) +
                 "     " + (DateTime.Now - startTime).TotalSeconds.ToString("f1") + "S";
                this.My_UiMethod.SetControlText(this.lblPercent, newProgress);
                this.My_UiMethod.SetProgressBarValue(this.pbar, percent);//*****进度显示****捕捉点：PortCOM；百分比值；显示位置：第6个label（百分比显示）；有效意义：给用户看升级进度****

                // Keeps roughly 5 ms between chunks after subtracting the time spent updating the
                // UI.
                int spanMs = 5 - (int)(DateTime.Now - endTime).TotalMilliseconds;
                if (spanMs > 0)
                {
                    Thread.Sleep(spanMs);
                }
                #endregion
            }

            #region 4. 发送内容数据
            msg = IsEnglish ? "Complete content delivery. Completion instructions are being sent ..." : "完成内容发送。正在发送完成指令……";
            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
            // Finish frame 0x64, tried up to three times.
            e003 = new STMEntity { CMD = 0x64 };
            byte[] buffer4 = e003.SetBuff();

            int tryNum_step4 = 0;
            while (true)
            {
                msg = IsEnglish ? "【step4】" : "【第4步】";
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                msg = IsEnglish ? "Finished sending..." : "发送完成指令...";
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                tryNum_step4++;
                if (!this.PortWrite(buffer4)) //串口发送数据
                {
                    msg = IsEnglish ? "Upgrade failure: Send Failure." : "升级失败：数据发送失败。" + msg;
                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                    this.My_UiMethod.MessageBox(this, msg);
                    return;
                }
                if (!this.Analysis(ref msg)) //只要返回成功退出循环
                {
                    if (tryNum_step4 < 3)
                    {
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");
                        string msgTemp = string.Format(IsEnglish ? "{0} Retrying {1} ..." : "   {0}正在重试 第{1}次……", msg, tryNum_step4);
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msgTemp);
                        Thread.Sleep(50);
                        continue;
                    }
                    else
                    {
                        msg = (IsEnglish ? "Upgrade failed: CMD 0x64 no correct response was received." : "升级失败：下发完成指令后未收到正确响应。\r\n") + msg;
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        this.My_UiMethod.MessageBox(this, msg);
                        return;
                    }
                }
                break;
            }
            #endregion
            // Counted only after the finish frame was answered correctly.
            SucceededCount++;
            this.My_UiMethod.SetControlText(this.lblSuccessNum, SucceededCount.ToString() ?? "");

            string endSpanDef = (DateTime.Now - startTime).TotalSeconds.ToString("f1");
            msg = IsEnglish ? "Correct response, successful upgrade    " : "响应正确，升级成功  ";
            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
            msg = IsEnglish ? "Successful upgrade" : "升级成功";
            this.RuningType = RuningType.Success;
            string percentMsg = (IsEnglish ? "Successful upgrade     " : "升级成功   ") + endSpanDef + "S";
            this.My_UiMethod.SetControlText(this.lblPercent, percentMsg);
            this.My_UiMethod.MessageBox(this, msg);
        }
        /// <summary>
        /// 通用协议
        /// </summary>
        private void Upgrade_HAS()
        {
            #region ****进度初始化****
            // Runs the HAS upgrade: 0x61 request carrying the first 12 name characters with baud
            // rate search, 0x66 query of the first pack, 0x62 length with file CRC, 0x63 content,
            // 0x64 finish. It then queries every pack and polls forwarding progress and versions
            // until all packs report done or the run is stopped.
            this.RequestType = RequestType.None;
            this.smg = string.Empty;
            string msg = "";
            int tryNum_step2 = 0;
            int tryNum_step3 = 0;
            int tryNum_step4 = 0;
            int tryNum_step5 = 0;
            int tryNum_step6 = 0;
            int tryNum_step7 = 0;
            int tryNum_step8 = 0;
            bool isCheckSlave = true;

            this.My_UiMethod.SetControlForeColor(this.lblPercent, Color.DodgerBlue);
            this.My_UiMethod.SetControlText(this.lblPercent, IsEnglish ? "In preparation, please wait a moment.…" : "准备中，请稍候……");
            this.My_UiMethod.SetProgressBarValue(this.pbar, 0);
            #endregion
            #region ******************* 跳转命令构参 ************************
            List<byte> bytelist = new List<byte>();
            #endregion

            #region ******************* 跳转命令发送响应 ************************
            int Up_flag = Upgrade_Default_Baudrate;
            int tryNum_step1 = 0;
            bool isRequested = false;
            STMEntity_HAS e002 = null;

            // Up to three rounds; within a round the request rate rotates through three values.
            // Starting at 9600 a round tries 9600, 57600 and 19200.
            while (true)
            {
                tryNum_step1++;
                int tryNum_baud = 1;

                // ImportFile requires at least 12 characters for HAS names, so Substring(0, 12)
                // cannot fail here.
                byte[] data = Encoding.ASCII.GetBytes(Bin_FileName.Substring(0, 12));
                e002 = new STMEntity_HAS() { ADR = this.Addr_byte, CMD = 0x61, DataContent = data };
                while (true)
                {
                    //串口发送数据
                    Thread.Sleep(100);
                    this.serialPort1.BaudRate = Up_flag;

                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, IsEnglish ? "Change to baudRate " + serialPort1.BaudRate.ToString() : "波特率切换为" + serialPort1.BaudRate.ToString());
                    Thread.Sleep(200);
                    if (!this.PortWrite(e002.GetFrameBytes))
                    {
                        msg = IsEnglish ? "Send failure ." : "数据发送失败。";
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        this.My_UiMethod.MessageBox(this, msg);
                        return;
                    }


                    if (!this.Analysis(ref msg)) //只要返回成功退出循环
                    {
                        // A parallel address conflict (return code 0x08) is kept for the final
                        // failure message.
                        if (msg.Contains("0x08")) this.smg = msg;
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, IsEnglish ? "Time out . BaudRate " + Up_flag.ToString() + " failed" : "响应超时，波特率" + Up_flag.ToString() + "尝试失败");
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");
                        tryNum_baud++;
                        if (tryNum_baud < 4)
                        {
                            switch (Up_flag)
                            {
                                case 57600:
                                    Up_flag = 19200;
                                    break;
                                case 19200:
                                    Up_flag = 9600;
                                    break;
                                case 9600:
                                    Up_flag = 57600;
                                    break;
                            }
                            continue;
                        }
                    }
                    else
                    {
                        isRequested = true;
                    }
                    break;
                }

                if (isRequested) break;
                if (tryNum_step1 < 3)
                {
                    // Appends to the last failure text rather than replacing it.
                    msg += IsEnglish ? "Time out , retrying……" : "响应超时，正在重试 ……";
                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");
                    Thread.Sleep(100);
                    Up_flag = Upgrade_Default_Baudrate;
                    continue;
                }
                break;
            }
            if (!isRequested)
            {
                if (smg == string.Empty) msg = IsEnglish ? "Failed to request MCU upgrade command." : "升级失败：请求MCU升级命令失败。\r\n" + msg;
                else
                {
                    msg = IsEnglish ? "Failed to request MCU upgrade command." : "升级失败：请求MCU升级命令失败。\r\n" + smg;
                }

                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                this.My_UiMethod.MessageBox(this, msg);
                return;
            }
            #endregion
            // Keeps the rate that answered for the next upgrade.
            Upgrade_Default_Baudrate = Up_flag;
            #region ***响应成功，升级准备***
            msg = IsEnglish ? "Successfully, the length command is being sent..." : "请求成功，正在发送长度命令……";
            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
            Thread.Sleep(100);

            #endregion
           #region 查询并机所有PACK的SN码
            // Asks for pack 1; a correct reply sets SlaveNum and adds the first grid row.
            byte[] queryData = new byte[] { 0x01 };
            STMEntity_HAS e0 = new STMEntity_HAS() { ADR = this.Addr_byte, CMD = 0x66, DataContent = queryData };
            if (dataGridView1.InvokeRequired)
            {
                dataGridView1.Invoke(new ClearRowsDelegate(() =>
                {
                    dataGridView1.Rows.Clear();
                }));
            }
            else
            {
                // 直接访问DataGridView对象
                dataGridView1.Rows.Clear();
            }
           
            while (true)
            {
                msg = IsEnglish ? "【step2】" : "【第2步】";
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                msg = IsEnglish ? "Check Slave..." : "查询从机信息...";
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                tryNum_step2++;
                if (!this.PortWrite(e0.GetFrameBytes)) //串口发送数据
                {
                    msg = IsEnglish ? "Upgrade Failure: Check Slave Failure." : "查询从机信息失败。";
                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                    this.My_UiMethod.MessageBox(this, msg);
                    return;
                }
                if (!this.Analysis(ref msg)) //只要返回成功退出循环
                {
                    if (tryNum_step2 < 3)
                    {
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");
                        string msgTemp = string.Format(IsEnglish ? "{0} Retrying {1} ..." : "{0}正在重试 第{1}次……", msg, tryNum_step2);
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msgTemp);
                        Thread.Sleep(50);
                        continue;
                    }
                    else
                    {
                        // After three failures the transfer still goes ahead; only the pack
                        // queries after the download are skipped.
                        msg = (IsEnglish ? "Response error when check slave command.\r\n" : "发送 查询从机 时响应错误,尝试下发数据。\r\n") + msg;
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        isCheckSlave = false;
                    }
                }
                break;
            }
            #endregion
            #region 47.1.5.3发送升级文件长度
            msg = IsEnglish ? "Correct response." : "响应正确。";
            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
            Thread.Sleep(100);
            //2.1. 确认后面是需要下载文件 后续 向从机发送重新开始下载内容数据
            byte[] lengthData = new byte[8];
            lengthData[0] =(byte) (this.Bin_ContentLeng >> 24);
            lengthData[1] = (byte)(this.Bin_ContentLeng >> 16);
            lengthData[2] = (byte)(this.Bin_ContentLeng >> 8);
            lengthData[3] = (byte)(this.Bin_ContentLeng);
            var crc16 = e002.GetBin_CRC16_Calc(this.Bin_ContentBytes);
            lengthData[4] = 0;
            lengthData[5] = 0;
            lengthData[6] = (byte)(crc16 >> 8);
            lengthData[7] = (byte)(crc16);
            e002 = new STMEntity_HAS() { ADR = this.Addr_byte, CMD = 0x62, DataContent = lengthData };
            //3. 发送长度命令
            while (true)
            {
                msg = IsEnglish ? "【step3】" : "【第3步】";
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                msg = IsEnglish ? "Length sending..." : "发送长度指令...";
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                tryNum_step3++;
                if (!this.PortWrite(e002.GetFrameBytes)) //串口发送数据
                {
                    msg = IsEnglish ? "Upgrade Failure: Send Failure." : "数据发送失败。";
                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                    this.My_UiMethod.MessageBox(this, msg);
                    return;
                }
                if (!this.Analysis(ref msg)) //只要返回成功退出循环
                {
                    if (tryNum_step3 < 3)
                    {
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");
                        string msgTemp = string.Format(IsEnglish ? "{0} Retrying {1} ..." : "{0}正在重试 第{1}次……", msg, tryNum_step3);
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msgTemp);
                        Thread.Sleep(50);
                        continue;
                    }
                    else
                    {
                        msg = (IsEnglish ? "Response error when sending length command.\r\n" : "升级失败：发送 长度命令 时响应错误。\r\n") + msg;
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        this.My_UiMethod.MessageBox(this, msg);
                        return;
                    }
                }
                break;
            }
            #endregion
            #region ***请求成功***
            msg = IsEnglish ? "Correct response." : "响应正确。";
            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
            Thread.Sleep(100);
            //询问升级
            if (this.IsShowAsk)
            {
                msg = IsEnglish ? "The upgrade is ready. \r\nAre you sure you want to upgrade?" : "升级已准备好，确定要升级吗？";
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                DialogResult dialogResult = this.My_UiMethod.AskMsgBox(this, msg);
                if (dialogResult == DialogResult.OK)
                {
                    this.IsShowAsk = false;
                    msg = IsEnglish ? "OK. Sending Content Data ..." : "确定升级。正在发送内容数据……";
                }
                else
                {
                    msg = IsEnglish ? "Cancel and quit upgrade" : "取消并退出升级";
                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                    this.My_UiMethod.MessageBox(this, msg);
                    this.RuningType = RuningType.Exit;
                    return;
                }
            }
            else
            {
                msg = IsEnglish ? "Sending Content Data ..." : "正在发送内容数据……";
            }
            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
            #endregion

            DateTime startTime = DateTime.Now;
            #region 4. 发送内容数据
            msg = IsEnglish ? "【step4】" : "【第4步】";
            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
            msg = IsEnglish ? "Content sending..." : "发送内容...";
            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);


            int pp = 0;
            int chunkNumber = 0;

            int successEndIndex = 0;
            int maxlen = 128;
            // Same chunking as Upgrade_Common: a 4-byte offset and up to 128 file bytes per 0x63
            // frame.
            while (pp < this.Bin_ContentLeng)
            {
                chunkNumber++;

                if (this.IsClosed) return;
                //无论20个字节，还是128个字节只包含一个数据内容，的偏上偏移量
                List<byte> content_floaList = new List<byte> { (byte)((pp) >> 24), (byte)((pp) >> 16), (byte)((pp) >> 8), (byte)(pp) };
                //6个字节后就是内容，先按20个字节放内容，并修改数据长度点码
                int x = this.Bin_ContentLeng - pp;


                if (x >= maxlen)
                {
                    int nn = 0;
                    nn = pp;
                    for (int i = 1; i <= maxlen; i++)
                    {
                        content_floaList.Add(this.Bin_ContentBytes[nn++]);
                    }
                    pp = pp + maxlen;
                }
                else
                {
                    int nn = 0;
                    nn = pp;
                    for (int i = 1; i <= x; i++)
                    {
                        content_floaList.Add(this.Bin_ContentBytes[nn++]);
                    }
                    pp = pp + x;
                }


                e002 = new STMEntity_HAS { ADR = this.Addr_byte, CMD = 0x63, DataContent = content_floaList.ToArray() };
             
                var rtnbyte = e002.GetFrameBytes;
                // The retry counter restarts for each chunk, so every chunk gets two attempts.
                tryNum_step4 = 0;
                while (true)
                {
                    tryNum_step4++;
                    if (!this.PortWrite(rtnbyte)) //串口发送数据
                    {
                        msg = IsEnglish ? "Upgrade failure: Send Failure." : "升级失败。内容数据发送失败。";
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        this.My_UiMethod.MessageBox(this, msg);
                        return;
                    }
                    if (!this.Analysis(ref msg, chunkNumber == 1 ? 15 : 20)) //只要返回成功退出循环
                    {
                        if (tryNum_step4 < 2)
                        {
                            string msgTemp = string.Format(IsEnglish ? "{0} Retrying {1} ……" : "{0}正在重试 第{1}次……", msg, tryNum_step4);
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msgTemp);
                            Thread.Sleep(50);
                            continue;
                        }
                        else
                        {
                            msg = (IsEnglish ? "Failed to send content data.\r\n" : "升级失败。位置：发送内容数据时 \r\n") + msg;
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                            this.My_UiMethod.MessageBox(this, msg);
                        }
                        return;
                    }

                    successEndIndex++;
                    break;
                }
                #region 进度
                DateTime endTime = DateTime.Now;
                int percent = (int)(pp / (this.Bin_ContentLeng * 1.0) * 100);

                string newProgress = string.Format(ProgressBarMsg, pp, this.Bin_ContentLeng, percent) +
                 "     " + (DateTime.Now - startTime).TotalSeconds.ToString("f1") + "S";
                this.My_UiMethod.SetControlText(this.lblPercent, newProgress);
                this.My_UiMethod.SetProgressBarValue(this.pbar, percent);//*****进度显示****捕捉点：PortCOM；百分比值；显示位置：第6个label（百分比显示）；有效意义：给用户看升级进度****

                int spanMs = 5 - (int)(DateTime.Now - endTime).TotalMilliseconds;
                if (spanMs > 0)
                {
                    Thread.Sleep(spanMs);
                }
                #endregion
            }
            #endregion

            #region 5. 发送完成指令
            msg = IsEnglish ? "Complete content delivery. Completion instructions are being sent ..." : "完成内容发送。正在发送完成指令……";
            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);

            e002 = new STMEntity_HAS { ADR = this.Addr_byte, CMD = 0x64 };


            byte[] buffer4 = e002.GetFrameBytes;

            tryNum_step5 = 0;
            while (true)
            {
                msg = IsEnglish ? "【step5】" : "【第5步】";
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                msg = IsEnglish ? "Finished sending..." : "发送数据下载完成指令...";
                this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                tryNum_step5++;
                if (!this.PortWrite(buffer4)) //串口发送数据
                {
                    msg = IsEnglish ? "Upgrade failure: Send Failure." : "升级失败：数据发送失败。" + msg;
                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                    this.My_UiMethod.MessageBox(this, msg);
                    return;
                }
                if (!this.Analysis(ref msg)) //只要返回成功退出循环
                {
                    if (tryNum_step5 < 3)
                    {
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");
                        string msgTemp = string.Format(IsEnglish ? "{0} Retrying {1} ..." : "   {0}正在重试 第{1}次……", msg, tryNum_step5);
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msgTemp);
                        Thread.Sleep(50);
                        continue;
                    }
                    else
                    {
                        msg = (IsEnglish ? "Upgrade failed: CMD 0x64 no correct response was received." : "升级失败：下发完成指令后未收到正确响应。\r\n") + msg;
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        this.My_UiMethod.MessageBox(this, msg);
                        return;
                    }
                }
                break;
            }
            #endregion
            SucceededCount++;
            this.My_UiMethod.SetControlText(this.lblSuccessNum, SucceededCount.ToString() ?? "");

            string endSpanDef = (DateTime.Now - startTime).TotalSeconds.ToString("f1");
            msg = IsEnglish ? "Correct response, successful upgrade    " : "响应正确，数据下载完成  ";
            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
            msg = IsEnglish ? "Successful download" : "数据下载完成";
            msg = (IsEnglish ? "Successful download     " : "数据下载完成   ") + endSpanDef + "S";
            this.My_UiMethod.SetControlText(this.lblPercent, msg);
            // Without a pack list only row 0 is marked and the run ends as Success.
            if (isCheckSlave == false)
            {
                var baotext = My_UiMethod.IsEnglish ? "Download completed" : "下载完成";
                UpdateDataGridViewCell(0, 3, baotext);
                this.RuningType = RuningType.Success;
                return;
            }
            Thread.Sleep(100);

            // The grid is rebuilt by querying each pack index from 1 to SlaveNum again.
            int index = 1;
            if (dataGridView1.InvokeRequired)
            {
                dataGridView1.Invoke(new ClearRowsDelegate(() =>
                {
                    dataGridView1.Rows.Clear();
                }));
            }
            else
            {
                // 直接访问DataGridView对象
                dataGridView1.Rows.Clear();
            }
            Thread.Sleep(100);
            while (index <= SlaveNum)
            {
                if (RuningType != RuningType.Runing) break;
                byte[] dataBytes = new byte[] { (byte)index };
                e002 = new STMEntity_HAS() { ADR = this.Addr_byte, CMD = 0x66, DataContent = dataBytes };
                while (true)
                {
                    msg = IsEnglish ? "【step6】" : "【第6步】";
                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                    msg = IsEnglish ? "Check Slave..." : "查询从机信息...";
                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                    tryNum_step6++;
                    if (!this.PortWrite(e002.GetFrameBytes)) //串口发送数据
                    {
                        msg = IsEnglish ? "Upgrade Failure: Check Slave Failure." : "查询从机信息失败。";
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        this.My_UiMethod.MessageBox(this, msg);
                        return;
                    }
                    if (!this.Analysis(ref msg)) //只要返回成功退出循环
                    {
                        if (tryNum_step6 < 3)
                        {
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");
                            string msgTemp = string.Format(IsEnglish ? "{0} Retrying {1} ..." : "{0}正在重试 第{1}次……", msg, tryNum_step6);
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msgTemp);
                            Thread.Sleep(50);
                            continue;
                        }
                        else
                        {
                            msg = (IsEnglish ? "Response error when check slave command.\r\n" : "升级失败：发送 查询从机 时响应错误。\r\n") + msg;
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                            this.My_UiMethod.MessageBox(this, msg);
                            return;
                        }
                    }
                    break;
                }
                index++;
                Thread.Sleep(1 * 1000);
            }
            // Same forwarding progress poll as the Check button, ending on ForwardStatus or when
            // the run is stopped.
            ForwardStatus = false;
            while (!ForwardStatus)
            {
                if (RuningType != RuningType.Runing) break;
                byte[] dataBytes007 = new byte[0];
                STMEntity_HAS e003 = new STMEntity_HAS() { ADR = this.Addr_byte, CMD = 0x67, DataContent = dataBytes007 };
                while (true)
                {
                    msg = IsEnglish ? "【step7】" : "【第7步】";
                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                    msg = IsEnglish ? "Forward progress query sending..." : "发送转发进度查询指令...";
                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                    tryNum_step7++;
                    this.PortWrite(e003.GetFrameBytes); //串口发送数据
                    if (!this.Analysis(ref msg)) //只要返回成功退出循环
                    {
                        if (tryNum_step7 < 3)
                        {
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");
                            string msgTemp = string.Format(IsEnglish ? "{0} Retrying {1} ..." : "{0}正在重试 第{1}次……", msg, tryNum_step7);
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msgTemp);
                            Thread.Sleep(50);
                            continue;
                        }
                        else
                        {
                            msg = (IsEnglish ? "Response error when sending Forward progress query command.\r\n" : "升级失败：发送 转发进度查询 时响应错误。\r\n") + msg;
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        }

                    }
                    break;
                }
                Thread.Sleep(2 * 1000);
            }
            ForwardStatus = false;
            msg = IsEnglish ? "Check Slave Status" : "查询从机状态。";
            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
            Thread.Sleep(100);
            // Version poll; ends once a 0x68 reply lists one version per grid row, or when the run
            // is stopped.
            while (!ForwardStatus)
            {
                if (RuningType != RuningType.Runing) break;
     

                byte[] dataBytes008 = new byte[0];
                STMEntity_HAS e008 = new STMEntity_HAS() { ADR = this.Addr_byte, CMD = 0x68, DataContent = dataBytes008 };
                while (true)
                {
                    msg = IsEnglish ? "【step8】" : "【第8步】";
                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                    msg = IsEnglish ? "Check Slave Status..." : "查询从机升级状态...";
                    this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                    tryNum_step8++;
                    if (!this.PortWrite(e008.GetFrameBytes)) //串口发送数据
                    {
                        msg = IsEnglish ? "Upgrade Failure: Check Slave Failure." : "查询从机信息失败。";
                        this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        this.My_UiMethod.MessageBox(this, msg);
                    }
                    if (!this.Analysis(ref msg)) //只要返回成功退出循环
                    {
                        if (tryNum_step8 < 3)
                        {
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, "");
                            string msgTemp = string.Format(IsEnglish ? "{0} Retrying {1} ..." : "{0}正在重试 第{1}次……", msg, tryNum_step8);
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msgTemp);
                            Thread.Sleep(50);
                            continue;
                        }
                        else
                        {
                            msg = (IsEnglish ? "Response error when check slave command.\r\n" : "升级失败：发送 查询从机 时响应错误。\r\n") + msg;
                            this.My_UiMethod.SetListBoxAdd(this.lstbxMsg, msg);
                        }
                    }
                    break;
                }
                Thread.Sleep(2 * 1000);
            }
            // Reached once polling has ended.
            this.RuningType = RuningType.Success;
        }
        /// <summary>
        /// 退出升级
        /// </summary>
        private void UpgradeExit()
        {
            // Sends the finish frame 0x64 with isExit set (not logged, not retried) and waits up
            // to 2 seconds; the result is ignored.
            STMEntity e003 = new STMEntity { CMD = 0x64 };
            byte[] buffer4 = e003.SetBuff();
            this.PortWrite(buffer4, true); //串口发送数据
            string msg = "";
            this.Analysis(ref msg, 2);
        }
        /// <summary>
        /// 窗口关闭执行退出升级
        /// </summary>
        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while a run is active.
            if (this.RuningType == RuningType.Runing)
            {
                string msg = IsEnglish ? "In the process of upgrading, \r\n      no exit is allowed." : "正在升级中，不允许退出";
                this.My_UiMethod.MessageBox(this, msg, "Exit");
                e.Cancel = true;
            }
            else
            {
                // IsClosed is set first, so the Analysis call inside UpgradeExit stops waiting at
                // once.
                this.IsClosed = true;
                UpgradeExit();
                Application.ExitThread();
                // Ends the whole process, including any pool thread still running.
                Environment.Exit(Environment.ExitCode);
            }
        }
 
        private void TxtPwd_TextChanged(object sender, EventArgs e)
        {
            // Compares the trimmed, lower-cased text with two fixed strings. The first gives
            // Custom access (upgrade and check buttons, compact height); the second gives
            // Superadmin access (log, clear, export and, once a P file was loaded, the option
            // checkboxes). Any other text hides them all.
            string pwd = this.txtPwd.Text.Trim().ToLower();
            var IsShowAll = pwd == "<custom-password>";
            if (IsShowAll)
            {
                this.LoginUserType = UserType.Custom;
                this.Height = 543;
            }
            else
            {
                IsShowAll = pwd == "<admin-password>";
                this.LoginUserType = IsShowAll ? UserType.Superadmin : UserType.None;
                // One chained assignment shows or hides the four log controls together.
                this.btnExport.Visible = this.btnMsgClear.Visible = this.label2.Visible = this.lstbxMsg.Visible = IsShowAll;
                this.IsShowMsgBox = IsShowAll;
                this.Height = IsShowAll ? 693 : 543;
                if (this.isp)
                {
                    this.tblSelect.Visible = IsShowAll;
                    // With the option row also shown the window needs 743 instead of 693.
                    this.Height = IsShowAll ? 743 : 543;
                }
            }
            this.btnUpdate.Visible = IsShowAll;
            this.btnOpen.Visible = IsShowAll;
            // Green marks an accepted password.
            this.txtPwd.BackColor = IsShowAll ? Color.Green : Color.FromArgb(255, 192, 128);
        }
        private void BtnPwdClear_Click(object sender, EventArgs e)
        {

            this.txtPwd.Text = "";
            this.txtPwd.Focus();
        }
        private void BtnMsgClear_Click(object sender, EventArgs e)
        {

            this.lstbxMsg.Items.Clear();
        }

        private void CmbxLanguge_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 1 is English; the flag is copied into My_UiMethod so texts built there and in
            // Analysis follow it.
            this.IsEnglish = this.cmbxLanguge.SelectedIndex == 1;
            this.My_UiMethod.IsEnglish = this.IsEnglish;
            this.LoadLanguge();
        }

        private void LoadLanguge()
        {
            #region 语言识别文本
            this.lblLanguge.Text = IsEnglish ? "Language:" : "界面语言:";
            this.lblSuccessNumLbl.Text = IsEnglish ? "Succeeded count:" : "已成功数:";
            // The flash button text depends on whether flashing is running.
            if (this.IsFinding)
            {
                this.btnFind.Text = IsEnglish ? "Stop" : "停止闪灯";
            }
            else
            {
                this.btnFind.Text = IsEnglish ? "Flash light" : "闪灯找线";
            }

            this.lblCMM.Text = IsEnglish ? "COMM:" : "连接通讯:";
            this.lblPort.Text = IsEnglish ? "Serial port" : "串口";
            this.label1.Text = IsEnglish ? "Parity" : "校验位";
            this.lblRate.Text = IsEnglish ? "Baud rate" : "波特率";
            this.lblAdr.Text = IsEnglish ? "ADDR" : "主板地址";
            this.lblBinFile.Text = IsEnglish ? "BIN file:\r\n(Draggable)" : "BIN文件:\r\n(可拖拽)";
            this.lblPwd.Text = IsEnglish ? "Password:" : "密码:";
            this.lblProgress.Text = IsEnglish ? "Progress:" : "进度:";
            this.label2.Text = IsEnglish ? "Message:" : "消息:";
            this.label21.Text = IsEnglish ? "Slave Progress:" : "从机进度:";
            // Clears any status text still shown in the old language.
            this.lblPercent.Text = "";
            this.btnFileOpen.Text = IsEnglish ? "Browse..." : "浏览...";
            this.btnPwdClear.Text = IsEnglish ? "Clear" : "清空";
            this.btnUpdate.Text = IsEnglish ? "Upgrade" : "升级";
            this.btn_Stop.Text =  IsEnglish ? "Stop" : "强制停止";
            this.btnOpen.Text = IsEnglish ? "Check" : "查询进度";
            this.btnMsgClear.Text = IsEnglish ? "Clear" : "清空";
            this.btnExport.Text = IsEnglish ? "Export" : "导出记录";
            // Only the index, version and status headers are translated; the SN header keeps its
            // designer text.
            dataGridView1.Columns[0].HeaderText = IsEnglish ? "Index" : "序号";
            dataGridView1.Columns[2].HeaderText = IsEnglish ? "Version" : "版本号";
            dataGridView1.Columns[3].HeaderText = IsEnglish ? "Progress" : "进度";
            #endregion
        }

        private void BtnExport_Click(object sender, EventArgs e)
        {
            // Writes the file path, the window title and every log line to a text file chosen by
            // the user.
            if (lstbxMsg.Items.Count < 1)
            {
                string msg = IsEnglish ? "Faild: no data found." : "操作失败：无可导出的数据";
                this.My_UiMethod.MessageBox(this, msg);
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                Title = IsEnglish ? "Save file" : "保存文件",
                //保存时的类型筛选

                Filter = string.Format("{0}(*.txt) |*.txt",
                (IsEnglish ? "txt" : "txt")), //设置文件保存的类型
                FilterIndex = 1,
                FileName = "BMS Upgrade"

            };
            DialogResult dr = saveFileDialog.ShowDialog();
            if (dr != DialogResult.OK)
            {
                return;
            }
            string fileName = saveFileDialog.FileName;
            // An existing file is deleted first, so each export starts a new file.
            if (File.Exists(fileName)) File.Delete(fileName); //原文件存在先删除
            FileStream fs;
            if (!File.Exists(fileName))
                fs = new FileStream(fileName, FileMode.CreateNew);
            else
                fs = new FileStream(fileName, FileMode.Append);
            StreamWriter sw = new StreamWriter(fs);
            sw.WriteLine(this.txtPath.Text);
            sw.WriteLine("Tools:" + this.Text);
            sw.WriteLine("");
            foreach (object r in lstbxMsg.Items)
            {
                sw.WriteLine(r);
            }
            sw.WriteLine("");
            sw.Close();
            string msg1 = IsEnglish ? "Export success." : "导出成功";
            this.My_UiMethod.MessageBox(this, msg1);
        }

        /// <summary>
        /// Toggles the flashing-light writer. A port that Open_byBtn holds (Check leaves it open) is
        /// let go first; the port is then opened directly, not through Open_byBtn, so the combo
        /// boxes stay enabled and IsBtnOpened stays false.
        /// </summary>
        private void BtnFind_Click(object sender, EventArgs e)
        {
            //COMM
            if (!this.IsFinding)
            {
                try
                {
                    this.IsFinding = true;
                    if (this.IsBtnOpened) this.Close_byBtn();
                    this.serialPort1.PortName = this.cmbxPort.SelectedItem?.ToString() ?? "";
                    // With no baud selected Convert.ToInt32 gives 0, the BaudRate setter throws
                    // and the catch resets the state.
                    this.serialPort1.BaudRate = Convert.ToInt32(this.cmbxBaudRate.SelectedItem);
                    this.serialPort1.Open();
                    this.btnFind.Text = IsEnglish ? "Stop" : "停止闪灯";
                    ThreadPool.QueueUserWorkItem(_ => FindCom());
                }
                catch (Exception ec)
                {
                    this.IsFinding = false;
                    try
                    {
                        if (this.serialPort1.IsOpen) this.serialPort1.Close();
                    }
                    catch { }
                    this.My_UiMethod.MessageBox(this, ec.Message, "Message");
                }
            }
            else
            {
                // Stopping only clears the flag; the 200 ms pause lets FindCom, which checks it
                // every 150 ms, close the port before a caller such as BtnUpdate_Click reopens it.
                this.IsFinding = false;
                Thread.Sleep(200);
            }
        }
        /// <summary>
        /// Writes 51 zero bytes every 150 ms while IsFinding is set; a write error ends the loop
        /// early. On leaving it closes the port, clears the flag and restores the button text.
        /// </summary>
        private void FindCom()
        {
            byte[] data = new byte[51];
            while (this.IsFinding)
            {
                Thread.Sleep(150);
                try
                {
                    if (this.serialPort1.IsOpen) this.serialPort1.Write(data, 0, data.Length);
                }
                catch
                {
                    break;
                }
            }

            try
            {
                if (this.serialPort1.IsOpen) this.serialPort1.Close();
            }
            catch { }
            finally
            {
                this.IsFinding = false;
                this.My_UiMethod.SetControlText(this.btnFind, IsEnglish ? "Flash light" : "闪灯找线");
            }

        }

        private void TxtPath_DragEnter(object sender, DragEventArgs e)
        {
            // Accepts only file drops, shown with the link cursor.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Link;
            else
                e.Effect = DragDropEffects.None;
        }

        private void TxtPath_DragDrop(object sender, DragEventArgs e)
        {
            // Only the first dropped file is used; the extension check ignores case.
            var path0 = ((Array)e.Data.GetData(DataFormats.FileDrop)).GetValue(0).ToString();
            if (!path0.ToLower().EndsWith(".bin"))
            {
                this.My_UiMethod.SetControlText(this.lblPercent, "");
                this.My_UiMethod.SetControlText(this.txtPath, "");
                string msg = IsEnglish ? "Import failed, not bin file" : "导入失败，不是BIN文件";
                this.My_UiMethod.MessageBox(this, msg);
                return;
            }
            ImportFile(path0);
        }

        private void TxtPwd_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.txtPwd.Text = "";
            this.txtPwd.Focus();
        }

        private void TxtPath_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Help text listing the type letters; it is shown in Chinese whatever the language
            // setting.
            var msg = "";
            msg += "普通232/485协议：升级主板，BIN文件以P开头\r\n";
            msg += "普通232/485协议：升级从板，BIN文件以R开头\r\n";
            msg += "MODBUS协议：升级主板，BIN文件以M开头\r\n";
            msg += "MODBUS协议：升级从板，BIN文件以G开头\r\n";
            msg += "MODBUS协议：升级旧版本的GPS小板，BIN文件以K开头\r\n";
            msg += "MODBUS协议：升级从板，单独升级小板，不需与主板握手，BIN文件以L开头\r\n";
            MessageBox.Show(this, msg, "升级说明");
        }

        private void ComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 1 to 4 maps to Odd, Even, Mark and Space; any other index, including -1, gives
            // None.
            switch (comboBox1.SelectedIndex)
            {
                default:
                    MyParity = Parity.None;
                    break;
                case 1:
                    MyParity = Parity.Odd;
                    break;
                case 2:
                    MyParity = Parity.Even;
                    break;
                case 3:
                    MyParity = Parity.Mark;
                    break;
                case 4:
                    MyParity = Parity.Space;
                    break;
            }


        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The pack query and polling loops stop on Exit; the content transfer loops only watch
            // IsClosed and do not stop here.
            RuningType = RuningType.Exit;
        }
    }
}
