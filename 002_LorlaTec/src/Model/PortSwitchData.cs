/*
 * Bindable selection state for a port switch: the available serial port names and the chosen one,
 * the baud rate as text, SelectCan, the CAN baud index, the protocol and a button command. Every
 * setter goes through MvvmLight's Set, which raises PropertyChanged only when the new value
 * differs from the stored one.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Enums;
using System.Collections.Generic;

namespace LorlaTec.Model
{
    public class PortSwitchData : ViewModelBase
    {        
        private string _selectBaudRate;
        public string SelectBaudRate
        {
            get => _selectBaudRate;
            set => Set(() => SelectBaudRate, ref _selectBaudRate, value);
        }
        /// <summary>
        /// The constructor always overwrites this initializer with its optional argument, which
        /// also defaults to 3, so changing only this field has no effect.
        /// </summary>
        private int _selectCanBaudRate = 3;
        /// <summary>
        /// Can选中波特率
        /// </summary>
        public int SelectCanBaudRate
        {
            get => _selectCanBaudRate;
            set => Set(() => SelectCanBaudRate, ref _selectCanBaudRate, value);
        }

        private int _selectCan;
        public int SelectCan
        {
            get => _selectCan;
            set => Set(() => SelectCan, ref _selectCan, value);
        }

        private ProtocolType _selectProtocol;
        public ProtocolType SelectProtocol
        {
            get => _selectProtocol;
            set => Set(() => SelectProtocol, ref _selectProtocol, value);
        }

        private string _selectSerialPort;
        public string SelectSerialPort
        {
            get => _selectSerialPort;
            set => Set(() => SelectSerialPort, ref _selectSerialPort, value);
        }

        /// <summary>
        /// Set notifies only when a different list instance is assigned; adding names to or
        /// removing names from the current list raises nothing.
        /// </summary>
        private List<string> _serialPortNames;

        /// <summary>
        /// 获取端口
        /// </summary>
        public List<string> SerialPortNames
        {
            get => _serialPortNames;
            set => Set(() => SerialPortNames, ref _serialPortNames, value);
        }

        /// <summary>
        /// May be null, which is the constructor's default, so bindings get no command until one is
        /// assigned.
        /// </summary>
        private RelayCommand _buttonRelayCommand;
        /// <summary>
        /// 关闭/开启 按键命令
        /// </summary>
        public RelayCommand ButtonRelayCommand
        {
            get => _buttonRelayCommand;
            set => Set(() => ButtonRelayCommand, ref _buttonRelayCommand, value);
        }

        /// <summary>
        /// Nothing checks that selectSerialPort is one of serialPortNames or that selectBaudRate is
        /// numeric; the values are stored as given.
        /// </summary>
        public PortSwitchData(List<string> serialPortNames, string selectSerialPort, RelayCommand buttonRelayCommand = null, ProtocolType selectProtocol = ProtocolType.None, int selectCanBaudRate = 3, string selectBaudRate = "9600", int selectCan = 0)
        {
            ButtonRelayCommand = buttonRelayCommand;
            SerialPortNames = serialPortNames;
            SelectProtocol = selectProtocol;
            SelectCanBaudRate = selectCanBaudRate;
            SelectSerialPort = selectSerialPort;
            SelectBaudRate = selectBaudRate;
            SelectCan = selectCan;
        }
    }
}
