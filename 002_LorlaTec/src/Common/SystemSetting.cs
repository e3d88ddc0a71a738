using GalaSoft.MvvmLight;

namespace LorlaTec.Common
{
    /// <summary>
    /// The program's own settings, kept by ConfigManager in a file beside the program. Passwords are
    /// stored as StrEncrypt.Encrypt gives them, never in clear.
    /// </summary>
    public class SystemSetting : ObservableObject
    {
        private bool log;
        /// <summary>
        /// Writes received frames and discarded replies to the log, and shows the logging tabs.
        /// </summary>
        public bool Log
        {
            get { return log; }
            set { Set(nameof(Log), ref log, value); }
        }

        private int language;
        /// <summary>
        /// A LanguageTypeEnum value.
        /// </summary>
        public int Language
        {
            get { return language; }
            set { Set(nameof(Language), ref language, value); }
        }

        private string protocolName = string.Empty;
        public string ProtocolName
        {
            get { return protocolName; }
            set { Set(nameof(ProtocolName), ref protocolName, value); }
        }

        private string password = string.Empty;
        /// <summary>
        /// Operator password.
        /// </summary>
        public string Password
        {
            get { return password; }
            set { Set(nameof(Password), ref password, value); }
        }

        private string aPassword = string.Empty;
        /// <summary>
        /// Administrator password.
        /// </summary>
        public string APassword
        {
            get { return aPassword; }
            set { Set(nameof(APassword), ref aPassword, value); }
        }

        private string _cPassword = string.Empty;
        /// <summary>
        /// Check password that unlocks the guarded settings (BMS.PwdCheck).
        /// </summary>
        public string cPassword
        {
            get { return _cPassword; }
            set { Set(nameof(cPassword), ref _cPassword, value); }
        }
    }
}
