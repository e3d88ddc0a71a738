/*
 * Bindable model of one form entry with warning, warning-recovery, protection and
 * protection-recovery values held as strings. Three of the string setters parse the input as a
 * double, enforce inclusive limits from the public Min/Max fields when a BMS instance is attached
 * and its CheckRange is on, and then round to a whole number. Rejected input shows a notice and
 * leaves the stored value as it was. The Set... methods store a string verbatim with no parsing,
 * checking or rounding. Changing IsEnable through its setter also broadcasts a CheckLinkPack
 * through the MvvmLight messenger when CheckLink is zero or more.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Service;
using System;
using System.Windows;

namespace LorlaTec.Model.Setting
{
    public class BMSFormConfig2 : ObservableObject
    {
        /// <summary>
        /// Null after the parameterless constructor until SetInstance is called; while it is null,
        /// no range checks are made.
        /// </summary>
        private BMS BMSInstance;

        private string title = "设置项1";
        private bool hasCheck = true;
        /// <summary>
        /// -1 means no link: IsEnable sends a message only when this is 0 or more.
        /// </summary>
        private int checkLink = -1;
        public BMSFormConfig2(BMS Instance)
        {
            BMSInstance = Instance;
        }
        public BMSFormConfig2()
        {
        }
        public void SetInstance(BMS Instance)
        {
            BMSInstance = Instance;
        }
        public string Title 
        { 
            get => title;
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }
        private Boolean isEnable;
        public Boolean IsEnable
        {
            get => isEnable;
            set
            {
                isEnable = value;
                // The message goes out before the property change is raised. It is sent even when
                // the new value equals the old one, because this setter does not compare them.
                if(CheckLink >= 0)
                    Messenger.Default.Send<CheckLinkPack>(new CheckLinkPack(CheckLink, value), "CheckLink"); 
                RaisePropertyChanged("IsEnable");
            }
        }

        /// <summary>
        /// Same update as the IsEnable setter but without the messenger send, so a caller can set
        /// the flag without broadcasting a CheckLinkPack.
        /// </summary>
        public void UpdateEnable(bool isenable)
        {
            isEnable = isenable;
            RaisePropertyChanged("IsEnable");
        }

        public bool HasCheck
        {
            get => hasCheck;
            set
            {
                hasCheck = value;
                RaisePropertyChanged("HasCheck");
            }
        }
        public int CheckLink 
        {
            get => checkLink;
            set
            {
                checkLink = value;
                RaisePropertyChanged("CheckLink");
            }
        }
        private String _warnningValue = "0";
        public String WarnningValue
        {
            get => _warnningValue;
            set
            {
                // TryParse uses the current culture's number format. On failure the ErrNotice1
                // notice is shown and the old value stays.
                Double value1 = 0;
                Boolean isTrueNum = Double.TryParse(value, out value1);
                if (isTrueNum)
                {
                    // The range is checked only when a BMS instance is set and its CheckRange is
                    // true. The bounds are inclusive: with MinWarnning 10 and MaxWarnning 100,
                    // both 10 and 100 pass, while 100.4 is refused before any rounding.
                    if (BMSInstance != null)
                        if (BMSInstance.CheckRange)
                        {
                            if (value1 < MinWarnning || value1 > MaxWarnning)
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice2") + MinWarnning.ToString() + "-" + MaxWarnning.ToString() + ResourceManager.Current.GetStringResourceByKey("ErrNotice3"),
    ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 
    3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                                return;
                            }
                        }

                    // Math.Round with no mode rounds halves to even, so 2.5 is stored as "2", 3.5
                    // as "4" and 7.6 as "8".
                    _warnningValue = Math.Round(value1, 0).ToString();
                    RaisePropertyChanged("WarnningValue");
                }
                else
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice1"),
                        ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The limits default to 0, so with range checking on and no limits assigned, only a value
        /// equal to 0 passes.
        /// </summary>
        public double MinWarnning, MaxWarnning;

        private string warnningRecoveryValue = "0";
        public String WarnningRecoveryValue
        {
            get => warnningRecoveryValue;
            set
            {
                Double value1 = 0;
                // The placeholder "----" is stored as given. This setter has no range check at
                // all; any other text must parse as a number and is then rounded the same way as
                // the warning value.
                if (value != "----")
                {
                    Boolean isTrueNum = Double.TryParse(value, out value1);
                    if (isTrueNum)
                    {
                        warnningRecoveryValue = Math.Round(value1, 0).ToString();
                        RaisePropertyChanged("WarnningRecoveryValue");
                    }
                    else
                        Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice1"),
                            ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                }
                else
                {
                    warnningRecoveryValue = value;
                    RaisePropertyChanged("WarnningRecoveryValue");
                }
            }
        }

        private Boolean checkMethod = false;
        public Boolean CheckMethod
        {
            get => checkMethod;
            set
            {
                checkMethod = value;
                RaisePropertyChanged("CheckMethod");
            }
        }
        private String protectValue = "0";
        public String ProtectValue
        {
            get => protectValue;
            set
            {
                Double value1 = 0;
                Boolean isTrueNum = Double.TryParse(value, out value1);
                if (isTrueNum)
                {
                    if (BMSInstance != null)
                        if (BMSInstance.CheckRange)
                        {
                            // Same inclusive check as for the warning value, here against
                            // MinProtect and MaxProtect; a refused value leaves protectValue
                            // untouched.
                            if (value1 < MinProtect || value1 > MaxProtect)
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice2") + MinProtect.ToString() + "-" + MaxProtect.ToString() + ResourceManager.Current.GetStringResourceByKey("ErrNotice3"),
    ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 
    3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                                return;
                            }
                        }
                    protectValue = Math.Round(value1, 0).ToString();
                    RaisePropertyChanged("ProtectValue");
                }
                else
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice1"),
                        ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
            }
        }
        public double MinProtect, MaxProtect;

        /// <summary>
        /// These four setters store the string exactly as passed, skipping parsing, range checks
        /// and rounding, and always raise the change.
        /// </summary>
        public void SetWarnningValue(string value)
        {
            _warnningValue = value;
            RaisePropertyChanged("WarnningValue");
        }

        public void SetWarnningRecoveryValue(string value)
        {
            warnningRecoveryValue = value;
            RaisePropertyChanged("WarnningRecoveryValue");
        }

        public void SetProtectValue(string value)
        {
            protectValue = value;
            RaisePropertyChanged("ProtectValue");
        }

        public void SetProtectionRecoveryValue(string value)
        {
            protectionRecoveryValue = value;
            RaisePropertyChanged("ProtectionRecoveryValue");
        }

        private String protectionRecoveryValue = "0";
        public String ProtectionRecoveryValue
        {
            get => protectionRecoveryValue;
            set
            {
                Double value1 = 0;
                Boolean isTrueNum = Double.TryParse(value, out value1);
                if (isTrueNum)
                {
                    if (BMSInstance != null)
                        if (BMSInstance.CheckRange)
                        {
                            // Checked against MinProtectRecovery and MaxProtectRecovery, which
                            // also default to 0.
                            if (value1 < MinProtectRecovery || value1 > MaxProtectRecovery)
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice2") + MinProtectRecovery.ToString() + "-" + MaxProtectRecovery.ToString() + ResourceManager.Current.GetStringResourceByKey("ErrNotice3"),
    ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 
    3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                                return;
                            }
                        }
                    protectionRecoveryValue = Math.Round(value1, 0).ToString();
                    RaisePropertyChanged("ProtectionRecoveryValue");
                }
                else
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice1"),
                        ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
            }
        }
        public double MinProtectRecovery, MaxProtectRecovery;
    }
}
