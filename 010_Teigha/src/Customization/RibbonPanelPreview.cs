/*
 * A Windows Forms user control for previewing a Teigha.Windows.RibbonPanel: PreviewInit takes the
 * panel and its MainForm, and UpdatePreview, ShowPreview, HidePreview and PreviewExit make up the
 * rest of its public surface. Each state getter returns a constant: parentForm and Panel give
 * null, while Active, PreviewShow and IsDirty give false. The lifecycle methods, the load and
 * resize overrides and the private helpers have empty bodies, so no call order is enforced.
 */
using System;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Forms.Design;
using System.Drawing.Design;
namespace Teigha.Customization
{
    public class RibbonPanelPreview : System.Windows.Forms.UserControl
    {
        public RibbonPanelPreview()
        {
        }

        public MainForm parentForm
        {
            get
            {
                return null;
            }
        }

        public bool Active
        {
            get
            {
                return false;
            }
        }

        public bool PreviewShow
        {
            get
            {
                return false;
            }
        }

        public Teigha.Windows.RibbonPanel Panel
        {
            get
            {
                return null;
            }
        }

        public bool IsDirty
        {
            get
            {
                return false;
            }
        }

        private void LazyInitialize()
        {

        }

        protected override void OnLoad(EventArgs e)
        {
        }

        private void InitializeComponent()
        {
        }

        protected override void OnResize(EventArgs e)
        {
        }

        /// <summary>
        /// The macro is typed as object and is not read.
        /// </summary>
        public void UpdatePreview(object macro)
        {
        }
        public void PreviewInit(Teigha.Windows.RibbonPanel panel, MainForm parentForm)
        {
        }

        public void PreviewExit()
        {
        }

        public void HidePreview()
        {
        }

        public void ShowPreview()
        {
        }
        /// <summary>
        /// The height h is ignored, so the control's minimum size stays as it was.
        /// </summary>
        protected void SetMinimumHeight(int h)
        {
        }

        private void displayPanel()
        {
        }
    }
}
