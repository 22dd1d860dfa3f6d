/*
 * Gives any element two lazily created collections, one of behaviors and one of service managers,
 * held in private read-only attached properties. Each getter creates its collection on first use
 * and stores it. Storing it fires the change callback, which attaches the collection to that
 * element. Later calls return the same instance.
 */
using System.Windows;

namespace Gazette.Windows.Interactivity
{
    public static class Interaction
    {
        private static readonly DependencyPropertyKey BehaviorsPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly(
                "BehaviorsInternal",
                typeof(InteractionBehaviorCollection),
                typeof(Interaction),
                new FrameworkPropertyMetadata(null, OnBehaviorsPropertyChanged));
        /// <summary>
        /// Kept private, so the collection can be reached only through GetBehaviors.
        /// </summary>
        private static readonly DependencyProperty BehaviorsProperty = BehaviorsPropertyKey.DependencyProperty;

        /// <summary>
        /// Example: the first GetBehaviors(button) finds null, creates a collection and stores it,
        /// and the callback attaches it to button; a second call returns that same collection.
        /// </summary>
        public static InteractionBehaviorCollection GetBehaviors(DependencyObject dependencyObject)
        {
            var behaviors = (InteractionBehaviorCollection)dependencyObject.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new InteractionBehaviorCollection();
                SetBehaviors(dependencyObject, behaviors);
            }
            return behaviors;
        }

        private static void SetBehaviors(DependencyObject dependencyObject, InteractionBehaviorCollection behaviors)
        {
            dependencyObject.SetValue(BehaviorsPropertyKey, behaviors);
        }

        /// <summary>
        /// Only the null-to-collection and collection-to-null transitions act. The only setter is
        /// called while the value is null, so here just the attach branch runs.
        /// </summary>
        private static void OnBehaviorsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == null && e.NewValue != null)
            {
                ((InteractionBehaviorCollection)e.NewValue).Attach(d);
            }
            if (e.OldValue != null && e.NewValue == null)
            {
                ((InteractionBehaviorCollection)e.OldValue).Detach();
            }
        }

        private static readonly DependencyPropertyKey ServiceManagersPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly(
                "ServiceManagersInternal",
                typeof(InteractionServiceManagerCollection),
                typeof(Interaction),
                new FrameworkPropertyMetadata(null, OnServiceManagersPropertyChanged));
        private static readonly DependencyProperty ServiceManagersProperty = ServiceManagersPropertyKey.DependencyProperty;

        /// <summary>
        /// Same lazy pattern as GetBehaviors: created, stored and attached to the element on first
        /// call.
        /// </summary>
        public static InteractionServiceManagerCollection GetServiceManagers(DependencyObject dependencyObject)
        {
            var serviceManagers = (InteractionServiceManagerCollection)dependencyObject.GetValue(ServiceManagersProperty);
            if (serviceManagers == null)
            {
                serviceManagers = new InteractionServiceManagerCollection();
                SetServiceManagers(dependencyObject, serviceManagers);
            }
            return serviceManagers;
        }

        private static void SetServiceManagers(DependencyObject dependencyObject, InteractionServiceManagerCollection serviceManagers)
        {
            dependencyObject.SetValue(ServiceManagersPropertyKey, serviceManagers);
        }

        /// <summary>
        /// Mirrors OnBehaviorsPropertyChanged for service manager collections.
        /// </summary>
        private static void OnServiceManagersPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == null && e.NewValue != null)
            {
                ((InteractionServiceManagerCollection)e.NewValue).Attach(d);
            }
            if (e.OldValue != null && e.NewValue == null)
            {
                ((InteractionServiceManagerCollection)e.OldValue).Detach();
            }
        }
    }
}
