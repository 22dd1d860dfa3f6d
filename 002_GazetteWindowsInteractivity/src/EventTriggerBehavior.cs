/*
 * Runs a list of trigger actions whenever a named event fires on a source object. SourceObject is
 * bound one-way to the behavior's own AssociatedObject, and EventName defaults to Loaded. A change
 * to either removes the current handler and hooks the event again by reflection. The handler runs
 * the actions only while the behavior is attached, passing them the event arguments. Attaching and
 * detaching the behavior carry the Actions collection along to the same element.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Gazette.Windows.Interactivity
{
    /// <summary>
    /// Child elements in markup go into Actions.
    /// </summary>
    [ContentProperty("Actions")]
    public sealed class EventTriggerBehavior : InteractionBehavior
    {
        public static readonly DependencyProperty SourceObjectProperty =
            DependencyProperty.Register(
                "SourceObject",
                typeof(object),
                typeof(EventTriggerBehavior),
                new FrameworkPropertyMetadata(null, OnSourceObjectPropertyChanged));
        public object SourceObject
        {
            get { return GetValue(SourceObjectProperty); }
            set { SetValue(SourceObjectProperty, value); }
        }

        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.Register(
                "EventName",
                typeof(string),
                typeof(EventTriggerBehavior),
                new FrameworkPropertyMetadata("Loaded", OnEventNamePropertyChanged));
        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }
        /// <summary>
        /// The event and delegate currently hooked; both are needed to unhook, and both are null
        /// when nothing is hooked.
        /// </summary>
        private EventInfo _eventInfo;
        private Delegate _eventHandler;

        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "Actions",
                typeof(InteractionTriggerActionCollection),
                typeof(EventTriggerBehavior),
                new FrameworkPropertyMetadata());
        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        public InteractionTriggerActionCollection Actions
        {
            get { return (InteractionTriggerActionCollection)GetValue(ActionsProperty); }
            private set { SetValue(ActionsPropertyKey, value); }
        }

        /// <summary>
        /// Setting SourceObject directly replaces this binding, so the event is then read from that
        /// other object.
        /// </summary>
        public EventTriggerBehavior()
        {
            Actions = new InteractionTriggerActionCollection();
            Binding binding = new Binding
            {
                Source = this,
                Mode = BindingMode.OneWay,
                Path = new PropertyPath("AssociatedObject")
            };
            BindingOperations.SetBinding(this, SourceObjectProperty, binding);
        }

        /// <summary>
        /// Actions attach after the base, and on detaching they let go before it.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            Actions.Attach(AssociatedObject);
        }

        protected override void OnDetaching()
        {
            Actions.Detach();
            base.OnDetaching();
        }

        private static void OnSourceObjectPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EventTriggerBehavior)?.Let(_ =>
            {
                _.OnSourceObjectChanged(e.OldValue, e.NewValue);
            });
        }

        private static void OnEventNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EventTriggerBehavior)?.Let(_ =>
            {
                _.OnEventNameChanged((string)e.OldValue, (string)e.NewValue);
            });
        }

        private void OnSourceObjectChanged(object oldValue, object newValue)
        {
            DetachEventHandlerFrom(oldValue);
            AttachEventHandlerTo(newValue);
        }

        /// <summary>
        /// The old name is not needed, because the stored event info says which event to unhook.
        /// </summary>
        private void OnEventNameChanged(string oldValue, string newValue)
        {
            DetachEventHandlerFrom(SourceObject);
            AttachEventHandlerTo(SourceObject);
        }

        private void AttachEventHandlerTo(object sourceObject)
        {
            if (sourceObject == null)
            {
                return;
            }
            // Only public events of the runtime type are searched; if none matches, nothing is
            // hooked and Actions never run for that source.
            foreach (var eventInfo in sourceObject.GetType().GetEvents())
            {
                if (eventInfo.Name == EventName)
                {
                    _eventInfo = eventInfo;
                    break;
                }
            }
            if (_eventInfo != null)
            {
                MethodInfo method = typeof(EventTriggerBehavior).GetTypeInfo().GetDeclaredMethod(nameof(SourceObjectOnEvent));
                // The delegate targets SourceObjectOnEvent with the event's own handler type,
                // which works for handlers with two reference-type parameters and no return value,
                // such as RoutedEventHandler.
                _eventHandler = method.CreateDelegate(_eventInfo.EventHandlerType, this);
                _eventInfo.AddEventHandler(sourceObject, _eventHandler);
            }
        }

        private void DetachEventHandlerFrom(object sourceObject)
        {
            if (_eventInfo != null && _eventHandler != null)
            {
                _eventInfo.RemoveEventHandler(sourceObject, _eventHandler);
                _eventInfo = null;
                _eventHandler = null;
            }
        }

        /// <summary>
        /// The second argument is the event's args object, handed to each action as its parameter.
        /// </summary>
        private void SourceObjectOnEvent(object sender, object parameter)
        {
            if (AssociatedObject != null)
            {
                Actions.Execute(parameter);
            }
        }
    }
}
