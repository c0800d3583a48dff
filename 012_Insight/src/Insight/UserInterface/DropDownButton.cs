/*
 * Makes a toggle button open its DropDown context menu beneath itself on click, with the checked
 * state bound to the menu's IsOpen so the button looks pressed only while the menu is open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Insight.UserInterface
{
    public class DropDownButton : ToggleButton
    {
        /// <summary>
        /// The ContextMenu control to display on the button to offer actions
        /// </summary>
        public static readonly DependencyProperty DropDownProperty =
            DependencyProperty.Register("DropDown", typeof(ContextMenu), typeof(DropDownButton),
            new UIPropertyMetadata(null));

        public DropDownButton()
        {
            // The source is this button, so the path follows whichever menu DropDown holds at the
            // time.
            var binding = new Binding("DropDown.IsOpen");
            binding.Source = this;
            SetBinding(DropDownButton.IsCheckedProperty, binding);
        }

        public ContextMenu DropDown
        {
            get { return (ContextMenu)GetValue(DropDownProperty); }
            set { SetValue(DropDownProperty, value); }
        }

        /// <summary>
        /// base.OnClick is not called, so the button never flips its own checked state; only the
        /// binding to IsOpen changes it.
        /// </summary>
        protected override void OnClick()
        {
            if (DropDown != null)
            {
                DropDown.PlacementTarget = this;
                DropDown.Placement = PlacementMode.Bottom;
                DropDown.IsOpen = true;
            }
        }
    }
}
