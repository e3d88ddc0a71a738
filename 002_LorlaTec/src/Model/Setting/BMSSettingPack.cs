/*
 * Bindable group of BMS configuration entries with a title, an IsEnable flag, a CanSetEnable flag
 * and a status value. Each setter assigns its value and raises PropertyChanged even when the value
 * is unchanged.
 */
using LorlaTec.Model.Monitoring;
using System;
using System.Collections.ObjectModel;

namespace LorlaTec.Model.Setting
{
    public class BMSSettingPack : GalaSoft.MvvmLight.ObservableObject
    {
        public BMSSettingPack()
        {

        }
        private string title = String.Empty;
        public string Title
        {
            get => title;
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Starts as an empty collection. Adding or removing items raises the collection's own
        /// change events, while replacing the whole collection raises Configs.
        /// </summary>
        ObservableCollection<BMSConfig> configs = new ObservableCollection<BMSConfig>();
        public ObservableCollection<BMSConfig> Configs
        {
            get => configs;
            set
            {
                configs = value;
                RaisePropertyChanged("Configs");
            }
        }

        private bool isEnable = false;
        public bool IsEnable
        {
            get => isEnable;
            set
            {
                isEnable = value;
                RaisePropertyChanged("IsEnable");
            }
        }

        /// <summary>
        /// CanSetEnable starts true while IsEnable starts false; the class stores both without
        /// linking them.
        /// </summary>
        private bool canSetEnable = true;

        public bool CanSetEnable
        {
            get => canSetEnable;
            set
            {
                canSetEnable = value;
                RaisePropertyChanged("CanSetEnable");
            }
        }

        private BMSConfigStatus configStatus;

        public BMSConfigStatus ConfigStatus
        {
            get => configStatus;
            set 
            {
                configStatus = value;
                RaisePropertyChanged("ConfigStatus");
            }
        }
    }
}
