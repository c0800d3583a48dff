/*
 * Lets the user set the site's ground level. The control keeps its own copy of the level and
 * parses the typed text when the text box loses focus and before showing or confirming. It writes
 * to the project's site conditions only when the ground is shown or the level is confirmed.
 * FluidSelector fills a drop-down with gases each time it opens and exposes the pick as
 * SelectedFluid.
 */
using Insight.Maths;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Sets the site's ground level: a level in the project's length unit, a check box that shows the
    /// ground plane, and a button that stores and confirms the level.
    /// </summary>
    public class GroundSelectorUserControl : UserControl
    {
        internal readonly CheckBox checkboxShow = new CheckBox { Content = "Show", Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center };
        readonly TextBox textboxLevel = new TextBox { Width = 80, Margin = new Thickness(4) };
        /// <summary>
        /// The control's own copy, so typing alone never changes the site's level.
        /// </summary>
        LengthPoint level = new LengthPoint(0);

        public event EventHandler GroundLevelConfirmed;

        public GroundSelectorUserControl()
        {
            var confirm = new Button { Content = "Confirm", Margin = new Thickness(4), Padding = new Thickness(8, 1, 8, 1) };
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new TextBlock { Text = "Ground level", Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(textboxLevel);
            panel.Children.Add(checkboxShow);
            panel.Children.Add(confirm);
            Content = panel;
            // Reloads the project's level every time the control is loaded.
            Loaded += (s, e) => SetGroundLevel(CFDProject.CurrentCFDProject.SiteConditions.GroundLevel);
            textboxLevel.LostFocus += (s, e) => ReadLevel();
            checkboxShow.Checked += (s, e) => ShowLevel(true);
            checkboxShow.Unchecked += (s, e) => ShowLevel(false);
            confirm.Click += (s, e) => Confirm();
        }

        /// <summary>Shows a level (in its own unit) as the one to confirm.</summary>
        internal void SetGroundLevel(LengthPoint groundLevel)
        {
            // A new LengthPoint is built so that later edits change only the control's copy.
            level = new LengthPoint(groundLevel);
            // "g6" keeps six significant digits, so 12.3456789 shows as "12.3457".
            textboxLevel.Text = level.DisplayValue.ToString("g6");
            // While the ground is shown, a new level reaches the site at once.
            if (checkboxShow.IsChecked == true) ShowLevel(true);
        }

        void ReadLevel()
        {
            // Text that does not parse keeps the previous level, and the rewrite puts the old
            // number back in the box.
            if (double.TryParse(textboxLevel.Text, out double v)) level.DisplayValue = v;
            textboxLevel.Text = level.DisplayValue.ToString("g6");
        }

        void ShowLevel(bool on)
        {
            ReadLevel();
            var site = CFDProject.CurrentCFDProject.SiteConditions;
            // Hiding only clears ShowGround; the site's level is kept.
            if (on) site.GroundLevel = new LengthPoint(level);
            site.ShowGround = on;
        }

        void Confirm()
        {
            ReadLevel();
            var site = CFDProject.CurrentCFDProject.SiteConditions;
            // A fresh copy is stored, so the site and the control do not share one instance.
            site.GroundLevel = new LengthPoint(level);
            site.GroundLevelConfirmed = true;
            // The event is raised only after the site holds the level and is marked confirmed.
            GroundLevelConfirmed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Insight.CFD.UserInterface
{
    /// <summary>
    /// Picks a gas: the project's fluids and the standard gases of the fluid database.
    /// </summary>
    public class FluidSelector : System.Windows.Controls.ComboBox
    {
        public static readonly System.Windows.DependencyProperty SelectedFluidProperty = System.Windows.DependencyProperty.Register("SelectedFluid", typeof(Fluid), typeof(FluidSelector));
        public Fluid SelectedFluid
        {
            get { return (Fluid)GetValue(SelectedFluidProperty); }
            set { SetValue(SelectedFluidProperty, value); }
        }

        public FluidSelector()
        {
            DisplayMemberPath = "Name";
            // The list is rebuilt on each opening so that newly added project fluids appear,
            // listed before the standard gases.
            DropDownOpened += (s, e) => ItemsSource = CFDProject.CurrentCFDProject.FluidDatabase.Fluids.Concat(FluidDatabase.StandardFluids.Fluids).ToList();
            // If nothing is selected, or the item is not a Fluid, SelectedFluid becomes null.
            SelectionChanged += (s, e) => SelectedFluid = SelectedItem as Fluid;
        }
    }
}
