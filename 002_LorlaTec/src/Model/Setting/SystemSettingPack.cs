/*
 * Bindable group of SystemConfig rows with a title, four Has… flags for read, connect, clear and
 * write, and the matching commands and captions. ColumnCount is derived from those flags, and each
 * Has… setter raises both its own name and ColumnCount so a bound layout recomputes. IsHide,
 * NeedPWD and Admin are only stored and announced. Setters assign and raise even when the value is
 * unchanged.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Common;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;

namespace LorlaTec.Model.Setting
{
    public class SystemSettingPack : ObservableObject
    {
        /// <summary>
        /// Resolved from BootStrapper on each read rather than held in a field.
        /// </summary>
        public BMS BmsInstance { get => BootStrapper.Resolve<BMS>(); }

        public SystemSettingPack(BMS bms)
        {

        }

        public SystemSettingPack() { }
        private string title = String.Empty;
        private ObservableCollection<SystemConfig> configs = new ObservableCollection<SystemConfig>();
        /// <summary>
        /// All flags start false, so ColumnCount starts at 1.
        /// </summary>
        private bool hasRead, hasConnect, hasClear, isHide, needPWD,admin;
        /// <summary>
        /// The commands start null until they are assigned from outside.
        /// </summary>
        private RelayCommand read, connect, write, clear;

        public string Title
        {
            get => title;
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// A plain auto-property holding the text "Connect". Unlike the other captions, it is not
        /// looked up by resource key and raises no change notification.
        /// </summary>
        public string ConnectTitle { get; set; } = "Connect";

        public ObservableCollection<SystemConfig> Configs
        {
            get => configs;
            set
            {
                configs = value;
                RaisePropertyChanged("Configs");
            }
        }
        /// <summary>
        /// Raising ColumnCount here is what refreshes the derived value, since ColumnCount has no
        /// backing field and no setter.
        /// </summary>
        public bool HasRead
        {
            get => hasRead;
            set
            {
                hasRead = value;
                RaisePropertyChanged("HasRead");
                RaisePropertyChanged("ColumnCount");
            }
        }
        public bool HasConnect
        {
            get => hasConnect;
            set
            {
                hasConnect = value;
                RaisePropertyChanged("HasConnect");
                RaisePropertyChanged("ColumnCount");
            }
        }
        public bool HasClear
        {
            get => hasClear;
            set
            {
                hasClear = value;
                RaisePropertyChanged("HasClear");
                RaisePropertyChanged("ColumnCount");
            }
        }
        /// <summary>
        /// Declared apart from the other flags, but like them it raises ColumnCount when set.
        /// </summary>
        bool hasWrite;
        public bool HasWrite
        {
            get => hasWrite;
            set
            {
                hasWrite = value;
                RaisePropertyChanged("HasWrite");
                RaisePropertyChanged("ColumnCount");
            }
        }
        public bool IsHide
        {
            get => isHide;
            set
            {
                isHide = value;
                RaisePropertyChanged("IsHide");
            }
        }
        /// <summary>
        /// Only stored and announced; nothing in this class checks it.
        /// </summary>
        public bool NeedPWD
        {
            get => needPWD;
            set
            {
                needPWD = value; 
                RaisePropertyChanged("NeedPWD");
            }
        }

        public bool Admin
        {
            get => admin;
            set
            {
                admin = value;
                RaisePropertyChanged("Admin");
            }
        }

        public int ColumnCount
        {
            get
            {
                // Counts the enabled actions and caps the layout at two columns. None or one gives
                // 1; HasRead plus HasWrite gives 2, and all four also give 2.
                var count = (HasRead ? 1 : 0) + (HasConnect ? 1 : 0) + (HasClear ? 1 : 0) + (HasWrite ? 1 : 0);
                if (count <= 1)
                {
                    return 1;
                }
                return 2;
            }
        }

        /// <summary>
        /// Looked up through GlobalMaster once per instance, whereas SystemConfig fetches the same
        /// read and write keys through ResourceManager.Current.
        /// </summary>
        private string writeTitle = GlobalMaster.GetStringResourceByKey("SysConfig_Write");
        private string readTitle = GlobalMaster.GetStringResourceByKey("SysConfig_Read");
        private string clearTitle = GlobalMaster.GetStringResourceByKey("Clear");

        public string WriteTitle
        {
            get => writeTitle;
            set
            {
                writeTitle = value;
                RaisePropertyChanged("WriteTitle");
            }
        }

        public string ReadTitle
        {
            get => readTitle;
            set
            {
                readTitle = value;
                RaisePropertyChanged("ReadTitle");
            }
        }


        public string ClearTitle
        {
            get => clearTitle;
            set
            {
                clearTitle = value;
                RaisePropertyChanged("ClearTitle");
            }
        }

        public RelayCommand Read
        {
            get => read;
            set
            {
                read = value;
                RaisePropertyChanged("Read");
            }
        }
        public RelayCommand Connect
        {
            get => connect;
            set
            {
                connect = value;
                RaisePropertyChanged("Connect");
            }
        }



        public RelayCommand Write
        {
            get => write;
            set
            {
                write = value;
                RaisePropertyChanged("Write");
            }
        }
        public RelayCommand Clear
        {
            get => clear;
            set
            {
                clear = value;
                RaisePropertyChanged("Clear");
            }
        }
    }
}
