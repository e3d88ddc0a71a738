/*
 * Describes one record-table column; Header is rebuilt on every read, joining the segments in
 * order and looking each one up in the current language resources when IsKey is set.
 */
using System.Linq;

namespace LorlaTec.Model
{
    /// <summary>
    /// 记录表格的一列：绑定的属性名和列标题。isKey 为 true 时标题各段是语言资源的键，否则原样显示。
    /// </summary>
    public class HeaderBindingInfo
    {
        /// <summary>
        /// Wraps one header in a one-element array so Header treats both forms alike.
        /// </summary>
        public HeaderBindingInfo(string binding, string header, bool isKey) : this(binding, new[] { header }, isKey)
        {
        }

        public HeaderBindingInfo(string binding, string[] headers, bool isKey)
        {
            Binding = binding;
            HeaderKeys = headers;
            IsKey = isKey;
        }

        /// <summary>DataGrid 列绑定的属性名</summary>
        public string Binding { get; }

        public string[] HeaderKeys { get; }

        public bool IsKey { get; }

        /// <summary>
        /// 列标题：各段依次连接，是键时取当前语言的文字，没有文字的段（如 "(" "%"）原样保留。
        /// </summary>
        public string Header
        {
            get
            {
                return string.Concat(HeaderKeys.Select(h =>
                {
                    string text = IsKey ? ResourceManager.Current.GetStringResourceByKey(h) : h;
                    // A segment with no text is kept as written, so a key without a translation
                    // shows the key itself.
                    return string.IsNullOrEmpty(text) ? h : text;
                }));
            }
        }
    }
}
