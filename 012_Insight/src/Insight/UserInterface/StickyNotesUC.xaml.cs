/*
 * Shows a sticky note collection, taken from the DataContext, and opens a StickyNotesEditor window
 * next to the control. The editor opens on a mouse-up and when the first note is added. Moving the
 * NoteAdded subscription with each DataContext change means only the current collection can open
 * the editor.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Insight.Common;
using Application = System.Windows.Application;

namespace Insight.UserInterface
{
    /// <summary>
    /// Interaction logic for StickyNotesUC.xaml
    /// </summary>
    public partial class StickyNotesUC : UserControl
    {
        public StickyNotesUC()
        {
            // Subscribed before InitializeComponent so that a DataContext assigned while the XAML
            // loads is also handled.
            DataContextChanged += StickyNotesUC_DataContextChanged;

            InitializeComponent();
        }

        private void StickyNotesUC_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            if(e.NewValue is StickyNoteCollection)
            {
                (e.NewValue as StickyNoteCollection).NoteAdded += StickyNotesUC_NoteAdded;
            }

            // Unhooking the old collection stops it from opening an editor for a control that no
            // longer shows it.
            if(e.OldValue is StickyNoteCollection)
            {
                (e.OldValue as StickyNoteCollection).NoteAdded -= StickyNotesUC_NoteAdded;
            }

        }

        private void StickyNotesUC_NoteAdded(object sender, PropertyChangedEventArgs e)
        {
            var notes = DataContext as StickyNoteCollection;

            // A count of exactly one means the first note was just added, so the editor opens only
            // then, not for later notes.
            if(notes != null && notes.Notes.Count == 1)
            {
                ShowEditor();

            }
        }

        private void StickyNotesUC_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShowEditor();
        }

        private void ShowEditor()
        {
            try
            {
                StickyNotesEditor editor = new StickyNotesEditor(DataContext as StickyNoteCollection);

                Point p = PointToScreen(new Point(0, 0));
                // PointToScreen gives device pixels, while Window.Left and Top use
                // device-independent units. At 150% scaling a screen point of (300,150) becomes
                // (200,100), so the editor is placed at (210,110).
                Point pp = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(p);
                editor.Left = pp.X + 10;
                editor.Top = pp.Y + 10;

                editor.Show();

            }
            catch (Exception)
            {

            }
        }

    }
}
