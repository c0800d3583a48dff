/*
 * View-model contract that adds a settable IsValid flag to change notification and IDataErrorInfo.
 */
using System.ComponentModel;

namespace Insight.Common.Interfaces
{
    public interface IViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        bool IsValid { get; set; }
    }
}
