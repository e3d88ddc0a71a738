/*
 * Holds the state behind a battery-management desktop UI as one MVVM Light observable object. It
 * keeps per-pack and current monitoring data, a summary record, setting pages, protocol lists,
 * view flags, passwords and production-test limits. Views bind to these properties. Three export
 * paths read the shared state: Export2Excel writes SummaryData to a workbook; assigning a
 * full-length scan to CheckPackInfo grades the pack and appends a CSV row; ExportToExcel_31572
 * grades the current readings against the Check* limits and writes a sheet into the pass or fail
 * folder. CheckPassFailControlLoadedCommand must build Temperatures before the CSV path runs.
 */
using Aspose.Cells;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Model.DMParameter;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using WindowsFormsMessageBox = System.Windows.Forms.MessageBox;
using System.Windows.Forms;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using ExcelAlignmentType = Aspose.Cells.TextAlignmentType;
using MessageBoxIcon = Panuon.UI.Silver.MessageBoxIcon;
using UnitsNet.Units;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using static LorlaTec.Abstract.CommunicationLink;

namespace LorlaTec.Model
{
    /// <summary>
    /// Derives from ObservableObject, so property changes reach WPF bindings through
    /// INotifyPropertyChanged. Several members reach other objects through BootStrapper.Resolve, so
    /// the container must be set up before those members are used.
    /// </summary>
    public class BMS : ObservableObject
    {
        /// <summary>
        /// Index in BmsCfgs of the parameter pages OT029_XH_UART_HS001_V10 builds (GenSettingPack, in its order;
        /// 0xAF fills page 1 and 0xA0/0xB6 page 3, as in the sibling HS001 protocols).
        /// </summary>
        public enum SettingPack
        {
            ChargeOverCurrent = 0,
            BalanceSetting = 1,
            DisChargeOverCurrent = 2,
            Others = 3,
        }

        /// <summary>
        /// Index in SystemCfgs of the setting pages the HS001 protocols build, as the same replies fill them
        /// (0xED page 3, 0xA6 page 5, 0x64 page 8, 0x66 page 9, 0x67 pages 10 and 11).
        /// </summary>
        public enum SettingType
        {
            /// <summary>
            /// The numbers are not contiguous: positions 0 to 2, 4, 6 and 7 of SystemCfgs have no
            /// name in this enum.
            /// </summary>
            Hydrothermal = 3,
            SystemControl = 5,
            InternetOfThings = 8,
            FirmwareUpgrade = 9,
            Bluetooth = 10,
            WIFI = 11,
        }

        /// <summary>
        /// Builds the export command once and stores it, then fills the MES unit list.
        /// Export2ExcelCommand therefore returns the same instance on every read, unlike the
        /// folder-picking commands below.
        /// </summary>
        public BMS()
        {

            // With keepTargetAlive false, MVVM Light holds the target of Export2Excel (this BMS)
            // through a weak reference, so the command alone does not keep the model alive.
            this.Export2ExcelCommand = new RelayCommand(this.Export2Excel, keepTargetAlive: false);
            InitUnitValueData();
        }

        /// <summary>
        /// 导出汇总数据到excel文件
        /// </summary>
        private void Export2Excel()
        {
            // The default file name is the current time in yyyy_MM_dd_HH_mm_ss form; underscores
            // are used because colons are not allowed in Windows file names. OverwritePrompt makes
            // the dialog ask before an existing file is reused.
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = ResourceManager.Current.GetStringResourceByKey("ExportPath"),
                OverwritePrompt = true,
                AddExtension = true,
                DefaultExt = "xlsx",
                Filter = "Excel File|*.xlsx",
                FileName = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".xlsx"
            };
            //true.并将用户所选择的路径、文件名等信息赋给了FileDialog对象 false.取消打开文件选择框 
            bool? res = saveFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool and only true continues. A cancelled or closed
            // dialog (false or null) writes nothing and shows no notice.
            if (true == res)
            {
                // Any exception from filling or saving the workbook, such as a target file held
                // open by another program, lands in the catch below and becomes an error notice.
                // Nothing is rethrown to the command.
                try
                {
                    string path_i = saveFileDialog.FileName;//保存路径
                    Workbook workbook = new Workbook();
                    // The sheet layout is: column A holds a label from the resource manager, so it
                    // follows the UI language at export time; column B holds the SummaryData
                    // value; column C holds a unit text where one applies.
                    Aspose.Cells.Cells cells = workbook.Worksheets[0].Cells;
                    // Only column A is widened, to 30 characters, so the localized labels fit; B
                    // and C keep Aspose's default width.
                    cells.SetColumnWidth(0, 30);

                    cells[0, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("SystemVoltage"));
                    // PutValue picks the cell type from the argument's type, so a numeric property
                    // becomes a numeric cell rather than text.
                    cells[0, 1].PutValue(SummaryData.SystemVoltage);
                    cells[0, 2].PutValue("mV");

                    cells[1, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("SystemCurrent"));
                    cells[1, 1].PutValue(SummaryData.SystemCurrent);
                    cells[1, 2].PutValue("A");

                    cells[2, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MAXSOC"));
                    cells[2, 1].PutValue(SummaryData.MAXSOC);
                    cells[2, 2].PutValue("%");

                    // Each ...Adr row follows its extreme value with the matching ...Adr property
                    // and leaves column C empty, because no unit text is written for these rows.
                    cells[3, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MAXSOCAdr"));
                    cells[3, 1].PutValue(SummaryData.MAXSOCAdr);

                    cells[4, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MINSOC"));
                    cells[4, 1].PutValue(SummaryData.MINSOC);
                    cells[4, 2].PutValue("%");

                    cells[5, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MINSOCAdr"));
                    cells[5, 1].PutValue(SummaryData.MINSOCAdr);

                    cells[6, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MAXVoltage"));
                    cells[6, 1].PutValue(SummaryData.MAXVoltage);
                    cells[6, 2].PutValue("mV");

                    cells[7, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MAXVoltageAdr"));
                    cells[7, 1].PutValue(SummaryData.MAXVoltageAdr);

                    cells[8, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MINVoltage"));
                    cells[8, 1].PutValue(SummaryData.MINVoltage);
                    cells[8, 2].PutValue("mV");

                    cells[9, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MINVoltageAdr"));
                    cells[9, 1].PutValue(SummaryData.MINVoltageAdr);

                    cells[10, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MAXCellTemp"));
                    cells[10, 1].PutValue(SummaryData.MAXCellTemp);
                    cells[10, 2].PutValue("℃");

                    cells[11, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MAXCellTempAdr"));
                    cells[11, 1].PutValue(SummaryData.MAXCellTempAdr);

                    cells[12, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MINCellTemp"));
                    cells[12, 1].PutValue(SummaryData.MINCellTemp);
                    cells[12, 2].PutValue("℃");

                    cells[13, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MINCellTempAdr"));
                    cells[13, 1].PutValue(SummaryData.MINCellTempAdr);

                    cells[14, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MAXMOSTemp"));
                    cells[14, 1].PutValue(SummaryData.MAXMOSTemp);
                    cells[14, 2].PutValue("℃");

                    cells[15, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MAXMOSTempAdr"));
                    cells[15, 1].PutValue(SummaryData.MAXMOSTempAdr);

                    cells[16, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MINMOSTemp"));
                    cells[16, 1].PutValue(SummaryData.MINMOSTemp);
                    cells[16, 2].PutValue("℃");

                    cells[17, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MINMOSTempAdr"));
                    cells[17, 1].PutValue(SummaryData.MINMOSTempAdr);

                    cells[18, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MAXENVTemp"));
                    cells[18, 1].PutValue(SummaryData.MAXENVTemp);
                    cells[18, 2].PutValue("℃");

                    cells[19, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MAXENVTempAdr"));
                    cells[19, 1].PutValue(SummaryData.MAXENVTempAdr);

                    cells[20, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MINENVTemp"));
                    cells[20, 1].PutValue(SummaryData.MINENVTemp);
                    cells[20, 2].PutValue("℃");

                    cells[21, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MINENVTempAdr"));
                    cells[21, 1].PutValue(SummaryData.MINENVTempAdr);

                    // The mV, A, %, ℃ and mAh texts are fixed labels and no scaling happens here.
                    // They are correct only as long as SummaryData stores each figure in that
                    // unit.
                    cells[22, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("SystemRemainCapacity"));
                    cells[22, 1].PutValue(SummaryData.SystemRemainCapacity);
                    cells[22, 2].PutValue("mAh");

                    cells[23, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("SystemFullyCapacity"));
                    cells[23, 1].PutValue(SummaryData.SystemFullyCapacity);
                    cells[23, 2].PutValue("mAh");

                    cells[24, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("SystemDesignCapacity"));
                    cells[24, 1].PutValue(SummaryData.SystemDesignCapacity);
                    cells[24, 2].PutValue("mAh");

                    // Cycle-count rows, like the address rows, have no unit cell.
                    cells[25, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MAXCycles"));
                    cells[25, 1].PutValue(SummaryData.MAXCycles);

                    cells[26, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MAXCyclesAdr"));
                    cells[26, 1].PutValue(SummaryData.MAXCyclesAdr);

                    cells[27, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MINCycles"));
                    cells[27, 1].PutValue(SummaryData.MINCycles);

                    cells[28, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MINCyclesAdr"));
                    cells[28, 1].PutValue(SummaryData.MINCyclesAdr);


                    cells[29, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MAXSOH"));
                    cells[29, 1].PutValue(SummaryData.MAXSOH);
                    cells[29, 2].PutValue("%");

                    cells[30, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MAXSOHAdr"));
                    cells[30, 1].PutValue(SummaryData.MAXSOHAdr);

                    cells[31, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MINSOH"));
                    cells[31, 1].PutValue(SummaryData.MINSOH);
                    cells[31, 2].PutValue("%");

                    cells[32, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("MINSOHAdr"));
                    cells[32, 1].PutValue(SummaryData.MINSOHAdr);

                    // ModuleNum is written without a unit.
                    cells[33, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("ModuleNum"));
                    cells[33, 1].PutValue(SummaryData.ModuleNum);

                    cells[34, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("AverageSOC"));
                    cells[34, 1].PutValue(SummaryData.AverageSOC);
                    cells[34, 2].PutValue("%");

                    cells[35, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("AverageSOH"));
                    cells[35, 1].PutValue(SummaryData.AverageSOH);
                    cells[35, 2].PutValue("%");

                    // This is the last row, index 36, so the sheet holds 37 rows. A new item
                    // belongs at row 37; otherwise the rows below it must be renumbered.
                    cells[36, 0].PutValue(ResourceManager.Current.GetStringResourceByKey("AverageCellTemp"));
                    cells[36, 1].PutValue(SummaryData.AverageCellTemp);
                    cells[36, 2].PutValue("℃");

                    // Aspose picks the file format from the .xlsx extension, and the dialog has
                    // already asked before replacing an existing file.
                    workbook.Save(path_i);
                    // Success and failure share the same resource title; only the message key
                    // (SaveRecordNotice5 or SaveRecordNotice6) and the icon differ.
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice5"), ResourceManager.Current.GetStringResourceByKey("ParallerMonitoring"), 3, MessageBoxIcon.Success);
                }
                catch (Exception)
                {
                    // The exception itself is discarded, so the notice does not say which step
                    // failed.
                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice6"), ResourceManager.Current.GetStringResourceByKey("ParallerMonitoring"), 3, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// 导出汇总数据到excel
        /// </summary>
        public RelayCommand Export2ExcelCommand { get; }
        /// <summary>
        /// 打开pass保存路径
        /// </summary>
        public RelayCommand OpenPassPathCommand
        {
            // The getter builds a new RelayCommand on each read. A binding reads the property once
            // and keeps that instance, so each click opens one dialog.
            get
            {
                return new RelayCommand(() =>
                {
                    // The WinForms FolderBrowserDialog is modal and blocks the UI thread until it
                    // is closed.
                    FolderBrowserDialog fsd = new FolderBrowserDialog
                    {
                        Description = "Select Folder",
                        ShowNewFolderButton = true
                    };
                    // Any result other than OK, such as Cancel or closing the window, leaves
                    // PassPath unchanged.
                    if (fsd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }
                    string path = fsd.SelectedPath;
                    // PassPath feeds two paths: ReturnInfo2Csv uses it as a file-name prefix and
                    // ExportToExcel_31572 uses it as the target folder. Set raises PropertyChanged
                    // only when the chosen folder differs from the current one.
                    PassPath = path;
                });
            }
        }
        /// <summary>
        /// 打开fail保存路径
        /// </summary>
        public RelayCommand OpenFailPathCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Same flow as the pass-folder command, but the result goes to FailPath.
                    FolderBrowserDialog fsd = new FolderBrowserDialog
                    {
                        Description = "Select Folder",
                        ShowNewFolderButton = true
                    };
                    if (fsd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }
                    string path = fsd.SelectedPath;
                    // FailPath is where both graded exports write when a check fails.
                    FailPath = path;
                });
            }
        }

        private bool isPolling;

        public bool IsPolling
        {
            get
            {
                return this.isPolling;
            }
            set
            {
                // Like the other hand-written setters here, this raises PropertyChanged on every
                // assignment, even when the value is unchanged.
                this.isPolling = value;
                this.RaisePropertyChanged("IsPolling");
            }
        }
        /// <summary>
        /// 加载类型
        /// </summary>
        private ObservableCollection<CommunicationLink> protocols = new ObservableCollection<CommunicationLink>();
        /// <summary>
        /// 加载类型
        /// </summary>
        public ObservableCollection<CommunicationLink> Protocols
        {
            get
            {
                // The collection instance changes only through this setter; adding or removing
                // items notifies through ObservableCollection itself.
                return this.protocols;
            }
            set
            {
                this.protocols = value;
                this.RaisePropertyChanged("Protocols");
            }
        }

        private bool shaking;

        public bool Shaking
        {
            get
            {
                return this.shaking;
            }
            set
            {
                this.shaking = value;
                this.RaisePropertyChanged("Shaking");
            }
        }

        private bool shaked;

        public bool Shaked
        {
            get
            {
                return this.shaked;
            }
            set
            {
                this.shaked = value;
                this.RaisePropertyChanged("Shaked");
            }
        }

        private bool showHide;

        public bool ShowHide
        {
            get
            {
                return this.showHide;
            }
            set
            {
                this.showHide = value;
                this.RaisePropertyChanged("ShowHide");
            }
        }

        private bool showTool = true;

        public bool ShowTool
        {
            get
            {
                return this.showTool;
            }
            set
            {
                this.showTool = value;
                this.RaisePropertyChanged("ShowTool");
            }
        }

        private bool showTest;

        public bool ShowTest
        {
            get
            {
                return this.showTest;
            }
            set
            {
                this.showTest = value;
                this.RaisePropertyChanged("ShowTest");
            }
        }

        private bool _showMesPage;

        public bool ShowMesPage
        {
            get
            {
                return this._showMesPage;
            }
            set
            {
                // Set compares with the stored value and raises PropertyChanged only when it
                // changes, unlike the setters that call RaisePropertyChanged directly.
                this.Set(() => this.ShowMesPage, ref this._showMesPage, value);
            }
        }

        /// <summary>
        /// This auto-property has no change notification. The constructor's call to
        /// InitUnitValueData replaces the initial collection before the object is handed out, so
        /// the instance created here is discarded.
        /// </summary>
        public ObservableCollection<UnitValueData> MesUnitValues { get; private set; } = new ObservableCollection<UnitValueData>();

        private bool showEncryption;

        public bool ShowEncryption
        {
            get
            {
                return this.showEncryption;
            }
            set
            {
                this.showEncryption = value;
                this.RaisePropertyChanged("ShowEncryption");
            }
        }

        private bool checkRange;

        public bool CheckRange
        {
            get
            {
                return this.checkRange;
            }
            set
            {
                this.checkRange = value;
                this.RaisePropertyChanged("CheckRange");
            }
        }

        /// <summary>
        /// The brush is parsed once from the hex text by ColorConverter. ConvertFromString returns
        /// object, hence the cast to Color.
        /// </summary>
        private SolidColorBrush _topBackGround = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0076f6"));

        public SolidColorBrush TopBackGround
        {
            get
            {
                return this._topBackGround;
            }
            set
            {
                this._topBackGround = value;
                this.RaisePropertyChanged("TopBackGround");
            }
        }

        /// <summary>
        /// InitPACKS swaps in a whole new collection instead of editing this one, so views see one
        /// PropertyChanged for PACKS rather than one event per item.
        /// </summary>
        private ObservableCollection<string> pACKS = new ObservableCollection<string>();

        public ObservableCollection<string> PACKS
        {
            get
            {
                return this.pACKS;

            }
            set
            {
                this.pACKS = value;
                this.RaisePropertyChanged("PACKS");
            }
        }

        private string _imageSource = "/View/LOGO.png";

        public string ImageSource
        {
            get
            {
                return this._imageSource;
            }
            set
            {
                this._imageSource = value;
                this.RaisePropertyChanged("ImageSource");
            }
        }
        /// <summary>
        /// 动态添加Pack
        /// </summary>
        public void InitPACKS(byte num)
        {
            // CheckBeginInvokeOnUI runs the block at once when called on the UI thread; otherwise
            // it queues the block there without waiting. Callers on a worker thread therefore
            // return before PACKS is updated. DispatcherHelper must have been initialised for this
            // to work.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                ObservableCollection<string> temp = new ObservableCollection<string>();
                // num is a byte, so the list holds 0 to 255 entries. For num 3 it becomes "1",
                // "2", "3"; num 0 gives an empty list.
                for (int i = 0; i < num; i++)
                {
                    temp.Add((i + 1).ToString());
                }
                PACKS = temp;
                // IsInitPacks is set only after PACKS holds the new list, so a handler reacting to
                // IsInitPacks already sees the new entries.
                this.IsInitPacks = true;
                // After the pack list is rebuilt, SerialConnectViewModel's SelectPack1 is set from
                // its own SelectPack. Both values are read from the instance the container
                // returns.
                BootStrapper.Resolve<SerialConnectViewModel>().SelectPack1 = BootStrapper.Resolve<SerialConnectViewModel>().SelectPack;
            });
        }

        /// <summary>
        /// Read fresh on every access, with no caching. The container supplies the selected
        /// protocol name from ConfigManager, then the CommunicationLink registered under that name,
        /// whose StringProtocol is returned.
        /// </summary>
        public string CurrentProtocol
        {
            get
            {
                return BootStrapper.Resolve<CommunicationLink>(BootStrapper.Resolve<ConfigManager>().SelectedProtocolName).StringProtocol;
            }
        }

        private string _oldProtocol = string.Empty;
        public string OldProtocol
        {
            get
            {
                return this._oldProtocol;
            }
            // The stored value and its PropertyChanged come first. Only then is the value compared
            // with CurrentProtocol, which resolves the protocol again on each assignment.
            set
            {
                this._oldProtocol = value;
                this.RaisePropertyChanged("OldProtocol");
                // When the current protocol text is empty, the check is skipped entirely and
                // IsCheckProtocol keeps its previous value.
                if (this.CurrentProtocol != string.Empty)
                {
                    // The comparison is exact and case-sensitive: comparing "ABC" with "abc" sets
                    // IsCheckProtocol to false.
                    this.IsCheckProtocol = this.OldProtocol == this.CurrentProtocol;
                    if (!this.IsCheckProtocol)
                    {
                        // The WinForms message box is modal, so the thread that assigned
                        // OldProtocol waits here until it is closed. It appears on every
                        // mismatching assignment, including repeats of the same value.
                        System.Windows.Forms.MessageBox.Show("0x00 协议异常，请检查");
                    }
                }
            }
        }

        private bool _isCheckProtocol;
        public bool IsCheckProtocol
        {
            get
            {
                return this._isCheckProtocol;
            }
            set
            {
                // IsCheckProtocol keeps its last result until OldProtocol is assigned again while
                // CurrentProtocol is non-empty.
                this.Set(() => this.IsCheckProtocol, ref this._isCheckProtocol, value);
            }
        }

        private bool showInternalVersion;

        public bool ShowInternalVersion
        {
            get
            {
                return this.showInternalVersion;
            }
            set
            {
                this.showInternalVersion = value;
                this.RaisePropertyChanged("ShowInternalVersion");
            }
        }

        private int startAdr;

        public int StartAdr
        {
            get
            {
                return this.startAdr;
            }
            set
            {
                this.startAdr = value;
                this.RaisePropertyChanged("StartAdr");
            }
        }

        private byte packNum;

        public byte PACKNum
        {
            get
            {
                return this.packNum;
            }
            set
            {
                this.packNum = value;
                this.RaisePropertyChanged("PACKNum");
            }
        }

        /// <summary>
        /// SelectPack uses this list by pack number minus one, so it must hold one brush per
        /// selectable pack, with index 0 for pack 1.
        /// </summary>
        private ObservableCollection<SolidColorBrush> btn_brushs = new ObservableCollection<SolidColorBrush>();
        public ObservableCollection<SolidColorBrush> Btn_Brushs
        {
            get
            {
                return this.btn_brushs;
            }
            set
            {
                this.btn_brushs = value;
                this.RaisePropertyChanged("Btn_Brushs");
            }
        }

        private bool isInitPacks;
        public bool IsInitPacks
        {
            get
            {
                return this.isInitPacks;
            }
            set
            {
                this.isInitPacks = value;
                this.RaisePropertyChanged("IsInitPacks");
            }
        }

        /// <summary>
        /// Starts true, so IsConnect depends only on isConnect until IsBreak is cleared.
        /// </summary>
        private bool isBreak = true;
        public bool IsBreak
        {
            get
            {
                return this.isBreak;
            }
            set
            {
                this.isBreak = value;
                this.RaisePropertyChanged("IsBreak");
            }
        }

        private bool isConnect;
        /// <summary>
        /// True:可以连接 
        /// </summary>
        public bool IsConnect
        {
            // The getter ANDs both flags. Setting IsBreak raises only IsBreak, so a binding to
            // IsConnect refreshes only when IsConnect itself is assigned.
            get
            {
                return this.isBreak && this.isConnect;
            }
            set
            {
                this.isConnect = value;
                this.RaisePropertyChanged("IsConnect");
            }
        }

        /// <summary>
        /// Starts at pack 1, which maps to Btn_Brushs[0].
        /// </summary>
        private byte selectPack = 1;
        public byte SelectPack
        {
            get
            {
                return this.selectPack;
            }
            set
            {

                // The recolour runs only when brushes exist and neither the old nor the new pack
                // number is 255; 255 on either side skips it. Otherwise both numbers must lie from
                // 1 to Btn_Brushs.Count, because each is used as an index after subtracting 1.
                if (this.Btn_Brushs.Count > 0 && this.selectPack != 255 && value != 255)
                {
                    // Example with four brushes, moving from pack 1 to pack 3: index 0 gets a new
                    // #BBDEFB brush and index 2 a new #2196F3 brush. Replacing items raises the
                    // collection's Replace events for both positions.
                    this.Btn_Brushs[this.selectPack - 1] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BBDEFB"));
                    this.Btn_Brushs[value - 1] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2196F3"));
                }
                // The field is updated even when the recolour was skipped, so SelectPack always
                // holds the last value assigned.
                this.selectPack = value;
                this.RaisePropertyChanged("SelectPack");
            }
        }

        private bool isFFCommand;

        public bool IsFFCommand
        {
            get
            {
                return this.isFFCommand;
            }
            set
            {
                this.isFFCommand = value;
                // Only true resets IsInitPacks; assigning false leaves it as it was. InitPACKS is
                // what sets it back to true.
                if (value)
                {
                    // This raises IsInitPacks before IsFFCommand's own PropertyChanged goes out.
                    this.IsInitPacks = false;
                }
                this.RaisePropertyChanged("IsFFCommand");
            }
        }


        private byte adr = 1;

        public byte Adr
        {
            get
            {
                return this.adr;
            }
            set
            {
                this.adr = value;
                this.RaisePropertyChanged("Adr");
            }
        }

        private byte currentAdr;

        public byte CurrentAdr
        {
            get
            {
                return this.currentAdr;
            }
            set
            {
                this.currentAdr = value;
                this.RaisePropertyChanged("CurrentAdr");
            }
        }

        private int _selectType;

        public int SelectType
        {
            get
            {
                return this._selectType;
            }
            set
            {
                this._selectType = value;
                this.RaisePropertyChanged("SelectType");
            }
        }

        private bool is232Link;

        public bool Is232Link
        {
            get
            {
                return this.is232Link;
            }
            set
            {
                this.is232Link = value;
                this.RaisePropertyChanged("Is232Link");
            }
        }

        private Interface.PACKData.AlarmEnum vAlarm;

        public Interface.PACKData.AlarmEnum VAlarm
        {
            get
            {
                return this.vAlarm;
            }
            set
            {
                this.vAlarm = value;
                this.RaisePropertyChanged("VAlarm");
            }
        }

        private DMParameters dmParameter = new DMParameters();

        public DMParameters DMParameter
        {
            get
            {
                return this.dmParameter;
            }
            set
            {
                this.dmParameter = value;
                this.RaisePropertyChanged("DMParameter");
            }
        }
        /// <summary>
        /// 各个Pack对应的内容
        /// </summary>
        private BMSMonitoringData[] monitoringData = new BMSMonitoringData[64];
        /// <summary>
        /// 各个Pack对应的内容
        /// </summary>
        public BMSMonitoringData[] MonitoringData
        {
            // The backing array has 64 slots, each null until a BMSMonitoringData is stored in it.
            // Writing a slot raises nothing; only assigning a new array raises MonitoringData.
            get
            {
                return this.monitoringData;
            }
            set
            {
                this.monitoringData = value;
                this.RaisePropertyChanged("MonitoringData");
            }
        }

        /// <summary>
        /// Starts as an empty object, so the exports and check commands can read its members
        /// without first checking the object for null.
        /// </summary>
        private BMSMonitoringData currentMonitoringData = new BMSMonitoringData();

        public BMSMonitoringData CurrentMonitoringData
        {
            get
            {
                return this.currentMonitoringData;
            }
            set
            {
                this.currentMonitoringData = value;
                this.RaisePropertyChanged("CurrentMonitoringData");
            }
        }

        /// <summary>
        /// Starts null and nothing in this class creates it, so readers must allow for null until
        /// it is assigned.
        /// </summary>
        private ObservableCollection<MonitoringData> _currentMonitoringDataArray;

        public ObservableCollection<MonitoringData> CurrentMonitoringDataArray
        {
            get
            {
                return this._currentMonitoringDataArray;
            }
            set
            {
                this.Set(() => this.CurrentMonitoringDataArray, ref this._currentMonitoringDataArray, value);
            }
        }

        private SummaryData summaryData = new SummaryData();

        public SummaryData SummaryData
        {
            get
            {
                // Export2Excel reads whatever SummaryData instance is here when the command runs,
                // so replacing the object changes which values are exported.
                return this.summaryData;
            }
            set
            {
                this.summaryData = value;
                this.RaisePropertyChanged("SummaryData");
            }
        }

        private PACKStates packStates = new PACKStates();

        public PACKStates PackStates
        {
            get
            {
                return this.packStates;
            }
            set
            {
                this.packStates = value;
                this.RaisePropertyChanged("PackStates");
            }
        }

        /// <summary>
        /// 功能配置
        /// </summary>
        private bool select_SOC_Enable;

        public bool SelectSOC_Enable
        {
            get
            {
                return this.select_SOC_Enable;
            }
            set
            {
                this.select_SOC_Enable = value;
                this.RaisePropertyChanged("SelectSOC_Enable");
            }
        }

        /// <summary>
        /// 功能配置
        /// </summary>
        private bool all_Voltage_Enable;

        public bool AllVoltage_Enable
        {
            get
            {
                return this.all_Voltage_Enable;
            }
            set
            {
                this.all_Voltage_Enable = value;
                this.RaisePropertyChanged("AllVoltage_Enable");
            }
        }

        private bool totalCapacity_Enable;

        /// <summary>
        /// 功能配置
        /// </summary>
        public bool TotalCapacity_Enable
        {
            get
            {
                return this.totalCapacity_Enable;
            }
            set
            {
                this.totalCapacity_Enable = value;
                this.RaisePropertyChanged("TotalCapacity_Enable");
            }
        }

        private bool totalCapacitys_Enable;

        public bool TotalCapacitys_Enable
        {
            get
            {
                return this.totalCapacitys_Enable;
            }
            set
            {
                this.totalCapacitys_Enable = value;
                this.RaisePropertyChanged("TotalCapacitys_Enable");
            }
        }

        private bool totalChargingPower_Enable;

        public bool TotalChargingPower_Enable
        {
            get
            {
                return this.totalChargingPower_Enable;
            }
            set
            {
                this.totalChargingPower_Enable = value;
                this.RaisePropertyChanged("TotalChargingPower_Enable");
            }
        }

        private bool totalDischargingPower_Enable;

        public bool TotalDischargingPower_Enable
        {
            get
            {
                return this.totalDischargingPower_Enable;
            }
            set
            {
                this.totalDischargingPower_Enable = value;
                this.RaisePropertyChanged("TotalDischargingPower_Enable");
            }
        }

        private bool estimatedTime_Enable;

        public bool EstimatedTime_Enable
        {
            get
            {
                return this.estimatedTime_Enable;
            }
            set
            {
                this.estimatedTime_Enable = value;
                this.RaisePropertyChanged("EstimatedTime_Enable");
            }
        }

        /// <summary>
        /// 功能配置
        /// </summary>
        private bool select_Current_Enable;

        public bool SelectCurrent_Enable
        {
            get
            {
                return this.select_Current_Enable;
            }
            set
            {
                this.select_Current_Enable = value;
                this.RaisePropertyChanged("SelectCurrent_Enable");
            }
        }

        /// <summary>
        /// 功能配置
        /// </summary>
        private bool select_SOH_Enable;

        public bool SelectSOH_Enable
        {
            get
            {
                return this.select_SOH_Enable;
            }
            set
            {
                this.select_SOH_Enable = value;
                this.RaisePropertyChanged("SelectSOH_Enable");
            }
        }

        /// <summary>
        /// 功能配置
        /// </summary>
        private bool fullCapacity_Enable;

        public bool FullCapacity_Enable
        {
            get
            {
                return this.fullCapacity_Enable;
            }
            set
            {
                this.fullCapacity_Enable = value;
                this.RaisePropertyChanged("FullCapacity_Enable");
            }
        }

        /// <summary>
        /// 功能配置
        /// </summary>
        private bool remainingCapacity_Enable;

        public bool RemainingCapacity_Enable
        {
            get
            {
                return this.remainingCapacity_Enable;
            }
            set
            {
                this.remainingCapacity_Enable = value;
                this.RaisePropertyChanged("RemainingCapacity_Enable");
            }
        }

        /// <summary>
        /// 功能配置
        /// </summary>
        private bool totalDischargeCapacity_Enable;

        public bool TotalDischargeCapacity_Enable
        {
            get
            {
                return this.totalDischargeCapacity_Enable;
            }
            set
            {
                this.totalDischargeCapacity_Enable = value;
                this.RaisePropertyChanged("TotalDischargeCapacity_Enable");
            }
        }

        /// <summary>
        /// 功能配置
        /// </summary>
        private bool isTN;

        public bool IsTN
        {
            get
            {
                return this.isTN;
            }
            set
            {
                this.isTN = value;
                this.RaisePropertyChanged("IsTN");
            }
        }

        /// <summary>
        /// A plain public field with no change notification; bindings never see updates to it.
        /// </summary>
        public bool isGenedSaveRecordsCloumn;

        /// <summary>
        /// Same as the field above: an ordinary field that notifies nothing.
        /// </summary>
        public bool isGenedSpecialSaveRecordsCloumn;

        private bool showSpecialHistory;

        public bool ShowSpecialHistory
        {
            get
            {
                return this.showSpecialHistory;
            }
            set
            {
                this.showSpecialHistory = value;
                this.RaisePropertyChanged("ShowSpecialHistory");
            }
        }

        /// <summary>
        /// 功能配置
        /// </summary>
        private bool loadCurrent_Enable;

        public bool LoadCurrent_Enable
        {
            get
            {
                return this.loadCurrent_Enable;
            }
            set
            {
                this.loadCurrent_Enable = value;
                this.RaisePropertyChanged("LoadCurrent_Enable");
            }
        }

        /// <summary>
        /// 功能配置
        /// </summary>
        private bool cycles_Enable;

        public bool Cycles_Enable
        {
            get
            {
                return this.cycles_Enable;
            }
            set
            {
                this.cycles_Enable = value;
                this.RaisePropertyChanged("Cycles_Enable");
            }
        }

        private bool independentVoltage_Enable;
        public bool IndependentVoltage_Enable
        {
            get
            {
                return this.independentVoltage_Enable; ;
            }
            set
            {
                this.independentVoltage_Enable = value;
                this.RaisePropertyChanged("IndependentVoltage_Enable");
            }
        }

        private bool independentCurrent_Enable;
        public bool IndependentCurrent_Enable
        {
            get
            {
                return this.independentCurrent_Enable;
            }
            set
            {
                this.independentCurrent_Enable = value;
                this.RaisePropertyChanged("IndependentCurrent_Enable");
            }
        }
        /// <summary>
        /// 功能配置
        /// </summary>
        private bool allFullCapacity_Enable;

        public bool AllFullCapacity_Enable
        {
            get
            {
                return this.allFullCapacity_Enable;
            }
            set
            {
                this.allFullCapacity_Enable = value;
                this.RaisePropertyChanged("AllFullCapacity_Enable");
            }
        }
        /// <summary>
        /// 功能配置
        /// </summary>
        private bool allRemainCapacity_Enable;

        public bool AllRemainCapacity_Enable
        {
            get
            {
                return this.allRemainCapacity_Enable;
            }
            set
            {
                this.allRemainCapacity_Enable = value;
                this.RaisePropertyChanged("AllRemainCapacity_Enable");
            }
        }

        private bool totalKWH_Enable;

        public bool TotalKWH_Enable
        {
            get
            {
                return this.totalKWH_Enable;
            }
            set
            {
                this.totalKWH_Enable = value;
                this.RaisePropertyChanged("TotalKWH_Enable");
            }
        }

        private bool totalAH_Enable;

        public bool TotalAH_Enable
        {
            get
            {
                return this.totalAH_Enable;
            }
            set
            {
                this.totalAH_Enable = value;
                this.RaisePropertyChanged("TotalAH_Enable");
            }
        }

        /// <summary>
        /// 功能配置
        /// </summary>
        private bool systemLock_Enable;

        public bool SystemLock_Enable
        {
            get
            {
                return this.systemLock_Enable;
            }
            set
            {
                this.systemLock_Enable = value;
                this.RaisePropertyChanged("SystemLock_Enable");
            }
        }

        private bool switchPage = true;

        public bool SwitchPage
        {
            get
            {
                return this.switchPage;
            }
            set
            {
                this.switchPage = value;
                this.RaisePropertyChanged("SwitchPage");
            }
        }

        private bool showExportPage = true;

        public bool ShowExportPage
        {
            get
            {
                return this.showExportPage;
            }
            set
            {
                this.showExportPage = value;
                this.RaisePropertyChanged("ShowExportPage");
            }
        }

        private bool showParallerPage = true;

        public bool ShowParallerPage
        {
            get
            {
                return this.showParallerPage;
            }
            set
            {
                this.showParallerPage = value;
                this.RaisePropertyChanged("ShowParallerPage");
            }
        }

        private bool showSummaryPage;

        public bool ShowSummaryPage
        {
            get
            {
                return this.showSummaryPage;
            }
            set
            {
                this.showSummaryPage = value;
                this.RaisePropertyChanged("ShowSummaryPage");
            }
        }

        private bool showBSSummaryPage;

        public bool ShowBSSummaryPage
        {
            get
            {
                return this.showBSSummaryPage;
            }
            set
            {
                this.showBSSummaryPage = value;
                this.RaisePropertyChanged("ShowBSSummaryPage");
            }
        }

        private bool _showBarInfoControl = true;

        public bool ShowBarInfoControl
        {
            get
            {
                return this._showBarInfoControl;
            }
            set
            {
                this._showBarInfoControl = value;
                this.RaisePropertyChanged("ShowBarInfoControl");
            }
        }

        private bool showRealTimePage = true;

        public bool ShowRealTimePage
        {
            get
            {
                return this.showRealTimePage;
            }
            set
            {
                this.showRealTimePage = value;
                this.RaisePropertyChanged("ShowRealTimePage");
            }
        }

        private bool showLEDTest;

        public bool ShowLEDTest
        {
            get
            {
                return this.showLEDTest;
            }
            set
            {
                this.showLEDTest = value;
                this.RaisePropertyChanged("ShowLEDTest");
            }
        }

        private bool showRecordReason;

        public bool ShowRecordReason
        {
            get
            {
                return this.showRecordReason;
            }
            set
            {
                this.showRecordReason = value;
                this.RaisePropertyChanged("ShowRecordReason");
            }
        }

        private bool showHistoryPage = true;

        public bool ShowHistoryPage
        {
            get
            {
                return this.showHistoryPage;
            }
            set
            {
                this.showHistoryPage = value;
                this.RaisePropertyChanged("ShowHistoryPage");
            }
        }

        private bool showSysSettingPage = true;

        public bool ShowSysSettingPage
        {
            get
            {
                return this.showSysSettingPage;
            }
            set
            {
                this.showSysSettingPage = value;
                this.RaisePropertyChanged("ShowSysSettingPage");
            }
        }

        private bool showModbusSysSettingPage;

        public bool ShowModbusSysSettingPage
        {
            get
            {
                return this.showModbusSysSettingPage;
            }
            set
            {
                this.showModbusSysSettingPage = value;
                this.RaisePropertyChanged("ShowModbusSysSettingPage");
            }
        }

        private bool showParaSettingPage = true;

        public bool ShowParaSettingPage
        {
            get
            {
                return this.showParaSettingPage;
            }
            set
            {
                this.showParaSettingPage = value;
                this.RaisePropertyChanged("ShowParaSettingPage");
            }
        }

        private bool showParaSetting2Page;
        public bool ShowParaSetting2Page
        {
            get
            {
                return this.showParaSetting2Page;
            }
            set
            {
                this.showParaSetting2Page = value;
                this.RaisePropertyChanged("ShowParaSetting2Page");
            }
        }

        private bool showTimeSetting = true;
        public bool ShowTimeSetting
        {
            get
            {
                return this.showTimeSetting;
            }
            set
            {
                this.showTimeSetting = value;
                this.RaisePropertyChanged("ShowTimeSetting");
            }
        }

        private bool showProtocolSetting;
        public bool ShowProtocolSetting
        {
            get
            {
                return this.showProtocolSetting;
            }
            set
            {
                this.showProtocolSetting = value;
                this.RaisePropertyChanged("ShowProtocolSetting");
            }
        }

        private bool showRentalDate;
        public bool ShowRentalDate
        {
            get
            {
                return this.showRentalDate;
            }
            set
            {
                this.showRentalDate = value;
                this.RaisePropertyChanged("ShowRentalDate");
            }
        }

        private bool _showSwitchControl = true;
        public bool ShowSwitchControl
        {
            get
            {
                return this._showSwitchControl;
            }
            set
            {
                this._showSwitchControl = value;
                this.RaisePropertyChanged("ShowSwitchControl");
            }
        }

        private bool _showCharging_OFF = true;
        public bool ShowCharging_OFF
        {
            get
            {
                return this._showCharging_OFF;
            }
            set
            {
                this._showCharging_OFF = value;
                this.RaisePropertyChanged("ShowCharging_OFF");
            }
        }

        private bool _showDisCharging_OFF = true;
        public bool ShowDisCharging_ON
        {
            get
            {
                return this._showDisCharging_OFF;
            }
            set
            {
                this._showDisCharging_OFF = value;
                this.RaisePropertyChanged("ShowDisCharging_ON");
            }
        }

        private bool showAlarmRec;

        public bool ShowAlarmRec
        {
            get
            {
                return this.showAlarmRec;
            }
            set
            {
                this.showAlarmRec = value;
                this.RaisePropertyChanged("ShowAlarmRec");
            }
        }

        private bool onlyshowAlarmRec;

        public bool OnlyshowAlarmRec
        {
            get
            {
                return this.onlyshowAlarmRec;
            }
            set
            {
                this.onlyshowAlarmRec = value;
                this.RaisePropertyChanged("OnlyshowAlarmRec");
            }
        }

        private bool onlyshowVTAlarmRec;

        public bool OnlyshowVTAlarmRec
        {
            get
            {
                return this.onlyshowVTAlarmRec;
            }
            set
            {
                this.onlyshowVTAlarmRec = value;
                this.RaisePropertyChanged("OnlyshowVTAlarmRec");
            }
        }

        private bool showCompensationPassword;
        public bool ShowCompensationPassword
        {
            get
            {
                return this.showCompensationPassword;
            }
            set
            {
                this.showCompensationPassword = value;
                this.RaisePropertyChanged("ShowCompensationPassword");
            }
        }

        /// <summary>
        /// Starts at the enum's zero value until assigned.
        /// </summary>
        private RunStatusEnum isRun;
        public RunStatusEnum IsRun
        {
            get
            {
                return this.isRun;
            }
            set
            {
                this.isRun = value;
                this.RaisePropertyChanged("IsRun");
            }
        }

        private RoleEnum currentRole;
        public RoleEnum CurrentRole
        {
            get
            {
                return this.currentRole;
            }
            set
            {
                this.currentRole = value;
                this.RaisePropertyChanged("CurrentRole");
            }
        }

        /// <summary>
        /// Like the other flags, this is only stored and raised here; nothing in this class reads
        /// it.
        /// </summary>
        private bool pwdCheck = false;
        public bool PwdCheck
        {
            get
            {
                return this.pwdCheck;
            }
            set
            {
                this.pwdCheck = value;
                this.RaisePropertyChanged("PwdCheck");
            }
        }

        /// <summary>
        /// Starts as empty text, so readers need not check for null before the first assignment.
        /// </summary>
        private string password = string.Empty;
        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
                this.RaisePropertyChanged("Password");
                // Every assignment, even of the same text, also broadcasts the new password
                // through the default MVVM Light messenger under the token "PwdChange". Only
                // recipients registered with that token receive it.
                Messenger.Default.Send(this.password, "PwdChange");
            }
        }

        private string lockPassword = string.Empty;

        public string LockPassword
        {
            get
            {
                return this.lockPassword;
            }
            set
            {
                this.lockPassword = value;
                this.RaisePropertyChanged("LockPassword");
            }
        }

        private string compensationPassword = string.Empty;

        public string CompensationPassword
        {
            get
            {
                return this.compensationPassword;
            }
            set
            {
                this.compensationPassword = value;
                this.RaisePropertyChanged("CompensationPassword");
            }
        }

        /// <summary>
        /// Each per-pack state array has 64 slots, null until filled; writing an element raises
        /// nothing.
        /// </summary>
        private string[] malfunctionState = new string[64];
        public string[] MalfunctionState
        {
            get
            {
                return this.malfunctionState;
            }
            set
            {
                this.malfunctionState = value;
                this.RaisePropertyChanged("MalfunctionState");
            }
        }

        /// <summary>
        /// Initialised from the "None" resource when the object is built, in the UI language of
        /// that moment. ExportToExcel_31572 counts a state as passing only when it equals the text
        /// GlobalMaster returns for "None".
        /// </summary>
        private string currentMalfunctionState = ResourceManager.Current.GetStringResourceByKey("None");
        public string CurrentMalfunctionState
        {
            get
            {
                return this.currentMalfunctionState;
            }
            set
            {
                this.currentMalfunctionState = value;
                this.RaisePropertyChanged("CurrentMalfunctionState");
            }
        }

        private string[] protectionState = new string[64];
        public string[] ProtectionState
        {
            get
            {
                return this.protectionState;
            }
            set
            {
                this.protectionState = value;
                this.RaisePropertyChanged("ProtectionState");
            }
        }

        /// <summary>
        /// Initialised the same way as CurrentMalfunctionState, and graded the same way in
        /// ExportToExcel_31572.
        /// </summary>
        private string currentProtectionState = ResourceManager.Current.GetStringResourceByKey("None");
        public string CurrentProtectionState
        {
            get
            {
                return this.currentProtectionState;
            }
            set
            {
                this.currentProtectionState = value;
                this.RaisePropertyChanged("CurrentProtectionState");
            }
        }

        private string[] warnningState = new string[64];
        public string[] WarnningState
        {
            get
            {
                return this.warnningState;
            }
            set
            {
                this.warnningState = value;
                this.RaisePropertyChanged("WarnningState");
            }
        }

        /// <summary>
        /// The warning counterpart; its text is written into the measured-value row of
        /// ExportToExcel_31572.
        /// </summary>
        private string currentWarnningState = ResourceManager.Current.GetStringResourceByKey("None");
        public string CurrentWarnningState
        {
            get
            {
                return this.currentWarnningState;
            }
            set
            {
                this.currentWarnningState = value;
                this.RaisePropertyChanged("CurrentWarnningState");
            }
        }

        private ObservableCollection<BMSFormConfig1> formCfg1 = new ObservableCollection<BMSFormConfig1>();
        public ObservableCollection<BMSFormConfig1> FormCfg1
        {
            get
            {
                return this.formCfg1;
            }
            set
            {
                this.formCfg1 = value;
                this.RaisePropertyChanged("FormCfg1");
            }
        }

        private ObservableCollection<BMSFormConfig2> formCfg2 = new ObservableCollection<BMSFormConfig2>();
        public ObservableCollection<BMSFormConfig2> FormCfg2
        {
            get
            {
                return this.formCfg2;
            }
            set
            {
                this.formCfg2 = value;
                this.RaisePropertyChanged("FormCfg2");
            }
        }
        /// <summary>
        /// Indexed by the SettingPack values, so items must be added in that order before those
        /// indexes are used.
        /// </summary>
        private ObservableCollection<BMSSettingPack> bmsCfgs = new ObservableCollection<BMSSettingPack>();
        public ObservableCollection<BMSSettingPack> BmsCfgs
        {
            get
            {
                return this.bmsCfgs;
            }
            set
            {
                this.bmsCfgs = value;
                this.RaisePropertyChanged("BmsCfgs");
            }
        }

        /// <summary>
        /// Positions in SystemCfgs of the RS485 LS protocols' current-calibration and cycle-count packs.
        /// </summary>
        public enum SystemCfgIndex
        {
            Current = 1,
            Loop = 6,
        }

        /// <summary>
        /// Positions of the charge and discharge current in the current-calibration pack.
        /// </summary>
        public enum CurrentConfigIndex
        {
            Charge = 0,
            DisCharge = 2,
        }

        /// <summary>
        /// Position of the cycle count in the cycle-count pack.
        /// </summary>
        public enum LoopCfgIndex
        {
            Loop = 0,
        }

        /// <summary>
        /// SettingType and SystemCfgIndex both index into this list, so their numbers refer to
        /// positions of the packs held here at the time of use.
        /// </summary>
        private ObservableCollection<SystemSettingPack> systemCfgs = new ObservableCollection<SystemSettingPack>();
        public ObservableCollection<SystemSettingPack> SystemCfgs
        {
            get
            {
                return this.systemCfgs;
            }
            set
            {
                this.systemCfgs = value;
                this.RaisePropertyChanged("SystemCfgs");
            }
        }

        /// <summary>
        /// ExportToExcel_31572 compares this with CheckSoftWareVersion using exact, case-sensitive
        /// string equality.
        /// </summary>
        private string softwareVersion = string.Empty;
        public string SoftWareVersion
        {
            get
            {
                return this.softwareVersion;
            }
            set
            {
                this.softwareVersion = value;
                this.RaisePropertyChanged("SoftWareVersion");
            }
        }

        private string pacesoftwareVersion = string.Empty;
        public string PACESoftWareVersion
        {
            get
            {
                return this.pacesoftwareVersion;
            }
            set
            {
                this.pacesoftwareVersion = value;
                this.RaisePropertyChanged("PACESoftWareVersion");
            }
        }

        private string hardwareVersion = string.Empty;
        public string HardwareVersion
        {
            get
            {
                return this.hardwareVersion;
            }
            set
            {
                this.hardwareVersion = value;
                this.RaisePropertyChanged("HardwareVersion");
            }
        }

        private string mcuFreqClockType = string.Empty;
        public string MCUFreqClockType
        {
            get
            {
                return this.mcuFreqClockType;
            }
            set
            {
                this.mcuFreqClockType = value;
                this.RaisePropertyChanged("MCUFreqClockType");
            }
        }

        private string abnormalStatusOfMCU = string.Empty;
        public string AbnormalStatusOfMCU
        {
            get
            {
                return this.abnormalStatusOfMCU;
            }
            set
            {
                this.abnormalStatusOfMCU = value;
                this.RaisePropertyChanged("AbnormalStatusOfMCU");
            }
        }

        private string internalMCUOperatingTime = string.Empty;
        public string InternalMCUOperatingTime
        {
            get
            {
                return this.internalMCUOperatingTime;
            }
            set
            {
                this.internalMCUOperatingTime = value;
                this.RaisePropertyChanged("InternalMCUOperatingTime");
            }
        }

        /// <summary>
        /// Starts as empty text, so IsCheckBmsSnLength and the length checks can call Trim and
        /// Length immediately. Those members require it to stay non-null.
        /// </summary>
        private string bmsInfo = string.Empty;
        public string BMSInfo
        {
            get
            {
                return this.bmsInfo;
            }
            set
            {
                this.bmsInfo = value;
                this.RaisePropertyChanged("BMSInfo");
            }
        }

        /// <summary>
        /// PACKInfo also becomes part of both export file names, so whatever text it holds ends up
        /// in the path.
        /// </summary>
        private string packInfo = string.Empty;

        public string PACKInfo
        {
            get
            {
                return this.packInfo;
            }
            set
            {
                this.packInfo = value;
                this.RaisePropertyChanged("PACKInfo");
            }
        }

        /// <summary>
        /// Receives scanned or typed text. A change that brings it to the configured length starts
        /// the CSV check below.
        /// </summary>
        private string _checkPackInfo = string.Empty;

        public string CheckPackInfo
        {
            get
            {
                return this._checkPackInfo;
            }
            set
            {
                // The text is normalised first: null becomes empty, the ends are trimmed and inner
                // spaces are removed, so " AB 12 " is stored as "AB12". Only the space character
                // is removed inside; inner tabs stay.
                value = (value ?? string.Empty).Trim().Replace(" ", string.Empty);
                // Set returns true only when the normalised text differs, so assigning the same
                // serial twice in a row runs the check once. ClearCheckPackInfoCommand empties the
                // value to allow a rerun.
                if (this.Set(() => this.CheckPackInfo, ref this._checkPackInfo, value))
                {

                    // The check starts only at the exact configured length (24 by default). With
                    // 24, a 23-character scan is stored but triggers nothing.
                    if (value.Length == this.CheckPackInfoLength)
                    {
                        // ReadProtocolMethod on the resolved MainViewModel is called first;
                        // ReturnInfo2Csv runs after that call returns.
                        BootStrapper.Resolve<MainViewModel>().ReadProtocolMethod();
                        ReturnInfo2Csv();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilt on every read: ten fixed headers, one per Temperatures entry, one "Vol" plus
        /// serial per cell in CurrentMonitoringData.SingleBatteries, then "Result". With 4
        /// temperatures and 16 cells that makes 10 + 4 + 16 + 1 = 31 columns. The data row in
        /// ReturnInfo2Csv must follow the same order.
        /// </summary>
        private string[] CsvTitle
        {
            get
            {
                return new string[]
                {
                    "Date",
                    "SoftWareVersion",
                    "BMSBoardInfo",
                    "SOC",
                    "VoltageDifference",
                    "FullCapacity",
                    "Cycles",
                    "AllVoltages",
                    "Pack Sn Length",
                    "PACK SN",
                }.Concat(this.Temperatures.Select(c => c.Title))
                .Concat(this.CurrentMonitoringData.SingleBatteries.Select(c => $"Vol{c.Serial}"))
                .Concat(new[] { "Result" }).ToArray();
            }
        }

        /// <summary>
        /// Copies the live temperatures into Temperatures, grades the current readings, picks the
        /// pass or fail name and appends a CSV row, adding the header when the file is new. It
        /// depends on Temperatures having been built by CheckPassFailControlLoadedCommand. A modal
        /// message box reports the outcome.
        /// </summary>
        private void ReturnInfo2Csv()
        {

            // Rows are collected first and then written in one pass, so the header and data row go
            // through a single writer.
            List<string[]> outputCache = new List<string[]>();

            // The copy is index-based: entry i of CurrentMonitoringData.Temperatures updates entry
            // i of Temperatures. The source must have at least as many entries as Temperatures.
            for (int i = 0; i < this.Temperatures.Count; i++)
            {
                // Only the reading is copied; each entry keeps its own MaxTemperature and
                // MinTemperature limits.
                this.Temperatures[i].Temperature = this.CurrentMonitoringData.Temperatures[i].Temperature;
            }

            // Each inner array holds value, maximum, minimum, as CheckDoubleInfo expects. The &&
            // chain stops early, so the temperature rows and the serial comparison are evaluated
            // only when the preceding checks passed. The last test compares the scanned serial
            // with PACKInfo exactly.
            this.CheckResult = this.CheckDoubleInfo(new double[][]
            {
                new double[] { this.CurrentMonitoringData.SelectSOC, this.MaxSelectSoc, this.MinSelectSoc },
                new double[] { this.CurrentMonitoringData.VoltageDifference, this.MaxVoltageDifference, this.MinVoltageDifference },
                new double[] { this.CurrentMonitoringData.FullCapacity, this.MaxFullyCapacity, this.MinFullyCapacity },
                new double[] { this.CurrentMonitoringData.Cycles, this.MaxCycles, this.MinCycles },
                new double[] { this.CurrentMonitoringData.AllVoltage, this.MaxAllVoltage, this.MinAllVoltage },
            }) && this.CheckDoubleInfo(this.Temperatures.Select(c => new double[] { c.Temperature, c.MaxTemperature, c.MinTemperature }).ToArray()) && this.CheckPackInfo == this.PACKInfo;

            // The outcome chooses both the folder and a "Pass" or "Fail" prefix. For example, with
            // PassPath ending in Log, a passing pack with PACKInfo "X1" is written into the Log
            // folder as Pass, then the date as yyyy.MM.dd, then _X1.csv.
            var path = this.CheckResult ? this.PassPath + "\\Pass" : this.FailPath + "\\Fail";
            // The date part changes daily, so all packs with the same PACKInfo and outcome on one
            // day share a file.
            var fileName = $"{path}{DateTime.Now:yyyy.MM.dd}_{this.PACKInfo}.csv";


            // The header is queued only when the file does not exist yet, so later rows on the
            // same day append under the first header.
            if (!File.Exists(fileName))
            {
                outputCache.Add(this.CsvTitle);
            }
            // The data row follows CsvTitle's order. The "Pack Sn Length" column holds the
            // configured CheckPackInfoLength, not the length of the scanned text, and the last
            // column is PASS or NG.
            outputCache.Add(new[]
            {
                DateTime.Now.ToString(),
                this.SoftWareVersion,
                this.BMSInfo,
                this.CurrentMonitoringData.SelectSOC.ToString(),
                this.CurrentMonitoringData.VoltageDifference.ToString(),
                this.CurrentMonitoringData.FullCapacity.ToString(),
                this.CurrentMonitoringData.Cycles.ToString(),
                this.CurrentMonitoringData.AllVoltage.ToString(),
                this.CheckPackInfoLength.ToString(),
                this.PACKInfo,
            }.Concat(this.Temperatures.Select(c => c.Temperature.ToString()))
            .Concat(this.CurrentMonitoringData.SingleBatteries.Select(c => c.Voltage.ToString()))
            .Concat(new[] { this.CheckResult ? "PASS" : "NG" }).ToArray());


            try
            {
                // The true argument opens the file for appending and creates it if missing; this
                // StreamWriter constructor writes UTF-8 without a byte-order mark. Values are
                // joined with commas exactly as they are, with no quoting.
                using (var writer = new System.IO.StreamWriter(fileName, true))
                {
                    foreach (var item in outputCache)
                    {
                        writer.WriteLine(string.Join(",", item));
                    }
                }
                // Shown after each successful write; the modal box blocks the calling thread until
                // it is closed.
                System.Windows.Forms.MessageBox.Show("Successful！");
            }
            catch (Exception ex)
            {
                // Any write error, for example a missing folder or a file held open elsewhere, is
                // shown with its message. The grade already stored in CheckResult stays as it is.
                System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Each inner array must hold at least three values in the order value, maximum, minimum,
        /// and both bounds are inclusive. The method returns false at the first row outside its
        /// range and true when every row passes, including when no rows are given.
        /// </summary>
        private bool CheckDoubleInfo(params double[][] dataStrings)
        {
            foreach (var item in dataStrings)
            {
                // Example: {50, 100, 0} passes, while {101, 100, 0} fails because 101 > 100. A NaN
                // value fails every comparison and so fails the row. The Min/Max limits used by
                // ReturnInfo2Csv start at 0, so only a reading of exactly 0 passes a row until its
                // limits are set.
                if (!(item[0] <= item[1] && item[0] >= item[2]))
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Bms SN长度
        /// </summary>
        private int _checkBmsSnLength = 0;

        public int CheckBmsSnLength
        {
            get
            {
                return this._checkBmsSnLength;
            }
            set
            {
                // The setter also raises IsCheckBmsSnLength, which is computed from this length.
                // That second notification goes out even when Set found the value unchanged.
                this.Set(() => this.CheckBmsSnLength, ref this._checkBmsSnLength, value);
                this.RaisePropertyChanged(() => this.IsCheckBmsSnLength);
            }
        }
        /// <summary>
        /// Compares the trimmed BMSInfo length with the expected length, so " AB1 " counts as 3. A
        /// change to BMSInfo alone does not raise this property; ExportCheck_31572 raises it on
        /// demand.
        /// </summary>
        public bool IsCheckBmsSnLength => this.BMSInfo.Trim().Length == this.CheckBmsSnLength;

        /// <summary>
        /// PACK SN长度
        /// </summary>
        private int _checkPackSnLength = 0;

        public int CheckPackSnLength
        {
            get
            {
                return this._checkPackSnLength;
            }
            set
            {
                this.Set(() => this.CheckPackSnLength, ref this._checkPackSnLength, value);
                this.RaisePropertyChanged(() => this.IsCheckPackSnLength);
            }
        }
        /// <summary>
        /// Same rule for PACKInfo: its trimmed length is compared with CheckPackSnLength. It is
        /// refreshed by the CheckPackSnLength setter or by ExportCheck_31572.
        /// </summary>
        public bool IsCheckPackSnLength => this.PACKInfo.Trim().Length == this.CheckPackSnLength;
        /// <summary>
        /// 软件版本
        /// </summary>
        private string _checkSoftWareVersion = string.Empty;

        public string CheckSoftWareVersion
        {
            get
            {
                return this._checkSoftWareVersion;
            }
            set
            {
                // Defaults to empty text, so result8 in ExportToExcel_31572 is true only when
                // SoftWareVersion is also empty until this is set.
                this.Set(() => this.CheckSoftWareVersion, ref this._checkSoftWareVersion, value);
            }
        }
        /// <summary>
        /// 最小总电压
        /// </summary>
        private double _checkMinAllVoltage = 51;

        /// <summary>
        /// Lower bound for CurrentMonitoringData.AllVoltage. With the defaults 51 and 53, a reading
        /// of 52.3 passes and 53.1 fails. The reading is compared as stored, with no unit
        /// conversion.
        /// </summary>
        public double CheckMinAllVoltage
        {
            get
            {
                return this._checkMinAllVoltage;
            }
            set
            {
                this.Set(() => this.CheckMinAllVoltage, ref this._checkMinAllVoltage, value);
            }
        }
        /// <summary>
        /// 最大总电压
        /// </summary>
        private double _checkMaxAllVoltage = 53;

        public double CheckMaxAllVoltage
        {
            get
            {
                return this._checkMaxAllVoltage;
            }
            set
            {
                this.Set(() => this.CheckMaxAllVoltage, ref this._checkMaxAllVoltage, value);
            }
        }
        /// <summary>
        /// 最小电流
        /// </summary>
        private double _checkMinSelectCurrent = 7;

        /// <summary>
        /// With the defaults 7 and 20, a SelectCurrent of 6.9 fails and 7 passes, because both
        /// bounds are inclusive.
        /// </summary>
        public double CheckMinSelectCurrent
        {
            get
            {
                return this._checkMinSelectCurrent;
            }
            set
            {
                this.Set(() => this.CheckMinSelectCurrent, ref this._checkMinSelectCurrent, value);
            }
        }
        /// <summary>
        /// 最大电流
        /// </summary>
        private double _checkMaxSelectCurrent = 20;

        public double CheckMaxSelectCurrent
        {
            get
            {
                return this._checkMaxSelectCurrent;
            }
            set
            {
                this.Set(() => this.CheckMaxSelectCurrent, ref this._checkMaxSelectCurrent, value);
            }
        }
        /// <summary>
        /// 最小满充容量
        /// </summary>
        private double _checkMinFullyCapacity = 100000;

        /// <summary>
        /// FullCapacity is compared directly against 100000 to 200000 by default, in whatever unit
        /// CurrentMonitoringData stores it.
        /// </summary>
        public double CheckMinFullyCapacity
        {
            get
            {
                return this._checkMinFullyCapacity;
            }
            set
            {
                this.Set(() => this.CheckMinFullyCapacity, ref this._checkMinFullyCapacity, value);
            }
        }
        /// <summary>
        /// 最大满充容量
        /// </summary>
        private double _checkMaxFullyCapacity = 200000;

        public double CheckMaxFullyCapacity
        {
            get
            {
                return this._checkMaxFullyCapacity;
            }
            set
            {
                this.Set(() => this.CheckMaxFullyCapacity, ref this._checkMaxFullyCapacity, value);
            }
        }
        /// <summary>
        /// 最小SOC
        /// </summary>
        private int _checkMinSoc = 0;

        public int CheckMinSoc
        {
            get
            {
                return this._checkMinSoc;
            }
            set
            {
                this.Set(() => this.CheckMinSoc, ref this._checkMinSoc, value);
            }
        }
        /// <summary>
        /// 最大SOC
        /// </summary>
        private int _checkMaxSoc = 100;

        public int CheckMaxSoc
        {
            get
            {
                return this._checkMaxSoc;
            }
            set
            {
                this.Set(() => this.CheckMaxSoc, ref this._checkMaxSoc, value);
            }
        }
        /// <summary>
        /// 最小压差
        /// </summary>
        private int _checkMinVoltageDifference = 0;

        public int CheckMinVoltageDifference
        {
            get
            {
                return this._checkMinVoltageDifference;
            }
            set
            {
                this.Set(() => this.CheckMinVoltageDifference, ref this._checkMinVoltageDifference, value);
            }
        }
        /// <summary>
        /// 最大压差
        /// </summary>
        private int _checkMaxVoltageDifference = 20;

        /// <summary>
        /// By default VoltageDifference passes from 0 to 20, so a reading of 21 fails.
        /// </summary>
        public int CheckMaxVoltageDifference
        {
            get
            {
                return this._checkMaxVoltageDifference;
            }
            set
            {
                this.Set(() => this.CheckMaxVoltageDifference, ref this._checkMaxVoltageDifference, value);
            }
        }
        /// <summary>
        /// 最小温差
        /// </summary>
        private int _checkMinTemperDiff = 0;

        public int CheckMinTemperDiff
        {
            get
            {
                return this._checkMinTemperDiff;
            }
            set
            {
                this.Set(() => this.CheckMinTemperDiff, ref this._checkMinTemperDiff, value);
            }
        }
        /// <summary>
        /// 最大温差
        /// </summary>
        private int _checkMaxTemperDiff = 5;

        /// <summary>
        /// By default TemperDiff passes from 0 to 5, so a reading of 6 fails.
        /// </summary>
        public int CheckMaxTemperDiff
        {
            get
            {
                return this._checkMaxTemperDiff;
            }
            set
            {
                this.Set(() => this.CheckMaxTemperDiff, ref this._checkMaxTemperDiff, value);
            }
        }

        /// <summary>
        /// Grades the current readings against the Check* limits, picks PassPath or FailPath, and
        /// writes a five-row sheet: titles, pass criteria, measured values, per-item results and
        /// the overall result. Only the nine resultN flags feed the overall result. The warning,
        /// protection and fault columns are graded in row 3 but do not change it.
        /// </summary>
        public void ExportToExcel_31572()
        {
            // Every check is an inclusive range test: with limits 51 and 53, an AllVoltage of 51
            // passes and 50.9 fails.
            bool result0 = this.CheckMinAllVoltage <= this.CurrentMonitoringData.AllVoltage && this.CheckMaxAllVoltage >= this.CurrentMonitoringData.AllVoltage;
            bool result1 = this.CheckMinSelectCurrent <= this.CurrentMonitoringData.SelectCurrent && this.CheckMaxSelectCurrent >= this.CurrentMonitoringData.SelectCurrent;
            bool result2 = this.CheckMinFullyCapacity <= this.CurrentMonitoringData.FullCapacity && this.CheckMaxFullyCapacity >= this.CurrentMonitoringData.FullCapacity;
            // CheckMaxSoc starts at 100, so until it is set any SOC from CheckMinSoc to 100
            // passes.
            bool result3 = this.CheckMinSoc <= this.CurrentMonitoringData.SelectSOC && this.CheckMaxSoc >= this.CurrentMonitoringData.SelectSOC;
            bool result4 = this.CheckMinVoltageDifference <= this.CurrentMonitoringData.VoltageDifference && this.CheckMaxVoltageDifference >= this.CurrentMonitoringData.VoltageDifference;
            bool result5 = this.CheckMinTemperDiff <= this.CurrentMonitoringData.TemperDiff && this.CheckMaxTemperDiff >= this.CurrentMonitoringData.TemperDiff;
            // The two serial-length checks use Length without trimming, unlike IsCheckBmsSnLength
            // and IsCheckPackSnLength, so surrounding spaces count here.
            bool result6 = this.CheckBmsSnLength == this.BMSInfo.Length;
            bool result7 = this.CheckPackSnLength == this.PACKInfo.Length;
            // Exact, case-sensitive comparison of the firmware text.
            bool result8 = this.SoftWareVersion == this.CheckSoftWareVersion;

            // The non-short-circuit & joins flags that are already computed, so all nine values
            // remain available for the result row.
            bool result = result0 & result1 & result2 & result3 & result4 & result5 & result6 & result7 & result8;

            string path = result ? this.PassPath : this.FailPath;
            // The name carries only the date and PACKInfo, with no pass or fail marker; the folder
            // alone tells outcomes apart. A second export of the same pack on the same day into
            // the same folder replaces the earlier file.
            string fileName = $@"{DateTime.Now:yyyy.MM.dd}_{this.PACKInfo}.xlsx";
            string fullfileName = Path.Combine(path, fileName);

            try
            {
                // Creates the folder and any missing parents and leaves an existing folder as it
                // is. A failure here also lands in the catch.
                Directory.CreateDirectory(path);
                var workbook = new Workbook();
                var worksheet = workbook.Worksheets[0];
                // Fourteen titles fill columns 0 to 13; the width and style loops below cover
                // exactly this span.
                string[] titles = new[]
                {
                    "测试项目",
                    "总电压",
                    "电流",
                    "满充容量",
                    "SOC",
                    "压差",
                    "四个电芯温差",
                    "固件版本",
                    "BMS信息",
                    "PACK信息",
                    "告警状态",
                    "保护状态",
                    "故障状态",
                    "通讯",
                };
                for (int i = 0; i < titles.Length; i++)
                {
                    worksheet.Cells[0, i].Value = titles[i];
                }
                {
                    // Each block uses its own col counter with post-increment, so cells fill left
                    // to right and must follow the title order.
                    int col = 0;
                    worksheet.Cells[1, col++].Value = "PASS标准";
                    worksheet.Cells[1, col++].Value = $"{CheckMinAllVoltage}-{CheckMaxAllVoltage}";
                    worksheet.Cells[1, col++].Value = $"{CheckMinSelectCurrent}-{CheckMaxSelectCurrent}";
                    worksheet.Cells[1, col++].Value = $"{CheckMinFullyCapacity}-{CheckMaxFullyCapacity}";
                    worksheet.Cells[1, col++].Value = $"{CheckMinSoc}-{CheckMaxSoc}";
                    worksheet.Cells[1, col++].Value = $"{CheckMinVoltageDifference}-{CheckMaxVoltageDifference}";
                    worksheet.Cells[1, col++].Value = $"{CheckMinTemperDiff}-{CheckMaxTemperDiff}";
                    worksheet.Cells[1, col++].Value = CheckSoftWareVersion ?? "";
                    // The serial criteria are shown as a digit count, formatted from
                    // CheckBmsSnLength and CheckPackSnLength.
                    worksheet.Cells[1, col++].Value = $"按照位数：{CheckBmsSnLength}位";
                    worksheet.Cells[1, col++].Value = $"按照位数：{CheckPackSnLength}位";
                    // The expected text for warning, protection and fault is the localized "None"
                    // from GlobalMaster.
                    worksheet.Cells[1, col++].Value = GlobalMaster.GetStringResourceByKey("None");
                    worksheet.Cells[1, col++].Value = GlobalMaster.GetStringResourceByKey("None");
                    worksheet.Cells[1, col++].Value = GlobalMaster.GetStringResourceByKey("None");
                    // The communication column holds fixed text in rows 1 to 3; nothing is
                    // measured for it here.
                    worksheet.Cells[1, col++].Value = "正常";
                }
                {
                    int col = 0;
                    worksheet.Cells[2, col++].Value = "实测值";
                    // Measured values are assigned as their runtime types, so numbers stay numeric
                    // cells.
                    worksheet.Cells[2, col++].Value = CurrentMonitoringData.AllVoltage;
                    worksheet.Cells[2, col++].Value = CurrentMonitoringData.SelectCurrent;
                    worksheet.Cells[2, col++].Value = CurrentMonitoringData.FullCapacity;
                    worksheet.Cells[2, col++].Value = CurrentMonitoringData.SelectSOC;
                    worksheet.Cells[2, col++].Value = CurrentMonitoringData.VoltageDifference;
                    worksheet.Cells[2, col++].Value = CurrentMonitoringData.TemperDiff;
                    worksheet.Cells[2, col++].Value = SoftWareVersion;
                    worksheet.Cells[2, col++].Value = BMSInfo;
                    worksheet.Cells[2, col++].Value = PACKInfo;
                    worksheet.Cells[2, col++].Value = CurrentWarnningState;
                    worksheet.Cells[2, col++].Value = CurrentProtectionState;
                    worksheet.Cells[2, col++].Value = CurrentMalfunctionState;
                    worksheet.Cells[2, col++].Value = "正常";
                }
                {
                    int col = 0;
                    worksheet.Cells[3, col++].Value = "结果";
                    // Result cells follow the title order, not the numbering of the flags: result8
                    // (firmware) comes before result6 and result7 (BMS and PACK serial lengths).
                    worksheet.Cells[3, col++].Value = (result0 ? "合格" : "不合格");
                    worksheet.Cells[3, col++].Value = (result1 ? "合格" : "不合格");
                    worksheet.Cells[3, col++].Value = (result2 ? "合格" : "不合格");
                    worksheet.Cells[3, col++].Value = (result3 ? "合格" : "不合格");
                    worksheet.Cells[3, col++].Value = (result4 ? "合格" : "不合格");
                    worksheet.Cells[3, col++].Value = (result5 ? "合格" : "不合格");
                    worksheet.Cells[3, col++].Value = (result8 ? "合格" : "不合格");
                    worksheet.Cells[3, col++].Value = (result6 ? "合格" : "不合格");
                    worksheet.Cells[3, col++].Value = (result7 ? "合格" : "不合格");
                    // A state passes only if its current text equals GlobalMaster's "None"; any
                    // other text fails this cell.
                    worksheet.Cells[3, col++].Value = (this.CurrentWarnningState == GlobalMaster.GetStringResourceByKey("None") ? "合格" : "不合格");
                    worksheet.Cells[3, col++].Value = (this.CurrentProtectionState == GlobalMaster.GetStringResourceByKey("None") ? "合格" : "不合格");
                    worksheet.Cells[3, col++].Value = (this.CurrentMalfunctionState == GlobalMaster.GetStringResourceByKey("None") ? "合格" : "不合格");
                    worksheet.Cells[3, col++].Value = "合格";
                }
                {
                    int col = 0;
                    // Only the first two cells of row 4 are filled.
                    worksheet.Cells[4, col++].Value = "总结果";
                    worksheet.Cells[4, col++].Value = (result ? "合格" : "不合格");
                }

                for (int col = 0; col <= 13; col++)
                {
                    worksheet.Cells.SetColumnWidth(col, 25);
                }
                // Rows 0 to 5 are sized and styled, one more than the five filled rows, so row 5
                // is an empty row with the same format.
                for (int row = 0; row <= 5; row++)
                {
                    worksheet.Cells.SetRowHeight(row, 15);
                }
                for (int row = 0; row <= 5; row++)
                {
                    for (int col = 0; col <= 13; col++)
                    {
                        // A new Style is built per cell, centred with a 14-point font, and
                        // SetStyle applies it to that one cell.
                        var s = new Aspose.Cells.Style
                        {
                            HorizontalAlignment = ExcelAlignmentType.Center,
                            Font = { Size = 14 }
                        };
                        // Rows 0, 2 and 4 (titles, measured values, overall result) also get a
                        // background colour.
                        if (row == 0 || row == 2 || row == 4)
                        {
                            s.BackgroundColor = System.Drawing.Color.LawnGreen;
                        }
                        worksheet.Cells[row, col].SetStyle(s);
                    }
                }
                // Saving replaces a file of the same name, and the format follows the .xlsx
                // extension.
                workbook.Save(fullfileName);
                // The two notices differ only in their prefix and icon; the SaveRecordNotice5
                // message is used for both outcomes.
                if (result)
                {
                    Notice.Show("PSSS " + ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice5"), ResourceManager.Current.GetStringResourceByKey("ExportRecord"), 3, MessageBoxIcon.Success);
                }
                else
                {
                    Notice.Show("FALL " + ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice5"), ResourceManager.Current.GetStringResourceByKey("ExportRecord"), 3, MessageBoxIcon.Error);
                }
            }
            catch (Exception)
            {
                // Any error from creating the folder, building the sheet or saving ends up here as
                // an error notice.
                Notice.Show("FALL " + ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice6"), ResourceManager.Current.GetStringResourceByKey("ExportRecord"), 3, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Raises the two computed serial-length checks so bound views re-read them. BMSInfo and
        /// PACKInfo do not raise these when they change.
        /// </summary>
        public void ExportCheck_31572()
        {
            this.RaisePropertyChanged(() => this.IsCheckBmsSnLength);
            this.RaisePropertyChanged(() => this.IsCheckPackSnLength);
        }

        public RelayCommand ClearCheckPackInfoCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Clearing runs through the CheckPackInfo setter. With the default length 24,
                    // empty text cannot start a check, but if CheckPackInfoLength were 0, clearing
                    // a non-empty value would run ReturnInfo2Csv.
                    this.CheckPackInfo = string.Empty;
                    // CheckResult is reset after the clear, so even a check started by the setter
                    // would leave it false.
                    this.CheckResult = false;
                });
            }
        }

        public RelayCommand CheckPassFailControlLoadedCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Runs once per model: once Temperatures exists, later loads keep it along
                    // with its limits.
                    if (this.Temperatures != null)
                    {
                        return;
                    }
                    // If CurrentMonitoringData.Temperatures is null at this point, Temperatures
                    // stays an empty collection for good, because the guard above prevents any
                    // rebuild.
                    this.Temperatures = new ObservableCollection<TemperatureInfo>();
                    if (this.CurrentMonitoringData.Temperatures != null)
                    {
                        foreach (var item in this.CurrentMonitoringData.Temperatures)
                        {
                            // Each entry takes the live title and reading, then the reading is
                            // zeroed; ReturnInfo2Csv fills it again before grading.
                            var temp = new TemperatureInfo(item.Title, item.Temperature);
                            this.Temperatures.Add(temp);
                            this.Temperatures.Last().Temperature = 0;
                        }
                    }

                });
            }
        }

        /// <summary>
        /// Pass and fail both default to the same Log folder under the application base directory.
        /// BaseDirectory ends with a separator, so none is added here.
        /// </summary>
        private string _passPath = $"{AppDomain.CurrentDomain.BaseDirectory}Log";
        public string PassPath
        {
            get
            {
                return this._passPath;
            }
            set
            {
                this.Set(() => this.PassPath, ref this._passPath, value);
            }
        }

        private string _failPath = $"{AppDomain.CurrentDomain.BaseDirectory}Log";
        public string FailPath
        {
            get
            {
                return this._failPath;
            }
            set
            {
                this.Set(() => this.FailPath, ref this._failPath, value);
            }
        }
        private bool _checkResult;
        public bool CheckResult
        {
            get
            {
                return this._checkResult;
            }
            set
            {
                // Holds the last CSV grade until the next check runs or ClearCheckPackInfoCommand
                // resets it.
                this.Set(() => this.CheckResult, ref this._checkResult, value);
            }
        }

        /// <summary>
        /// Default of 24 characters. CheckPackInfo starts a check only at this exact length, and
        /// the CSV writes this number in its Pack Sn Length column.
        /// </summary>
        private int _checkPackInfoLength = 24;
        /// <summary>
        /// 标定：校验PACKSN长度
        /// </summary>
        public int CheckPackInfoLength
        {
            get
            {
                return this._checkPackInfoLength;
            }
            set
            {
                this.Set(() => this.CheckPackInfoLength, ref this._checkPackInfoLength, value);
            }
        }

        /// <summary>
        /// This limit and the other Min/Max limits used by ReturnInfo2Csv start at 0.
        /// </summary>
        private double _minSelectSoc;
        /// <summary>
        /// 功能配置
        /// </summary>
        public double MinSelectSoc
        {
            get
            {
                return this._minSelectSoc;
            }
            set
            {
                this.Set(() => this.MinSelectSoc, ref this._minSelectSoc, value);
            }
        }

        private double _maxSelectSoc;
        /// <summary>
        /// 功能配置
        /// </summary>
        public double MaxSelectSoc
        {
            get
            {
                return this._maxSelectSoc;
            }
            set
            {
                this.Set(() => this.MaxSelectSoc, ref this._maxSelectSoc, value);
            }
        }

        private double _minVoltageDifference;
        /// <summary>
        /// 功能配置
        /// </summary>
        public double MinVoltageDifference
        {
            get
            {
                return this._minVoltageDifference;
            }
            set
            {
                this.Set(() => this.MinVoltageDifference, ref this._minVoltageDifference, value);
            }
        }

        private double _maxVoltageDifference;
        /// <summary>
        /// 功能配置
        /// </summary>

        public double MaxVoltageDifference
        {
            get
            {
                return this._maxVoltageDifference;
            }
            set
            {
                this.Set(() => this.MaxVoltageDifference, ref this._maxVoltageDifference, value);
            }
        }

        private double _minFullyCapacity;
        /// <summary>
        /// 功能配置
        /// </summary>
        public double MinFullyCapacity
        {
            get
            {
                return this._minFullyCapacity;
            }
            set
            {
                this.Set(() => this.MinFullyCapacity, ref this._minFullyCapacity, value);
            }
        }
        private double _minCycles;
        /// <summary>
        /// 功能配置
        /// </summary>
        public double MinCycles
        {
            get
            {
                return this._minCycles;
            }
            set
            {
                this.Set(() => this.MinCycles, ref this._minCycles, value);
            }
        }

        private double _maxCycles;
        /// <summary>
        /// 功能配置
        /// </summary>
        public double MaxCycles
        {
            get
            {
                return this._maxCycles;
            }
            set
            {
                this.Set(() => this.MaxCycles, ref this._maxCycles, value);
            }
        }

        private double _minAllVoltage;
        /// <summary>
        /// 功能配置
        /// </summary>
        public double MinAllVoltage
        {
            get
            {
                return this._minAllVoltage;
            }
            set
            {
                this.Set(() => this.MinAllVoltage, ref this._minAllVoltage, value);
            }
        }

        private double _maxAllVoltage;
        /// <summary>
        /// 功能配置
        /// </summary>
        public double MaxAllVoltage
        {
            get
            {
                return this._maxAllVoltage;
            }
            set
            {
                this.Set(() => this.MaxAllVoltage, ref this._maxAllVoltage, value);
            }
        }

        private ObservableCollection<TemperatureInfo> _temperatures;
        /// <summary>
        /// 功能配置
        /// </summary>
        public ObservableCollection<TemperatureInfo> Temperatures
        {
            get
            {
                // Starts null. CheckPassFailControlLoadedCommand creates it, and ReturnInfo2Csv
                // and CsvTitle read it without a null check.
                return this._temperatures;
            }
            set
            {
                this._temperatures = value;
                this.RaisePropertyChanged(() => this.Temperatures);
            }
        }

        private double _maxFullyCapacity;
        /// <summary>
        /// 功能配置
        /// </summary>
        public double MaxFullyCapacity
        {
            get
            {
                return this._maxFullyCapacity;
            }
            set
            {
                this.Set(() => this.MaxFullyCapacity, ref this._maxFullyCapacity, value);
            }
        }

        /// <summary>
        /// 各个Pack对应的内容
        /// </summary>
        private ObservableCollection<SinglePackData> singlePackDatas =
            new ObservableCollection<SinglePackData>();
        /// <summary>
        /// 各个Pack对应的内容
        /// </summary>
        public ObservableCollection<SinglePackData> SinglePackDatas
        {
            get
            {
                // Replacing the whole collection raises SinglePackDatas; item changes notify
                // through the collection itself.
                return this.singlePackDatas;
            }
            set
            {
                this.singlePackDatas = value;
                this.RaisePropertyChanged("SinglePackDatas");
            }
        }
        /// <summary>
        /// 各个Pack对应的内容
        /// </summary>
        private ObservableCollection<SinglePackData> boardData = new ObservableCollection<SinglePackData>();
        /// <summary>
        /// 各个Pack对应的内容
        /// </summary>
        public ObservableCollection<SinglePackData> BoardData
        {
            get
            {
                return this.boardData;
            }
            set
            {
                this.boardData = value;
                this.RaisePropertyChanged("BoardData");
            }
        }

        private ObservableCollection<SingleSpecialPackData> specialBoardData = new ObservableCollection<SingleSpecialPackData>();
        public ObservableCollection<SingleSpecialPackData> SpecialBoardData
        {
            get
            {
                return this.specialBoardData;
            }
            set
            {
                this.specialBoardData = value;
                this.RaisePropertyChanged("SpecialBoardData");
            }
        }

        private bool parallerMonitoringEnable;

        public bool ParallerMonitoringEnable
        {
            get
            {
                return this.parallerMonitoringEnable;
            }
            set
            {
                this.parallerMonitoringEnable = value;
                this.RaisePropertyChanged("ParallerMonitoringEnable");
            }
        }

        private bool write2DBEnable;

        public bool Write2DBEnable
        {
            get
            {
                return this.write2DBEnable;
            }
            set
            {
                this.write2DBEnable = value;
                this.RaisePropertyChanged("Write2DBEnable");
            }
        }


        private string bmsTime = "yyyy-MM-dd HH:mm:ss";
        public string BMSTime
        {
            get
            {
                return this.bmsTime;
            }
            set
            {
                this.bmsTime = value;
                this.RaisePropertyChanged("BMSTime");
            }
        }
        /// <summary>
        /// 是否读取完历史数据的标志
        /// </summary>
        private bool isReadBoardRecords = false;
        /// <summary>
        /// 是否读取完历史数据的标志
        /// </summary>


        public bool IsReadBoardRecords
        {
            get
            {
                return this.isReadBoardRecords;
            }
            set
            {
                this.isReadBoardRecords = value;
                this.RaisePropertyChanged("IsReadBoardRecords");
            }
        }

        private bool isPauseReadRecords = false;

        public bool IsPauseReadRecords
        {
            get
            {
                return this.isPauseReadRecords;
            }
            set
            {
                this.isPauseReadRecords = value;
                this.RaisePropertyChanged("IsPauseReadRecords");
            }
        }

        /// <summary>
        /// 是否读取完历史数据的标志
        /// </summary>
        private bool isReadBoardSpecialRecords = false;
        /// <summary>
        /// 是否读取完历史数据的标志
        /// </summary>
        public bool IsReadBoardSpecialRecords
        {
            get
            {
                return this.isReadBoardSpecialRecords;
            }
            set
            {
                this.isReadBoardSpecialRecords = value;
                this.RaisePropertyChanged("IsReadBoardSpecialRecords");
            }
        }

        private bool isPauseReadSpecialRecords = false;

        public bool IsPauseReadSpecialRecords
        {
            get
            {
                return this.isPauseReadSpecialRecords;
            }
            set
            {
                this.isPauseReadSpecialRecords = value;
                this.RaisePropertyChanged("IsPauseReadSpecialRecords");
            }
        }

        private ObservableCollection<DataTable> dataTables = new ObservableCollection<DataTable>();

        public ObservableCollection<DataTable> DataTables
        {
            get
            {
                return this.dataTables;
            }
            set
            {
                this.dataTables = value;
                this.RaisePropertyChanged("DataTables");
            }
        }

        private string readStatu = "";
        public string ReadStatu
        {
            get
            {
                return this.readStatu;
            }
            set
            {
                this.readStatu = value;
                this.RaisePropertyChanged("ReadStatu");
            }
        }

        /// <summary>
        /// 逆变器协议配置
        /// </summary>
        private InverterProtocolSetting protocolSetting = new InverterProtocolSetting();
        /// <summary>
        /// 逆变器协议配置
        /// </summary>
        public InverterProtocolSetting ProtocolSetting
        {
            get
            {
                return this.protocolSetting;
            }
            set
            {
                this.protocolSetting = value;
                this.RaisePropertyChanged("ProtocolSetting");
            }
        }

        /// <summary>
        /// Fifteen CAN protocol names in a fixed order; the setter can replace the whole list.
        /// </summary>
        private ObservableCollection<string> canProtocols = new ObservableCollection<string>
            {
                "PACE_CAN",
                "PYLON_CAN",
                "GROWATT_CAN",
                "VICTRON_CAN",
                "SE_CAN",
                "LUXPOWERTEK_CAN",
                "SRD_CAN",
                "SMA_CAN",
                "GOODWE_CAN",
                "STUDER_CAN",
                "SHOUHANG_CAN",
                "PV_CAN",
                "JINLANG_CAN",
                "SOFAR_CAN",
                "SENERGYINV_CAN"
            };

        public ObservableCollection<string> CanProtocols
        {
            get
            {
                return this.canProtocols;
            }
            set
            {
                this.canProtocols = value;
                this.RaisePropertyChanged("CanProtocols");
            }
        }

        /// <summary>
        /// Ten RS485 protocol names in a fixed order, exposed as RS485Protocols.
        /// </summary>
        private ObservableCollection<string> _485Protocols = new ObservableCollection<string>
            {
                "PACE_MODBUS_485",
                "PYLON_485",
                "GROWATT_485",
                "VOLTRON_485",
                "SE_485",
                "PHOCOS_485",
                "LUXPOWER_485",
                "SOLAR_485",
                "LITHIUM_485",
                "EP_485"
            };

        public ObservableCollection<string> RS485Protocols
        {
            get
            {
                return this._485Protocols;
            }
            set
            {
                this._485Protocols = value;
                this.RaisePropertyChanged("RS485Protocols");
            }
        }

        /// <summary>
        /// Two display strings in a fixed order.
        /// </summary>
        private List<string> mode = new List<string>
            {
                "自动",
                "手动",
            };

        public List<string> Mode
        {
            get
            {
                return this.mode;
            }
            set
            {
                this.mode = value;
                this.RaisePropertyChanged("Mode");
            }
        }

        private byte _CANProtocolNumber;
        public byte CANProtocolNumber
        {
            get
            {
                return this._CANProtocolNumber;
            }
            set
            {
                this._CANProtocolNumber = value;
                this.RaisePropertyChanged("CANProtocolNumber");
            }
        }

        /// <summary>
        /// Starts empty; the count in CANProtocolNumber is stored separately and is not derived
        /// from this list.
        /// </summary>
        private ObservableCollection<ProtocolItem> _CANProtocolList = new ObservableCollection<ProtocolItem>();
        public ObservableCollection<ProtocolItem> CANProtocolList
        {
            get
            {
                return this._CANProtocolList;
            }
            set
            {
                this._CANProtocolList = value;
                this.RaisePropertyChanged("CANProtocolList");
            }
        }

        private byte _RS485ProtocolNumber;
        public byte RS485ProtocolNumber
        {
            get
            {
                return this._RS485ProtocolNumber;
            }
            set
            {
                this._RS485ProtocolNumber = value;
                this.RaisePropertyChanged("RS485ProtocolNumber");
            }
        }

        /// <summary>
        /// Starts empty; RS485ProtocolNumber is stored separately and is not derived from this
        /// list.
        /// </summary>
        private ObservableCollection<ProtocolItem> _RS485ProtocolList = new ObservableCollection<ProtocolItem>();
        public ObservableCollection<ProtocolItem> RS485ProtocolList
        {
            get
            {
                return this._RS485ProtocolList;
            }
            set
            {
                this._RS485ProtocolList = value;
                this.RaisePropertyChanged("RS485ProtocolList");
            }
        }

        /// <summary>
        /// 状态
        /// </summary>
        private bool showExecuting;
        /// <summary>
        /// 开启显示标记
        /// </summary>
        public bool ShowExecuting
        {
            get
            {
                return this.showExecuting;
            }
            set
            {
                this.showExecuting = value;
                this.RaisePropertyChanged("ShowExecuting");
            }
        }
        /// <summary>
        /// 补偿密码
        /// </summary>
        private bool showCompensationPassword1;
        /// <summary>
        /// 补偿密码 True：还没录入遮罩显示
        /// </summary>
        public bool ShowCompensationPassword1
        {
            get
            {
                return this.showCompensationPassword1;
            }
            set
            {
                this.showCompensationPassword1 = value;
                this.RaisePropertyChanged("ShowCompensationPassword1");
            }
        }
        /// <summary>
        /// 显示信号测试
        /// </summary>
        private bool showSignalTest;
        /// <summary>
        /// 显示信号测试
        /// </summary>
        public bool ShowSignalTest
        {
            get
            {
                return this.showSignalTest;
            }
            set
            {
                this.showSignalTest = value;
                this.RaisePropertyChanged("ShowSignalTest");
            }
        }
        /// <summary>
        ///  显示无回应遮罩
        /// </summary>
        private bool showErr;
        /// <summary>
        ///  显示无回应遮罩
        /// </summary>
        public bool ShowErr
        {
            get
            {
                return this.showErr;
            }
            set
            {
                this.showErr = value;
                this.RaisePropertyChanged("ShowErr");
            }
        }
        /// <summary>
        ///  执行成功无延迟遮罩
        /// </summary>
        private bool showSuccess;
        /// <summary>
        ///  执行成功无延迟遮罩
        /// </summary>
        public bool ShowSuccess
        {
            get
            {
                return this.showSuccess;
            }
            set
            {
                this.showSuccess = value;
                this.RaisePropertyChanged("ShowSuccess");
            }
        }
        /// <summary>
        /// 显示电池厂不支持
        /// </summary>
        private bool showUnSup;
        /// <summary>
        /// 显示电池厂不支持  
        /// </summary>
        public bool ShowUnSup
        {
            get
            {
                return this.showUnSup;
            }
            set
            {
                this.showUnSup = value;
                this.RaisePropertyChanged("ShowUnSup");
            }
        }

        /// <summary>
        /// Starts null, as do RentalDateEnd, InternalPassword and FangDaoPassword, unlike the
        /// password fields above that start as empty text.
        /// </summary>
        private string _rentalDateStart;
        /// <summary>
        /// 租机起始日
        /// </summary>
        public string RentalDateStart
        {
            get
            {
                return this._rentalDateStart;
            }
            set
            {
                this.Set(() => this.RentalDateStart, ref this._rentalDateStart, value);
            }
        }

        private string _rentalDateEnd;
        /// <summary>
        /// 租机终止日
        /// </summary>
        public string RentalDateEnd
        {
            get
            {
                return this._rentalDateEnd;
            }
            set
            {
                this.Set(() => this.RentalDateEnd, ref this._rentalDateEnd, value);
            }
        }
        private string _rentalSecretKey = string.Empty;
        /// <summary>
        /// 租机密钥
        /// </summary>
        public string RentalSecretKey
        {
            get
            {
                return this._rentalSecretKey;
            }
            set
            {
                this.Set(() => this.RentalSecretKey, ref this._rentalSecretKey, value);
            }
        }

        private string _internalPassword;
        /// <summary>
        /// 内部高级界面密码
        /// </summary>
        public string InternalPassword
        {
            get
            {
                return this._internalPassword;
            }
            set
            {
                this.Set(() => this.InternalPassword, ref this._internalPassword, value);
            }
        }

        private string _fangDaoPassword;
        /// <summary>
        /// 防盗界面密码
        /// </summary>
        public string FangDaoPassword
        {
            get
            {
                return this._fangDaoPassword;
            }
            set
            {
                this.Set(() => this.FangDaoPassword, ref this._fangDaoPassword, value);
            }
        }

        private bool _isCheckRental;
        public bool IsCheckRental
        {
            get
            {
                return this._isCheckRental;
            }
            set
            {
                this.Set(() => this.IsCheckRental, ref this._isCheckRental, value);
            }
        }

        private string _systemLockAllStatus;
        public string SystemLockAllStatus
        {
            get
            {
                return this._systemLockAllStatus;
            }
            set
            {
                this.Set(() => this.SystemLockAllStatus, ref this._systemLockAllStatus, value);
            }
        }

        private string _systemLockStatus;
        public string SystemLockStatus
        {
            get
            {
                return this._systemLockStatus;
            }
            set
            {
                this.Set(() => this.SystemLockStatus, ref this._systemLockStatus, value);
            }
        }

        /// <summary>
        /// Stored only; nothing in this class reads it.
        /// </summary>
        private double _getCommunicationThreshold;
        /// <summary>
        /// 获取通信的周期阈值
        /// </summary>
        public double GetCommunicationThreshold
        {
            get
            {
                return this._getCommunicationThreshold;
            }
            set
            {
                this.Set(() => this.GetCommunicationThreshold, ref this._getCommunicationThreshold, value);
            }
        }


        /// <summary>
        /// Called from the constructor. It fills MesUnitValues with one UnitValueData per MES
        /// field, each pairing a key with a UnitsNet unit or a UnitTypEnum type and a starting
        /// value of 0 (text "0" for BMS_CODE). It then creates four text fields that are kept
        /// outside the list.
        /// </summary>
        private void InitUnitValueData()
        {
            // The initial collection is cleared and then replaced. Since this runs only from the
            // constructor, no view holds the old instance.
            this.MesUnitValues.Clear();
            this.MesUnitValues = new ObservableCollection<UnitValueData>
                {
                    new UnitValueData("TOTAL_VOL",ElectricPotentialUnit.Volt , 0, null),
                    new UnitValueData("DT_HIGHEST_VOL",ElectricPotentialUnit.Millivolt , 0, null),
                    new UnitValueData("DT_LOWEST_VOL",ElectricPotentialUnit.Millivolt , 0, null),
                    new UnitValueData("DIFF_VOL",ElectricPotentialUnit.Millivolt , 0, null),
                    new UnitValueData("SOC",RatioUnit.Percent , 0, null),
                    new UnitValueData("SOH", RatioUnit.Percent, 0, null),
                    new UnitValueData("CYCLE_QTY",UnitTypEnum.Int , 0, 0),
                    new UnitValueData("BMS_CODE",UnitTypEnum.String , "0","0"),
                    new UnitValueData("REMAIN_CAP",ElectricChargeUnit.MilliampereHour , 0, null),
                    new UnitValueData("FULL_CAP",ElectricChargeUnit.MilliampereHour , 0, null),
                    new UnitValueData("DESIGN_CAP",ElectricChargeUnit.MilliampereHour , 0, null),
                    new UnitValueData("DT_OVERCHARGE_WARN",ElectricPotentialUnit.Volt , 0, null),
                    new UnitValueData("DT_OVERCHARGE_GUARD",ElectricPotentialUnit.Volt , 0, null),
                    new UnitValueData("DT_OVERCHARGE_RECOVER",ElectricPotentialUnit.Volt , 0, null),
                    new UnitValueData("DT_OVERDISCHARGE_WARN", ElectricPotentialUnit.Volt, 0, null),
                    new UnitValueData("DT_OVERDISCHARGE_GUARD", ElectricPotentialUnit.Volt, 0, null),
                    new UnitValueData("DT_OVERDISCHARGE_RECOVER",  ElectricPotentialUnit.Volt, 0, null),
                    new UnitValueData("ZT_OVERCHARGE_WARN",  ElectricPotentialUnit.Volt, 0, null),
                    new UnitValueData("ZT_OVERCHARGE_GUARD",  ElectricPotentialUnit.Volt, 0, null),
                    new UnitValueData("ZT_OVERCHARGE_RECOVER",  ElectricPotentialUnit.Volt, 0, null),
                    new UnitValueData("ZT_OVERDISCHARGE_WARN",  ElectricPotentialUnit.Volt, 0, null),
                    new UnitValueData("ZT_OVERDISCHARGE_GUARD",  ElectricPotentialUnit.Volt, 0, null),
                    new UnitValueData("ZT_OVERDISCHARGE_RECOVER",  ElectricPotentialUnit.Volt, 0, null),
                    new UnitValueData("CELL_CHARGE_HIGH_TEMP_WARN",  TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("CELL_CHARGE_HIGH_TEMP_GUARD",  TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("CELL_CHARGE_HIGH_TEMP_RECOVER",  TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("CELL_CHARGE_LOW_TEMP_WARN",  TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("CELL_CHARGE_LOW_TEMP_GUARD",  TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("CELL_CHARGE_LOW_TEMP_RECOVER",  TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("CELL_DISCHARGE_HIGH_TEMP_WARN", TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("CELL_DISCHARGE_HIGH_TEMP_GUARD", TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("CELL_DISCHARGE_HIGH_TEMP_RECOVER", TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("CELL_DISCHARGE_LOW_TEMP_WARN", TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("CELL_DISCHARGE_LOW_TEMP_GUARD",  TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("CELL_DISCHARGE_LOW_TEMP_RECOVER", TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("MOS_HIGH_TEMP_WARN",  TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("MOS_HIGH_TEMP_GUARD",  TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("MOS_HIGH_TEMP_RECOVER",  TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("ENVIR_HIGH_TEMP_WARN",  TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("ENVIR_HIGH_TEMP_GUARD",TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("ENVIR_HIGH_TEMP_RECOVER",  TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("ENVIR_LOW_TEMP_WARN", TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("ENVIR_LOW_TEMP_GUARD",  TemperatureUnit.DegreeCelsius, 0, null),
                    new UnitValueData("ENVIR_LOW_TEMP_RECOVER",  TemperatureUnit.DegreeCelsius, 0, null),
                };

            // The four header fields start with empty text; only MODULE_CODE also gets an empty
            // fourth argument, while the others get null.
            this.MesModuleCode = new UnitValueData("MODULE_CODE", UnitTypEnum.String, "", "");
            this.MesCreateUser = new UnitValueData("CREATE_USER", UnitTypEnum.String, "", null);
            this.MesDeviceNo = new UnitValueData("DEVICE_NO", UnitTypEnum.String, "", null);
            this.MesLineName = new UnitValueData("LINE_NAME", UnitTypEnum.String, "", null);
        }

        private UnitValueData _mesModuleCode;
        /// <summary>
        /// 模组编码
        /// </summary>
        public UnitValueData MesModuleCode
        {
            get
            {
                return this._mesModuleCode;
            }
            set
            {
                this.Set(() => this.MesModuleCode, ref this._mesModuleCode, value);
            }
        }

        private UnitValueData _mesCreateUser;
        /// <summary>
        /// 用户账户
        /// </summary>
        public UnitValueData MesCreateUser
        {
            get
            {
                return this._mesCreateUser;
            }
            set
            {
                this.Set(() => this.MesCreateUser, ref this._mesCreateUser, value);
            }
        }

        private UnitValueData _mesDeviceNo;
        /// <summary>
        /// 设备编码
        /// </summary>
        public UnitValueData MesDeviceNo
        {
            get
            {
                return this._mesDeviceNo;
            }
            set
            {
                this.Set(() => this.MesDeviceNo, ref this._mesDeviceNo, value);
            }
        }

        private UnitValueData _mesLineName;
        /// <summary>
        /// 设备线号
        /// </summary>
        public UnitValueData MesLineName
        {
            get
            {
                return this._mesLineName;
            }
            set
            {
                this.Set(() => this.MesLineName, ref this._mesLineName, value);
            }
        }

        /// <summary>
        /// Five rate choices; the default selection below, 100, is the first of them.
        /// </summary>
        private List<int> _parallelCommunicationRateItems = new List<int> { 100, 200, 400, 600, 2000 };
        /// <summary>
        /// 并机监控通讯速率 列表集合
        /// </summary>
        public List<int> ParallelCommunicationRateItems
        {
            get
            {
                return this._parallelCommunicationRateItems;
            }
            set
            {
                this.Set(() => this.ParallelCommunicationRateItems, ref this._parallelCommunicationRateItems, value);
            }
        }

        /// <summary>
        /// The default 100 matches an entry of ParallelCommunicationRateItems, so a selection bound
        /// to that list starts on a listed value.
        /// </summary>
        private int _parallelCommunicationRateSelectedValue = 100;
        /// <summary>
        /// 并机监控通讯速率 选中的值
        /// </summary>
        public int ParallelCommunicationRateSelectedValue
        {
            get
            {
                return this._parallelCommunicationRateSelectedValue;
            }
            set
            {
                this.Set(() => this.ParallelCommunicationRateSelectedValue, ref this._parallelCommunicationRateSelectedValue, value);
            }
        }
    }
}
