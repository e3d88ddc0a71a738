/*
 * Observable record of a title, a creation time kept as text, and a System.Data.DataTable created
 * once per instance. The class shares its name with System.Data.DataTable, so the table type must
 * be written out in full. Both strings start empty rather than null.
 */
using GalaSoft.MvvmLight;

namespace LorlaTec.Model
{
    /// <summary>
    /// 报文
    /// </summary>
    public class DataTable : ViewModelBase
    {
        private string title = string.Empty;
        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                title = value;
                // The property name is passed as a string, so renaming Title without updating this
                // text stops bindings from refreshing.
                RaisePropertyChanged("Title");
            }
        }
        private string createTime = string.Empty;
        public string CreateTime
        {
            get
            {
                return createTime;
            }

            set
            {
                createTime = value;
                RaisePropertyChanged("CreateTime");
            }
        }

        /// <summary>
        /// The columns and rows of a list exported to Excel (NewParallerMonitoringViewModel.DataGridToTable).
        /// </summary>
        public System.Data.DataTable Table { get; } = new System.Data.DataTable();
    }
}
