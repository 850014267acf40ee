using System.Windows;
using System.Windows.Controls;
using GetVoices.ViewModels;

namespace GetVoices.Views
{
  /* 
   * The style can be toggled as follows.
      OK = 0
      OKCancel = 1
      YesNo = 2
  */
  public enum SimpleDialogStyle
  {
    /// <summary>
    /// Values are 0, 1 and 2 in declaration order, as listed above. Reordering the members changes
    /// them.
    /// </summary>
    OK,
    OKCancel,
    YesNo
  }
}
