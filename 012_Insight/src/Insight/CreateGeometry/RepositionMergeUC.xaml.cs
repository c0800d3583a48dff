/*
 * Hosts the reposition and merge panel, setting its layout root's data context to the control
 * itself so XAML bindings resolve against it.
 */
using Insight.ViewModels;
using System.Windows;
using System.Windows.Controls;
using devDept.Eyeshot.Entities;
using Insight.Common;
using Xceed.Wpf.Toolkit;

namespace Insight.CreateGeometry
{
    /// <summary>
    /// Interaction logic for RepositionMergeUC.xaml
    /// </summary>
    public partial class RepositionMergeUC : UserControl
    {
        public RepositionMergeUC()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
        }
    }
}
