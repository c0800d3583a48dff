/*
 * Declares one read-write WPF Orientation property for implementers to supply.
 */
using System.Windows.Controls;

namespace Teigha.Windows
{
    public interface IRibbonTextProperties
    {
        Orientation Orientation { get; set; }
    }
}
