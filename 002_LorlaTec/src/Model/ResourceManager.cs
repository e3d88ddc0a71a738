/*
 * Provides one process-wide instance that locates the application's active language dictionary,
 * reads string entries from it by key and replaces it from a new Uri. The language dictionary is
 * whichever merged dictionary first contains the key "RealTimeMonitoring", so every lookup and
 * swap depends on that key being present in any dictionary loaded as a language. The key-name
 * fields each hold their own name, giving callers a fixed string to pass to
 * GetStringResourceByKey.
 */
using System;
using System.Linq;
using System.Windows;

namespace LorlaTec.Model
{
    /// <summary>
    /// 资源管理类
    /// </summary>
    public class ResourceManager
    {
        /// <summary>
        /// Created on the first access to Current and then kept for the life of the process.
        /// </summary>
        private static ResourceManager _current = null;

        private static readonly object _lock = new object();

        public static ResourceManager Current
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops a
                // second thread that waited on the lock from creating another instance.
                if (_current == null)
                {
                    lock (_lock)
                    {
                        if (_current == null)
                        {
                            _current = new ResourceManager();
                        }
                    }
                }

                return _current;
            }
        }

        /// <summary>
        /// The same instance: OT010_BK_UART_HS001_V10 names its language keys through it with nameof.
        /// </summary>
        public static ResourceManager CurrentInstance => Current;

        #region 键名
        /// <summary>
        /// The language keys that OT010_BK_UART_HS001_V10 names as members (nameof(ResourceManager.Current.Fault)); each
        /// holds its own name.
        /// </summary>
        public string B35ModuleInfo = "B35ModuleInfo", B35ModuleSN = "B35ModuleSN", BlueToothName = "BlueToothName",
            ErrNotice5 = "ErrNotice5", Fault = "Fault", FirmwareVersion = "FirmwareVersion",
            ForBlueToothName = "ForBlueToothName", ForSSID = "ForSSID", LengthErr = "LengthErr", LowSOC = "LowSOC",
            MACAddress = "MACAddress", ModuleCurrentStatus = "ModuleCurrentStatus", PleaseInput = "PleaseInput",
            RequestCHGCurrent = "RequestCHGCurrent", RequestCHGVoltage = "RequestCHGVoltage", SSID = "SSID",
            Setting = "Setting", SysConfig_BMS_NUM_Setting = "SysConfig_BMS_NUM_Setting",
            SysConfig_BMS_ProductInfo = "SysConfig_BMS_ProductInfo", SysConfig_BaseVoltage = "SysConfig_BaseVoltage",
            SysConfig_Battery_NUM_Setting = "SysConfig_Battery_NUM_Setting",
            SysConfig_ChargeCurrent = "SysConfig_ChargeCurrent", SysConfig_Circle = "SysConfig_Circle",
            SysConfig_CircleTimes = "SysConfig_CircleTimes", SysConfig_Current = "SysConfig_Current",
            SysConfig_DesignCapacity = "SysConfig_DesignCapacity",
            SysConfig_DisChargeCurrent = "SysConfig_DisChargeCurrent", SysConfig_Electricity = "SysConfig_Electricity",
            SysConfig_FullyCapacity = "SysConfig_FullyCapacity",
            SysConfig_IntermitentChargeLimit = "SysConfig_IntermitentChargeLimit",
            SysConfig_IntermitentChargeSetting = "SysConfig_IntermitentChargeSetting",
            SysConfig_LimitGear = "SysConfig_LimitGear", SysConfig_PACE_ProductInfo = "SysConfig_PACE_ProductInfo",
            SysConfig_ProductInfo = "SysConfig_ProductInfo",
            SysConfig_RemainingCapacity = "SysConfig_RemainingCapacity",
            SysConfig_StartUpCurrent = "SysConfig_StartUpCurrent",
            SysConfig_StartUpCurrentSetting = "SysConfig_StartUpCurrentSetting",
            SysConfig_TotalVoltage = "SysConfig_TotalVoltage", SysConfig_Voltage = "SysConfig_Voltage",
            SysConfig_ZeroCurrent = "SysConfig_ZeroCurrent", WriteParameter = "WriteParameter",
            WriteParameterFault = "WriteParameterFault", WriteParameterSuccessful = "WriteParameterSuccessful",
            写入参数 = "写入参数", 读取参数 = "读取参数";
        #endregion

        /// <summary>
        /// Returns null when no merged dictionary contains the marker key, and every caller here
        /// handles that case. Application.Current must exist, so this works only inside a running
        /// WPF application.
        /// </summary>
        private ResourceDictionary GetLanguageResourceDictionary()
        {
            return Application.Current.Resources.MergedDictionaries.Where(dictionary => dictionary.Contains("RealTimeMonitoring")).FirstOrDefault() as ResourceDictionary;
        }


        /// <summary>
        /// Null either when no language dictionary is found or when the found dictionary has no
        /// Source.
        /// </summary>
        private Uri GetThemeSource()
        {
            var languageDictionary = GetLanguageResourceDictionary(); ;
            if (languageDictionary == null)
            {
                return null;
            }

            return languageDictionary.Source;
        }

        /// <summary>
        /// Removing the old dictionary first leaves only one dictionary with the marker key. Adding
        /// the new one at the end gives its keys precedence over earlier merged dictionaries. If
        /// loading from source throws, the old dictionary has already been removed.
        /// </summary>
        public void SetLanguageSource(Uri source)
        {
            var languageDictionary = GetLanguageResourceDictionary();
            var appResource = Application.Current.Resources.MergedDictionaries;

            if (languageDictionary != null)
            {
                appResource.Remove(languageDictionary);
            }

            appResource.Add(new ResourceDictionary { Source = source });
        }

        public Uri LanguageSource
        {
            get { return GetThemeSource(); }
            set
            {
                // A null assignment is ignored, leaving the current dictionary in place.
                if (value != null)
                {
                    SetLanguageSource(value);
                }
            }
        }

        /// <summary>
        /// Scans every key, compares its string form with key, and returns the first matching entry
        /// that is a string. Returns an empty string when there is no language dictionary, no such
        /// key, or the entry is not a string; for example, a key mapped to a brush yields "".
        /// </summary>
        public string GetStringResourceByKey(string key)
        {
            string result = string.Empty;
            var languageDictionary = GetLanguageResourceDictionary();

            if (languageDictionary == null)
            {
                return result;
            }

            foreach (var k in languageDictionary.Keys)
            {
                var entry = languageDictionary[k.ToString()];
                if (entry is string && k.ToString() == key)
                {
                    result = entry.ToString();
                    break;
                }
            }

            return result;
        }
    }
}
