/*
 * Abstract WPF UserControl base whose subclasses must supply an InflowShape and a way to build a
 * fresh data context.
 */
using Insight.CFD;

using System.Windows.Controls;

namespace Insight.CFD.UserInterface
{
    public abstract class BaseShapeUC : UserControl
    {
        public abstract InflowShape Shape { get; }
        internal abstract void CreateNewDataContext();
    }
}
