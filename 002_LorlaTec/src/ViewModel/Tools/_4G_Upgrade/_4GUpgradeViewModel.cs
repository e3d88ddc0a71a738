using GalaSoft.MvvmLight;
using LorlaTec.Model;

namespace LorlaTec.ViewModel.Tools._4G_Upgrade
{
    /// <summary>
    /// 4G module upgrade: the module's state as the pack reports it in its monitoring data
    /// (BMS.DMParameter: module status, signal, result of the last module upgrade).
    /// </summary>
    public class _4GUpgradeViewModel : ViewModelBase
    {
        public _4GUpgradeViewModel(BMS bms)
        {
            BmsInstance = bms;
        }

        public BMS BmsInstance { get; }
    }
}
