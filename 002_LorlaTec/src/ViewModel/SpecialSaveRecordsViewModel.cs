using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using Panuon.UI.Silver;
using System;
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
        private readonly DataGrid dataGrid;
        private readonly TaskManager taskManager;
        private readonly ConfigManager configManager;

        /// <summary>
        /// Columns of SingleSpecialPackData: property and the language key of its title.
        /// </summary>
        private static readonly string[][] Columns =
        {
            new[] { "Index", "No" }, new[] { "DataTime", "DateTime" }, new[] { "Current", "Current" },
            new[] { "TotalVoltage", "TotalVoltage" }, new[] { "RemainingCapacity", "RemainingCapacity" },
            new[] { "FullCapacity", "FullCapacity" }, new[] { "SingleMaxVoltage", "SingleMaxVoltage" },
            new[] { "SingleMinVoltage", "SingleMinVoltage" }, new[] { "SingleMaxTemp", "SingleMaxTemp" },
            new[] { "SingleMinTemp", "SingleMinTemp" }, new[] { "MOSTemp", "MOSTemperatureHeader" },
            new[] { "EnvTemp", "ENVTemperatureHeader" }, new[] { "EventType", "EventType" }
        };

        public SpecialSaveRecordsViewModel(DataGrid dataGrid, BMS bms, TaskManager taskManager, ConfigManager configManager)
        {
            this.dataGrid = dataGrid;
            BmsInstance = bms;
            this.taskManager = taskManager;
            this.configManager = configManager;
            dataGrid.AutoGenerateColumns = false;
            dataGrid.IsReadOnly = true;
            dataGrid.ItemsSource = bms.SpecialBoardData;
            // The protocols send these while parsing a special record reply.
            Messenger.Default.Register<object>(this, "GenSpecialBoardColumn", o => GenColumn());
            Messenger.Default.Register<object>(this, "SpecialScrollLast", o => ScrollLast());
        }

        public BMS BmsInstance { get; }

        private CommunicationLink Link => BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);

        public RelayCommand ReadRecordsCommand => new RelayCommand(() => Task.Factory.StartNew(ReadRecords));

        public RelayCommand PauseReadCommand => new RelayCommand(() => BmsInstance.IsPauseReadSpecialRecords = !BmsInstance.IsPauseReadSpecialRecords);

        public RelayCommand StopReadCommand => new RelayCommand(() => BmsInstance.IsReadBoardSpecialRecords = false);

        public RelayCommand ClearRecordCommand => new RelayCommand(() =>
        {
            if (SaveRecordsViewModel.Confirm("SaveRecordNotice4"))
            {
                BmsInstance.SpecialBoardData.Clear();
            }
        });

        public RelayCommand ClearBoardRecordCommand => new RelayCommand(() =>
        {
            if (BmsInstance.IsConnect && SaveRecordsViewModel.Confirm("SaveRecordNotice4"))
            {
                Task.Factory.StartNew(() =>
                {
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
            if (!BmsInstance.IsConnect || BmsInstance.IsReadBoardSpecialRecords || !taskManager.StopPolling(true))
            {
                return;
            }
            int no = BmsInstance.SpecialBoardData.Count + 1;
            BmsInstance.IsPauseReadSpecialRecords = false;
            BmsInstance.IsReadBoardSpecialRecords = true;
            while (BmsInstance.IsReadBoardSpecialRecords)
            {
                if (BmsInstance.IsPauseReadSpecialRecords)
                {
                    Thread.Sleep(100);
                    continue;
                }
                SendPack pack = Link.ReadSpecialHistoryRecord(BmsInstance.Adr, no++);
                if (pack == null || pack.Cmd == 0 || !SaveRecordsViewModel.SendAndWait(taskManager, pack))
                {
                    break;
                }
            }
            BmsInstance.IsReadBoardSpecialRecords = false;
            taskManager.ContinuePolling();
        }

        private void GenColumn()
        {
            BmsInstance.isGenedSpecialSaveRecordsCloumn = true;
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                dataGrid.Columns.Clear();
                foreach (string[] column in Columns)
                {
                    dataGrid.Columns.Add(new DataGridTextColumn { Header = ResourceManager.Current.GetStringResourceByKey(column[1]), Binding = new Binding(column[0]) });
                }
                for (int i = 1; i <= 10; i++)
                {
                    dataGrid.Columns.Add(new DataGridTextColumn { Header = "Event" + i, Binding = new Binding("Event" + i) });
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
            if (!BmsInstance.SpecialBoardData.Any())
            {
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice7"), ResourceManager.Current.GetStringResourceByKey("特殊存储信息"), 3, MessageBoxIcon.Error);
                return;
            }
            string path = SaveRecordsViewModel.AskExcelPath();
            if (path == null)
            {
                return;
            }
            try
            {
                var table = new System.Data.DataTable();
                var properties = dataGrid.Columns.Select(c => typeof(SingleSpecialPackData).GetProperty(((Binding)((DataGridTextColumn)c).Binding).Path.Path)).ToList();
                properties.ForEach(p => table.Columns.Add());
                foreach (SingleSpecialPackData record in BmsInstance.SpecialBoardData)
                {
                    table.Rows.Add(properties.Select(p => p.GetValue(record)).ToArray());
                }
                SaveRecordsViewModel.SaveExcel(path, dataGrid.Columns.Select(c => c.Header?.ToString()).ToArray(), table);
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice5"), ResourceManager.Current.GetStringResourceByKey("特殊存储信息"), 3, MessageBoxIcon.Success);
            }
            catch (Exception)
            {
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice6"), ResourceManager.Current.GetStringResourceByKey("特殊存储信息"), 3, MessageBoxIcon.Error);
            }
        }
    }
}
