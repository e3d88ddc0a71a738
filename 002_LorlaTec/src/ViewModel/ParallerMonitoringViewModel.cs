using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.ViewModel
{
    /// <summary>
    /// Parallel monitoring page: Start makes each polling cycle add a row to BMS.SinglePackDatas (listed by
    /// NewParallerMonitoringViewModel), pausing the chosen interval between cycles. With the address "ALL" the
    /// cycles address every pack of BMS.PACKS in turn (BMS.IsPolling); with an address, that pack alone.
    /// </summary>
    public class ParallerMonitoringViewModel : ViewModelBase
    {
        public ParallerMonitoringViewModel(BMS bms)
        {
            BmsInstance = bms;
        }

        public BMS BmsInstance { get; }

        /// <summary>
        /// Starting builds the list's columns for the selected protocol ("GenColumn") first.
        /// </summary>
        public RelayCommand StartCommand => new RelayCommand(() =>
        {
            Messenger.Default.Send(new object(), "GenColumn");
            int adr = BootStrapper.Resolve<NewParallerMonitoringViewModel>().SelectAdr;
            if (adr > 0)
            {
                BootStrapper.Resolve<SerialConnectViewModel>().SelectPack1 = (byte)(adr - 1);
            }
            BmsInstance.IsPolling = adr == 0;
            BmsInstance.ParallerMonitoringEnable = true;
        });

        public RelayCommand StopCommand => new RelayCommand(() => BmsInstance.ParallerMonitoringEnable = BmsInstance.IsPolling = false);
    }
}
