using System.Linq;

namespace Insight.Common.Interfaces
{
    /// <summary>
    /// Extends IUpToDate, so implementers must also expose a settable IsUpToDate.
    /// </summary>
    public interface IAnalysisObject : IUpToDate
    {
        string Name { get; set; } // each object in the VTIObject ObservableCollection must be a IAnalysisObject, so it must contain a Name property, useful for removing from the collection
        bool Visible { get; set; }
        void Remove(object param);
        void Preview();
    }
}
