using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Service;
using System;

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

        public RelayCommand Export2ExcelCommand => new RelayCommand(() => SaveRecordsViewModel.ExportTable("ModelRecord", Records.Rows.Count > 0, () => Records));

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
                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                {
                    LogHelper.WriteLog("ModelTestInfoTable: " + e.Message);
                }
                Records = new System.Data.DataTable();
            }
        }
    }
}
