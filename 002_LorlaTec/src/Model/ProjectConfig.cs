/*
 * Holds one setting typed as object, starting as a boxed false. Its setter raises PropertyChanged
 * on every assignment, even when the value is equal.
 */
using GalaSoft.MvvmLight;
using System.ComponentModel;

namespace LorlaTec.Model
{
    public class ProjectConfig : ViewModelBase
    {
        private object _isParallelCommunicationRate=false;
        [Description("并机界面控制速率")]
        public object IsParallelCommunicationRate { get => _isParallelCommunicationRate; set { _isParallelCommunicationRate = value; RaisePropertyChanged("IsParallelCommunicationRate"); } }
    }
}
