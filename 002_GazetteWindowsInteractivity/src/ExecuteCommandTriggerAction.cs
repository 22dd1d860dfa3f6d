/*
 * Trigger action that runs a bound ICommand with the trigger's parameter.
 */
using System.Windows;
using System.Windows.Input;

namespace Gazette.Windows.Interactivity
{
    public sealed class ExecuteCommandTriggerAction : InteractionTriggerAction
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(
                "Command",
                typeof(ICommand),
                typeof(ExecuteCommandTriggerAction));
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public ExecuteCommandTriggerAction()
        {
        }

        /// <summary>
        /// When Command is null or CanExecute returns false for this parameter, the trigger does
        /// nothing and raises no error.
        /// </summary>
        protected internal override void Execute(object parameter)
        {
            if (Command != null && Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }
    }
}
