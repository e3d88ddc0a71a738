/*
 * Bindable state for one panel row that pairs a title with read and write start addresses, two
 * content slots and up to four buttons. Every property goes through MvvmLight's Set, which stores
 * the value and raises PropertyChanged only when it differs from the current one. The class
 * creates no commands itself. Each command is null until other code assigns it, and the view
 * invokes whatever was assigned.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Windows.Controls;

namespace LorlaTec.Model.Monitoring
{
    public class ButtonTextLabelInfoData : ObservableObject
    {
        private string _titleText;
        /// <summary>
        /// UInt16 limits both start addresses to the range 0 through 65535.
        /// </summary>
        private UInt16 _startReadAddress;
        private UInt16 _startWriteAddress;
        /// <summary>
        /// Both content slots are typed as object, so any value, text or element the view can
        /// render may be assigned; nothing here converts or checks it.
        /// </summary>
        private object _textContent;
        private object _labelContent;
        public string TitleText
        {
            get { return _titleText; }
            set
            {
                Set("TitleText", ref _titleText, value);
            }
        }
       
        public UInt16 StartReadAddress
        {
            get { return _startReadAddress; }
            set
            {
                Set("StartReadAddress", ref _startReadAddress, value);
            }
        }

        public UInt16 StartWriteAddress
        {
            get { return _startWriteAddress; }
            set
            {
                Set("StartWriteAddress", ref _startWriteAddress, value);
            }
        }

        public object TextContent
        {
            get { return _textContent; }
            set
            {
                Set("TextContent", ref _textContent, value);
            }
        }
        public object LabelContent
        {
            get { return _labelContent; }
            set
            {
                Set("LabelContent", ref _labelContent, value);
            }
        }

        /// <summary>
        /// The captions for the first two buttons are fetched by resource key from GlobalMaster
        /// when the instance is built. Buttons three and four start with no caption.
        /// </summary>
        private string _button1Content = Common.GlobalMaster.GetStringResourceByKey("SysConfig_Read");
        private string _defaultDisplay = "All";

        public string Button1Content
        {
            get { return _button1Content; }
            set
            {
                Set("Button1Content", ref _button1Content, value);
            }
        }
        /// <summary>
        /// Buttons one and two take a RelayCommand&lt;object&gt;, so they receive a parameter from
        /// the view. Buttons three and four use a plain RelayCommand with no parameter.
        /// </summary>
        private RelayCommand<object> _button1Command;
        public RelayCommand<object> Button1Command
        {
            get
            {
                return _button1Command;
            }
            set
            {
                Set("Button1Command", ref _button1Command, value);
            }
        }

        private string _button2Content = Common.GlobalMaster.GetStringResourceByKey( "SysConfig_Write");
        public string Button2Content
        {
            get { return _button2Content; }
            set
            {
                Set("Button2Content", ref _button2Content, value);
            }
        }

        /// <summary>
        /// This value is only stored and announced here; nothing in this class reads it.
        /// </summary>
        private Object _command2Parameter;
        public Object Command2Parameter
        {
            get { return _command2Parameter; }
            set
            {
                Set("Command2Parameter", ref _command2Parameter, value);
            }
        }

        private RelayCommand<Object> _button2Command;
        public RelayCommand<Object> Button2Command
        {
            get
            {
                return _button2Command;
            }
            set
            {
                Set("Button2Command", ref _button2Command, value);
            }
        }

        private string _button3Content;

        public string Button3Content
        {
            get { return _button3Content; }
            set
            {
                Set("Button3Content", ref _button3Content, value);
            }
        }

        private RelayCommand _button3Command;
        public RelayCommand Button3Command
        {
            get
            {
                return _button3Command;
            }
            set
            {
                Set("Button3Command", ref _button3Command, value);
            }
        }

        private string _button4Content;

        public string Button4Content
        {
            get { return _button4Content; }
            set
            {
                Set("Button4Content", ref _button4Content, value);
            }
        }

        private RelayCommand _button4Command;
        public RelayCommand Button4Command
        {
            get
            {
                return _button4Command;
            }
            set
            {
                Set("Button4Command", ref _button4Command, value);
            }
        }

        /// <summary>
        /// Starts as "All". As with the other setters, assigning the same string again raises no
        /// notification.
        /// </summary>
        public string DefaultDisplay
        {
            get { return _defaultDisplay; }
            set
            {
                Set("DefaultDisplay", ref _defaultDisplay, value);
            }
        }
    }
}
