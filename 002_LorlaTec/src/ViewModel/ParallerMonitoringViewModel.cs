using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Model;

namespace LorlaTec.ViewModel
{
    /// <summary>
    /// Parallel monitoring page: switches the polling of every pack of the parallel system on and
    /// off (BMS.ParallerMonitoringEnable, read by the polling step) at the chosen rate. The rows
    /// land in BMS.SinglePackDatas, listed by NewParallerMonitoringViewModel.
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
            BmsInstance.ParallerMonitoringEnable = true;
        });

        public RelayCommand StopCommand => new RelayCommand(() => BmsInstance.ParallerMonitoringEnable = false);
    }
}
