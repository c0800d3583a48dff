/*
 * Abstract check box item whose IsChecked always reads false and ignores writes, and whose
 * IsCheckedBinding reads null.
 */
using System.Windows.Data;
using System.Windows.Controls.Primitives;

namespace Teigha.Windows
{
  public abstract class RibbonCheckBox : RibbonCommandItem
  {
    #region Constructor

    public RibbonCheckBox() { }

    #endregion

    #region Public properties

    public override bool IsChecked { get { return false; } set {  }}
    public override BindingBase IsCheckedBinding { get { return null; } set { } }

    #endregion
  }
}
