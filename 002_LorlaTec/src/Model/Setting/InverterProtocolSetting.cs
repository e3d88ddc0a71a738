/*
 * Two bindable types derived from ViewModelBase. InverterProtocolSetting holds an enable flag, CAN
 * and RS485 protocol numbers starting at -1, and a mode starting at 1, plus two show flags derived
 * from the protocol numbers. ProtocolItem pairs a byte serial, given to the constructor, with a
 * name that starts empty.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Model.Monitoring;
using System;

namespace LorlaTec.Model.Setting
{
    public class InverterProtocolSetting : ViewModelBase
    {
        private Boolean isEnable;
        public Boolean IsEnable
        {
            get => isEnable;
            set
            {
                isEnable = value;
                RaisePropertyChanged("IsEnable");
            }
        }
        private int canProtocol = -1;
        public int CanProtocol
        {
            get => canProtocol;
            set
            {
                canProtocol = value;
                RaisePropertyChanged("CanProtocol");
            }

        }
        private bool _isCanProtocolShow = false;

        public bool IsCanProtocolShow
        {
            get
            {
                // Derived from CanProtocol on each read: -5 yields false, and any other number,
                // including the starting -1, yields true.
                return canProtocol != -5;
            }
            set { Set("IsCanProtocolShow", ref _isCanProtocolShow, value); }
        }



        private bool _isRs485Protocol = false;

        public bool IsRs485Protocol
        {
            // Same rule, applied to RS485Protocol: only -5 yields false.
            get
            { return _485Protocol != -5; }
            set { Set("IsRs485Protocol", ref _isRs485Protocol, value); }
        }


        private int _485Protocol = -1;
        public int RS485Protocol
        {
            get => _485Protocol;
            set
            {
                _485Protocol = value;
                RaisePropertyChanged("RS485Protocol");
            }
        }

        /// <summary>
        /// Every assignment raises Mode, even when the value is unchanged; the class places no
        /// limit on the number.
        /// </summary>
        private int mode = 1;
        public int Mode
        {
            get => mode;
            set
            {
                mode = value;
                RaisePropertyChanged("Mode");
            }
        }
    }

    public class ProtocolItem : ViewModelBase
    {
        private Byte protocolSerial;
        public Byte ProtocolSerial
        {
            get => protocolSerial;
            set
            {
                protocolSerial = value;
                RaisePropertyChanged("ProtocolSerial");
            }
        }

        private string protocolName = string.Empty;
        public string ProtocolName
        {
            get => protocolName;
            set
            {
                protocolName = value;
                RaisePropertyChanged("ProtocolName");
            }
        }

        /// <summary>
        /// The serial goes through the property setter, so the change is raised during
        /// construction.
        /// </summary>
        public ProtocolItem(byte _serial)
        {
            ProtocolSerial = _serial;
        }

    }
}
