/*
 * Freezable that carries one object in its Data dependency property. Because it is a Freezable, it
 * can sit in resources and still take bindings, a common WPF way to reach a DataContext from
 * outside the visual tree.
 */
using System.Windows;

namespace Insight.UserInterface
{
    public class BindingProxy : Freezable
    {
        public static readonly DependencyProperty DataProperty =
         DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get
            {
                return GetValue(DataProperty);
            }
            set
            {
                SetValue(DataProperty, value);
            }
        }
    }
}
