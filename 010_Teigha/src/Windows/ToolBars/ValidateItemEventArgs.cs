/*
 * Validation event data whose constructors ignore their arguments and whose properties return
 * fixed values (null, 0 or false) and discard assignments; ThrowException does nothing.
 */
using System;
namespace Teigha.Windows.ToolBars
{
    public class ValidateItemEventArgs : EventArgs
    {
        public ValidateItemEventArgs(object item, Enum action, int index)
        { }
        public ValidateItemEventArgs(object item, Enum action)
        { }
        public Enum Action
        { get { return null; } }
        public Exception Exception
        { set { } get { return null; } }
        public int Index
        { get { return 0; } }
        public bool IsValid
        { set { } get { return false; } }
        public object Item
        { get { return null; } }
        public void ThrowException()
        { }

    }
}
