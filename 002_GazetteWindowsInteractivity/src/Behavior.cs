/*
 * Exposes the base AssociatedObject cast to T; the cast throws for another type.
 */
using System.Windows;

namespace Gazette.Windows.Interactivity
{
    public class Behavior<T> : InteractionBehavior
        where T : DependencyObject
    {
        public new T AssociatedObject => (T)base.AssociatedObject;

        protected Behavior()
        {
        }
    }
}
