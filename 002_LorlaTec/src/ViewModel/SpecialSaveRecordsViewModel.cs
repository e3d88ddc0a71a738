/*
 * Reads the pack's special records one at a time on a background task and lists them in a grid
 * whose columns come from a fixed table, not from the link. Reading, pausing and stopping share
 * BMS flags. The read loop runs while IsReadBoardSpecialRecords is set and idles while
 * IsPauseReadSpecialRecords is set, so the Stop and Pause commands act on the running loop from
 * the UI thread. Polling is stopped before any request and continued afterwards, and
 * SaveRecordsViewModel.SendAndWait makes each request and waits for it. Export writes the same
 * columns, read by reflection.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;

namespace LorlaTec.ViewModel
{
    /// <summary>
    /// Special records page: reads the pack's special (event) records one by one (the link's
    /// ReadSpecialHistoryRecord) into BMS.SpecialBoardData, shown in the grid the view hands over.
    /// </summary>
    public class SpecialSaveRecordsViewModel : ViewModelBase
    {
        /// <summary>
        /// The grid handed over by the view; this class sets its items source and builds its
        /// columns itself.
        /// </summary>
        private readonly DataGrid dataGrid;
        private readonly TaskManager taskManager;
        private readonly ConfigManager configManager;

        /// <summary>
        /// Columns of SingleSpecialPackData: the property and the language key of its title, then the
        /// ten event bytes.
        /// </summary>
        private static readonly HeaderBindingInfo[] Columns = new[]
        {
            new HeaderBindingInfo("Index", "No", true), new HeaderBindingInfo("DataTime", "DateTime", true),
            new HeaderBindingInfo("Current", "Current", true), new HeaderBindingInfo("TotalVoltage", "TotalVoltage", true),
            new HeaderBindingInfo("RemainingCapacity", "RemainingCapacity", true), new HeaderBindingInfo("FullCapacity", "FullCapacity", true),
            new HeaderBindingInfo("SingleMaxVoltage", "SingleMaxVoltage", true), new HeaderBindingInfo("SingleMinVoltage", "SingleMinVoltage", true),
            new HeaderBindingInfo("SingleMaxTemp", "SingleMaxTemp", true), new HeaderBindingInfo("SingleMinTemp", "SingleMinTemp", true),
            new HeaderBindingInfo("MOSTemp", "MOSTemperatureHeader", true), new HeaderBindingInfo("EnvTemp", "ENVTemperatureHeader", true),
            new HeaderBindingInfo("EventType", "EventType", true)
        }.Concat(Enumerable.Range(1, 10).Select(i => new HeaderBindingInfo("Event" + i, "Event" + i, false))).ToArray();

        public SpecialSaveRecordsViewModel(DataGrid dataGrid, BMS bms, TaskManager taskManager, ConfigManager configManager)
        {
            this.dataGrid = dataGrid;
            BmsInstance = bms;
            this.taskManager = taskManager;
            this.configManager = configManager;
            // With automatic columns off, the grid shows no columns until GenColumn runs.
            dataGrid.AutoGenerateColumns = false;
            dataGrid.IsReadOnly = true;
            // The grid lists BMS.SpecialBoardData itself, the same collection that reading,
            // clearing and export use.
            dataGrid.ItemsSource = bms.SpecialBoardData;
            // The protocols send these while parsing a special record reply.
            Messenger.Default.Register<object>(this, "GenSpecialBoardColumn", o => GenColumn());
            Messenger.Default.Register<object>(this, "SpecialScrollLast", o => ScrollLast());
        }

        public BMS BmsInstance { get; }

        private CommunicationLink Link => BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

        /// <summary>
        /// Reading runs on a pool task because each request blocks in SendAndWait for up to the
        /// reply timeout plus one second.
        /// </summary>
        public RelayCommand ReadRecordsCommand => new RelayCommand(() => Task.Factory.StartNew(ReadRecords));

        public RelayCommand PauseReadCommand => new RelayCommand(() => BmsInstance.IsPauseReadSpecialRecords = !BmsInstance.IsPauseReadSpecialRecords);

        public RelayCommand StopReadCommand => new RelayCommand(() => BmsInstance.IsReadBoardSpecialRecords = false);

        public RelayCommand ClearRecordCommand => new RelayCommand(() =>
        {
            // The list and the column flag are reset only on Yes; with the flag cleared, the
            // columns can be built again on the next reading.
            if (SaveRecordsViewModel.Confirm("SaveRecordNotice4"))
            {
                BmsInstance.SpecialBoardData.Clear();
                BmsInstance.isGenedSpecialSaveRecordsCloumn = false;
            }
        });

        public RelayCommand ClearBoardRecordCommand => new RelayCommand(() =>
        {
            if (BmsInstance.IsConnect && SaveRecordsViewModel.Confirm("SaveRecordNotice4"))
            {
                Task.Factory.StartNew(() =>
                {
                    // When polling cannot be stopped, nothing is sent and polling is not resumed;
                    // the SendAndWait result is not reported.
                    if (taskManager.StopPolling(true))
                    {
                        SaveRecordsViewModel.SendAndWait(taskManager, Link.ClearSpecialHistoryRecord(BmsInstance.Adr));
                        taskManager.ContinuePolling();
                    }
                });
            }
        });

        public RelayCommand Export2ExcelCommand => new RelayCommand(Export2Excel);

        /// <summary>
        /// Same reading as the saved records: record 1, 2, 3… until the protocol ends it or a
        /// request goes unanswered.
        /// </summary>
        private void ReadRecords()
        {
            // A second Read while one is running returns at once because of
            // IsReadBoardSpecialRecords.
            if (!BmsInstance.IsConnect || BmsInstance.IsReadBoardSpecialRecords || !taskManager.StopPolling(true))
            {
                return;
            }
            // Reading continues after the records already listed: with 5 shown, the first request
            // is for record 6; after ClearRecordCommand it starts at 1.
            int no = BmsInstance.SpecialBoardData.Count + 1;
            BmsInstance.IsPauseReadSpecialRecords = false;
            BmsInstance.IsReadBoardSpecialRecords = true;
            while (BmsInstance.IsReadBoardSpecialRecords)
            {
                // While paused, the loop sleeps in 100 ms steps with polling still stopped; Stop
                // during a pause also ends it, since the while condition is checked on each pass.
                if (BmsInstance.IsPauseReadSpecialRecords)
                {
                    Thread.Sleep(100);
                    continue;
                }
                SendPack pack = Link.ReadSpecialHistoryRecord(BmsInstance.Adr, no++);
                // A link that returns Cmd 0 ends the reading at once, as does a request that goes
                // unanswered.
                if (pack.Cmd == 0 || !SaveRecordsViewModel.SendAndWait(taskManager, pack))
                {
                    break;
                }
            }
            // Reset on every way out of the loop so that a later Read is allowed.
            BmsInstance.IsReadBoardSpecialRecords = false;
            taskManager.ContinuePolling();
        }

        private void GenColumn()
        {
            // The flag is set on the thread that sent the message, while the grid is rebuilt on
            // the UI thread.
            BmsInstance.isGenedSpecialSaveRecordsCloumn = true;
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                dataGrid.Columns.Clear();
                foreach (HeaderBindingInfo column in Columns)
                {
                    dataGrid.Columns.Add(new DataGridTextColumn { Header = column.Header, Binding = new Binding(column.Binding) });
                }
            });
        }

        private void ScrollLast()
        {
            if (BmsInstance.SpecialBoardData.Count > 0)
            {
                dataGrid.ScrollIntoView(BmsInstance.SpecialBoardData.Last());
            }
        }

        private void Export2Excel()
        {
            SaveRecordsViewModel.ExportTable("特殊存储信息", BmsInstance.SpecialBoardData.Any(), () =>
            {
                var table = new System.Data.DataTable();
                // The property lookups follow the order of Columns, so each row's values line up
                // with the captions: Index in column 0 and Event10 in the last of 23.
                var properties = Columns.Select(c => typeof(SingleSpecialPackData).GetProperty(c.Binding)).ToList();
                foreach (HeaderBindingInfo column in Columns)
                {
                    table.Columns.Add().Caption = column.Header;
                }
                foreach (SingleSpecialPackData record in BmsInstance.SpecialBoardData)
                {
                    // The table's columns are added without a type and so hold strings, so each
                    // value is stored as its text and reaches Excel as text.
                    table.Rows.Add(properties.Select(p => p.GetValue(record)).ToArray());
                }
                return table;
            });
        }
    }
}
