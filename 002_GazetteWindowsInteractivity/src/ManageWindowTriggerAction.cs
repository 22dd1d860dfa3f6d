/*
 * Trigger action that applies Action to the window holding its AssociatedObject, found when
 * Execute runs.
 */
using System.Windows;

namespace Gazette.Windows.Interactivity
{
    public sealed class ManageWindowTriggerAction : InteractionTriggerAction
    {
        public static readonly DependencyProperty ActionProperty =
            DependencyProperty.Register(
                "Action",
                typeof(WindowManagementAction),
                typeof(ManageWindowTriggerAction));
        public WindowManagementAction Action
        {
            get => (WindowManagementAction)GetValue(ActionProperty);
            set => SetValue(ActionProperty, value);
        }

        public ManageWindowTriggerAction()
        {
        }

        protected internal override void Execute(object parameter)
        {
            // With no hosting window, nothing happens.
            Window window = Window.GetWindow(AssociatedObject);
            if (window == null)
            {
                return;
            }
            // Close is the only handled action; any other value is ignored.
            switch (Action)
            {
                case WindowManagementAction.Close:
                    window.Close();
                    break;
            }
        }
    }
}
