using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using Panuon.UI.Silver;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace LorlaTec.Common
{
    /// <summary>
    /// Helpers shared by the protocol classes: reply bookkeeping, resource texts, the keyed setting
    /// entries, queuing a command, big-endian conversions and the result notice.
    /// </summary>
    public static class GlobalMaster
    {
        private static readonly ConcurrentDictionary<string, SystemConfig> systemConfigs = new ConcurrentDictionary<string, SystemConfig>();
        private static readonly ConcurrentDictionary<string, BMSConfig> bmsConfigs = new ConcurrentDictionary<string, BMSConfig>();

        /// <summary>
        /// A usable reply has arrived from the selected pack: its lost-reply and timeout counters go
        /// back to zero, the request counts as analysed and the link as running.
        /// </summary>
        public static void RestoreStatus()
        {
            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
            byte pack = BootStrapper.Resolve<SerialConnectViewModel>().SelectPack;
            taskManager.communication[pack] = 0;
            taskManager.TimeOutTimes[pack] = 0;
            taskManager.Analysed = true;
            BootStrapper.Resolve<BMS>().IsRun = RunStatusEnum.RUNNING;
        }

        /// <summary>
        /// The texts of the keys in the current language, joined into one label: ("Charge",
        /// "CommlockEnable") gives the charge text followed by the enable text, with a space between
        /// English words and none between Chinese ones.
        /// </summary>
        public static string GetStringResourceByKey(params object[] keys)
        {
            string separator = (LanguageTypeEnum)BootStrapper.Resolve<ConfigManager>().SysConfig.Language == LanguageTypeEnum.EN_US ? " " : string.Empty;
            return string.Join(separator, keys.Select(key => ResourceManager.Current.GetStringResourceByKey(key?.ToString())));
        }

        /// <summary>
        /// The setting entry created with this key (SystemConfig's name) on the selected protocol's
        /// system setting pages. A key no page holds gets an entry of its own, kept here, so reads and
        /// writes of it still meet.
        /// </summary>
        public static SystemConfig GetSystemConfig(string key)
        {
            var pages = BootStrapper.Resolve<BMS>().SystemCfgs;
            SystemConfig config = pages?.Where(page => page?.Configs != null).SelectMany(page => page.Configs).FirstOrDefault(c => c != null && c.Name == key);
            return config ?? systemConfigs.GetOrAdd(key, k => new SystemConfig(k, k));
        }

        /// <summary>
        /// The parameter entry with this name on the selected protocol's parameter pages, found the
        /// same way as GetSystemConfig.
        /// </summary>
        public static BMSConfig GetBmsConfig(string name)
        {
            var pages = BootStrapper.Resolve<BMS>().BmsCfgs;
            BMSConfig config = pages?.Where(page => page?.Configs != null).SelectMany(page => page.Configs).FirstOrDefault(c => c != null && c.Name == name);
            return config ?? bmsConfigs.GetOrAdd(name, k => new BMSConfig(k, k));
        }

        /// <summary>
        /// The setting page with this title, or null.
        /// </summary>
        public static SystemSettingPack GetSystemSettingPackExtensions(this ObservableCollection<SystemSettingPack> packs, string title)
        {
            return packs.FirstOrDefault(pack => pack.Title == title);
        }

        /// <summary>
        /// Queues a command frame (a SendPack built by a C_0x..H method) while the pack is connected.
        /// The connection is checked up to times more times, 100 ms apart, before the frame is given up.
        /// Polling is not paused: the frame takes its turn in the transfer queue.
        /// </summary>
        public static void CheckConnect2TransferEnqueue(object pack, int times = 0)
        {
            if (!(pack is SendPack sendPack))
            {
                return;
            }
            BMS bms = BootStrapper.Resolve<BMS>();
            for (int i = 0; !bms.IsConnect; i++)
            {
                if (i >= times)
                {
                    return;
                }
                Thread.Sleep(100);
            }
            BootStrapper.Resolve<TaskManager>().Transfer_Enqueue(sendPack);
        }

        /// <summary>
        /// A frame built with the selected protocol's own frame builder.
        /// </summary>
        public static byte[] GenCommand(byte[] data, byte adr, int cmd)
        {
            return BootStrapper.Resolve<CommunicationLink>(BootStrapper.Resolve<ConfigManager>().SelectedProtocolName).GenCommand(data, adr, (byte)cmd);
        }

        /// <summary>
        /// Big-endian unsigned value of the bytes: {0x0A, 0xAA} gives 2730.
        /// </summary>
        public static int ByteArray2Int(params byte[] bytes)
        {
            int value = 0;
            foreach (byte b in bytes)
            {
                value = (value << 8) | b;
            }
            return value;
        }

        /// <summary>
        /// Two big-endian bytes of the value, rounded to the nearest whole number, in 16 bits: 2730 gives {0x0A, 0xAA},
        /// and 4.020 × 1000 (4019.99… in binary) gives 4020.
        /// </summary>
        public static byte[] Int2ByteArray(double value)
        {
            ushort word = (ushort)(int)Math.Round(value);
            return new[] { (byte)(word >> 8), (byte)word };
        }

        /// <summary>
        /// Big-endian unsigned 32-bit value of four bytes.
        /// </summary>
        public static double ByteArray2Double(byte[] bytes)
        {
            return (uint)ByteArray2Int(bytes);
        }

        /// <summary>
        /// Four big-endian bytes of the value's 32 bits, the inverse of ByteArray2Double.
        /// </summary>
        public static byte[] Double2ByteArray(double value)
        {
            uint word = (uint)(long)value;
            return new[] { (byte)(word >> 24), (byte)(word >> 16), (byte)(word >> 8), (byte)word };
        }

        /// <summary>
        /// The texts whose bits are set in status (bit 0 is texts[0]), comma-separated, or the "None"
        /// text when no bit is set.
        /// </summary>
        public static string StatusInfo(byte status, string[] texts)
        {
            var set = texts.Where((text, bit) => bit < 8 && (status & (1 << bit)) != 0).ToList();
            return set.Count == 0 ? GetStringResourceByKey("None") : string.Join(",", set);
        }

        /// <summary>
        /// Answers a pack's 6-byte anti-theft challenge with the 6 bytes of the protocols' own Jiami.
        /// </summary>
        public static IEnumerable<byte> Jiami(byte[] challenge)
        {
            return Protocols._232Protocol.BS_PACE_232_XH_V10.Jiami(challenge);
        }

        /// <summary>
        /// Shows the outcome of a reply in a notice on the UI thread. The title is the text of
        /// titleKey ("ParameterSetting" when none is given); the message is the joined texts of
        /// messageKeys, or the success/failure text. MessageBoxIcon.None picks the icon from the outcome.
        /// </summary>
        public static void MessageWindowInfo(bool? success, string titleKey = null, MessageBoxIcon icon = MessageBoxIcon.None, params string[] messageKeys)
        {
            string title = GetStringResourceByKey(titleKey ?? "ParameterSetting");
            string message = messageKeys != null && messageKeys.Length > 0
                ? GetStringResourceByKey(messageKeys)
                : GetStringResourceByKey(success == false ? "Fault" : "Successful");
            if (icon == MessageBoxIcon.None && success.HasValue)
            {
                icon = success.Value ? MessageBoxIcon.Success : MessageBoxIcon.Warning;
            }
            DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(message, title, 3, icon));
        }
    }
}
