/*
 * Reads the addressed pack's software version on a background task. Polling is stopped, the
 * selected protocol's link builds the request, SaveRecordsViewModel.SendAndWait queues it and
 * waits for the reply or the timeout, and then polling resumes. Nothing happens while the pack is
 * not connected or when polling cannot be stopped.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Model;
using LorlaTec.Service;
using System.Threading.Tasks;

namespace LorlaTec.ViewModel.Tools.LS_Upgrade
{
    /// <summary>
    /// LS upgrade assistant: the addressed pack's software version, read through the selected link
    /// before and after an upgrade.
    /// </summary>
    public class LSUpgradeViewModel : ViewModelBase
    {
        private readonly TaskManager taskManager;
        private readonly ConfigManager configManager;

        public LSUpgradeViewModel(BMS bms, TaskManager taskManager, ConfigManager configManager)
        {
            BmsInstance = bms;
            this.taskManager = taskManager;
            this.configManager = configManager;
        }

        public BMS BmsInstance { get; }

        public RelayCommand ReadVersionCommand => new RelayCommand(() =>
        {
            if (!BmsInstance.IsConnect)
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                if (taskManager.StopPolling(true))
                {
                    CommunicationLink link = BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName);
                    // The wait keeps polling stopped until the reply is analysed or the reply
                    // timeout plus one second has passed.
                    SaveRecordsViewModel.SendAndWait(taskManager, link.GetSoftwareVersionInformation(BmsInstance.Adr));
                    taskManager.ContinuePolling();
                }
            });
        });
    }
}
