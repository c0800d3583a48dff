/*
 * Holds the settings for a merge: a source path plus three flags that pick whether geometry,
 * locations and cameras are merged. IsEmpty is true when no flag is set.
 */
using System.ComponentModel;

namespace Insight.Common
{
    public class MergeOptions : INotifyPropertyChanged
    {
        public string Path
        {
            get => path;
            set
            {
                path = value;
                NotifyChanged(nameof(Path));
            }
        }

        public bool MergeGeometry { get; set; }

        public bool MergeLocations { get; set; }

        public bool MergeCameras { get; set; }

        public virtual bool IsEmpty
        {
            get => !MergeGeometry && !MergeLocations && !MergeCameras;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal virtual void NotifyChanged(string propertyName)
        {
            // Only the Path setter calls this; the three flags are plain auto-properties and raise
            // no change notice.
            NotifyPropertyChanged.RaiseFromUI(this.PropertyChanged, this, propertyName);
        }

        private string path = "";
    }
}
