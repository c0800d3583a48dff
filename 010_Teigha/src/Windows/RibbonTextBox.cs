/*
 * Abstract text box item whose public properties return fixed defaults and drop assignments: false
 * for flags, null for text, prompt, value and command, zero width, and an InsideLeft image
 * location. Both string conversion hooks return null, and CopyFrom copies nothing.
 */
using System;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;

namespace Teigha.Windows
{
    public abstract class RibbonTextBox : RibbonItem
    {
        #region Constructors

        public RibbonTextBox()
        : base()
        {
        }

        #endregion

        #region Public properties

        public bool AcceptTextOnLostFocus { get { return false; } set { } }

        public ICommand CommandHandler { get { return null; } set { } }

        public RibbonTextBoxImageLocation ImageLocation { get { return RibbonTextBoxImageLocation.InsideLeft; } set { } }
        public bool InvokesCommand { get { return false; } set { } }
        public bool IsEmptyTextValid { get { return false; } set { } }
        public string Prompt { get { return null; } set { } }

        /// <summary>
        /// Width reads 0 whatever value is assigned.
        /// </summary>
        public double ResizableBoxWidth { get { return 0d; } set { } }
        public bool SelectTextOnFocus { get { return false; } set { } }
        public bool ShowImageAsButton { get { return false; } set { } }
        public string TextValue { get { return null; } set { } }

        public Object Value { get { return null; } set { } }

        #endregion
        #region Protected methods

        /// <summary>
        /// Subclasses may override these hooks; here both directions return null, so converting any
        /// value to a string and back yields null.
        /// </summary>
        protected virtual string ConvertToString(object value) { return null; }
        protected virtual object ConvertFromString(string source) { return null; }


        #endregion

        #region Public methods

        public override void CopyFrom(RibbonItem source) {}

        #endregion
    }
}
