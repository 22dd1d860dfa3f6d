/*
 * Keeps a collection of attachable items attached to the same element as the collection itself.
 * Attach records the element in a read-only dependency property, attaches every current item,
 * snapshots the list and then subscribes to the collection's change notifications. From then on
 * OnCollectionChanged attaches added items and detaches removed ones. Detach unsubscribes first
 * and then detaches every item, so later edits no longer reach the items. Subclasses can react to
 * the element changing by overriding OnAssociatedObjectChanged, which the property's change
 * callback calls.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;

namespace Gazette.Windows.Interactivity
{
    public class AttachableObjectCollection<T> : FreezableCollection<T>, IAttachableObject
        where T : DependencyObject, IAttachableObject
    {
        /// <summary>
        /// Read-only registration: only this class can set the value through the key, and each
        /// change runs OnAssociatedObjectPropertyChanged.
        /// </summary>
        private static readonly DependencyPropertyKey AssociatedObjectPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "AssociatedObject",
                typeof(DependencyObject),
                typeof(AttachableObjectCollection<T>),
                new FrameworkPropertyMetadata(null, OnAssociatedObjectPropertyChanged));
        public static readonly DependencyProperty AssociatedObjectProperty = AssociatedObjectPropertyKey.DependencyProperty;

        /// <summary>
        /// The items as of the last change, because Reset carries no OldItems to detach.
        /// </summary>
        private List<T> attachedItems = new List<T>();

        public DependencyObject AssociatedObject
        {
            get { return (DependencyObject)GetValue(AssociatedObjectProperty); }
            private set { SetValue(AssociatedObjectPropertyKey, value); }
        }

        /// <summary>
        /// Attaching again to the same element does nothing, and a different element first detaches
        /// all items from the old one. Attach(null) acts as Detach, since OnAttached only runs for
        /// a non-null element. In the designer nothing is attached.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            if (Equals(AssociatedObject, dependencyObject))
            {
                return;
            }
            // Example: with items A and B on element X, Attach(Y) detaches A and B here, then
            // OnAttached attaches both to Y.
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

        protected AttachableObjectCollection()
        {
        }

        protected virtual void OnAssociatedObjectChanged(DependencyObject oldValue, DependencyObject newValue)
        {
        }

        /// <summary>
        /// Items are attached before the snapshot is taken and the handler is added, so the
        /// snapshot holds exactly the items attached here.
        /// </summary>
        protected virtual void OnAttached()
        {
            foreach (var behavior in this)
            {
                behavior.Attach(AssociatedObject);
            }
            attachedItems = new List<T>(this);
            (this as INotifyCollectionChanged)?.Let(_ =>
            {
                _.CollectionChanged += OnCollectionChanged;
            });
        }

        /// <summary>
        /// Unsubscribing first stops later edits from attaching items to an element that is being
        /// let go.
        /// </summary>
        protected virtual void OnDetaching()
        {
            (this as INotifyCollectionChanged)?.Let(_ =>
            {
                _.CollectionChanged -= OnCollectionChanged;
            });
            foreach (var behavior in this)
            {
                behavior.Detach();
            }
        }

        private static void OnAssociatedObjectPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as AttachableObjectCollection<T>)?.Let(_ =>
            {
                _.OnAssociatedObjectChanged(e.OldValue as DependencyObject, e.NewValue as DependencyObject);
            });
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Move has no case, so items keep their attachment and only the snapshot is refreshed.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (T item in e.NewItems)
                    {
                        item.Attach(AssociatedObject);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (T item in e.OldItems)
                    {
                        item.Detach();
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (T item in e.OldItems)
                    {
                        item.Detach();
                    }
                    foreach (T item in e.NewItems)
                    {
                        item.Attach(AssociatedObject);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset arrives without OldItems, so the items held before it are detached.
                    foreach (T item in attachedItems)
                    {
                        item.Detach();
                    }
                    break;
            }
            // Refreshed after every action, so the next Reset detaches the items present just
            // before it.
            attachedItems = new List<T>(this);
        }
    }
}
