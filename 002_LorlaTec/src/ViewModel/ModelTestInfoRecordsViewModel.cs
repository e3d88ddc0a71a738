using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Common;
using LorlaTec.Model;
using Panuon.UI.Silver;
using System;
using System.Linq;

namespace LorlaTec.ViewModel
{
    /// <summary>
    /// Model test records page: the rows the protocols' "write module info" pages add to the
    /// SQLite table ModelTestInfoTable, newest first.
    /// </summary>
    public class ModelTestInfoRecordsViewModel : ViewModelBase
    {
        private System.Data.DataTable records = new System.Data.DataTable();

        public ModelTestInfoRecordsViewModel()
        {
            Refresh();
        }

        public System.Data.DataTable Records
        {
            get { return records; }
            set { Set(() => Records, ref records, value); }
        }

        public RelayCommand RefreshCommand => new RelayCommand(Refresh);

        public RelayCommand Export2ExcelCommand => new RelayCommand(() => ExportTable(Records, "ModelRecord"));

        /// <summary>
        /// Until a protocol has written a first row the table does not exist, and the list stays
        /// empty.
        /// </summary>
        private void Refresh()
        {
            try
            {
                Records = SQLiteHelper.ExecuteDataTable("SELECT date_time, MacAddress, FirmwareVersion, License, rssi, ssid, Password FROM ModelTestInfoTable ORDER BY Id DESC");
            }
            catch (Exception e)
            {
                LogHelper.WriteLog("ModelTestInfoTable: " + e.Message);
                Records = new System.Data.DataTable();
            }
        }

        /// <summary>
        /// Writes a table to an Excel file chosen by the user, its column names as titles.
        /// </summary>
        internal static void ExportTable(System.Data.DataTable table, string titleKey)
        {
            if (table.Rows.Count == 0)
            {
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice7"), ResourceManager.Current.GetStringResourceByKey(titleKey), 3, MessageBoxIcon.Error);
                return;
            }
            string path = SaveRecordsViewModel.AskExcelPath();
            if (path == null)
            {
                return;
            }
            try
            {
                SaveRecordsViewModel.SaveExcel(path, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName).ToArray(), table);
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice5"), ResourceManager.Current.GetStringResourceByKey(titleKey), 3, MessageBoxIcon.Success);
            }
            catch (Exception)
            {
                Notice.Show(ResourceManager.Current.GetStringResourceByKey("SaveRecordNotice6"), ResourceManager.Current.GetStringResourceByKey(titleKey), 3, MessageBoxIcon.Error);
            }
        }
    }
}
