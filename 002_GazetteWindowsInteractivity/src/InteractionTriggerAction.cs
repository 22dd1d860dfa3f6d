/*
 * Base for attachable actions that a trigger runs with a parameter through Execute.
 */
namespace Gazette.Windows.Interactivity
{
    public abstract class InteractionTriggerAction : AttachableObject
    {
        protected internal abstract void Execute(object parameter);

        protected InteractionTriggerAction()
        {
        }
    }
}
