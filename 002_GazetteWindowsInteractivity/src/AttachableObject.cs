using System;
using System.ComponentModel;
using System.Windows;

namespace Gazette.Windows.Interactivity
{
    /// <summary>
    /// Base of behaviors, trigger actions and services. A Freezable, so items in a
    /// FreezableCollection get the inheritance context that {Binding} needs.
    /// </summary>
    public abstract class AttachableObject : Freezable, IAttachableObject
    {
        private static readonly DependencyPropertyKey AssociatedObjectPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "AssociatedObject",
                typeof(DependencyObject),
                typeof(AttachableObject),
                new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty AssociatedObjectProperty = AssociatedObjectPropertyKey.DependencyProperty;

        public DependencyObject AssociatedObject
        {
            get { return (DependencyObject)GetValue(AssociatedObjectProperty); }
            private set { SetValue(AssociatedObjectPropertyKey, value); }
        }

        public void Attach(DependencyObject dependencyObject)
        {
            // Same rules as AttachableObjectCollection: nothing in the designer, and no work when
            // the object does not change.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            if (Equals(AssociatedObject, dependencyObject))
            {
                return;
            }
            Detach();
            AssociatedObject = dependencyObject;
            AssociatedObject?.Let(_ =>
            {
                OnAttached();
            });
        }

        public void Detach()
        {
            if (AssociatedObject == null)
            {
                return;
            }
            OnDetaching();
            AssociatedObject = null;
        }

        protected AttachableObject()
        {
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }
}
