/*
 * Bindable model for one system setting row that can appear as text, text box, check box or combo
 * box, chosen by four independent flags. A numeric SetValue sits beside a string value and a
 * boolean value, plus an optional list of allowed numbers filled by SetItemSource. When the BMS
 * resolved from BootStrapper has CheckRange on and the list is non-empty, SetValue refuses any
 * number not in the list and shows a notice on the UI thread. The read, write, calibration and
 * reset commands, with their Can… flags, are assigned from outside. Their captions come from
 * resource lookups at creation.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace LorlaTec.Model.Setting
{
    public class SystemConfig : ViewModelBase
    {
        /// <summary>
        /// Resolved from BootStrapper on every read rather than cached, so each SetValue assignment
        /// asks the container again.
        /// </summary>
        private BMS BmsInstance { get => BootStrapper.Resolve<BMS>(); }
        private string _title = "设置项";
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        private string _name = String.Empty;

        public string Name
        {   
            get => _name;
            set
            { 
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        private Double _setValue = 0;
        public Double SetValue
        {
            get => _setValue;
            set
            {
                // CheckRange is tested first, so even the constructors, which assign SetValue
                // while the list is still empty, resolve BMS. Contains compares doubles exactly:
                // with the list 1, 1.5, 2, 2.5, 3, setting 1.5 passes, while 1.4 is refused and
                // the old value is kept.
                if(BmsInstance.CheckRange && NewValueArray.Count() > 0 && !NewValueArray.Contains(value))
                {
                    // CheckBeginInvokeOnUI runs the notice at once when already on the UI thread
                    // and otherwise queues it there, so the setter returns without waiting for it.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice5"),
            ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 
            3, Panuon.UI.Silver.MessageBoxIcon.Warning); 
                    });
                    return; 
                }
                _setValue = value;
                RaisePropertyChanged("SetValue");
            }
        }


        private string _setStrValue = String.Empty;
        public string SetStrValue
        {
            get => _setStrValue;
            set
            {
                _setStrValue = value;
                RaisePropertyChanged("SetStrValue");
            }
        }


        private bool _isText = false;
        public bool IsText
        {
            get => _isText;
            set
            {
                _isText = value;
                RaisePropertyChanged("IsText");
            }
        }

        private bool _isTextBox = false;
        public bool IsTextBox
        {
            get => _isTextBox;
            set
            {
                _isTextBox = value;
                RaisePropertyChanged("IsTextBox");
            }
        }

        private bool _isEnable = true;
        public bool IsEnable
        {
            get => _isEnable;
            set
            {
                _isEnable = value;
                RaisePropertyChanged("IsEnable");
            }
        }
        private bool _isCheckBox = false;
        public bool IsCheckBox
        {
            get => _isCheckBox;
            set
            {
                _isCheckBox = value;
                RaisePropertyChanged("IsCheckBox");
            }
        }
        private bool _isComboBox;
        public bool IsComboBox
        {
            get => _isComboBox;
            set
            {
                // Unlike the neighbouring setters, Set skips the notification when the value is
                // unchanged.
                Set("IsComboBox", ref _isComboBox, value);
            }
        }

        /// <summary>
        /// Default captions for the two check-box states; they are plain text, not resource
        /// lookups.
        /// </summary>
        private string _checkBoxLowContent= "Low";
        private string _checkBoxHightContent = "High";
        private ObservableCollection<double> _newValueArray = new ObservableCollection<double>();

        /// <summary>
        /// Both Is… flags are computed from the collection counts on each read; nothing in this
        /// class raises a change notification under either name.
        /// </summary>
        public bool IsNewStringValueArray
        {
            get { return NewStringValueArray.Count() > 0; }
        }



        public bool IsNewValueArray
        {
            get { return NewValueArray.Count() > 0; }
        }




        private ObservableCollection<string> _newStringValueArray = new ObservableCollection<string>();

        private bool _bValue = false;
        public bool BValue { get => _bValue; set
            {
                _bValue = value;
                RaisePropertyChanged("BValue");
            } 
        }
        public string CheckBoxLowContent { get => _checkBoxLowContent; set
            {
                _checkBoxLowContent = value;
                RaisePropertyChanged("CheckBoxLowContent");
            } }
        public string CheckBoxHightContent { get => _checkBoxHightContent; set
            {
                _checkBoxHightContent = value;
                RaisePropertyChanged("CheckBoxHightContent");
            } }


        /// <summary>
        /// Title and SetValue go through their setters, so changes are raised during construction.
        /// With the list still empty, the SetValue check cannot refuse the value.
        /// </summary>
        public SystemConfig(string title, double setValue = 0)
        {
            Title = title;
            SetValue = setValue;
        }
        public SystemConfig(string title, double setValue, BMS bms)
        {
            Title = title;
            SetValue = setValue;
        }

        public SystemConfig(string title, BMS bms) : this(title, 0, bms)
        {
        }

        /// <summary>
        /// Delegates the title and value to the first constructor, then sets Name.
        /// </summary>
        public SystemConfig(string name, string title, double setValue = 0):this(title, setValue)
        {
            Name = name;
        }

        /// <summary>
        /// Adds values to the list without clearing it first. Example: start 1, step 0.5, end 3
        /// gives count 4 and the values 1, 1.5, 2, 2.5, 3. If the end is not on a step, the count
        /// is cut down, so start 0, step 0.3, end 1 stops at 0.9. A step of 0 makes the division
        /// throw.
        /// </summary>
        public void SetItemSource(double itemsSourceStart,double step, double itemsSourceEnd)
        {
           
            // The quotient is computed in decimal because of double drift. For start 0, step 0.1
            // and end 0.3, the double quotient is 2.9999999999999996 and would truncate to 2,
            // dropping 0.3, while decimal gives exactly 3.
            int count = (int)(((decimal)itemsSourceEnd - (decimal)itemsSourceStart) / (decimal)step);
            for (int i = 0; i <= count; i++)
            {
                // Each value is built in double and then rounded to two places. So 0 + 3 * 0.1,
                // which is 0.30000000000000004, is stored as 0.3 and later matches an assigned 0.3
                // in the SetValue check.
                NewValueArray.Add(Math.Round(itemsSourceStart + (i * step),2));
                
            }
        }

        /// <summary>
        /// Replacing the collection raises NewValueArray, whereas SetItemSource appends to whatever
        /// collection is current.
        /// </summary>
        public ObservableCollection<double> NewValueArray
        {
            get { return _newValueArray; }
            set { _newValueArray = value;RaisePropertyChanged("NewValueArray"); }
        } 
        public ObservableCollection<string> NewStringValueArray
        {
            get { return _newStringValueArray; }
            set { _newStringValueArray = value; RaisePropertyChanged("NewStringValueArray"); }
        }
        private bool _canCalibration = false;
        public bool CanCalibration
        {
            get => _canCalibration;
            set
            {
                _canCalibration = value;
                RaisePropertyChanged("CanCalibration");
            }
        }


        /// <summary>
        /// Captions are looked up by resource key once, when the instance is created; changing one
        /// later needs an explicit set.
        /// </summary>
        private string _writeTitle = ResourceManager.Current.GetStringResourceByKey("SysConfig_Write");
        private string _readTitle = ResourceManager.Current.GetStringResourceByKey("SysConfig_Read");
        private string _calibrationTitle = ResourceManager.Current.GetStringResourceByKey("SysConfig_Calibration");
        private string _restTitle = ResourceManager.Current.GetStringResourceByKey("SysConfig_Reset");
        public string WriteTitle
        {
            get => _writeTitle;
            set
            {
                _writeTitle = value;
                RaisePropertyChanged("WriteTitle");
            }
        }

        public string ReadTitle
        {
            get => _readTitle;
            set
            {
                _readTitle = value;
                RaisePropertyChanged("ReadTitle");
            }
        }


        public string CalibrationTitle
        {
            get => _calibrationTitle;
            set
            {
                _calibrationTitle = value;
                RaisePropertyChanged("CalibrationTitle");
            }
        }

        public string RestTitle
        {
            get => _restTitle;
            set
            {
                _restTitle = value;
                RaisePropertyChanged("RestTitle");
            }
        }
        /// <summary>
        /// Commands start null and are assigned by other code. Each setter raises the change even
        /// when given the same instance.
        /// </summary>
        private RelayCommand _calibration;
        public RelayCommand Calibration
        {
            get => _calibration;
            set
            {
                _calibration = value;
                RaisePropertyChanged("Calibration");
            }
        }

        private RelayCommand _read;
        public RelayCommand Read
        {
            get => _read;
            set
            {
                _read = value;
                RaisePropertyChanged("Read");
            }
        }
        private RelayCommand _write;
        public RelayCommand Write
        {
            get => _write;
            set
            {
                _write = value;
                RaisePropertyChanged("Write");
            }
        }
        private RelayCommand _reset;
        public RelayCommand Reset
        {
            get => _reset;
            set
            {
                _reset = value;
                RaisePropertyChanged("Reset");
            }
        }

        /// <summary>
        /// All three Can… flags start false; the class stores them without tying them to whether a
        /// command is assigned.
        /// </summary>
        private bool _canReset = false;
        public bool CanReset
        {
            get => _canReset;
            set
            {
                _canReset = value;
                RaisePropertyChanged("CanReset");
            }
        }

        private bool _canRead = false;
        public bool CanRead
        {
            get => _canRead;
            set
            {
                _canRead = value;
                RaisePropertyChanged("CanRead");
            }
        }

        private bool _canWrite = false;

        public bool CanWrite
        {
            get => _canWrite;
            set
            {
                _canWrite = value;
                RaisePropertyChanged("CanWrite");
            }
        }
    }
}
