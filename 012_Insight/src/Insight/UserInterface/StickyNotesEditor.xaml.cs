/*
 * Shows a window owned by the main window for viewing and deleting the sticky notes in the
 * StickyNoteCollection passed as DataContext. The window closes itself whenever it loses
 * activation, unless IsConfirming is set. Each handler that opens a message box or closes the
 * window sets that flag first, so the dialog or the close does not trigger a second Close.
 * Deletion asks for confirmation, and only a Yes answer removes anything.
 */
namespace Insight.UserInterface
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    public partial class StickyNotesEditor : Window, INotifyPropertyChanged
    {
        // Member variables
        private bool IsConfirming = false;
        private Insight.Common.StickyNote selectedStickNote;
        public event PropertyChangedEventHandler PropertyChanged;
        public Point TopLeftPoint { get; set; }

        public Insight.Common.StickyNoteCollection StickyNoteCollection
        {
            get
            {
                // Null when DataContext holds anything other than a StickyNoteCollection; the
                // button handlers check for that.
                return this.DataContext as Insight.Common.StickyNoteCollection;
            }
        }

        public Insight.Common.StickyNote SelectedStickyNote
        {
            get
            {
                return this.selectedStickNote;
            }
            set
            {
                this.selectedStickNote = value;
                // Fires on every assignment, even when the same note is assigned again.
                NotifyPropertyChanged.RaiseFromUI(PropertyChanged, this, "SelectedStickyNote");
            }
        }

        public StickyNotesEditor(Insight.Common.StickyNoteCollection context)
        {
            this.DataContext = context;
            // Making the main window the owner keeps this window above it and closes it along with
            // it.
            this.Owner = Application.Current.MainWindow;
            this.InitializeComponent();
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            // Losing activation to any other window closes the editor, so clicking elsewhere
            // dismisses it.
            if (!IsConfirming)
            {
                this.Close();
            }
        }

        private void buttonClear_Click(object sender, RoutedEventArgs e)
        {
            if (this.StickyNoteCollection != null)
            {
                this.IsConfirming = true;
                // No and Cancel both leave the notes as they are.
                if (MessageBox.Show("Are you sure you want to delete all the notes?", "Confirm Clear", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.None) == MessageBoxResult.Yes)
                {
                    StickyNoteCollection.Clear();
                }
                // Reset only after the message box has returned and its deactivation has already
                // passed.
                this.IsConfirming = false;
            }
        }

        private void buttonRemove_Click(object sender, RoutedEventArgs e)
        {
            if (this.StickyNoteCollection != null && this.SelectedStickyNote != null)
            {
                this.IsConfirming = true;
                // With more than one row selected, the notes come from the grid's selection;
                // otherwise SelectedStickyNote is deleted. Both paths require SelectedStickyNote
                // to be set.
                if (this.datagridNotes.SelectedItems != null && this.datagridNotes.SelectedItems.Count > 1)
                {
                    if (MessageBox.Show("Are you sure you want to delete these notes?", "Confirm Delete", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.None) == MessageBoxResult.Yes)
                    {
                        // The selected notes are copied out first because removing notes can
                        // change SelectedItems while it is being enumerated. Rows that are not
                        // notes are skipped.
                        List<Insight.Common.StickyNote> notesToDelete = new List<Insight.Common.StickyNote>();

                        foreach (object item in this.datagridNotes.SelectedItems)
                        {
                            if(item is Insight.Common.StickyNote)
                            {
                                notesToDelete.Add(item as Insight.Common.StickyNote);
                            }
                        }

                        foreach (Insight.Common.StickyNote item in notesToDelete)
                        {
                            StickyNoteCollection.RemoveNote(item);
                        }
                    }
                }
                else
                {
                    if (MessageBox.Show("Are you sure you want to delete this note?", "Confirm Delete", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.None) == MessageBoxResult.Yes)
                    {
                        StickyNoteCollection.RemoveNote(this.SelectedStickyNote);
                    }
                }
                this.IsConfirming = false;
            }
        }

        private void stickyNotesUC_Closing(object sender, CancelEventArgs e)
        {
            // Hands activation back to the main window as this one closes. The flag keeps
            // OnDeactivated from calling Close again while closing.
            this.IsConfirming = true;
            System.Windows.Application.Current.MainWindow.Focus();
            System.Windows.Application.Current.MainWindow.Activate();
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so the deactivation during closing doesn't call Close again.
            // Nothing is written to the collection here.
            this.IsConfirming = true;
            this.Close();
        }
    }
}
