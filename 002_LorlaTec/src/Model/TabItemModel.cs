/*
 * Describes one main-page tab whose header text is looked up from resource keys, with arbitrary
 * content and a visibility. Header has no field and is resolved on each read, so a new key array
 * or a call to RefreshHeader raises a Header notification that makes bindings read it again.
 */
using GalaSoft.MvvmLight;
using LorlaTec.Common;
using System.Linq;
using System.Windows;


namespace LorlaTec.Model
{
  /// <summary>
  /// 主页Item模型
  /// </summary>
  public class TabItemModel : ObservableObject
  {
    /// <summary>
    /// 标识符
    /// </summary>
    private string[] _resourceKey;

    /// <summary>
    /// 标识符
    /// </summary>
    public string[] ResourceKey
    {
      get { return _resourceKey; }
      set
      {
        // Set returns true only when a different array reference is assigned, so changing elements
        // of the current array does not refresh Header.
        if (Set("ResourceKey", ref _resourceKey, value))
        {
          this.RaisePropertyChanged("Header");
        }
      }
    }

    /// <summary>
    /// 标头
    /// </summary>
    public string Header
    {
      get
      {
        // If the lookup yields null, the first key text is shown instead, and an empty array then
        // gives a null header.
        return (GlobalMaster.GetStringResourceByKey(ResourceKey)
            ?? ResourceKey.FirstOrDefault());
      }
    }

    /// <summary>
    /// 内容
    /// </summary>
    private object _content;

    /// <summary>
    /// 内容
    /// </summary>
    public object Content
    {
      get { return _content; }
      set { Set("Content", ref _content, value); }
    }

    /// <summary>
    /// 是否可见
    /// </summary>
    private Visibility _visibility;

    /// <summary>
    /// 是否可见
    /// </summary>
    public Visibility Visibility
    {
      // The field defaults to Visible, the zero value of the Visibility enum.
      get { return _visibility; }
      set
      {
        if (Set("Visibility", ref _visibility, value))
        {
          this.RaisePropertyChanged("Visibility");
        }
      }
    }


    /// <summary>
    /// 重新触发标题更新
    /// </summary>
    public void RefreshHeader()
    {
      // Raised without changing ResourceKey, so views re-read Header when the strings behind the
      // same keys change.
      this.RaisePropertyChanged("Header");
    }
  }
}
