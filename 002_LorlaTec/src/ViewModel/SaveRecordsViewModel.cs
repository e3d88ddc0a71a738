using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using Microsoft.Win32;
using Panuon.UI.Silver;
using Panuon.UI.Silver.Core;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LorlaTec.ViewModel
{
    /// <summary>
    /// Saved records page: reads the records stored on the pack one by one (the link's
    /// ReadHistoryRecord), shows them in BMS.BoardData and exports them to Excel.
    /// </summary>
    public class SaveRecordsViewModel : ViewModelBase
    {
        private readonly TaskManager taskManager;
        private readonly ConfigManager configManager;

        public SaveRecordsViewModel(BMS bms, TaskManager taskManager, ConfigManager configManager)
        {
            BmsInstance = bms;
            this.taskManager = taskManager;
            this.configManager = configManager;
            // The protocols send these while parsing a record reply.
            Messenger.Default.Register<DynamicBMSTEM>(this, "GenBoardColumn", GenColumn);
            Messenger.Default.Register<object>(this, "ScrollLast1", o => ScrollLast());
            Messenger.Default.Register<object>(this, "SaveRecordsViewModelOneClickExecution", o => ReadRecords(true));
        }

        public BMS BmsInstance { get; }

        private CommunicationLink Link => BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

        /// <summary>
        /// The grid showing BoardData; its columns follow the record layout of the selected protocol.
        /// </summary>
        public DataGrid RecordsGrid { get; set; }

        public RelayCommand ReadRecordsCommand => new RelayCommand(() => Task.Factory.StartNew(() => ReadRecords(false)));

        public RelayCommand PauseReadCommand => new RelayCommand(() => BmsInstance.IsPauseReadRecords = !BmsInstance.IsPauseReadRecords);

        public RelayCommand StopReadCommand => new RelayCommand(() => BmsInstance.IsReadBoardRecords = false);

        public RelayCommand ClearRecordCommand => new RelayCommand(ClearRecord);

        public RelayCommand ClearBoardRecordCommand => new RelayCommand(ClearBoardRecord);

        public RelayCommand Export2ExcelCommand => new RelayCommand(Export2Excel);

        /// <summary>
        /// Requests record 1, 2, 3… until the protocol ends the reading (an empty or unreadable
        /// record sets IsReadBoardRecords to false) or a request goes unanswered. A paused reading
        /// waits; a new reading goes on after the records already shown.
        /// </summary>
        private void ReadRecords(bool fromStart)
        {
            if (!BmsInstance.IsConnect)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(ResourceManager.Current.GetStringResourceByKey("CheckCommunicationStatu"),
                    ResourceManager.Current.GetStringResourceByKey("SaveRecord"), 3, MessageBoxIcon.Warning));
                return;
            }
            if (BmsInstance.IsReadBoardRecords || !taskManager.StopPolling(true))
            {
                return;
            }
            if (fromStart)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => BmsInstance.BoardData.Clear());
            }
            int no = fromStart ? 1 : BmsInstance.BoardData.Count + 1;
            BmsInstance.IsPauseReadRecords = false;
            BmsInstance.IsReadBoardRecords = true;
            while (BmsInstance.IsReadBoardRecords)
            {
                if (BmsInstance.IsPauseReadRecords)
                {
                    Thread.Sleep(100);
                    continue;
                }
                SendPack pack = Link.ReadHistoryRecord(BmsInstance.Adr, no++);
                if (pack.Cmd == 0 || !SendAndWait(taskManager, pack))
                {
                    break;
                }
            }
            BmsInstance.IsReadBoardRecords = false;
            taskManager.ContinuePolling();
        }

        /// <summary>
        /// Queues one request and waits until it is answered or timed out; true when a reply was
        /// analysed.
        /// </summary>
        internal static bool SendAndWait(TaskManager taskManager, SendPack pack)
        {
            taskManager.Analysed = false;
            taskManager.Transfer_Enqueue(pack);
            DateTime end = DateTime.Now.AddMilliseconds(taskManager.ReplyTimeout + 1000);
            while (taskManager.IsRun && DateTime.Now < end)
            {
                Thread.Sleep(10);
            }
            return taskManager.Analysed;
        }

        /// <summary>
        /// Builds the grid's columns from the selected protocol's record layout; the protocols ask for
        /// it until the flag is set, which clearing the list resets.
        /// </summary>
        private void GenColumn(DynamicBMSTEM counts)
        {
            BmsInstance.isGenedSaveRecordsCloumn = true;
            var headers = Link.SelectSaveRecordTitle();
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (RecordsGrid == null)
                {
                    return;
                }
                RecordsGrid.Columns.Clear();
                foreach (HeaderBindingInfo header in headers)
                {
                    RecordsGrid.Columns.Add(new DataGridTextColumn { Header = header.Header, Binding = new Binding(header.Binding) });
                }
            });
        }

        private void ScrollLast()
        {
            if (RecordsGrid != null && BmsInstance.BoardData.Count > 0)
            {
                RecordsGrid.ScrollIntoView(BmsInstance.BoardData.Last());
            }
        }

        /// <summary>
        /// Empties the list shown; the next reading builds the columns again.
        /// </summary>
        private void ClearRecord()
        {
            if (Confirm("SaveRecordNotice4"))
            {
                BmsInstance.BoardData.Clear();
                BmsInstance.isGenedSaveRecordsCloumn = false;
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice3"), ResourceManager.Current.GetStringResourceByKey("SaveRecord"), 3, MessageBoxIcon.Success);
            }
        }

        /// <summary>
        /// Erases the records stored on the pack.
        /// </summary>
        private void ClearBoardRecord()
        {
            if (!BmsInstance.IsConnect || !Confirm("SaveRecordNotice4"))
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                if (!taskManager.StopPolling(true))
                {
                    return;
                }
                bool done = SendAndWait(taskManager, Link.ClearHistoryRecord(BmsInstance.Adr));
                taskManager.ContinuePolling();
                DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(ResourceManager.Current.GetStringResourceByKey(done ? "ExecutionSuccess" : "ExecutionFailed"),
                    ResourceManager.Current.GetStringResourceByKey("SaveRecord"), 3, done ? MessageBoxIcon.Success : MessageBoxIcon.Error));
            });
        }

        internal static bool Confirm(string questionKey)
        {
            return MessageBoxX.Show(ResourceManager.Current.GetStringResourceByKey(questionKey), ResourceManager.Current.GetStringResourceByKey("告警"),
                Application.Current.MainWindow, MessageBoxButton.YesNo, new MessageBoxXConfigurations()
                {
                    MessageBoxIcon = MessageBoxIcon.Warning,
                    ButtonBrush = "#F1C825".ToColor().ToBrush(),
                    YesButton = ResourceManager.Current.GetStringResourceByKey("Yes"),
                    NoButton = ResourceManager.Current.GetStringResourceByKey("Cancel")
                }) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// One row per record, in the columns of the grid, filled by the link as it lays out its
        /// records.
        /// </summary>
        private void Export2Excel()
        {
            ExportTable("SaveRecord", BmsInstance.BoardData.Any(), () =>
            {
                var table = new System.Data.DataTable();
                foreach (HeaderBindingInfo header in Link.SelectSaveRecordTitle())
                {
                    table.Columns.Add().Caption = header.Header;
                }
                foreach (SinglePackData pack in BmsInstance.BoardData)
                {
                    // The link fills the columns after the record number.
                    System.Data.DataRow row = table.NewRow();
                    row[0] = pack.Index;
                    int index = 1;
                    Link.FillSaveRecordData(row, ref index, pack);
                    table.Rows.Add(row);
                }
                return table;
            });
        }

        /// <summary>
        /// The program's export of a list: an empty list is refused; otherwise the user picks the
        /// file, and the table built then is written to it, the column captions in row 0 and the rows
        /// below them. titleKey names the page in the notices.
        /// </summary>
        internal static void ExportTable(string titleKey, bool hasRows, Func<System.Data.DataTable> build)
        {
            string title = ResourceManager.Current.GetStringResourceByKey(titleKey);
            if (!hasRows)
            {
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice7"), title, 3, MessageBoxIcon.Error);
                return;
            }
            var sfd = new SaveFileDialog
            {
                Title = ResourceManager.Current.GetStringResourceByKey("ExportPath"),
                OverwritePrompt = true,
                AddExtension = true,
                DefaultExt = "xlsx",
                Filter = "Excel File|*.xlsx",
                FileName = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".xlsx"
            };
            if (sfd.ShowDialog() != true)
            {
                return;
            }
            WriteTable(sfd.FileName, titleKey, build);
        }

        /// <summary>
        /// ExportTable's last step, also taken by the parallel monitoring export, which picks its file itself.
        /// </summary>
        internal static void WriteTable(string fileName, string titleKey, Func<System.Data.DataTable> build)
        {
            string title = ResourceManager.Current.GetStringResourceByKey(titleKey);
            try
            {
                System.Data.DataTable table = build();
                var workbook = new Aspose.Cells.Workbook();
                Aspose.Cells.Cells cells = workbook.Worksheets[0].Cells;
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    cells[0, c].PutValue(table.Columns[c].Caption);
                }
                for (int r = 0; r < table.Rows.Count; r++)
                {
                    for (int c = 0; c < table.Columns.Count; c++)
                    {
                        object value = table.Rows[r][c];
                        cells[r + 1, c].PutValue(value == DBNull.Value ? null : value);
                    }
                }
                workbook.Save(fileName);
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice5"), title, 3, MessageBoxIcon.Success);
            }
            catch (Exception)
            {
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice6"), title, 3, MessageBoxIcon.Error);
            }
        }
    }
}
