/*
 * Builds and fills the parallel-monitoring data grid for a BMS and exports its records to an Excel
 * file. Messenger tokens drive it: "GenColumn" rebuilds the grid columns for the selected
 * protocol, "ScrollLast" scrolls to the newest record, and "ChangeAdrs" resets the address picker.
 * For export, the headers come from the grid's current columns, and each SinglePackData becomes a
 * row. The cells are written by position through the shared _dr and _indexer fields. The column
 * order built in SelectTitle and the cell order written in Data2Table must therefore stay the same
 * for every protocol branch. The grid has to be handed over through DataGrid before any message
 * arrives or any export runs.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Model;
using LorlaTec.Service;
using Panuon.UI.Silver;
using Panuon.UI.Silver.Core;
using Microsoft.Win32;
using Path = System.IO.Path;

namespace LorlaTec.ViewModel
{
    /// <summary>
    /// Keeps the address list and the visibility of the list. It rebuilds columns and rows from
    /// BmsInstance and from the protocol name that ConfigManager currently holds.
    /// </summary>
    public class NewParallerMonitoringViewModel : ViewModelBase
    {
        /// <summary>
        /// BMS实例
        /// </summary>
        private BMS bmsInstance;
        /// <summary>
        /// Used by SelectTitle, Scroll2Last and DataTableHeader without a null check, so it must be
        /// assigned first.
        /// </summary>
        private DataGrid _dataGrid;
        /// <summary>
        /// 并机通讯地址集合
        /// </summary>
        private ObservableCollection<string> _adrs = new ObservableCollection<string>();
        /// <summary>
        /// 选中的通讯地址
        /// </summary>
        private int selectAdr;
        /// <summary>
        /// 并机监控(数据列表)分页显示状态
        /// </summary>
        private Visibility pallerShow = Visibility.Collapsed;

        /// <summary>
        /// Next cell position in _dr. DataGridToTable resets it to 0 for each row, and every writer
        /// helper advances it by one per value.
        /// </summary>
        private int _indexer;
        /// <summary>
        /// The row being filled for the current pack. It is shared by Data2Table and its helpers,
        /// so the helpers only work inside a DataGridToTable loop.
        /// </summary>
        private DataRow _dr;
        /// <summary>
        /// Resolved again on each access rather than cached.
        /// </summary>
        private ConfigManager configManager => BootStrapper.Resolve<ConfigManager>();

        /// <summary>
        /// BMS实例对象
        /// </summary>
        public BMS BmsInstance
        {
            get { return bmsInstance; }
            set
            {
                bmsInstance = value;
                RaisePropertyChanged("BmsInstance");
            }
        }

        /// <summary>
        /// 通讯地址集合
        /// </summary>
        public ObservableCollection<string> Adrs
        {
            get
            {
                return _adrs;
            }
            set
            {
                _adrs = value;
                RaisePropertyChanged("Adrs");
            }
        }
        /// <summary>
        /// 选中的通讯地址
        /// </summary>
        public int SelectAdr
        {
            get
            {
                return selectAdr;
            }
            set
            {
                selectAdr = value;
                RaisePropertyChanged("SelectAdr");
            }
        }

        /// <summary>
        /// The list the columns are built in and scrolled; ParallerMonitoringUserControl hands over
        /// its grid.
        /// </summary>
        public DataGrid DataGrid
        {
            get { return _dataGrid; }
            set { _dataGrid = value; }
        }

        /// <summary>
        /// Registers the three message handlers under their tokens. It then fills Adrs with 65
        /// entries: index 0 is the localized "ALL" and indices 1 to 64 are "1" to "64", so a
        /// SelectAdr index equals the address number.
        /// </summary>
        public NewParallerMonitoringViewModel(BMS bms)
        {
            BmsInstance = bms;
            //更新数据列表
            Messenger.Default.Register<object>(this, "GenColumn", SelectTitle);
            //数据列表最后一条记录滚动轴
            Messenger.Default.Register<object>(this, "ScrollLast", Scroll2Last);
            //数据列表地址切换
            Messenger.Default.Register<object>(this, "ChangeAdrs", ChangeAdrs);
            // Entry 0 stands for all addresses; ChangeAdrs re-localizes this entry and selects it
            // again.
            Adrs.Add(ResourceManager.Current.GetStringResourceByKey("ALL"));
            for (int i = 1; i <= 64; i++)
            {
                Adrs.Add(i.ToString());
            }
        }

        /// <summary>
        /// Scrolls the grid to the last record in SinglePackDatas. It needs at least one record,
        /// because Last() throws on an empty sequence.
        /// </summary>
        private void Scroll2Last(object obj)
        {
            _dataGrid.ScrollIntoView(BmsInstance.SinglePackDatas.Last());
        }

        /// <summary>
        /// 数据列表转换为DataTable
        /// </summary>
        /// <param name="packs"></param>
        /// <returns></returns>
        public LorlaTec.Model.DataTable DataGridToTable(ObservableCollection<SinglePackData> packs)
        {
            // The header row comes from the grid's current columns. The table therefore has
            // exactly as many columns as SelectTitle last built.
            LorlaTec.Model.DataTable dt = DataTableHeader();
            foreach (var pack in packs)
            {
                // Each pack gets a new row. The helpers write into it through _dr, so the row is
                // assigned here before Data2Table runs.
                _dr = dt.Table.NewRow();
                // Resetting to 0 makes every row start at the Index column. Without the reset,
                // cells would continue from the previous row's position and run past the column
                // count.
                _indexer = 0;
                _dr[_indexer++] = pack.Index;
                // Fills cells 1 onward. The DataRow indexer throws if _indexer reaches the column
                // count, so a pack needs exactly as many voltages and temperatures as the header
                // row expects.
                Data2Table(pack);
                dt.Table.Rows.Add(_dr);
            }

            return dt;
        }

        /// <summary>
        /// Cell order written here must match the column order built in SelectTitle for the same
        /// protocol, otherwise values land under the wrong headers. The Index column added first in
        /// HeaderLeftData is written by DataGridToTable before this.
        /// </summary>
        private void Data2Table(SinglePackData pack)
        {
            // Must give the same protocol name that SelectTitle saw when it built the columns;
            // otherwise the branch chosen here writes a different layout than the headers.
            var prName = configManager.SelectedProtocolName;
            switch (prName)
            {
                case "Smps_Modbus_V11":
                    DataTableLeftData(pack);
                    _dr[_indexer++] = pack.MO_TotalCHGCapacity;
                    _dr[_indexer++] = pack.MO_TotalDSGCapacity;
                    _dr[_indexer++] = pack.MO_TotalCHGElectronic;
                    _dr[_indexer++] = pack.MO_TotalDSGElectronic;
                    DataTableSingleBatterData(pack);
                    DataTableTemperatureData(pack);
                    break;
                case "BS_PACE_RS485_LS_V13_40373":
                    DataTableLeftData(pack);
                    _dr[_indexer++] = pack.MO_TotalCHGCapacity;
                    _dr[_indexer++] = pack.MO_TotalDSGCapacity;
                    _dr[_indexer++] = pack.MO_TotalCHGElectronic;
                    _dr[_indexer++] = pack.MO_TotalDSGElectronic;
                    DataTableSingleBatterData(pack);
                    DataTableTemperatureData(pack);
                    break;
                case "BS_PACE_RS485_Modbus_LS_V13":
                    DataTableLeftData(pack);
                    _dr[_indexer++] = pack.MO_TotalCHGCapacity;
                    _dr[_indexer++] = pack.MO_TotalDSGCapacity;
                    _dr[_indexer++] = pack.MO_TotalCHGElectronic;
                    _dr[_indexer++] = pack.MO_TotalDSGElectronic;
                    DataTableSingleBatterData(pack);
                    DataTableTemperatureData(pack);
                    break;
                case "BS_PACE_RS485_LS_V13":
                    DataTableLeftData(pack);
                    _dr[_indexer++] = pack.MO_TotalCHGCapacity;
                    _dr[_indexer++] = pack.MO_TotalDSGCapacity;
                    _dr[_indexer++] = pack.MO_TotalCHGElectronic;
                    _dr[_indexer++] = pack.MO_TotalDSGElectronic;
                    DataTableSingleBatterData(pack);
                    DataTableTemperatureData(pack);
                    // Only this protocol writes an extra trailing cell. It matches the
                    // AverageCellTemp column that SelectTitle adds after the temperatures for the
                    // same protocol.
                    _dr[_indexer++] = pack.AverageCellTemp;
                    break;
                // Any protocol name not listed writes only the common cells, the cell voltages and
                // the temperatures, with no capacity or energy totals.
                default:
                    DataTableLeftData(pack);
                    DataTableSingleBatterData(pack);
                    DataTableTemperatureData(pack);
                    break;
            }
        }

        /// <summary>
        /// Writes the 14 common cells that follow Index, in the same order as columns 2 to 15 of
        /// HeaderLeftData. For example, after Index the value of _indexer goes from 1 to 15.
        /// </summary>
        private void DataTableLeftData(SinglePackData pack)
        {
            _dr[_indexer++] = pack.DataTime;
            _dr[_indexer++] = pack.PackNo;
            _dr[_indexer++] = pack.Current;
            _dr[_indexer++] = pack.TotalVoltage;
            _dr[_indexer++] = pack.RemainingCapacity;
            _dr[_indexer++] = pack.FullCapacity;
            _dr[_indexer++] = pack.SOC;
            _dr[_indexer++] = pack.SingleMaxVoltage;
            _dr[_indexer++] = pack.SingleMinVoltage;
            // Derived here rather than read from the pack; for example, 3350 and 3320 give 30. The
            // grid column binds SingleVoltageDiff, but the exported cell is this computed
            // difference.
            _dr[_indexer++] = (pack.SingleMaxVoltage - pack.SingleMinVoltage);
            _dr[_indexer++] = pack.WarnningMsg;
            _dr[_indexer++] = pack.ProtectMsg;
            _dr[_indexer++] = pack.ErrMsg;
            _dr[_indexer++] = pack.Cycles;
        }

        /// <summary>
        /// Writes one cell per value in the pack's own voltage list. HeaderSingleBatterData,
        /// however, counts its columns from MonitoringData[0].SingleBatteries, so the two counts
        /// must agree.
        /// </summary>
        private void DataTableSingleBatterData(SinglePackData pack)
        {
            foreach (var t in pack.SingleBMSVoltages)
            {
                _dr[_indexer++] = t;
            }
        }

        /// <summary>
        /// Writes every temperature in order, including the trailing MOS, environment and, for one
        /// protocol, average values that HeaderTemperatureData labels separately.
        /// </summary>
        private void DataTableTemperatureData(SinglePackData pack)
        {
            foreach (var t in pack.Temperatures)
            {
                _dr[_indexer++] = t;
            }
        }

        /// <summary>
        /// Creates one DataColumn per grid column and puts the header text into Caption. A null
        /// header gives a null caption, and the column names are the DataTable defaults.
        /// </summary>
        private LorlaTec.Model.DataTable DataTableHeader()
        {
            LorlaTec.Model.DataTable dt = new LorlaTec.Model.DataTable();
            foreach (var col in _dataGrid.Columns)
            {
                // Columns.Add() with no arguments creates an auto-named column, and the caption
                // carries the visible header.
                dt.Table.Columns.Add().Caption = col.Header?.ToString();
            }

            return dt;
        }
        /// <summary>
        /// 并机数据列表导出至Excel文件
        /// </summary>
        private void Export2Excel()
        {
            // The dialog object is created even when the list is empty, but it is only shown after
            // the emptiness check below.
            SaveFileDialog sfd = new SaveFileDialog();
            // An empty list ends the export here with an error notice and no dialog.
            if (!BmsInstance.SinglePackDatas.Any())
            {
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice7"), ResourceManager.Current.GetStringResourceByKey("ParallerMonitoring"), 3,
                    Panuon.UI.Silver.MessageBoxIcon.Error);
                return;
            }
            sfd.Title = ResourceManager.Current.GetStringResourceByKey("ExportPath");
            sfd.OverwritePrompt = true;
            sfd.AddExtension = true;
            sfd.DefaultExt = "xlsx";
            sfd.Filter = "Excel File|*.xlsx";
            // The default name is the current local time in the format yyyy_MM_dd_HH_mm_ss, plus
            // the .xlsx extension.
            sfd.FileName = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".xlsx";
            var sfdResult = sfd.ShowDialog();
            if (sfdResult == true)
            {
                // The table is passed as a delegate, so it is built only when WriteTable invokes
                // it, from the records and grid columns present at that moment.
                SaveRecordsViewModel.WriteTable(sfd.FileName, "ParallerMonitoring", () => DataGridToTable(BmsInstance.SinglePackDatas).Table);
            }
        }

        /// <summary>
        /// 并机数据列表：显示/隐藏数据列表
        /// </summary>
        public Visibility PallerShow
        {
            get
            {
                return pallerShow;
            }
            set
            {
                pallerShow = value;
                RaisePropertyChanged("PallerShow");
            }
        }

        /// <summary>
        /// 并机数据列表：清空记录
        /// </summary>
        public void ClearRecord()
        {
            // Clears the list only when the user answers Yes; any other answer does nothing.
            if (MessageBoxX.Show(ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice4"), ResourceManager.Current.GetStringResourceByKey("告警"),
                Application.Current.MainWindow, MessageBoxButton.YesNo, new MessageBoxXConfigurations()
                {
                    MessageBoxIcon = MessageBoxIcon.Warning,
                    ButtonBrush = "#F1C825".ToColor().ToBrush(),
                    YesButton = ResourceManager.Current.GetStringResourceByKey("Yes"),
                    NoButton = ResourceManager.Current.GetStringResourceByKey("Cancel")
                }) == MessageBoxResult.Yes)
            {
                // CheckBeginInvokeOnUI runs the clear immediately on the UI thread, or otherwise
                // queues it. Called from a worker thread, the success notice below can therefore
                // appear before the list is actually empty.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    BmsInstance.SinglePackDatas.Clear();
                });
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice3"), ResourceManager.Current.GetStringResourceByKey("ParallerMonitoring"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
            }
        }

        /// <summary>
        /// Handler for "ChangeAdrs". It refreshes entry 0 in the current language and selects it,
        /// which resets the selection to all addresses.
        /// </summary>
        public void ChangeAdrs(object a)
        {
            Adrs[0] = ResourceManager.Current.GetStringResourceByKey("ALL");
            // Index 0 is the "ALL" entry added in the constructor.
            SelectAdr = 0;
        }

        #region 命令

        /// <summary>
        /// 清空并机数据列表命令
        /// </summary>
        public RelayCommand ClearRecordCommand
        {
            get
            {
                // Each read of the property returns a new RelayCommand instance around the same
                // method.
                return new RelayCommand(ClearRecord);
            }
        }
        /// <summary>
        /// 导出并机数据列表至Excel文件命令
        /// </summary>
        public RelayCommand Export2ExcelCommand
        {
            get
            {
                return new RelayCommand(Export2Excel);
            }
        }

        #endregion

        /// <summary>
        /// 切换并机数据列表标题名称
        /// </summary>
        /// <param name="a"></param>
        public void SelectTitle(object a)
        {
            //第一次点击【并机数据】按钮时，初始化数据列表标题名称
            ConfigManager configManager = BootStrapper.Resolve<ConfigManager>();

            // Shows the list before the columns are rebuilt; the rebuild itself may be queued to
            // the UI thread.
            PallerShow = Visibility.Visible;
            // Columns belong to the UI control, so the clear and rebuild run through the
            // dispatcher helper.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Old columns are removed first. Otherwise a protocol switch would append a second
                // set and break the position match with the row cells.
                _dataGrid.Columns.Clear();
                var prName = configManager.SelectedProtocolName;
                switch (prName)
                {
                    case "Smps_Modbus_V11":
                        HeaderLeftData();
                        AddDataGrid("MO_TotalCHGCapacity", ResourceManager.Current.GetStringResourceByKey("MO_TotalCHGCapacity").Replace(":", "") + "(AH)", false);
                        AddDataGrid("MO_TotalDSGCapacity", ResourceManager.Current.GetStringResourceByKey("MO_TotalDSGCapacity").Replace(":", "") + "(AH)", false);
                        AddDataGrid("MO_TotalCHGElectronic", ResourceManager.Current.GetStringResourceByKey("MO_TotalCHGElectronic").Replace(":", "") + "(KWH)", false);
                        AddDataGrid("MO_TotalDSGElectronic", ResourceManager.Current.GetStringResourceByKey("MO_TotalDSGElectronic").Replace(":", "") + "(KWH)", false);
                        HeaderSingleBatterData();
                        HeaderTemperatureData();
                        break;
                    case "BS_PACE_RS485_LS_V13_40373":
                        HeaderLeftData();
                        AddDataGrid("MO_TotalCHGCapacity", ResourceManager.Current.GetStringResourceByKey("MO_TotalCHGCapacity").Replace(":", "") + "(AH)", false);
                        AddDataGrid("MO_TotalDSGCapacity", ResourceManager.Current.GetStringResourceByKey("MO_TotalDSGCapacity").Replace(":", "") + "(AH)", false);
                        AddDataGrid("MO_TotalCHGElectronic", ResourceManager.Current.GetStringResourceByKey("MO_TotalCHGElectronic").Replace(":", "") + "(KWH)", false);
                        AddDataGrid("MO_TotalDSGElectronic", ResourceManager.Current.GetStringResourceByKey("MO_TotalDSGElectronic").Replace(":", "") + "(KWH)", false);
                        HeaderSingleBatterData();
                        HeaderTemperatureData();
                        break;
                    case "BS_PACE_RS485_Modbus_LS_V13":
                        HeaderLeftData();
                        AddDataGrid("MO_TotalCHGCapacity", ResourceManager.Current.GetStringResourceByKey("MO_TotalCHGCapacity").Replace(":", "") + "(AH)", false);
                        AddDataGrid("MO_TotalDSGCapacity", ResourceManager.Current.GetStringResourceByKey("MO_TotalDSGCapacity").Replace(":", "") + "(AH)", false);
                        AddDataGrid("MO_TotalCHGElectronic", ResourceManager.Current.GetStringResourceByKey("MO_TotalCHGElectronic").Replace(":", "") + "(KWH)", false);
                        AddDataGrid("MO_TotalDSGElectronic", ResourceManager.Current.GetStringResourceByKey("MO_TotalDSGElectronic").Replace(":", "") + "(KWH)", false);
                        HeaderSingleBatterData();
                        HeaderTemperatureData();
                        break;
                    case "BS_PACE_RS485_LS_V13":
                        HeaderLeftData();
                        // Only this branch labels the capacity totals in mAH; the other listed
                        // protocols use AH. The order of the four columns is the same in every
                        // branch.
                        AddDataGrid("MO_TotalCHGCapacity", ResourceManager.Current.GetStringResourceByKey("MO_TotalCHGCapacity").Replace(":", "") + "(mAH)", false);
                        AddDataGrid("MO_TotalDSGCapacity", ResourceManager.Current.GetStringResourceByKey("MO_TotalDSGCapacity").Replace(":", "") + "(mAH)", false);
                        AddDataGrid("MO_TotalCHGElectronic", ResourceManager.Current.GetStringResourceByKey("MO_TotalCHGElectronic").Replace(":", "") + "(KWH)", false);
                        AddDataGrid("MO_TotalDSGElectronic", ResourceManager.Current.GetStringResourceByKey("MO_TotalDSGElectronic").Replace(":", "") + "(KWH)", false);

                        HeaderSingleBatterData();
                        HeaderTemperatureData();
                        // Added after the temperatures because Data2Table writes AverageCellTemp
                        // as the last cell for this protocol.
                        AddDataGrid("AverageCellTemp", ResourceManager.Current.GetStringResourceByKey("AverageCellTemp") + "(℃)", false);
                        break;
                    default:
                        HeaderLeftData();
                        HeaderSingleBatterData();
                        HeaderTemperatureData();
                        break;
                }
            });
        }

        /// <summary>
        /// Adds the 15 leading columns, Index through Cycles, in the order that DataGridToTable and
        /// DataTableLeftData write them.
        /// </summary>
        private void HeaderLeftData()
        {
            // Index is always column 0 and is written directly by DataGridToTable before
            // Data2Table.
            AddDataGrid("Index", "No");
            AddDataGrid("DataTime", "DateTime");
            AddDataGrid("PackNo", "Address");
            AddDataGrid("Current", "Current");
            AddDataGrid("TotalVoltage", "TotalVoltage");
            AddDataGrid("RemainingCapacity", "RemainingCapacity");
            AddDataGrid("FullCapacity", "FullCapacity");
            // isKey is false, so this header text is shown exactly as given, not looked up.
            AddDataGrid("SOC", "SOC(%)", false);
            AddDataGrid("SingleMaxVoltage", "SingleMaxVoltage");
            AddDataGrid("SingleMinVoltage", "SingleMinVoltage");
            AddDataGrid("SingleVoltageDiff", "VoltageDifference");
            AddDataGrid("WarnningMsg", "WarnningMsg");
            AddDataGrid("ProtectMsg", "ProtectMsg");
            AddDataGrid("ErrMsg", "ErrMsg");
            // The header is already localized here, with any colon removed. The ?? applies to the
            // result of Replace, and isKey is false so no second lookup happens.
            AddDataGrid("Cycles", ResourceManager.Current.GetStringResourceByKey("MO_CircleTimes").Replace(":", "") ?? "", false);
        }

        /// <summary>
        /// The number of columns comes from MonitoringData[0].SingleBatteries. For example, 16
        /// batteries give columns bound to SingleBMSVoltages[0] to [15], with headers numbered 1 to
        /// 16.
        /// </summary>
        private void HeaderSingleBatterData()
        {
            // Reads MonitoringData[0], so monitoring data needs at least one entry when
            // "GenColumn" arrives.
            for (int i = 0; i < BmsInstance.MonitoringData[0].SingleBatteries.Count(); i++)
            {
                AddDataGrid($"SingleBMSVoltages[{i}]", $"{ResourceManager.Current.GetStringResourceByKey("Voltage")}{i + 1}(mV)", false);
            }
        }

        /// <summary>
        /// Labels the temperature columns from MonitoringData[0].Temperatures. The trailing entries
        /// get special names, and how many of them depends on the protocol.
        /// </summary>
        private void HeaderTemperatureData()
        {
            // For this protocol the last three values are MOS, environment and average. With 6
            // temperatures, indices 0 to 2 become Temperature1 to 3, index 3 becomes MOS, 4
            // becomes ENV and 5 becomes AVG.
            if (configManager.SelectedProtocolName == "BS_PACE_RS485_LS_V13_40373")
            {
                // Count() is evaluated again for each comparison; the list must not change while
                // this loop runs.
                for (int i = 0; i < BmsInstance.MonitoringData[0].Temperatures.Count(); i++)
                {
                    if (i < BmsInstance.MonitoringData[0].Temperatures.Count() - 3)
                    {
                        AddDataGrid($"Temperatures[{i}]", $"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}{i + 1}(℃)", false);
                    }
                    else if (i == BmsInstance.MonitoringData[0].Temperatures.Count() - 3)
                    {
                        AddDataGrid($"Temperatures[{i}]", $"{ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader")}(℃)", false);
                    }
                    else if (i == BmsInstance.MonitoringData[0].Temperatures.Count() - 2)
                    {
                        AddDataGrid($"Temperatures[{i}]", $"{ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader")}(℃)", false);
                    }
                    else if (i == BmsInstance.MonitoringData[0].Temperatures.Count() - 1)
                    {
                        AddDataGrid($"Temperatures[{i}]", $"AVG{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}(℃)", false);
                    }
                }
            }
            else
            {
                // Every other protocol has two trailing values. With 6 temperatures, indices 0 to
                // 3 become Temperature1 to 4, index 4 becomes MOS and 5 becomes ENV.
                for (int i = 0; i < BmsInstance.MonitoringData[0].Temperatures.Count(); i++)
                {
                    if (i < BmsInstance.MonitoringData[0].Temperatures.Count() - 2)
                    {
                        AddDataGrid($"Temperatures[{i}]", $"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}{i + 1}(℃)", false);
                    }
                    else if (i == BmsInstance.MonitoringData[0].Temperatures.Count() - 2)
                    {
                        AddDataGrid($"Temperatures[{i}]", $"{ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader")}(℃)", false);
                    }
                    else if (i == BmsInstance.MonitoringData[0].Temperatures.Count() - 1)
                    {
                        AddDataGrid($"Temperatures[{i}]", $"{ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader")}(℃)", false);
                    }
                }
            }
        }

        /// <summary>
        /// Each column binds to the given property path, which may include an index such as
        /// Temperatures[2], so the grid reads values directly from each SinglePackData.
        /// </summary>
        private void AddDataGrid(string strBinding, string header, bool isKey = true)
        {
            // With isKey the header is a language key, looked up now; otherwise it is shown as given.
            _dataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = isKey ? ResourceManager.Current.GetStringResourceByKey(header) : header,
                Binding = new Binding(strBinding)
            });
        }
    }
}
