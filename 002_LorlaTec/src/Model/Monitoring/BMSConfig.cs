/*
 * Holds one editable numeric parameter for a settings grid. It keeps a title, a name, the value
 * both as a double and as display text, and optional inclusive bounds. Text written to NewValue is
 * parsed, checked against the bounds only when CheckRange is set, then stored and reformatted.
 * SetValue writes a number directly with no range check. IsInt chooses the text format, which is
 * why the constructors set it before the start value is written.
 */
using GalaSoft.MvvmLight;
using System.ComponentModel;

namespace LorlaTec.Model.Monitoring
{
    /// <summary>
    /// bms的配置参数
    /// </summary>
    public class BMSConfig : ObservableObject
    {
        private string _name;

        public BMSConfig() { }

        private string title = "设置项";

        /// <summary>
        /// 参数标题
        /// </summary>
        [DisplayName("设置项")]
        [Panuon.UI.Silver.Core.ReadOnlyColumn]
        public string Title
        {
            get { return title; }
            set { title = value; RaisePropertyChanged(nameof(Title)); }
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged(nameof(Name)); }
        }


        /// <summary>
        /// The start value is taken as it is, without the range check.
        /// </summary>
        public BMSConfig(bool ischaeck, string title, double writeValue, double minValue, double maxValue)
        {
            this.Title = title;
            // Runs while IsInt is still false and before the bounds are assigned, so the text gets
            // three decimals: 2.5 shows as "2.500".
            SetValue(writeValue);
            this.minValue = minValue;
            this.maxValue = maxValue;
            CheckRange = ischaeck;
        }
        private bool isInt = false;

        public bool IsInt
        {
            get { return isInt; }
            set
            {
                isInt = value;
                RaisePropertyChanged(nameof(IsInt));
                // Turning integer mode on resets the value to 0, and the text is rewritten in the
                // default format. Turning it off leaves the current text as it is.
                if (value)
                {
                    this.SetValue(0);
                }
            }
        }
        public BMSConfig(bool ischaeck, string title, double writeValue, double minValue, double maxValue, bool _isInt)
        {
            this.Title = title;
            // IsInt is set first. When it is true, its setter writes 0, and the next line then
            // replaces that with writeValue in the default format, so 12 shows as "12" rather than
            // "12.000".
            IsInt = _isInt;
            SetValue(writeValue);
            this.minValue = minValue;
            this.maxValue = maxValue;
            CheckRange = ischaeck;
        }
        /// <summary>
        /// Short form for an integer value, range-checked against 0 to 65534 and starting at 0
        /// unless given. Name is assigned after the chained constructor has finished.
        /// </summary>
        public BMSConfig(string name, string title, double writeValue = 0, bool _isInt = true, bool ischaeck = true, double minValue = 0, double maxValue = 65534) : this(ischaeck, title, writeValue, minValue, maxValue, _isInt)
        {
            this.Name = name;
        }
        /// <summary>
        /// 是否检查范围
        /// </summary>
        public bool CheckRange = true;
        /// <summary>
        /// 范围下限
        /// </summary>
        public double minValue;

        /// <summary>
        /// 范围上限
        /// </summary>
        public double maxValue;
        private string newValue;

        [DisplayName("设置值")]
        public string NewValue
        {
            get
            {
                return newValue;
            }
            set
            {
                double parsedValue;
                // Text that does not parse, an empty box included, only shows a notice and leaves
                // the stored number and text unchanged.
                if (double.TryParse(value, out parsedValue))
                {
                    //如果检查范围
                    if (CheckRange && (parsedValue < minValue || parsedValue > maxValue))
                    {
                        // The bounds are inclusive. With 0 to 65534, "65534" passes, while "65535"
                        // shows this notice and returns, keeping the previous value.
                        Panuon.UI.Silver.Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("ErrNotice2")}{minValue}-{ maxValue}{ResourceManager.Current.GetStringResourceByKey("ErrNotice3")}", ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                        return;
                    }
                    // Writes the backing field directly, so this path raises a change notice for
                    // NewValue only, not for DoubleValue.
                    _doubleValue = parsedValue;
                    if (IsInt)
                    {
                        newValue = _doubleValue.ToString();
                    }
                    else
                    {
                        // The stored text is the reformatted number, not what was typed: "5.5"
                        // becomes "5.500".
                        newValue = _doubleValue.ToString("f3");
                    }
                    RaisePropertyChanged(nameof(NewValue));
                }
                else
                {
                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ErrNotice1"), ResourceManager.Current.GetStringResourceByKey("ParameterSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                }
            }
        }
        private double _doubleValue;
        public double DoubleValue
        {
            get { return _doubleValue; }
            set
            {
                // Changes only the number and raises a notice when it differs. The NewValue text
                // is not rewritten here, whereas SetValue keeps both in step.
                Set(() => DoubleValue, ref _doubleValue, value);
            }
        }

        /// <summary>
        /// 直接设置数值
        /// </summary>
        /// <param name="val"></param>
        public void SetValue(double val)
        {
            // Accepts any double with no parsing or bounds check, and afterwards raises NewValue
            // itself because it wrote the text field directly.
            if (IsInt)
            {
                newValue = val.ToString();
            }
            else
            {
                newValue = val.ToString("f3");
            }
            DoubleValue = val;
            RaisePropertyChanged(nameof(NewValue));
        }
    }
}
