/*
 * Sticky notes that bind to a WPF view. StickyNote holds observable text, editor, time and an edit
 * flag. StickyNoteCollection keeps the notes in an ObservableCollection, exposes add, remove and
 * clear as commands, and raises events when notes change. DelegateCommand wraps a delegate as an
 * ICommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Input;

namespace Insight.Common
{
    [Serializable]
    public class StickyNote : INotifyPropertyChanged
    {
        public string Text { get => text; set { this.text = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Text"); } }

        public string Editor { get => editor; set { this.editor = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Editor"); } }

        public DateTime Time { get => time; set { this.time = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Time"); } }

        public bool CanEdit { get => canEdit; set { this.canEdit = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "CanEdit"); } }

        /// <summary>
        /// The backing field is left out of serialization, so subscribers are not written out with
        /// the note and the field is not restored.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private string text;
        private string editor;
        private DateTime time;
        /// <summary>
        /// New notes start as editable; the collection's OnDeserialization sets this to false on
        /// every loaded note.
        /// </summary>
        private bool canEdit = true;

        public StickyNote()
        {
            // Every new note records the local time and the current user name as its creation
            // stamp.
            this.Stamp();
        }

        public StickyNote(string noteText)
              : this()
        {
            this.Text = noteText;
        }

        public void Stamp()
        {
            this.Time = DateTime.Now;
            this.Editor = Environment.UserName;
        }
    }

    [Serializable]
    public class StickyNoteCollection : INotifyPropertyChanged, IDeserializationCallback
    {
        /// <summary>
        /// Replacing the whole collection raises a change notice for Notes; Clear relies on this so
        /// bindings pick up the new instance.
        /// </summary>
        public ObservableCollection<StickyNote> Notes { get => notes; set { this.notes = value; NotifyPropertyChanged.Raise(PropertyChanged, this, "Notes"); } }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [field: NonSerialized]
        public event PropertyChangedEventHandler NoteAdded;

        /// <summary>
        /// Each read builds a new command with no predicate, so CanExecute always returns true.
        /// </summary>
        [Browsable(false)]
        public ICommand AddNoteCommand { get => new DelegateCommand(AddNote); }

        [Browsable(false)]
        public ICommand RemoveNoteCommand { get => new DelegateCommand(RemoveNote); }

        [Browsable(false)]
        public ICommand ClearNotesCommand { get => new DelegateCommand(ClearNotes); }

        private ObservableCollection<StickyNote> notes = new ObservableCollection<StickyNote>();

        public StickyNoteCollection()
        {

        }

        /// <summary>
        /// This is the command entry point; the parameter is ignored and an empty note is added.
        /// </summary>
        public void AddNote(object obj)
        {
            this.AddNote("");
        }

        /// <summary>
        /// Appends to the end, raises a change notice for Notes and then NoteAdded with null args,
        /// and returns the note so the caller can fill it in. For example, with two notes,
        /// AddNote("x") leaves three.
        /// </summary>
        public StickyNote AddNote(string text = "")
        {
            StickyNote newNote = new StickyNote(text);
            this.Notes.Add(newNote);
            NotifyPropertyChanged.Raise(PropertyChanged, this, "Notes");
            NoteAdded?.Invoke(this, null);
            return newNote;
        }

        /// <summary>
        /// A parameter that is not a StickyNote, or a note that is not in the list, is ignored and
        /// raises nothing. StickyNote does not override Equals, so Contains matches by reference.
        /// </summary>
        public void RemoveNote(object obj)
        {
            StickyNote noteToRemove = obj as StickyNote;
            if (noteToRemove != null && this.Notes.Contains(noteToRemove))
            {
                this.Notes.Remove(noteToRemove);
                NotifyPropertyChanged.Raise(PropertyChanged, this, "Notes");
            }
        }

        /// <summary>
        /// A non-null parameter shows a confirmation box, and the notes are cleared only on Yes; No
        /// or Cancel keep them. A null parameter clears without asking.
        /// </summary>
        public void ClearNotes(object obj)
        {
            if (obj != null)
            {
                if (MessageBox.Show($"Are you sure you want to delete all the notes ?", "Confirm Clear", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) ==
                MessageBoxResult.Yes)
                {
                    Clear();
                }
            }
            else
            {
                Clear();
            }
        }

        /// <summary>
        /// A fresh collection is assigned rather than emptying the old one in place, so anyone
        /// still holding the old instance keeps its items.
        /// </summary>
        public void Clear()
        {
            this.Notes = new ObservableCollection<StickyNote>();
        }

        /// <summary>
        /// After deserialization, every loaded note becomes read-only, then notes with null or
        /// empty text are dropped. The backward loop keeps RemoveAt from shifting indexes not yet
        /// visited: texts ["a","","b"] give i=2 keep, i=1 remove, i=0 keep, so the result is
        /// ["a","b"].
        /// </summary>
        public void OnDeserialization(object sender)
        {
            foreach (StickyNote note in this.Notes)
            {
                note.CanEdit = false;
            }

            for (int i = this.Notes.Count - 1; i >= 0; i--)
            {
                if (string.IsNullOrEmpty(this.Notes[i].Text))
                {
                    this.Notes.RemoveAt(i);
                }
            }
        }
    }

    [Serializable]
    public class DelegateCommand : ICommand
    {
        private readonly Predicate<object> _canExecute;
        private readonly Action<object> _execute;

        private ICommand DeactivateCommand;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        internal DelegateCommand(ICommand DeactivateCommand)
        {
            this.DeactivateCommand = DeactivateCommand;
        }

        /// <summary>
        /// A null predicate means the command can always run.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        /// <summary>
        /// Nothing in this class raises the event on its own; callers use this method when the
        /// predicate's result may have changed.
        /// </summary>
        internal void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
    }
}
