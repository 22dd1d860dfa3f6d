/*
 * Connects a view model to the view's services. The manager binds Source to its associated
 * element's DataContext, subscribes to ServiceRequested whenever Source is an
 * IInteractionServiceRequester, and hands each request to Services in order until one returns a
 * response. Attaching the manager attaches the service collection to the same element, and
 * detaching detaches the collection first.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Gazette.Windows.Interactivity
{
    /// <summary>
    /// Answers the service requests of Source with its Services. Child elements in XAML go into
    /// Services.
    /// </summary>
    [ContentProperty("Services")]
    public sealed class InteractionServiceManager : AttachableObject
    {
        /// <summary>
        /// Follows the DataContext of the associated object unless set.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(
                "Source",
                typeof(object),
                typeof(InteractionServiceManager),
                new FrameworkPropertyMetadata(null, OnSourcePropertyChanged));
        /// <summary>
        /// Setting a local value replaces the DataContext binding made in the constructor;
        /// OnSourcePropertyChanged then moves the subscription to the new value.
        /// </summary>
        public object Source
        {
            get { return GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static readonly DependencyPropertyKey ServicesPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "Services",
                typeof(InteractionServiceCollection),
                typeof(InteractionServiceManager),
                new FrameworkPropertyMetadata());
        public static readonly DependencyProperty ServicesProperty = ServicesPropertyKey.DependencyProperty;

        /// <summary>
        /// Created once in the constructor, with a private setter, so the collection instance stays
        /// the same and XAML adds its items to it.
        /// </summary>
        public InteractionServiceCollection Services
        {
            get { return (InteractionServiceCollection)GetValue(ServicesProperty); }
            private set { SetValue(ServicesPropertyKey, value); }
        }

        public InteractionServiceManager()
        {
            Services = new InteractionServiceCollection();
            // The binding uses the manager itself as its source. Before Attach, the path stops at
            // a null AssociatedObject and Source stays null; after Attach, Source follows that
            // element's DataContext.
            Binding binding = new Binding
            {
                Source = this,
                Mode = BindingMode.OneWay,
                Path = new PropertyPath("AssociatedObject.DataContext")
            };
            BindingOperations.SetBinding(this, SourceProperty, binding);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            Services.Attach(AssociatedObject);
        }

        protected override void OnDetaching()
        {
            // Services are detached before base.OnDetaching runs, while AssociatedObject is still
            // set.
            Services.Detach();
            base.OnDetaching();
        }

        /// <summary>
        /// Unsubscribes from the old source before subscribing to the new one, so a DataContext
        /// change moves the handler instead of leaving it on both.
        /// </summary>
        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as InteractionServiceManager)?.Let(_ =>
            {
                (e.OldValue as IInteractionServiceRequester)?.Let(source => source.ServiceRequested -= _.SourceOnServiceRequested);
                (e.NewValue as IInteractionServiceRequester)?.Let(source => source.ServiceRequested += _.SourceOnServiceRequested);
            });
        }

        /// <summary>
        /// The first service that returns a response answers the request.
        /// </summary>
        private void SourceOnServiceRequested(object sender, InteractionServiceRequestedEventArgs e)
        {
            // Order in Services sets priority. When no service answers, Response is left
            // unchanged, which is null unless another handler set it.
            foreach (InteractionService service in Services)
            {
                var response = service.Execute(e.Request);
                if (response != null)
                {
                    e.Response = response;
                    return;
                }
            }
        }
    }
}
