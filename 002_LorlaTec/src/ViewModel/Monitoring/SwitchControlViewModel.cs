/*
 * Sends one switching command to the addressed pack on a background task. Polling is stopped
 * first, then the selected protocol's link builds the command from the pack address, and the
 * command is queued before polling resumes. Nothing is sent while the pack is not connected. If
 * the link returns a command with Cmd 0, nothing is sent but polling still continues. A new
 * command object is built each time a command property is read.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.ViewModel.Monitoring
{
    /// <summary>
    /// Pack switching: charge and discharge MOSFETs on or off, and hibernation, sent to the addressed
    /// pack through the selected link with polling paused.
    /// </summary>
    public class SwitchControlViewModel : ViewModelBase
    {
        private readonly TaskManager taskManager;
        private readonly ConfigManager configManager;

        public SwitchControlViewModel(BMS bms, TaskManager taskManager, ConfigManager configManager)
        {
            BmsInstance = bms;
            this.taskManager = taskManager;
            this.configManager = configManager;
        }

        public BMS BmsInstance { get; }

        /// <summary>
        /// The parameter is "True" or "False", passed on to the link's ChargingMOSFETControl.
        /// </summary>
        public RelayCommand<string> ChargingMOSCommand => new RelayCommand<string>(on => Send(link => link.ChargingMOSFETControl(bool.Parse(on), BmsInstance.Adr)));

        public RelayCommand<string> DisChargingMOSCommand => new RelayCommand<string>(on => Send(link => link.DisChargingMOSFETControl(bool.Parse(on), BmsInstance.Adr)));

        public RelayCommand HibernateCommand => new RelayCommand(() => Send(link => link.Hibernate(BmsInstance.Adr)));

        /// <summary>
        /// The link is resolved by protocol name each time a command is sent, so changing the
        /// protocol between clicks changes which link builds the command.
        /// </summary>
        private void Send(Func<CommunicationLink, SendPack> build)
        {
            if (!BmsInstance.IsConnect)
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                // If polling cannot be stopped, the task ends without queuing anything or resuming
                // polling.
                if (!taskManager.StopPolling())
                {
                    return;
                }
                taskManager.Analysed = false;
                SendPack command = build(BootStrapper.Resolve<CommunicationLink>(configManager.SelectedProtocolName));
                if (command.Cmd != 0)
                {
                    taskManager.Transfer_Enqueue(command);
                    // The fixed 800 ms pause gives the queued command time to go out and be
                    // answered before polling resumes; the reply itself is not checked here.
                    Thread.Sleep(800);
                }
                taskManager.ContinuePolling();
            });
        }
    }
}
