using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Common;
using LorlaTec.Model;
using System.Collections.Generic;
using System.IO.Ports;

namespace LorlaTec.ViewModel.Monitoring
{
    /// <summary>
    /// The serial connection page: the port and baud rate chosen, connecting through TaskManager, the
    /// pack address and the pack being addressed.
    /// </summary>
    public class SerialConnectViewModel : ViewModelBase
    {
        private readonly BMS bms;
        private readonly TaskManager taskManager;

        public SerialConnectViewModel(BMS bms, TaskManager taskManager)
        {
            this.bms = bms;
            this.taskManager = taskManager;
            SerialPortNames = new List<string>(SerialPort.GetPortNames());
            ConnectCommand = new RelayCommand(Connect);
            DisconnectCommand = new RelayCommand(Disconnect);
        }

        private List<string> serialPortNames;
        public List<string> SerialPortNames
        {
            get { return serialPortNames; }
            set
            {
                Set(nameof(SerialPortNames), ref serialPortNames, value);
                if (value != null && value.Count > 0 && !value.Contains(SelectSerialPort))
                {
                    SelectSerialPort = value[0];
                }
            }
        }

        private string selectSerialPort;
        public string SelectSerialPort
        {
            get { return selectSerialPort; }
            set { Set(nameof(SelectSerialPort), ref selectSerialPort, value); }
        }

        public List<int> BaudRates { get; } = new List<int> { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };

        private int selectBaudRate = 9600;
        public int SelectBaudRate
        {
            get { return selectBaudRate; }
            set { Set(nameof(SelectBaudRate), ref selectBaudRate, value); }
        }

        public RelayCommand ConnectCommand { get; }
        public RelayCommand DisconnectCommand { get; }

        /// <summary>
        /// Opens the chosen port through TaskManager, which then polls the selected protocol's packs.
        /// </summary>
        private void Connect()
        {
            if (string.IsNullOrEmpty(SelectSerialPort) || !taskManager.Open(SelectSerialPort, SelectBaudRate))
            {
                GlobalMaster.MessageWindowInfo(false, "Port");
            }
        }

        private void Disconnect()
        {
            taskManager.Close();
        }

        private byte selectPack;
        /// <summary>
        /// Index of the pack addressed now: position in BMS.PACKS and in TaskManager's per-pack
        /// counters, so pack "1" is 0 (BMS.SelectPack counts from 1).
        /// </summary>
        public byte SelectPack
        {
            get { return selectPack; }
            set { Set(nameof(SelectPack), ref selectPack, value); }
        }

        private byte selectPack1;
        /// <summary>
        /// The pack chosen in the pack list (same index as SelectPack). Choosing one addresses it.
        /// </summary>
        public byte SelectPack1
        {
            get { return selectPack1; }
            set
            {
                Set(nameof(SelectPack1), ref selectPack1, value);
                SelectPack = value;
                bms.SelectPack = (byte)(value + 1);
            }
        }

        private string selectAdr;
        /// <summary>
        /// The pack address as typed or as read back from the pack.
        /// </summary>
        public string SelectAdr
        {
            get { return selectAdr; }
            set
            {
                Set(nameof(SelectAdr), ref selectAdr, value);
                if (byte.TryParse(value, out byte adr))
                {
                    bms.Adr = adr;
                }
            }
        }

        /// <summary>
        /// The pack reported how many packs it leads: the pack list is rebuilt for that many.
        /// </summary>
        public void UpdatePackNum(byte packNum)
        {
            bms.PACKNum = packNum;
            bms.InitPACKS(packNum);
        }
    }
}
