/*
 * Observable pair of a display name and a Uri. Each setter raises PropertyChanged using a
 * hard-coded name, and the constructor assigns through the setters.
 */
using GalaSoft.MvvmLight;
using System;

namespace LorlaTec.Model
{
    ///<summary>
    ///语言链接
    ///</summary>
    public class LanguageLink : ObservableObject
    {
        private string displayName = string.Empty;
        public string DisplayName
        {
            get
            {
                return displayName;
            }

            set
            {
                displayName = value;
                RaisePropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// Starts null and accepts null, since neither the setter nor the constructor checks it.
        /// </summary>
        private Uri link;
        public Uri Link
        {
            get
            {
                return link;
            }

            set
            {
                link = value;
                RaisePropertyChanged("Link");
            }
        }

        public LanguageLink(string displayName, Uri link)
        {
            DisplayName = displayName;
            Link = link;
        }
    }
}
