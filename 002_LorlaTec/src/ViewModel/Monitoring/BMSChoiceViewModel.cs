using GalaSoft.MvvmLight;

namespace LorlaTec.ViewModel.Monitoring
{
    /// <summary>
    /// Pack choice (ViewModelLocator.ChoiceViewModel). The pack list of RealTimeMonitoringUserControl
    /// chooses the addressed pack through SerialConnectViewModel.SelectPack1, so no view binds here
    /// and nothing calls a member of its own.
    /// </summary>
    public class BMSChoiceViewModel : ViewModelBase
    {
    }
}
