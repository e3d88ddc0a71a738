/*
 * Holds a group of numeric settings as text so they can be bound to a UI, and checks every typed
 * value in its property setter. Each validating setter parses the text as a double. When a BMS
 * instance is attached and its CheckRange flag is on, the setter compares the number against
 * public Min/Max fields. It then rounds the number and stores it, or shows an error notice and
 * keeps the old text. The Set* methods write the backing text directly and skip all of these
 * checks. Change notification uses string property names, so renaming a property means updating
 * its string too.
 */
using System;
using GalaSoft.MvvmLight;

namespace LorlaTec.Model.Setting
{
    public class BMSFormConfig1:ObservableObject
    {
        /// <summary>
        /// Supplies the CheckRange flag. It is null after the parameterless constructor and until
        /// SetInstance is called, and while it is null the setters only parse and round, with no
        /// range check.
        /// </summary>
        private BMS BMSInstance;
        private string title="设置项1";
        private bool isEnable;
        /// <summary>
        /// The backing strings start as "0" and hold the rounded text, not the text the user typed.
        /// </summary>
        private string _warnningValue = "0";
        private string _warnningRecoveryValue = "0";
        private string protectValue = "0";
        /// <summary>
        /// The bounds are plain fields, so changing them raises no notification and does not
        /// recheck values already stored. Every bound defaults to 0, so with CheckRange on and no
        /// bounds assigned, only input that parses to 0 is accepted; "0.5", for example, is
        /// rejected.
        /// </summary>
        public double MinWarnning=0;
        public double MaxWarnning = 0;
        public double MinProtect = 0;
        public double MaxProtect = 0;
        public double MinProtectRecovery = 0;
        public double MaxProtectRecovery = 0;
        /// <summary>
        /// The ProtectionDelayValue and WarnningDelayValue setters both read this bound pair.
        /// </summary>
        public double MinProtectDelay = 0;
        public double MaxProtectDelay = 0;
        private string protectionRecoveryValue="0";
        private string protectionDelayValue = "0";
        private bool checkMethod;
        private string warnningDelayValue="0";

        public BMSFormConfig1(BMS Instance) {
            BMSInstance=Instance;
        }
        /// <summary>
        /// Without an instance, values are accepted once they parse.
        /// </summary>
        public BMSFormConfig1() { }
        /// <summary>
        /// Only later assignments use the new instance's CheckRange; values already stored are not
        /// revalidated.
        /// </summary>
        public void SetInstance(BMS Instance) {
            BMSInstance = Instance;
        }
        public string Title {
            get { return title; }
            set { title = value; RaisePropertyChanged("Title"); }
        }
        public bool IsEnable {
            get { return isEnable; }
            set { isEnable = value; RaisePropertyChanged("IsEnable"); }
        }

        public string WarnningValue {
            get { return _warnningValue; }
            // If parsing fails or the value is out of range, the setter shows a notice and returns
            // without touching _warnningValue or raising a change, so the previous text stays the
            // stored value.
            set {
                 double NumValue = 0;
                // double.TryParse uses the current culture, so which decimal separator is accepted
                // depends on the machine's locale.
                if (double.TryParse(value,out NumValue))
                {
                    //给出范围
                    if (BMSInstance != null)
                    {
                        // CheckRange is read on every assignment, so turning it on or off in the
                        // BMS instance affects the next edit with no extra wiring.
                        if (BMSInstance.CheckRange) {
                            // The bounds are inclusive: with Min 1 and Max 5, both "1" and "5"
                            // pass and "5.01" is rejected.
                            if (NumValue < MinWarnning || NumValue > MaxWarnning)
                            {

                                // The message is built as ErrNotice2 + min + "-" + max +
                                // ErrNotice3, so the allowed range shows as, for example, "0-100"
                                // between the two resource strings.
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice2") + this.MinWarnning.ToString() + "-" + this.MaxWarnning.ToString() + ResourceManager.Current.GetStringResourceByKey("ErrNotice3"), ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                return;
                            }
                        }
                       
                       
                    }
                  
                    // Rounds to three decimals with Math.Round's default to-even rule and stores
                    // the result's ToString(). For example, "1.23456" becomes "1.235" and "1.50"
                    // becomes "1.5", so the stored text can differ from what was typed.
                    this._warnningValue = Math.Round(NumValue,3).ToString();
                    RaisePropertyChanged("WarnningValue");
                }
                else {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice1"), ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                    return;
                }
              
                
               
            }
        }
        public string WarnningRecoveryValue {
            get
            { return _warnningRecoveryValue; }
            // Only parses and rounds to three decimals; no range is applied here, even when
            // CheckRange is on.
            set {
                double NumValue = 0;
                if (double.TryParse(value, out NumValue))
                {
                    this._warnningRecoveryValue = Math.Round(NumValue,3).ToString();
                    RaisePropertyChanged("WarnningRecoveryValue");
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice1"), ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                    return;
                }

            }
        }

       
        /// <summary>
        /// These setters store the given text exactly as it is, with no parsing, range check or
        /// rounding, but they still raise the change notification under the matching property name.
        /// </summary>
        public void SetWarnningValue(string value) { this._warnningValue = value; RaisePropertyChanged("WarnningValue"); }
        public void SetWarnningRecoveryValue(string value) { this._warnningRecoveryValue = value; RaisePropertyChanged("WarnningRecoveryValue"); }

        public void SetProtectValue(string value) { this.protectValue = value; RaisePropertyChanged("ProtectValue"); }
        public void SetProtectionRecoveryValue(string value) { this.protectionRecoveryValue = value; RaisePropertyChanged("ProtectionRecoveryValue"); }
        public void SetProtectionDelayValue(string value) { this.protectionDelayValue = value; RaisePropertyChanged("ProtectionDelayValue"); }
        public void SetWarnningDelayValue(string value) { this.warnningDelayValue = value; RaisePropertyChanged("WarnningDelayValue"); }
        public string ProtectValue { 
            get { return protectValue; }
            // Same flow as WarnningValue, checked against MinProtect and MaxProtect.
            set {
                double NumValue = 0;
                if (double.TryParse(value, out NumValue))
                {
                   
                    if (BMSInstance != null) {
                        //给出范围
                        if (BMSInstance.CheckRange)
                        {
                            if (NumValue < MinProtect || NumValue > MaxProtect)
                            {

                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice2") + this.MinProtect.ToString() + "-" + this.MaxProtect.ToString() + ResourceManager.Current.GetStringResourceByKey("ErrNotice3"), ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                return;
                            }
                        }
                    }
                  

                    this.protectValue = Math.Round(NumValue,3).ToString();
                    RaisePropertyChanged("ProtectValue");
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice1"), ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                    return;
                }
            } 
        }
        public bool CheckMethod {
            get { return checkMethod; }
            set { checkMethod = value;RaisePropertyChanged("CheckMethod"); } }
        public string ProtectionRecoveryValue {
            get { return protectionRecoveryValue; }
            // Same flow as WarnningValue, checked against MinProtectRecovery and
            // MaxProtectRecovery.
            set
            {
                double NumValue = 0;
                if (double.TryParse(value, out NumValue))
                {
                    if (BMSInstance != null)
                    {
                        //给出范围
                        if (BMSInstance.CheckRange)
                        {
                            if (NumValue < MinProtectRecovery || NumValue > MaxProtectRecovery)
                            {

                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice2") + this.MinProtectRecovery.ToString() + "-" + this.MaxProtectRecovery.ToString() + ResourceManager.Current.GetStringResourceByKey("ErrNotice3"), ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                return;
                            }
                        }
                    }
                   
                    this.protectionRecoveryValue = Math.Round(NumValue,3).ToString();
                    RaisePropertyChanged("ProtectionRecoveryValue");
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice1"), ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                    return;
                }
            }
        }
        public string ProtectionDelayValue {
            get { return protectionDelayValue; }
            set
            {
                double NumValue = 0;
                
                if (double.TryParse(value, out NumValue))
                {
                    if (BMSInstance != null)
                    {
                        //给出范围
                        if (BMSInstance.CheckRange) { 
                            //给出范围
                            if (NumValue < MinProtectDelay || NumValue > MaxProtectDelay)
                            {

                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice2") + this.MinProtectDelay.ToString() + "-" + this.MaxProtectDelay.ToString() + ResourceManager.Current.GetStringResourceByKey("ErrNotice3"), ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                return;
                            }
                        }
                       
                    }
                    
                    // Rounds to a whole number using the to-even rule: "2.5" stores "2", "3.5"
                    // stores "4" and "1.4" stores "1".
                    this.protectionDelayValue = Math.Round(NumValue).ToString();
                    RaisePropertyChanged("ProtectionDelayValue");
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice1"), ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                    return;
                }
            }
        }
        public string WarnningDelayValue
        {
            get { return warnningDelayValue; }
            // Same whole-number flow as ProtectionDelayValue, and checked against the same delay
            // bounds.
            set
            {
                double NumValue = 0;
                if (double.TryParse(value, out NumValue))
                {
                   
                    if (BMSInstance != null)
                    {
                        //给出范围
                        if (BMSInstance.CheckRange)
                        {
                            // As in ProtectionDelayValue, the raw parsed number is compared
                            // against the bounds before rounding.
                            if (NumValue < MinProtectDelay || NumValue > MaxProtectDelay)
                            {

                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice2") + this.MinProtectDelay.ToString() + "-" + this.MaxProtectDelay.ToString() + ResourceManager.Current.GetStringResourceByKey("ErrNotice3"), ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                                return;
                            }
                        }
                        
                    }
                   
                    this.warnningDelayValue = Math.Round(NumValue).ToString();
                    RaisePropertyChanged("WarnningDelayValue");
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice1"), ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                    return;
                }
            }
        }
    }
}
