/*
 * Toggle-button ribbon item that keeps its size and its text and image visibility in fields,
 * calling UpdateButtonStyle after each change, and has a hand-written CanExecuteChange event. Its
 * command members return fixed values: CanExecute is false, Execute does nothing, and the
 * macro-related properties read null and drop writes.
 */
using System;
using System.Collections.Generic;

using Teigha.Ribbon;
using Teigha.Windows;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Teigha.Ribbon
{
  public class RibbonCommandButton : RibbonToggleButton
  {
    /// <summary>
    /// Backing delegate for CanExecuteChange; it is null while no handler is attached.
    /// </summary>
    internal EventHandler _CanExecuteChange; // event
    internal string m_Text = string.Empty;
    internal System.Windows.Media.ImageSource m_Image = null;
    internal System.Windows.Media.ImageSource m_LargeImage = null;
    internal RibbonItemSize m_Size = RibbonItemSize.Standard;
    internal bool m_bShowText = true, m_bShowImage = true;
    internal string m_Name = string.Empty;
    public string DieselString { get { return null; } set { } }
    public string Macro { get { return null; } set { } }
    public string MenuMacroId { get; set; }
    public object SystemVariableValue { get { return null; } set { } }
    /// <summary>
    /// Has no setter, and nothing in this class assigns it, so it reads null.
    /// </summary>
    public object UserData  { get; }
    public bool CanExecute(object obj)
    { return false; }
    public override void CopyFrom(RibbonItem source) {}
    /// <summary>
    /// True only for the same instance.
    /// </summary>
    public override bool Equals(object obj){return ReferenceEquals(this, obj);}
    public void Execute(object obj) {}
    /// <summary>
    /// Returns 0 for every instance, which stays consistent with reference Equals, because equal
    /// objects share a hash.
    /// </summary>
    public override int GetHashCode() { return 0; }
    protected override void OnCheckStateChanged() { }
    protected override void OnInitialized(object sender, EventArgs e) {  }
    public event EventHandler CanExecuteChange
    {
        add
        {
            // Delegate.Combine and Delegate.Remove return new delegates, so the field is replaced
            // rather than changed in place; removing a handler that is not attached leaves it as
            // it was.
            _CanExecuteChange = (EventHandler)Delegate.Combine(_CanExecuteChange, value);
        }
        remove
        {
            _CanExecuteChange = (EventHandler)Delegate.Remove(_CanExecuteChange, value);
        }
    }
    internal void raise_CanExecuteChange(object sender, EventArgs e)
    {
        // Skips the call when no handler is attached, so raising the event with no subscribers
        // does nothing.
        if (_CanExecuteChange != null)
        {
            _CanExecuteChange(sender, e);
        }
    }
    internal override void SetShowImage(bool A_0)
    {
        // The flag is stored before UpdateButtonStyle is called, so the style update reads the new
        // value.
        m_bShowImage = A_0;
        UpdateButtonStyle();
    }
    internal override void SetShowText(bool A_0)
    {
        m_bShowText = A_0;
        UpdateButtonStyle();
    }
    internal override RibbonItemSize GetRibbonSize() { return m_Size; }
    internal override void SetRibbonSize(RibbonItemSize A_0) //set size
    {
      m_Size = A_0; 
      UpdateButtonStyle(); 
    }
    /// <summary>
    /// The automatic name is whatever GetText returns for the button.
    /// </summary>
    internal override string GetAutoName() { return GetText(); }
    internal override string GetDescription() { return null; }
    internal override void setDescription(string A_0) { }
    internal override object GetTooltip() {return null;}
    internal override void SetTooltip(object A_0) {}

    internal override object CloneItem() { return null; }
  }
}
