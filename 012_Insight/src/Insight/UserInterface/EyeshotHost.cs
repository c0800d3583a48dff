using System.Windows.Forms.Integration;

namespace Insight.UserInterface
{
    /// <summary>
    /// Hosts a product's Windows Forms viewport in a WPF screen; each product's host fixes the
    /// viewport type (Detect3DViewportHost, CFDViewportHost, BaseViewportHost).
    /// </summary>
    public class EyeshotHost<T> : WindowsFormsHost where T : InsightViewport, new()
    {
        public T singleViewportLayout1;

        public EyeshotHost()
        {
            singleViewportLayout1 = new T();
            Child = singleViewportLayout1;
        }
    }
}
