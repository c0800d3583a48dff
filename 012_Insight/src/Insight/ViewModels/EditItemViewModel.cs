namespace Insight.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Insight.Common;
    using Insight.Common.Interfaces;
    using Insight.UserInterface;

    /// <summary>
    /// Edit panel state. It tracks the selected analysis objects, which transformations all of them
    /// support, and the transformation the user has chosen.
    /// </summary>
    public class EditItemViewModel : INotifyPropertyChanged
    {
        #region Fields

        private int transformationType;
        private object selectedItem;
        private bool canCopy;

        #endregion Fields

        #region Commands

        /// <summary>
        /// Gets the remove object.
        /// </summary>
        /// <value>The remove object.</value>
        public ICommand RemoveObject
        {
            get
            {
                // The command is rebuilt from the current SelectedItem on every read.
                // IAnalysisObject is checked first. The getter returns null when the item is
                // neither type, which leaves the binding with no command.
                IAnalysisObject analysisObject = SelectedItem as IAnalysisObject;
                Detect3D.Zone z = SelectedItem as Detect3D.Zone;
                if (analysisObject != null)
                {
                    return new DelegateCommand(analysisObject.Remove);
                }
                if (z != null)
                {
                    return new DelegateCommand(z.Remove);
                }
                return null;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the selected objects to edit.
        /// </summary>
        /// <value>The selected objects to edit.</value>
        internal List<IAnalysisObject> SelectedObjectsToEdit { get; set; }

        /// <summary>
        /// Gets or sets the type of the transformation.
        /// 0 = translation
        /// 1 = rotation
        /// 2 = scale
        /// </summary>
        /// <value>The type of the transformation.</value>
        public int TransformationType
        {
            get
            {
                return this.transformationType;
            }

            set
            {
                this.transformationType = value;
                // The TransformationIs* flags are derived from this value, so they are raised
                // after it has been stored.
                this.PropertyChanged.RaiseFromUI(this, "TransformationType");
                this.NotifyTransformationChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>The selected item.</value>
        public object SelectedItem
        {
            get
            {
                return this.selectedItem;
            }

            set
            {
                this.selectedItem = value;
                this.PropertyChanged.RaiseFromUI(this, "SelectedItem");

                // Fires on every assignment, even when the same value is set again.
                this.OnSelectedItemChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="EditItemViewModel"/> can copy.
        /// </summary>
        /// <value><c>true</c> if can copy; otherwise, <c>false</c>.</value>
        internal bool CanCopy
        {
            get
            {
                return this.canCopy;
            }

            set
            {
                this.canCopy = value;
                this.PropertyChanged.RaiseFromUI(this, "CanCopy");
            }
        }


        /// <summary>
        /// Gets a value indicating whether [implements ITransalte].
        /// Used to expose certain UI BoundActions.
        /// </summary>
        /// <value><c>true</c> if [implements ITransalte] otherwise, <c>false</c>.</value>
        public Visibility ImplementsITranslate
        {
            get
            {
                // All() is true for an empty list. With nothing selected, every Implements* flag
                // is therefore Visible.
                return this.SelectedObjectsToEdit.All(item => item is ITranslate) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [implements IRotate].
        /// Used to expose certain UI BoundActions.
        /// </summary>
        /// <value><c>true</c> if [implements IRotate] otherwise, <c>false</c>.</value>
        public Visibility ImplementsIRotate
        {
            get
            {
                return this.SelectedObjectsToEdit.All(item => item is IRotate) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [implements IScale].
        /// Used to expose certain UI BoundActions.
        /// </summary>
        /// <value><c>true</c> if [implements IScale] otherwise, <c>false</c>.</value>
        public Visibility ImplementsIScale
        {
            get
            {
                return this.SelectedObjectsToEdit.All(item => item is IScale) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [implements ICopy].
        /// Used to expose certain UI BoundActions.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [implements i copy]; otherwise, <c>false</c>.
        /// </value>
        public Visibility ImplementsICopy
        {
            get
            {
                return this.SelectedObjectsToEdit.All(item => item is ICopy) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the visibility based on whether the Transformation Type is Translation
        /// </summary>
        /// <value>The transformation is translate.</value>
        public Visibility TransformationIsTranslate
        {
            get
            {
                // Only 0, 1 and 2 map to a panel. Any other value, such as the -1 used when no
                // transformation applies, collapses all three panels.
                return this.TransformationType == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the visibility based on whether the Transformation Type is Rotation
        /// </summary>
        /// <value>The transformation is rotate.</value>
        public Visibility TransformationIsRotate
        {
            get
            {
                return this.TransformationType == 1 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the visibility based on whether the Transformation Type is Scale
        /// </summary>
        /// <value>The transformation is scale.</value>
        public Visibility TransformationIsScale
        {
            get
            {
                return this.TransformationType == 2 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Occurs when a value wishes to be shown to the user.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when [on selected item changed].
        /// </summary>
        internal event EventHandler OnSelectedItemChanged;

        #endregion Public Events

        #region Internal Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EditItemViewModel"/> class.
        /// </summary>
        internal EditItemViewModel()
        {
            // Starts with an empty SelectedObjectsToEdit so the Implements* getters never read a
            // null list.
            this.selectedItem = null;
            this.UdpateSelectedItems(null);
        }

        #endregion Internal Constructors

        #region Internal Methods

        /// <summary>
        /// Notifies the selection changed.
        /// </summary>
        /// <param name="selectedItems">The selected items.</param>
        internal void NotifySelectionChanged(IList selectedItems)
        {
            // The list must be replaced before the flags are raised, because their getters read
            // it.
            this.UdpateSelectedItems(selectedItems);
            this.PropertyChanged.RaiseFromUI(this, "ImplementsITranslate");
            this.PropertyChanged.RaiseFromUI(this, "ImplementsIRotate");
            this.PropertyChanged.RaiseFromUI(this, "ImplementsIScale");
            this.PropertyChanged.RaiseFromUI(this, "ImplementsICopy");
            this.PropertyChanged.RaiseFromUI(this, "ImplementsICopy");
            this.PropertyChanged.RaiseFromUI(this, "RemoveObject");
            
            // Picks the first supported transformation in the order translate, rotate, scale. With
            // an empty selection all flags are Visible, so translation (0) is chosen.
            if (this.ImplementsITranslate == Visibility.Visible)
            {
                this.TransformationType = 0;
            }
            else if (this.ImplementsIRotate == Visibility.Visible)
            {
                this.TransformationType = 1;
            }
            else if (this.ImplementsIScale == Visibility.Visible)
            {
                this.TransformationType = 2;
            }
            else
            {
                // -1 means the selection shares none of the three interfaces, so no transformation
                // panel is shown.
                this.TransformationType = -1;
            }

            // This method only clears CanCopy. It never sets CanCopy back to true.
            if (this.ImplementsICopy == Visibility.Collapsed)
            {
                this.CanCopy = false;
            }

            // Raised after the flags and TransformationType are settled, so handlers see the
            // updated state.
            this.OnSelectedItemChanged?.Invoke(this, new EventArgs());
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Notifies the transformation changed.
        /// </summary>
        private void NotifyTransformationChanged()
        {
            this.PropertyChanged.RaiseFromUI(this, "TransformationIsTranslate");
            this.PropertyChanged.RaiseFromUI(this, "TransformationIsRotate");
            this.PropertyChanged.RaiseFromUI(this, "TransformationIsScale");
            this.PropertyChanged.RaiseFromUI(this, "TransformationIsRepositionZone");
        }

        /// <summary>
        /// Updates the selected items.
        /// </summary>
        /// <param name="selectedItems">The selected items.</param>
        private void UdpateSelectedItems(IList selectedItems)
        {
            List<IAnalysisObject> selectedObjects = new List<IAnalysisObject>();
            // Entries that are not IAnalysisObject are dropped. Null or empty input gives an empty
            // list rather than null.
            if (selectedItems != null && selectedItems.Count > 0)
            {
                foreach (var obj in selectedItems)
                {
                    if (obj is IAnalysisObject)
                    {
                        selectedObjects.Add(obj as IAnalysisObject);
                    }
                }
            }

            this.SelectedObjectsToEdit = selectedObjects;
        }

        #endregion Private Methods
    }
}
