using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using LorlaTec.Model;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace LorlaTec.ViewModel.Monitoring
{
    /// <summary>
    /// Pack choice: one button per pack of BMS.PACKS; choosing one addresses that pack. Keeps
    /// BMS.Btn_Brushs, the buttons' backgrounds, one per pack (BMS.SelectPack marks the chosen one).
    /// </summary>
    public class BMSChoiceViewModel : ViewModelBase
    {
        public BMSChoiceViewModel(BMS bms)
        {
            BmsInstance = bms;
            bms.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(BMS.PACKS))
                {
                    // The chosen pack dark, the others light, as BMS.SelectPack paints them.
                    bms.Btn_Brushs = new ObservableCollection<SolidColorBrush>(bms.PACKS.Select(p => new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString(p == bms.SelectPack.ToString() ? "#2196F3" : "#BBDEFB"))));
                }
            };
        }

        public BMS BmsInstance { get; }

        /// <summary>
        /// The parameter is the pack's label in BMS.PACKS ("1", "2"…).
        /// </summary>
        public RelayCommand<string> ChoiceCommand => new RelayCommand<string>(pack =>
        {
            int index = BmsInstance.PACKS.IndexOf(pack);
            if (index >= 0)
            {
                BootStrapper.Resolve<SerialConnectViewModel>().SelectPack1 = (byte)index;
            }
        });
    }
}
