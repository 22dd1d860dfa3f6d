/*
 * Trigger action collection that runs every action with one parameter.
 */
namespace Gazette.Windows.Interactivity
{
    public sealed class InteractionTriggerActionCollection : AttachableObjectCollection<InteractionTriggerAction>
    {
        internal InteractionTriggerActionCollection()
        {
        }

        /// <summary>
        /// Actions run in collection order; an exception from one stops the rest.
        /// </summary>
        internal void Execute(object parameter)
        {
            foreach (InteractionTriggerAction action in this)
            {
                action.Execute(parameter);
            }
        }
    }
}
