using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Model;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace LorlaTec.ViewModel
{
    /// <summary>
    /// Export records page: the test reports BMS.ExportToExcel_31572 wrote to the pass and fail
    /// folders, listed in BMS.DataTables (Title: the file, CreateTime: when it was written).
    /// </summary>
    public class ExportRecordsViewModel : ViewModelBase
    {
        public ExportRecordsViewModel(BMS bms)
        {
            BmsInstance = bms;
        }

        public BMS BmsInstance { get; }

        /// <summary>
        /// Lists the reports again, newest first.
        /// </summary>
        public void Loaded()
        {
            var files = new[] { BmsInstance.PassPath, BmsInstance.FailPath }
                .Where(Directory.Exists)
                .SelectMany(path => Directory.GetFiles(path, "*.xlsx"))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(file => new FileInfo(file))
                .OrderByDescending(file => file.LastWriteTime);
            BmsInstance.DataTables = new System.Collections.ObjectModel.ObservableCollection<DataTable>(
                files.Select(file => new DataTable { Title = file.FullName, CreateTime = file.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss") }));
        }

        public RelayCommand LoadedCommand => new RelayCommand(Loaded);

        /// <summary>
        /// Opens a report with the program the system associates with .xlsx files.
        /// </summary>
        public RelayCommand<DataTable> OpenCommand => new RelayCommand<DataTable>(record =>
        {
            if (record != null && File.Exists(record.Title))
            {
                Process.Start(record.Title);
            }
        });
    }
}
