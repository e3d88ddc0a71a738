namespace BMS_Upgrade
{
    partial class FrmMain
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.pbar = new System.Windows.Forms.ProgressBar();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.btn_Stop = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.lblBinFile = new System.Windows.Forms.Label();
            this.lblProgress = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tbpnlCmm = new System.Windows.Forms.TableLayoutPanel();
            this.cmbxPort = new System.Windows.Forms.ComboBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.lblRate = new System.Windows.Forms.Label();
            this.cmbxBaudRate = new System.Windows.Forms.ComboBox();
            this.lblAdr = new System.Windows.Forms.Label();
            this.cmbxAdr = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.cmbxLanguge = new System.Windows.Forms.ComboBox();
            this.lblPercent = new System.Windows.Forms.Label();
            this.txtPath = new System.Windows.Forms.TextBox();
            this.lblPwd = new System.Windows.Forms.Label();
            this.txtPwd = new System.Windows.Forms.TextBox();
            this.btnPwdClear = new System.Windows.Forms.Button();
            this.lstbxMsg = new System.Windows.Forms.ListBox();
            this.lblCMM = new System.Windows.Forms.Label();
            this.lblLanguge = new System.Windows.Forms.Label();
            this.btnExport = new System.Windows.Forms.Button();
            this.lblSuccessNumLbl = new System.Windows.Forms.Label();
            this.lblSuccessNum = new System.Windows.Forms.Label();
            this.btnFind = new System.Windows.Forms.Button();
            this.label21 = new System.Windows.Forms.Label();
            this.btnFileOpen = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.Index = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PACKSN = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Version = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnOpen = new System.Windows.Forms.Button();
            this.btnMsgClear = new System.Windows.Forms.Button();
            this.tblSelect = new System.Windows.Forms.TableLayoutPanel();
            this.chkCapacity = new System.Windows.Forms.CheckBox();
            this.chkNTC = new System.Windows.Forms.CheckBox();
            this.chkDefaultRestore = new System.Windows.Forms.CheckBox();
            this.chkDefaultProtocol = new System.Windows.Forms.CheckBox();
            this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tbpnlCmm.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.tblSelect.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbar
            // 
            this.pbar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.SetColumnSpan(this.pbar, 4);
            this.pbar.Location = new System.Drawing.Point(110, 416);
            this.pbar.Margin = new System.Windows.Forms.Padding(0);
            this.pbar.Name = "pbar";
            this.pbar.Size = new System.Drawing.Size(739, 44);
            this.pbar.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AllowDrop = true;
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 8;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 75F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.btn_Stop, 6, 8);
            this.tableLayoutPanel1.Controls.Add(this.label2, 1, 12);
            this.tableLayoutPanel1.Controls.Add(this.pbar, 2, 7);
            this.tableLayoutPanel1.Controls.Add(this.lblBinFile, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblProgress, 1, 7);
            this.tableLayoutPanel1.Controls.Add(this.groupBox1, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.btnUpdate, 6, 7);
            this.tableLayoutPanel1.Controls.Add(this.cmbxLanguge, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblPercent, 2, 6);
            this.tableLayoutPanel1.Controls.Add(this.txtPath, 2, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblPwd, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.txtPwd, 2, 4);
            this.tableLayoutPanel1.Controls.Add(this.btnPwdClear, 6, 4);
            this.tableLayoutPanel1.Controls.Add(this.lstbxMsg, 2, 12);
            this.tableLayoutPanel1.Controls.Add(this.lblCMM, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblLanguge, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnExport, 6, 12);
            this.tableLayoutPanel1.Controls.Add(this.lblSuccessNumLbl, 4, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblSuccessNum, 5, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnFind, 6, 2);
            this.tableLayoutPanel1.Controls.Add(this.label21, 1, 8);
            this.tableLayoutPanel1.Controls.Add(this.btnFileOpen, 6, 3);
            this.tableLayoutPanel1.Controls.Add(this.dataGridView1, 2, 8);
            this.tableLayoutPanel1.Controls.Add(this.btnOpen, 6, 9);
            this.tableLayoutPanel1.Controls.Add(this.btnMsgClear, 6, 10);
            this.tableLayoutPanel1.Controls.Add(this.tblSelect, 1, 11);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(7, 3);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 14;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 12F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 51F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 8F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1090, 1064);
            this.tableLayoutPanel1.TabIndex = 2;
            this.tableLayoutPanel1.DragDrop += new System.Windows.Forms.DragEventHandler(this.TxtPath_DragDrop);
            this.tableLayoutPanel1.DragEnter += new System.Windows.Forms.DragEventHandler(this.TxtPath_DragEnter);
            // 
            // btn_Stop
            // 
            this.btn_Stop.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Stop.AutoSize = true;
            this.btn_Stop.BackColor = System.Drawing.Color.IndianRed;
            this.btn_Stop.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btn_Stop.FlatAppearance.BorderSize = 0;
            this.btn_Stop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Stop.Font = new System.Drawing.Font("微软雅黑", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btn_Stop.ForeColor = System.Drawing.Color.White;
            this.btn_Stop.Location = new System.Drawing.Point(854, 468);
            this.btn_Stop.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.btn_Stop.Name = "btn_Stop";
            this.btn_Stop.Size = new System.Drawing.Size(243, 59);
            this.btn_Stop.TabIndex = 12;
            this.btn_Stop.Text = "强制停止";
            this.btn_Stop.UseVisualStyleBackColor = false;
            this.btn_Stop.Click += new System.EventHandler(this.button1_Click);
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("微软雅黑", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label2.Location = new System.Drawing.Point(0, 799);
            this.label2.Margin = new System.Windows.Forms.Padding(5, 2, 0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(110, 30);
            this.label2.TabIndex = 11;
            this.label2.Text = "Message:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.label2.Visible = false;
            // 
            // lblBinFile
            // 
            this.lblBinFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblBinFile.AutoSize = true;
            this.lblBinFile.Font = new System.Drawing.Font("微软雅黑", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblBinFile.Location = new System.Drawing.Point(15, 193);
            this.lblBinFile.Margin = new System.Windows.Forms.Padding(5, 4, 0, 4);
            this.lblBinFile.Name = "lblBinFile";
            this.lblBinFile.Size = new System.Drawing.Size(95, 30);
            this.lblBinFile.TabIndex = 2;
            this.lblBinFile.Text = "BIN file:";
            this.lblBinFile.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblProgress
            // 
            this.lblProgress.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblProgress.AutoSize = true;
            this.lblProgress.Font = new System.Drawing.Font("微软雅黑", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblProgress.Location = new System.Drawing.Point(3, 423);
            this.lblProgress.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(107, 30);
            this.lblProgress.TabIndex = 2;
            this.lblProgress.Text = "Progress:";
            this.lblProgress.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.SetColumnSpan(this.groupBox1, 4);
            this.groupBox1.Controls.Add(this.tbpnlCmm);
            this.groupBox1.Location = new System.Drawing.Point(110, 53);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.groupBox1.Size = new System.Drawing.Size(739, 132);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            // 
            // tbpnlCmm
            // 
            this.tbpnlCmm.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbpnlCmm.ColumnCount = 7;
            this.tbpnlCmm.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tbpnlCmm.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tbpnlCmm.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tbpnlCmm.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 15F));
            this.tbpnlCmm.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tbpnlCmm.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tbpnlCmm.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tbpnlCmm.Controls.Add(this.cmbxPort, 2, 1);
            this.tbpnlCmm.Controls.Add(this.lblPort, 0, 1);
            this.tbpnlCmm.Controls.Add(this.lblRate, 4, 1);
            this.tbpnlCmm.Controls.Add(this.cmbxBaudRate, 5, 1);
            this.tbpnlCmm.Controls.Add(this.lblAdr, 4, 2);
            this.tbpnlCmm.Controls.Add(this.cmbxAdr, 5, 2);
            this.tbpnlCmm.Controls.Add(this.label1, 1, 2);
            this.tbpnlCmm.Controls.Add(this.comboBox1, 2, 2);
            this.tbpnlCmm.Cursor = System.Windows.Forms.Cursors.Default;
            this.tbpnlCmm.Location = new System.Drawing.Point(9, 20);
            this.tbpnlCmm.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.tbpnlCmm.Name = "tbpnlCmm";
            this.tbpnlCmm.RowCount = 4;
            this.tbpnlCmm.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tbpnlCmm.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tbpnlCmm.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tbpnlCmm.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tbpnlCmm.Size = new System.Drawing.Size(725, 104);
            this.tbpnlCmm.TabIndex = 0;
            // 
            // cmbxPort
            // 
            this.cmbxPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbxPort.BackColor = System.Drawing.Color.White;
            this.cmbxPort.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmbxPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbxPort.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cmbxPort.FormattingEnabled = true;
            this.cmbxPort.Location = new System.Drawing.Point(209, 18);
            this.cmbxPort.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.cmbxPort.Name = "cmbxPort";
            this.cmbxPort.Size = new System.Drawing.Size(119, 30);
            this.cmbxPort.TabIndex = 4;
            // 
            // lblPort
            // 
            this.lblPort.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblPort.AutoSize = true;
            this.tbpnlCmm.SetColumnSpan(this.lblPort, 2);
            this.lblPort.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblPort.Location = new System.Drawing.Point(73, 22);
            this.lblPort.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(131, 22);
            this.lblPort.TabIndex = 2;
            this.lblPort.Text = "Serial port";
            this.lblPort.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblRate
            // 
            this.lblRate.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblRate.AutoSize = true;
            this.lblRate.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblRate.Location = new System.Drawing.Point(353, 22);
            this.lblRate.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblRate.Name = "lblRate";
            this.lblRate.Size = new System.Drawing.Size(109, 22);
            this.lblRate.TabIndex = 2;
            this.lblRate.Text = "Baud rate";
            this.lblRate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cmbxBaudRate
            // 
            this.cmbxBaudRate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbxBaudRate.BackColor = System.Drawing.Color.White;
            this.cmbxBaudRate.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmbxBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbxBaudRate.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cmbxBaudRate.FormattingEnabled = true;
            this.cmbxBaudRate.Items.AddRange(new object[] {
            "1200",
            "2400",
            "4800",
            "9600",
            "14400",
            "19200",
            "38400",
            "57600",
            "115200"});
            this.cmbxBaudRate.Location = new System.Drawing.Point(472, 18);
            this.cmbxBaudRate.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.cmbxBaudRate.Name = "cmbxBaudRate";
            this.cmbxBaudRate.Size = new System.Drawing.Size(119, 30);
            this.cmbxBaudRate.TabIndex = 4;
            this.cmbxBaudRate.SelectedIndexChanged += new System.EventHandler(this.CmbxBaudRate_SelectedIndexChanged);
            // 
            // lblAdr
            // 
            this.lblAdr.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblAdr.AutoSize = true;
            this.lblAdr.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblAdr.Location = new System.Drawing.Point(413, 60);
            this.lblAdr.Margin = new System.Windows.Forms.Padding(0);
            this.lblAdr.Name = "lblAdr";
            this.lblAdr.Size = new System.Drawing.Size(54, 22);
            this.lblAdr.TabIndex = 2;
            this.lblAdr.Text = "ADDR";
            this.lblAdr.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cmbxAdr
            // 
            this.cmbxAdr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbxAdr.BackColor = System.Drawing.Color.White;
            this.cmbxAdr.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmbxAdr.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbxAdr.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cmbxAdr.FormattingEnabled = true;
            this.cmbxAdr.Location = new System.Drawing.Point(472, 56);
            this.cmbxAdr.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.cmbxAdr.Name = "cmbxAdr";
            this.cmbxAdr.Size = new System.Drawing.Size(119, 30);
            this.cmbxAdr.TabIndex = 4;
            this.cmbxAdr.SelectedIndexChanged += new System.EventHandler(this.CmbxAdr_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(128, 60);
            this.label1.Margin = new System.Windows.Forms.Padding(0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(76, 22);
            this.label1.TabIndex = 2;
            this.label1.Text = "Parity";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // comboBox1
            // 
            this.comboBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox1.BackColor = System.Drawing.Color.White;
            this.comboBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "None",
            "Odd",
            "Even",
            "Mark",
            "Space"});
            this.comboBox1.Location = new System.Drawing.Point(209, 56);
            this.comboBox1.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(119, 30);
            this.comboBox1.TabIndex = 4;
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(this.ComboBox1_SelectedIndexChanged);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUpdate.AutoSize = true;
            this.btnUpdate.BackColor = System.Drawing.Color.DodgerBlue;
            this.btnUpdate.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnUpdate.FlatAppearance.BorderSize = 0;
            this.btnUpdate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnUpdate.Font = new System.Drawing.Font("微软雅黑", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnUpdate.ForeColor = System.Drawing.Color.White;
            this.btnUpdate.Location = new System.Drawing.Point(854, 415);
            this.btnUpdate.Margin = new System.Windows.Forms.Padding(5, 2, 5, 2);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(243, 47);
            this.btnUpdate.TabIndex = 3;
            this.btnUpdate.Text = "Upgrade";
            this.btnUpdate.UseVisualStyleBackColor = false;
            this.btnUpdate.Visible = false;
            this.btnUpdate.Click += new System.EventHandler(this.BtnUpdate_Click);
            // 
            // cmbxLanguge
            // 
            this.cmbxLanguge.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.cmbxLanguge.BackColor = System.Drawing.Color.White;
            this.cmbxLanguge.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cmbxLanguge.DropDownHeight = 111;
            this.cmbxLanguge.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbxLanguge.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cmbxLanguge.FormattingEnabled = true;
            this.cmbxLanguge.IntegralHeight = false;
            this.cmbxLanguge.Items.AddRange(new object[] {
            "简体中文",
            "English"});
            this.cmbxLanguge.Location = new System.Drawing.Point(110, 16);
            this.cmbxLanguge.Margin = new System.Windows.Forms.Padding(0, 4, 5, 4);
            this.cmbxLanguge.Name = "cmbxLanguge";
            this.cmbxLanguge.Size = new System.Drawing.Size(171, 32);
            this.cmbxLanguge.TabIndex = 5;
            this.cmbxLanguge.SelectedIndexChanged += new System.EventHandler(this.CmbxLanguge_SelectedIndexChanged);
            // 
            // lblPercent
            // 
            this.lblPercent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.SetColumnSpan(this.lblPercent, 4);
            this.lblPercent.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblPercent.ForeColor = System.Drawing.Color.DodgerBlue;
            this.lblPercent.Location = new System.Drawing.Point(115, 380);
            this.lblPercent.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblPercent.Name = "lblPercent";
            this.lblPercent.Size = new System.Drawing.Size(729, 33);
            this.lblPercent.TabIndex = 1;
            this.lblPercent.Text = "0/100";
            this.lblPercent.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // txtPath
            // 
            this.txtPath.AllowDrop = true;
            this.txtPath.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPath.BackColor = System.Drawing.Color.WhiteSmoke;
            this.txtPath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtPath.CausesValidation = false;
            this.tableLayoutPanel1.SetColumnSpan(this.txtPath, 4);
            this.txtPath.Font = new System.Drawing.Font("宋体", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtPath.Location = new System.Drawing.Point(110, 193);
            this.txtPath.Margin = new System.Windows.Forms.Padding(0, 4, 0, 4);
            this.txtPath.Multiline = true;
            this.txtPath.Name = "txtPath";
            this.txtPath.ReadOnly = true;
            this.txtPath.Size = new System.Drawing.Size(739, 68);
            this.txtPath.TabIndex = 6;
            this.txtPath.DragDrop += new System.Windows.Forms.DragEventHandler(this.TxtPath_DragDrop);
            this.txtPath.DragEnter += new System.Windows.Forms.DragEventHandler(this.TxtPath_DragEnter);
            this.txtPath.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.TxtPath_MouseDoubleClick);
            // 
            // lblPwd
            // 
            this.lblPwd.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblPwd.AutoSize = true;
            this.lblPwd.Font = new System.Drawing.Font("微软雅黑", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblPwd.Location = new System.Drawing.Point(-6, 289);
            this.lblPwd.Margin = new System.Windows.Forms.Padding(5, 4, 0, 4);
            this.lblPwd.Name = "lblPwd";
            this.lblPwd.Size = new System.Drawing.Size(116, 30);
            this.lblPwd.TabIndex = 2;
            this.lblPwd.Text = "Password:";
            this.lblPwd.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtPwd
            // 
            this.txtPwd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPwd.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(128)))));
            this.txtPwd.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tableLayoutPanel1.SetColumnSpan(this.txtPwd, 4);
            this.txtPwd.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtPwd.Location = new System.Drawing.Point(110, 284);
            this.txtPwd.Margin = new System.Windows.Forms.Padding(0);
            this.txtPwd.MaxLength = 20;
            this.txtPwd.Name = "txtPwd";
            this.txtPwd.Size = new System.Drawing.Size(739, 39);
            this.txtPwd.TabIndex = 9;
            this.txtPwd.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtPwd.UseSystemPasswordChar = true;
            this.txtPwd.WordWrap = false;
            this.txtPwd.TextChanged += new System.EventHandler(this.TxtPwd_TextChanged);
            this.txtPwd.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.TxtPwd_MouseDoubleClick);
            // 
            // btnPwdClear
            // 
            this.btnPwdClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPwdClear.AutoSize = true;
            this.btnPwdClear.BackColor = System.Drawing.Color.White;
            this.btnPwdClear.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnPwdClear.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPwdClear.Font = new System.Drawing.Font("微软雅黑", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnPwdClear.ForeColor = System.Drawing.Color.Black;
            this.btnPwdClear.Location = new System.Drawing.Point(854, 269);
            this.btnPwdClear.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.btnPwdClear.Name = "btnPwdClear";
            this.btnPwdClear.Size = new System.Drawing.Size(243, 70);
            this.btnPwdClear.TabIndex = 3;
            this.btnPwdClear.Text = "Clear";
            this.btnPwdClear.UseVisualStyleBackColor = false;
            this.btnPwdClear.Click += new System.EventHandler(this.BtnPwdClear_Click);
            // 
            // lstbxMsg
            // 
            this.lstbxMsg.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstbxMsg.BackColor = System.Drawing.Color.White;
            this.lstbxMsg.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tableLayoutPanel1.SetColumnSpan(this.lstbxMsg, 4);
            this.lstbxMsg.Font = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lstbxMsg.FormattingEnabled = true;
            this.lstbxMsg.HorizontalExtent = 5000;
            this.lstbxMsg.HorizontalScrollbar = true;
            this.lstbxMsg.ItemHeight = 22;
            this.lstbxMsg.Location = new System.Drawing.Point(110, 799);
            this.lstbxMsg.Margin = new System.Windows.Forms.Padding(0, 2, 0, 4);
            this.lstbxMsg.Name = "lstbxMsg";
            this.lstbxMsg.ScrollAlwaysVisible = true;
            this.lstbxMsg.Size = new System.Drawing.Size(739, 244);
            this.lstbxMsg.TabIndex = 8;
            this.lstbxMsg.Visible = false;
            // 
            // lblCMM
            // 
            this.lblCMM.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCMM.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.lblCMM, 2);
            this.lblCMM.Font = new System.Drawing.Font("微软雅黑", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblCMM.Location = new System.Drawing.Point(33, 65);
            this.lblCMM.Margin = new System.Windows.Forms.Padding(5, 12, 0, 0);
            this.lblCMM.Name = "lblCMM";
            this.lblCMM.Size = new System.Drawing.Size(77, 30);
            this.lblCMM.TabIndex = 7;
            this.lblCMM.Text = "CMM:";
            this.lblCMM.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblLanguge
            // 
            this.lblLanguge.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblLanguge.AutoSize = true;
            this.lblLanguge.Font = new System.Drawing.Font("微软雅黑", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblLanguge.Location = new System.Drawing.Point(1, 17);
            this.lblLanguge.Margin = new System.Windows.Forms.Padding(5, 4, 0, 4);
            this.lblLanguge.Name = "lblLanguge";
            this.lblLanguge.Size = new System.Drawing.Size(109, 30);
            this.lblLanguge.TabIndex = 7;
            this.lblLanguge.Text = "Languge:";
            this.lblLanguge.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnExport
            // 
            this.btnExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExport.AutoSize = true;
            this.btnExport.BackColor = System.Drawing.Color.White;
            this.btnExport.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnExport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnExport.Font = new System.Drawing.Font("微软雅黑", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnExport.ForeColor = System.Drawing.Color.Black;
            this.btnExport.Location = new System.Drawing.Point(854, 894);
            this.btnExport.Margin = new System.Windows.Forms.Padding(5, 9, 5, 4);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(243, 70);
            this.btnExport.TabIndex = 3;
            this.btnExport.Text = "Export";
            this.btnExport.UseVisualStyleBackColor = false;
            this.btnExport.Visible = false;
            this.btnExport.Click += new System.EventHandler(this.BtnExport_Click);
            // 
            // lblSuccessNumLbl
            // 
            this.lblSuccessNumLbl.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.lblSuccessNumLbl.AutoSize = true;
            this.lblSuccessNumLbl.Font = new System.Drawing.Font("微软雅黑", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSuccessNumLbl.Location = new System.Drawing.Point(743, 17);
            this.lblSuccessNumLbl.Margin = new System.Windows.Forms.Padding(5, 4, 0, 4);
            this.lblSuccessNumLbl.Name = "lblSuccessNumLbl";
            this.lblSuccessNumLbl.Size = new System.Drawing.Size(106, 30);
            this.lblSuccessNumLbl.TabIndex = 7;
            this.lblSuccessNumLbl.Text = "已成功数:";
            this.lblSuccessNumLbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblSuccessNumLbl.Visible = false;
            // 
            // lblSuccessNum
            // 
            this.lblSuccessNum.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblSuccessNum.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.lblSuccessNum, 2);
            this.lblSuccessNum.Font = new System.Drawing.Font("宋体", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblSuccessNum.ForeColor = System.Drawing.Color.Black;
            this.lblSuccessNum.Location = new System.Drawing.Point(849, 16);
            this.lblSuccessNum.Margin = new System.Windows.Forms.Padding(0, 4, 5, 4);
            this.lblSuccessNum.Name = "lblSuccessNum";
            this.lblSuccessNum.Size = new System.Drawing.Size(32, 33);
            this.lblSuccessNum.TabIndex = 7;
            this.lblSuccessNum.Text = "0";
            this.lblSuccessNum.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblSuccessNum.Visible = false;
            // 
            // btnFind
            // 
            this.btnFind.AutoSize = true;
            this.btnFind.BackColor = System.Drawing.Color.DodgerBlue;
            this.btnFind.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnFind.FlatAppearance.BorderSize = 0;
            this.btnFind.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnFind.Font = new System.Drawing.Font("微软雅黑", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnFind.ForeColor = System.Drawing.Color.White;
            this.btnFind.Location = new System.Drawing.Point(854, 63);
            this.btnFind.Margin = new System.Windows.Forms.Padding(5, 10, 5, 4);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new System.Drawing.Size(243, 66);
            this.btnFind.TabIndex = 3;
            this.btnFind.Text = "Flash light";
            this.btnFind.UseVisualStyleBackColor = false;
            this.btnFind.Click += new System.EventHandler(this.BtnFind_Click);
            // 
            // label21
            // 
            this.label21.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label21.AutoSize = true;
            this.label21.Font = new System.Drawing.Font("微软雅黑", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label21.Location = new System.Drawing.Point(0, 466);
            this.label21.Margin = new System.Windows.Forms.Padding(5, 2, 0, 0);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(110, 30);
            this.label21.TabIndex = 2;
            this.label21.Text = "Message:";
            this.label21.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // btnFileOpen
            // 
            this.btnFileOpen.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFileOpen.AutoSize = true;
            this.btnFileOpen.BackColor = System.Drawing.Color.DodgerBlue;
            this.btnFileOpen.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnFileOpen.FlatAppearance.BorderSize = 0;
            this.btnFileOpen.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnFileOpen.Font = new System.Drawing.Font("微软雅黑", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnFileOpen.ForeColor = System.Drawing.Color.White;
            this.btnFileOpen.Location = new System.Drawing.Point(854, 193);
            this.btnFileOpen.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.btnFileOpen.Name = "btnFileOpen";
            this.btnFileOpen.Size = new System.Drawing.Size(243, 66);
            this.btnFileOpen.TabIndex = 3;
            this.btnFileOpen.Text = "Browse...";
            this.btnFileOpen.UseVisualStyleBackColor = false;
            this.btnFileOpen.Click += new System.EventHandler(this.BtnFileOpen_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Index,
            this.PACKSN,
            this.Version,
            this.Status});
            this.tableLayoutPanel1.SetColumnSpan(this.dataGridView1, 4);
            this.dataGridView1.Location = new System.Drawing.Point(115, 468);
            this.dataGridView1.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersWidth = 72;
            this.tableLayoutPanel1.SetRowSpan(this.dataGridView1, 3);
            this.dataGridView1.RowTemplate.Height = 23;
            this.dataGridView1.Size = new System.Drawing.Size(729, 226);
            this.dataGridView1.TabIndex = 10;
            // 
            // Index
            // 
            this.Index.FillWeight = 60F;
            this.Index.HeaderText = "序号";
            this.Index.MinimumWidth = 9;
            this.Index.Name = "Index";
            this.Index.ReadOnly = true;
            this.Index.Width = 40;
            // 
            // PACKSN
            // 
            this.PACKSN.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.PACKSN.FillWeight = 32.14285F;
            this.PACKSN.HeaderText = "PACK SN";
            this.PACKSN.MinimumWidth = 9;
            this.PACKSN.Name = "PACKSN";
            this.PACKSN.ReadOnly = true;
            // 
            // Version
            // 
            this.Version.HeaderText = "版本";
            this.Version.MinimumWidth = 9;
            this.Version.Name = "Version";
            this.Version.ReadOnly = true;
            this.Version.Width = 70;
            // 
            // Status
            // 
            this.Status.FillWeight = 167.8571F;
            this.Status.HeaderText = "升级状态";
            this.Status.MinimumWidth = 9;
            this.Status.Name = "Status";
            this.Status.ReadOnly = true;
            this.Status.Width = 90;
            // 
            // btnOpen
            // 
            this.btnOpen.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOpen.AutoSize = true;
            this.btnOpen.BackColor = System.Drawing.Color.DodgerBlue;
            this.btnOpen.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOpen.FlatAppearance.BorderSize = 0;
            this.btnOpen.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOpen.Font = new System.Drawing.Font("微软雅黑", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnOpen.ForeColor = System.Drawing.Color.White;
            this.btnOpen.Location = new System.Drawing.Point(854, 535);
            this.btnOpen.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new System.Drawing.Size(243, 66);
            this.btnOpen.TabIndex = 3;
            this.btnOpen.Text = "Check";
            this.btnOpen.UseVisualStyleBackColor = false;
            this.btnOpen.Visible = false;
            this.btnOpen.Click += new System.EventHandler(this.BtnOpen_Click);
            // 
            // btnMsgClear
            // 
            this.btnMsgClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.btnMsgClear.AutoSize = true;
            this.btnMsgClear.BackColor = System.Drawing.Color.White;
            this.btnMsgClear.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnMsgClear.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMsgClear.Font = new System.Drawing.Font("微软雅黑", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnMsgClear.ForeColor = System.Drawing.Color.Black;
            this.btnMsgClear.Location = new System.Drawing.Point(854, 615);
            this.btnMsgClear.Margin = new System.Windows.Forms.Padding(5, 2, 5, 4);
            this.btnMsgClear.Name = "btnMsgClear";
            this.btnMsgClear.Size = new System.Drawing.Size(243, 70);
            this.btnMsgClear.TabIndex = 3;
            this.btnMsgClear.Text = "Clear";
            this.btnMsgClear.UseVisualStyleBackColor = false;
            this.btnMsgClear.Visible = false;
            this.btnMsgClear.Click += new System.EventHandler(this.BtnMsgClear_Click);
            // 
            // tblSelect
            // 
            this.tblSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.tblSelect.ColumnCount = 5;
            this.tableLayoutPanel1.SetColumnSpan(this.tblSelect, 4);
            this.tblSelect.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblSelect.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblSelect.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 8F));
            this.tblSelect.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblSelect.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblSelect.Controls.Add(this.chkCapacity, 1, 0);
            this.tblSelect.Controls.Add(this.chkNTC, 3, 0);
            this.tblSelect.Controls.Add(this.chkDefaultRestore, 1, 1);
            this.tblSelect.Controls.Add(this.chkDefaultProtocol, 3, 1);
            this.tblSelect.Location = new System.Drawing.Point(-8, 701);
            this.tblSelect.Name = "tblSelect";
            this.tblSelect.RowCount = 2;
            this.tblSelect.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblSelect.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblSelect.Size = new System.Drawing.Size(854, 93);
            this.tblSelect.TabIndex = 13;
            this.tblSelect.Visible = false;
            // 
            // chkCapacity
            // 
            this.chkCapacity.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.chkCapacity.AutoSize = true;
            this.chkCapacity.Cursor = System.Windows.Forms.Cursors.Hand;
            this.chkCapacity.Font = new System.Drawing.Font("宋体", 11F);
            this.chkCapacity.Location = new System.Drawing.Point(202, 10);
            this.chkCapacity.Name = "chkCapacity";
            this.chkCapacity.Size = new System.Drawing.Size(146, 26);
            this.chkCapacity.TabIndex = 0;
            this.chkCapacity.Text = "恢复容量值";
            this.chkCapacity.UseVisualStyleBackColor = true;
            // 
            // chkNTC
            // 
            this.chkNTC.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.chkNTC.AutoSize = true;
            this.chkNTC.Cursor = System.Windows.Forms.Cursors.Hand;
            this.chkNTC.Font = new System.Drawing.Font("宋体", 11F);
            this.chkNTC.Location = new System.Drawing.Point(428, 10);
            this.chkNTC.Name = "chkNTC";
            this.chkNTC.Size = new System.Drawing.Size(223, 26);
            this.chkNTC.TabIndex = 1;
            this.chkNTC.Text = "恢复串数、NTC数量";
            this.chkNTC.UseVisualStyleBackColor = true;
            // 
            // chkDefaultRestore
            // 
            this.chkDefaultRestore.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.chkDefaultRestore.AutoSize = true;
            this.chkDefaultRestore.Cursor = System.Windows.Forms.Cursors.Hand;
            this.chkDefaultRestore.Font = new System.Drawing.Font("宋体", 11F);
            this.chkDefaultRestore.Location = new System.Drawing.Point(202, 56);
            this.chkDefaultRestore.Name = "chkDefaultRestore";
            this.chkDefaultRestore.Size = new System.Drawing.Size(212, 26);
            this.chkDefaultRestore.TabIndex = 2;
            this.chkDefaultRestore.Text = "恢复默认保护参数";
            this.chkDefaultRestore.UseVisualStyleBackColor = true;
            // 
            // chkDefaultProtocol
            // 
            this.chkDefaultProtocol.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.chkDefaultProtocol.AutoSize = true;
            this.chkDefaultProtocol.Cursor = System.Windows.Forms.Cursors.Hand;
            this.chkDefaultProtocol.Font = new System.Drawing.Font("宋体", 11F);
            this.chkDefaultProtocol.Location = new System.Drawing.Point(428, 56);
            this.chkDefaultProtocol.Name = "chkDefaultProtocol";
            this.chkDefaultProtocol.Size = new System.Drawing.Size(168, 26);
            this.chkDefaultProtocol.TabIndex = 3;
            this.chkDefaultProtocol.Text = "恢复默认协议";
            this.chkDefaultProtocol.UseVisualStyleBackColor = true;
            // 
            // serialPort1
            // 
            this.serialPort1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.Received);
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(1105, 1071);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.MinimumSize = new System.Drawing.Size(911, 586);
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BMS Upgrade V1.1.1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMain_FormClosing);
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.tbpnlCmm.ResumeLayout(false);
            this.tbpnlCmm.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.tblSelect.ResumeLayout(false);
            this.tblSelect.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ProgressBar pbar;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label lblBinFile;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.Button btnFileOpen;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.ComboBox cmbxPort;
        private System.Windows.Forms.Label lblRate;
        private System.Windows.Forms.ComboBox cmbxBaudRate;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TableLayoutPanel tbpnlCmm;
        private System.Windows.Forms.Button btnOpen;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.Label lblPercent;
        private System.Windows.Forms.TextBox txtPath;
        private System.Windows.Forms.Label lblCMM;
        private System.Windows.Forms.Label lblAdr;
        private System.Windows.Forms.ComboBox cmbxAdr;
        private System.Windows.Forms.ListBox lstbxMsg;
        private System.IO.Ports.SerialPort serialPort1;
        private System.Windows.Forms.Label lblPwd;
        private System.Windows.Forms.TextBox txtPwd;
        private System.Windows.Forms.Button btnPwdClear;
        private System.Windows.Forms.Button btnMsgClear;
        private System.Windows.Forms.ComboBox cmbxLanguge;
        private System.Windows.Forms.Label lblLanguge;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.Label lblSuccessNumLbl;
        private System.Windows.Forms.Label lblSuccessNum;
        private System.Windows.Forms.Button btnFind;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btn_Stop;
        private System.Windows.Forms.DataGridViewTextBoxColumn Index;
        private System.Windows.Forms.DataGridViewTextBoxColumn PACKSN;
        private System.Windows.Forms.DataGridViewTextBoxColumn Version;
        private System.Windows.Forms.DataGridViewTextBoxColumn Status;
        private System.Windows.Forms.TableLayoutPanel tblSelect;
        private System.Windows.Forms.CheckBox chkCapacity;
        private System.Windows.Forms.CheckBox chkNTC;
        private System.Windows.Forms.CheckBox chkDefaultRestore;
        private System.Windows.Forms.CheckBox chkDefaultProtocol;
    }
}
