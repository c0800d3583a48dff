/*
 * A WPF form control for adding a porous region box, kept as LayoutRoot's data context.
 * CreateNewDataContext builds a new box from the previous one's rotation, porosity, area porosity
 * and corner points, and renumbers a trailing number in its name. It moves the BoundaryChanged
 * subscription to the new box, applies the model chosen in comboBoxType, and then turns on
 * automatic preview and asks for one preview update. Later boundary changes refresh the preview
 * only when that is enabled, the control is visible and the quick-box tool is not active.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using Insight.ViewModels;

using Insight.CFD;
using Insight.Common;
using devDept.Geometry;
using Insight.Maths;

using InFlux.ViewModels;
using AppViewModel = InFlux.ViewModels.AppViewModel;

namespace InFlux.UserInterface
{
    /// <summary>
    /// Interaction logic for AddPorousRegion.xaml
    /// </summary>
    public partial class AddPorousRegion : UserControl, INotifyPropertyChanged
    {
        public PorousRegionBox PorousRegion
        {
            get
            {
                return LayoutRoot.DataContext as PorousRegionBox;
            }
        }
        /// <summary>
        /// Set and cleared by the quick-box handlers; while true, boundary changes do not refresh
        /// the preview.
        /// </summary>
        bool quickBoxActive = false;
        /// <summary>
        /// Held false while a new box is being set up, so that setup changes trigger no previews;
        /// it is set true at the end, followed by a single explicit update.
        /// </summary>
        bool autoUpdatePreview = false;

        public AddPorousRegion()
        {
            this.InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                CreateNewDataContext();
            }
        }

        internal void Reset()
        {
            // Clearing first makes CreateNewDataContext use the defaults and skip removing labels
            // and unhooking the old handler.
            LayoutRoot.DataContext = null;
            CreateNewDataContext();
        }

        internal void CreateNewDataContext()
        {
            autoUpdatePreview = false;
            double rotation = 0;
            System.Drawing.Color color = System.Drawing.Color.Yellow;
            double porosity = 1.0;
            // Area porosity of all ones, with porosity 1.0, is what AlignPorousTypeWithCombobox
            // treats as unset when it chooses model defaults.
            Vector3F aVec = new Vector3F(1f, 1f, 1f);
            string name = "";
            LengthPoint3D v1 = new LengthPoint3D(0, 0, 0), v2 = new LengthPoint3D(10, 10, 10);
            if (PorousRegion != null)
            {
                AppViewModel.Viewport.RemoveLabel(PorousRegion.PreviewLabel, false);
                AppViewModel.Viewport.RemoveLabel(PorousRegion.RegionLabel, false);
                // Unhooked so the replaced box can no longer request previews.
                PorousRegion.BoundaryChanged -= PorousRegion_BoundaryChanged;

                rotation = PorousRegion.Rotation;
                porosity = PorousRegion.Porosity;
                aVec = new Vector3F(PorousRegion.AreaPorosity);
                name = PorousRegion.Name;
                v1 = new LengthPoint3D(PorousRegion.Point1);
                v2 = new LengthPoint3D(PorousRegion.Point2);
            }
            LayoutRoot.DataContext = null;
            LayoutRoot.DataContext = new PorousRegionBox(porosity, aVec, v1.X, v1.Y, v1.Z, v2.X, v2.Y, v2.Z, rotation, "");

            if (Utilities.StringHasNumbersAtEnd(name))
            {
                string newName = Utilities.AutoIncrementNumberedString(name);
                if (newName != name)
                {
                    PorousRegion.Name = newName;
                }
            }

            PorousRegion.BoundaryChanged += PorousRegion_BoundaryChanged;
            if (color != System.Drawing.Color.Yellow)
                PorousRegion.Color = color;

            // This runs while autoUpdatePreview is still false, so the model defaults it writes do
            // not each trigger a preview.
            AlignPorousTypeWithCombobox();
            autoUpdatePreview = true;
            InfluxUI.InFluxUserInterface.UpdatePreview();
        }

        void PorousRegion_BoundaryChanged(object sender, EventArgs e)
        {
            // All four conditions must hold: setup finished, control visible, a box present, and
            // no quick-box drag in progress.
            if (autoUpdatePreview && Visibility == Visibility.Visible && PorousRegion != null && !quickBoxActive)
            {
                InfluxUI.InFluxUserInterface.UpdatePreview();
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        void AlignPorousTypeWithCombobox()
        {
            // comboBoxType can be null if selection events arrive before InitializeComponent has
            // assigned it.
            if (comboBoxType != null && PorousRegion != null)
            {
                // For the perforated plate, an all-ones area porosity becomes (0,0,0.8) while any
                // other value is kept, and volume porosity is forced to 1.0. Switching from Ergun
                // with porosity 0.8 and area (1,1,1) therefore gives porosity 1.0 and area
                // (0,0,0.8).
                if (comboBoxType.SelectedIndex == 0)
                {
                    PorousRegion.PorosityModel = PorosityDragModel.PerforatedPlate;
                    if (PorousRegion.AreaPorosity.Max == 1 && PorousRegion.AreaPorosity.Min == 1)
                    {
                        PorousRegion.AreaPorosity = new Vector3F(0, 0, 0.8);
                    }
                    PorousRegion.Porosity = 1.0;
                }
                else if (comboBoxType.SelectedIndex == 1)
                {
                    // For Ergun, a porosity of exactly 1 becomes 0.8 and area porosity is always
                    // reset to all ones. Any other combo index leaves the box unchanged.
                    PorousRegion.PorosityModel = PorosityDragModel.Ergun;
                    if (PorousRegion.Porosity == 1)
                    {
                        PorousRegion.Porosity = 0.8;
                    }
                    PorousRegion.AreaPorosity = new Vector3F(1f, 1f, 1f);
                }
            }
        }

        private void BoxSelector_QuickBoxToolActivated(object sender, EventArgs e)
        {
            // The flag is set before hiding the preview, so boundary edits made with the tool do
            // not bring it back.
            quickBoxActive = true;
            if (InfluxUI.InFluxUserInterface.checkBoxAddItemPreview.IsChecked == true)
                InfluxUI.InFluxUserInterface.ShowPreview(false, AddItemViewModel.AddItemType.PorousRegion);
        }

        private void BoxSelector_QuickBoxToolDeactivated(object sender, EventArgs e)
        {
            quickBoxActive = false;
            if (InfluxUI.InFluxUserInterface.checkBoxAddItemPreview.IsChecked == true)
                InfluxUI.InFluxUserInterface.ShowPreview(true, AddItemViewModel.AddItemType.PorousRegion);
        }

        private void ComboBoxType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AlignPorousTypeWithCombobox();
        }
    }
}
