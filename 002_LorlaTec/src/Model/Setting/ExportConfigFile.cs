/*
 * Holds three collections of setting objects: BMSFormConfig1 items, BMSFormConfig2 items and
 * BMSSettingPack groups, each created empty with the instance. The properties are plain get/set
 * pairs that raise no change notification, so replacing a collection is not seen by bindings.
 */
using System.Collections.ObjectModel;

namespace LorlaTec.Model.Setting
{
    public class ExportConfigFile
    {
        public ExportConfigFile()
        {

        }

        ObservableCollection<BMSFormConfig1> formCfg1 = new ObservableCollection<BMSFormConfig1>();

        public ObservableCollection<BMSFormConfig1> FormCfg1 { get => formCfg1; set => formCfg1 = value; }


        ObservableCollection<BMSFormConfig2> formCfg2 = new ObservableCollection<BMSFormConfig2>();

        public ObservableCollection<BMSFormConfig2> FormCfg2 { get => formCfg2; set => formCfg2 = value; }


        ObservableCollection<BMSSettingPack> bmsCfgs = new ObservableCollection<BMSSettingPack>();
        public ObservableCollection<BMSSettingPack> BmsCfgs { get => bmsCfgs; set => bmsCfgs = value; }


    }
}
