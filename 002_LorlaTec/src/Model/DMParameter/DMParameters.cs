/*
 * Holds bindable status text and settings as one MVVM Light ObservableObject, so a view bound to
 * it refreshes when a property changes. Most settings come as Read/Write pairs kept in separate
 * fields, so assigning one side never changes the other. The first group of string properties
 * raises PropertyChanged on every assignment. The rest go through Set, which assigns and notifies
 * only when the new value differs from the stored one. No property reads or validates its value;
 * other code fills these and reads them back.
 */
using GalaSoft.MvvmLight;

namespace LorlaTec.Model.DMParameter
{
    public class DMParameters : ObservableObject
    {

        #region 续航里程
        /// <summary>
        /// Starts as an empty string rather than null, so bound text shows blank without a null
        /// check.
        /// </summary>
        private string _gpsSignal = string.Empty;

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged, so bindings
        /// refresh on each assignment.
        /// </summary>
        public string GpsSignal
        {
            get { return _gpsSignal; }
            // The name passed to RaisePropertyChanged must match the property name exactly; a
            // mismatch leaves bound controls showing the old value.
            set { _gpsSignal = value; RaisePropertyChanged("GpsSignal"); }
        }

        private string _signal = string.Empty;
        public string Signal
        {
            get { return _signal; }
            set { _signal = value; RaisePropertyChanged("Signal"); }
        }


        private string _simCard = string.Empty;
        public string SimCard
        {
            get { return _simCard; }
            set { _simCard = value; RaisePropertyChanged("SimCard"); }
        }


        private string _networkReg = string.Empty;
        public string NetworkReg
        {
            get { return _networkReg; }
            set { _networkReg = value; RaisePropertyChanged("NetworkReg"); }
        }
        private string _tcp = string.Empty;
        public string Tcp
        {
            get { return _tcp; }
            set { _tcp = value; RaisePropertyChanged("Tcp"); }
        }
        /// <summary>
        /// Same always-notify pattern as the other status strings, only with the accessors split
        /// over two lines.
        /// </summary>
        private string _serverTimeOut = string.Empty;
        public string ServerTimeOut
        {
            get
            { return _serverTimeOut; }
            set
            { _serverTimeOut = value; RaisePropertyChanged("ServerTimeOut"); }
        }
        private string _netWork = string.Empty;
        public string NetWork
        {
            get { return _netWork; }
            set { _netWork = value; RaisePropertyChanged("NetWork"); }
        }
        private string _moduleStatus = string.Empty;

        public string ModuleStatus
        {
            get { return _moduleStatus; }
            set { _moduleStatus = value; RaisePropertyChanged("ModuleStatus"); }
        }
        private string _gpsStatus = string.Empty;
        public string GpsStatus
        {
            get { return _gpsStatus; }
            set { _gpsStatus = value; RaisePropertyChanged("GpsStatus"); }
        }

        private string _simStatus = string.Empty;
        public string SimStatus
        {
            get { return _simStatus; }
            set { _simStatus = value; RaisePropertyChanged("SimStatus"); }
        }

        private string _moduleSwitch = string.Empty;
        public string ModuleSwitch
        {
            get { return _moduleSwitch; }
            set { _moduleSwitch = value; RaisePropertyChanged("ModuleSwitch"); }
        }
        private string _typeStr = string.Empty;
        public string TypeStr
        {
            get { return _typeStr; }
            set { _typeStr = value; RaisePropertyChanged("TypeStr"); }
        }
        private string _moduleUpgrade = string.Empty;

        public string ModuleUpgrade
        {
            get { return _moduleUpgrade; }
            set { _moduleUpgrade = value; RaisePropertyChanged("ModuleUpgrade"); }
        }
        /// <summary>
        /// Starts at 25 rather than 0; this class applies no range or check to it.
        /// </summary>
        private int _passCondition = 25;
        public int PassCondition
        {
            get { return _passCondition; }
            set { _passCondition = value; RaisePropertyChanged("PassCondition"); }
        }
        /// <summary>
        /// Plain string with always-notify semantics; setting the same text twice still raises two
        /// change events.
        /// </summary>
        private string _result = string.Empty;
        public string Result
        {
            get { return _result; }
            set { _result = value; RaisePropertyChanged("Result"); }
        }
        /// <summary>
        /// The read and write mileage fields are separate, so assigning WriteMileage never changes
        /// ReadMileage and vice versa.
        /// </summary>
        private double _readMileage = 0;
        private double _writeMileage = 0;
        public double ReadMileage
        {
            get { return _readMileage; }
            // Set compares old and new with the default equality comparer and skips both the
            // assignment and the notification when they are equal.
            set { Set("ReadMileage", ref _readMileage, value); }
        }
        public double WriteMileage
        {
            get { return _writeMileage; }
            set { Set("WriteMileage", ref _writeMileage, value); }
        }
        #endregion

        #region ICCID
        /// <summary>
        /// Read-side strings in this group start as "0", not empty, so a bound view shows 0 before
        /// any value is assigned.
        /// </summary>
        private string _readICCID = "0";
        public string ReadICCID
        {
            get { return _readICCID; }
            set { Set("ReadICCID", ref _readICCID, value); }
        }
        private string _readIp = "0";
        public string ReadIp
        {
            get { return _readIp; }
            set { Set("ReadIp", ref _readIp, value); }
        }
        /// <summary>
        /// Write-side address fields start with placeholder text; nothing here checks that a
        /// replacement follows the same pattern.
        /// </summary>
        private string _writeOtherIp = "XXX.XXX.XXX.XXX:XXXX";
        public string WriteOtherIp
        {
            get { return _writeOtherIp; }
            set { Set("WriteOtherIp", ref _writeOtherIp, value); }
        }
        private string _readOtherIp = "0";
        public string ReadOtherIp
        {
            get { return _readOtherIp; }
            set { Set("ReadOtherIp", ref _readOtherIp, value); }
        }
        private string _writeIp = "XXX.XXX.XXX.XXX:XXXX";
        public string WriteIp
        {
            get { return _writeIp; }
            set { Set("WriteIp", ref _writeIp, value); }
        }
        #endregion
        #region 蓝牙指令
        private string _readBluetoothCommandData = "0";
        public string ReadBluetoothCommandData
        {
            get { return _readBluetoothCommandData; }
            set { Set("ReadBluetoothCommandData", ref _readBluetoothCommandData, value); }
        }
        /// <summary>
        /// No initializer, so this starts null, unlike its read-side partner, which starts as "0".
        /// </summary>
        private string _writeBluetoothCommandData;
        public string WriteBluetoothCommandData
        {
            get { return _writeBluetoothCommandData; }
            set { Set("WriteBluetoothCommandData", ref _writeBluetoothCommandData, value); }
        }
        #endregion
        #region 蓝牙固件升级  昆明项目用
        private string _readUpgradeBluetoothFirmware = "0";

        public string ReadUpgradeBluetoothFirmware
        {
            get { return _readUpgradeBluetoothFirmware; }
            set { Set("ReadUpgradeBluetoothFirmware", ref _readUpgradeBluetoothFirmware, value); }
        }
        /// <summary>
        /// Also starts null until assigned.
        /// </summary>
        private string _writeUpgradeBluetoothFirmware;

        public string WriteUpgradeBluetoothFirmware
        {
            get { return _writeUpgradeBluetoothFirmware; }
            set { Set("WriteUpgradeBluetoothFirmware", ref _writeUpgradeBluetoothFirmware, value); }
        }

        #endregion
        #region 设备指令
        private string _readCommandData = "0";
        public string ReadCommandData
        {
            get { return _readCommandData; }
            set { Set("ReadCommandData", ref _readCommandData, value); }
        }
        /// <summary>
        /// Starts as an empty string, so callers reading it before any input get "" rather than
        /// null.
        /// </summary>
        private string _writeCommandData = "";
        public string WriteCommandData
        {
            get { return _writeCommandData; }
            set { Set("WriteCommandData", ref _writeCommandData, value); }
        }
        #endregion
        #region GPS插拔
        /// <summary>
        /// Both GPS plug fields start empty rather than "0", unlike most read-side strings in this
        /// class.
        /// </summary>
        private string _readPluginGPS = "";
        public string ReadPluginGPS
        {
            get { return _readPluginGPS; }
            set { Set("ReadPluginGPS", ref _readPluginGPS, value); }
        }
        private string _writePluginGPS = "";
        public string WritePluginGPS
        {
            get { return _writePluginGPS; }
            set { Set("WritePluginGPS", ref _writePluginGPS, value); }
        }
        #endregion
            #region 配置信息 MC20专用
        private string _readConfigInfo = "0";
        public string ReadConfigInfo
        {
            get { return _readConfigInfo; }
            set { Set("ReadConfigInfo", ref _readConfigInfo, value); }
        }
        /// <summary>
        /// Starts with placeholder text, like XcWriteLicense below.
        /// </summary>
        private string _writeConfigInfo = "[iot] did = xxx...";
        public string WriteConfigInfo
        {
            get { return _writeConfigInfo; }
            set { Set("WriteConfigInfo", ref _writeConfigInfo, value); }
        }
        #endregion
        /// <summary>
        /// Read-only counterpart with no write-side property in this class.
        /// </summary>
        private string _readGpsService = "0";

        public string ReadGpsService
        {
            get { return _readGpsService; }
            set { Set("ReadGpsService", ref _readGpsService, value); }
        }
        /// <summary>
        /// Builds a new five-element array on every get, so two reads return different instances
        /// with equal contents.
        /// </summary>
        public string[] LoggingTimeItem { get { return new string[] { "None", "Debug", "Info", "Waring", "Error" }; } }

        /// <summary>
        /// Integer starts at 0, the same as its write-side partner; Set skips notification when 0
        /// is assigned again.
        /// </summary>
        private int _readLoggingTime = 0;
        public int ReadLoggingTime
        {
            get { return _readLoggingTime; }
            set { Set("ReadLoggingTime", ref _readLoggingTime, value); }
        }

        private int _writeLoggingTime = 0;
        public int WriteLoggingTime
        {
            get { return _writeLoggingTime; }
            set { Set("WriteLoggingTime", ref _writeLoggingTime, value); }
        }

        /// <summary>
        /// Stored as a double and starts at 0.
        /// </summary>
        private double _readSatelliteNumOfBoard = 0;

        public double ReadSatelliteNumOfBoard
        {
            get { return _readSatelliteNumOfBoard; }
            set { Set("ReadSatelliteNumOfBoard", ref _readSatelliteNumOfBoard, value); }
        }
        /// <summary>
        /// Write and read reporting frequencies are kept in separate double fields, both starting
        /// at 0.
        /// </summary>
        private double _writeOverallDataReportingFrequency = 0;

        public double WriteOverallDataReportingFrequency
        {
            get { return _writeOverallDataReportingFrequency; }
            set { Set("WriteOverallDataReportingFrequency", ref _writeOverallDataReportingFrequency, value); }
        }
        private double _readOverallDataReportingFrequency = 0;

        public double ReadOverallDataReportingFrequency
        {
            get { return _readOverallDataReportingFrequency; }
            set { Set("ReadOverallDataReportingFrequency", ref _readOverallDataReportingFrequency, value); }
        }
        /// <summary>
        /// Same separate write/read pattern as the overall reporting frequency.
        /// </summary>
        private double _writeMonomerDataReportingFrequency = 0;

        public double WriteMonomerDataReportingFrequency
        {
            get { return _writeMonomerDataReportingFrequency; }
            set { Set("WriteMonomerDataReportingFrequency", ref _writeMonomerDataReportingFrequency, value); }
        }
        private double _readMonomerDataReportingFrequency = 0;

        public double ReadMonomerDataReportingFrequency
        {
            get { return _readMonomerDataReportingFrequency; }
            set { Set("ReadMonomerDataReportingFrequency", ref _readMonomerDataReportingFrequency, value); }
        }
        #region APN
        /// <summary>
        /// Both APN strings start empty.
        /// </summary>
        private string _readAPN = "";
        public string ReadAPN
        {
            get { return _readAPN; }
            set { Set("ReadAPN", ref _readAPN, value); }
        }
        private string _writeAPN = "";
        public string WriteAPN
        {
            get { return _writeAPN; }
            set { Set("WriteAPN", ref _writeAPN, value); }
        }
        #endregion
        #region Xc 模块
        /// <summary>
        /// None of these fields has an initializer except _xcWriteLicense, so every other Xc
        /// property reads null until assigned.
        /// </summary>
        private string _xcReadMac;
        private string _xcReadDistributionNetworkSn;
        private string _xcSoftwareVersion;
        private string _xcReadDid;
        private string _xcReadNetWorkStatus;
        private string _xcReadSsid;
        private string _xcWriteSsid;
        private string _xcReadPassword;
        private string _xcWritePassword;
        private string _xcReadRssi;
        private string _xcReadLicense;
        /// <summary>
        /// Starts with the same placeholder text as WriteConfigInfo.
        /// </summary>
        private string _xcWriteLicense = "[iot] did = xxx...";
        /// <summary>
        /// All Xc properties use Set, so assigning an unchanged string raises no notification.
        /// </summary>
        public string XcReadMac
        {
            get { return _xcReadMac; }
            set { Set("XcReadMac", ref _xcReadMac, value); }
        }

        public string XcReadDistributionNetworkSn
        {
            get { return _xcReadDistributionNetworkSn; }
            set { Set("XcReadDistributionNetworkSn", ref _xcReadDistributionNetworkSn, value); }
        }

        public string XcSoftwareVersion
        {
            get { return _xcSoftwareVersion; }
            set { Set("XcSoftwareVersion", ref _xcSoftwareVersion, value); }
        }

        public string XcReadDid
        {
            get { return _xcReadDid; }
            set { Set("XcReadDid", ref _xcReadDid, value); }
        }

        public string XcReadNetWorkStatus
        {
            get { return _xcReadNetWorkStatus; }
            set { Set("XcReadNetWorkStatus", ref _xcReadNetWorkStatus, value); }
        }

        public string XcReadSsid
        {
            get { return _xcReadSsid; }
            set { Set("XcReadSsid", ref _xcReadSsid, value); }
        }

        /// <summary>
        /// Write-side SSID is kept apart from XcReadSsid, so editing it leaves the read-back value
        /// untouched.
        /// </summary>
        public string XcWriteSsid
        {
            get { return _xcWriteSsid; }
            set { Set("XcWriteSsid", ref _xcWriteSsid, value); }
        }

        public string XcReadPassword
        {
            get { return _xcReadPassword; }
            set { Set("XcReadPassword", ref _xcReadPassword, value); }
        }

        /// <summary>
        /// Stored and raised like any other string property; this class does not mask or hide the
        /// value.
        /// </summary>
        public string XcWritePassword
        {
            get { return _xcWritePassword; }
            set { Set("XcWritePassword", ref _xcWritePassword, value); }
        }

        public string XcReadRssi
        {
            get { return _xcReadRssi; }
            set { Set("XcReadRssi", ref _xcReadRssi, value); }
        }

        public string XcReadLicense
        {
            get { return _xcReadLicense; }
            set { Set("XcReadLicense", ref _xcReadLicense, value); }
        }

        /// <summary>
        /// Assigning the placeholder text again is treated as no change and raises nothing.
        /// </summary>
        public string XcWriteLicense
        {
            get { return _xcWriteLicense; }
            set { Set("XcWriteLicense", ref _xcWriteLicense, value); }
        }
        #endregion
    }
}
