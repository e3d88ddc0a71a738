/*
 * Observable pair of a title and a one-byte code. Both setters raise PropertyChanged on every
 * assignment using hard-coded names, and the constructor assigns through them.
 */
using GalaSoft.MvvmLight;

namespace LorlaTec.Model
{
    ///<summary>
    ///协议识别码
    ///</summary>
    public class ProtocolCode : ObservableObject
    {
        private string title = string.Empty;
        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Holds 0 to 255; a wider value must be cast by the caller.
        /// </summary>
        private byte code;
        public byte Code
        {
            get
            {
                return code;
            }

            set
            {
                code = value;
                RaisePropertyChanged("Code");
            }
        }

        public ProtocolCode(string title, byte code)
        {
            Title = title;
            Code = code;
        }
    }
}
