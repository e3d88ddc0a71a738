/*
 * Saves the current MES record as one new row of an SQLite table and shows the saved rows. Save
 * turns the identity fields and the readings into one column list and one value list, creates the
 * table if it is missing, inserts the row and then calls Refresh. Refresh reads every row back,
 * newest first, into Records, which the page shows and Export2ExcelCommand exports.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Service;
using System;
using System.Linq;

namespace LorlaTec.ViewModel
{
    /// <summary>
    /// MES history page: dated copies of the MES record (the identity typed in and the readings of
    /// BMS.MesUnitValues), kept in the SQLite table MesHistoryInfoTable, newest first.
    /// </summary>
    public class MesHistoryInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts as an empty table so the page has something to bind to before the first read.
        /// </summary>
        private System.Data.DataTable records = new System.Data.DataTable();

        public MesHistoryInfoViewModel(BMS bms)
        {
            BmsInstance = bms;
            // Reading at construction means the page opens with the rows already saved.
            Refresh();
        }

        public BMS BmsInstance { get; }

        public System.Data.DataTable Records
        {
            get { return records; }
            set { Set(() => Records, ref records, value); }
        }

        public RelayCommand SaveCommand => new RelayCommand(Save);

        public RelayCommand RefreshCommand => new RelayCommand(Refresh);

        /// <summary>
        /// Passes whether any row is shown, together with a getter, so the export reads Records as
        /// it is at the moment the export runs.
        /// </summary>
        public RelayCommand Export2ExcelCommand => new RelayCommand(() => SaveRecordsViewModel.ExportTable("MesHistory", Records.Rows.Count > 0, () => Records));

        /// <summary>
        /// Columns: the time, the four identity fields, then one per reading, named by their keys.
        /// </summary>
        private UnitValueData[] Identity => new[] { BmsInstance.MesModuleCode, BmsInstance.MesCreateUser, BmsInstance.MesDeviceNo, BmsInstance.MesLineName };

        private void Save()
        {
            // The readings are taken once, so the column names and the values below come from the
            // same items in the same order.
            var readings = BmsInstance.MesUnitValues.ToList();
            // With three readings there are 1 + 4 + 3 = 8 columns: date_time, the four identity
            // keys, then the three reading keys.
            string[] columns = new[] { "date_time" }.Concat(Identity.Select(u => u.TitleKey)).Concat(readings.Select(u => u.TitleKey)).ToArray();
            // Identity fields give their WriteValue and readings their ReadValue; a null value is
            // stored as an empty string, so each column gets exactly one value.
            object[] values = new object[] { DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                .Concat(Identity.Select(u => u.WriteValue?.ToString() ?? string.Empty))
                .Concat(readings.Select(u => u.ReadValue?.ToString() ?? string.Empty)).ToArray();
            try
            {
                // The table is created with the columns of the first save. If a later save has
                // different keys, the insert fails and, when logging is on, the error is written
                // to the log.
                SQLiteHelper.ExecuteNonQuery($"CREATE TABLE IF NOT EXISTS MesHistoryInfoTable (Id INTEGER PRIMARY KEY AUTOINCREMENT, {string.Join(", ", columns.Select(c => $"`{c}` TEXT"))})");
                // Column names are put in backticks and values are passed as one ? placeholder per
                // column, in the same order as the column list.
                SQLiteHelper.ExecuteNonQuery($"INSERT INTO MesHistoryInfoTable ({string.Join(", ", columns.Select(c => $"`{c}`"))}) VALUES ({string.Join(", ", columns.Select(c => "?"))})", values);
            }
            catch (Exception e)
            {
                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                {
                    LogHelper.WriteLog("MesHistoryInfoTable: " + e.Message);
                }
            }
            // Runs whether or not the insert succeeded, so the page always shows what the table
            // actually holds.
            Refresh();
        }

        private void Refresh()
        {
            try
            {
                var table = SQLiteHelper.ExecuteDataTable("SELECT * FROM MesHistoryInfoTable ORDER BY Id DESC");
                // The Id column is only the row's key, so it is removed before the table is shown
                // or exported.
                table.Columns.Remove("Id");
                Records = table;
            }
            catch (Exception)
            {
                // No copy kept yet: the table does not exist.
                Records = new System.Data.DataTable();
            }
        }
    }
}
