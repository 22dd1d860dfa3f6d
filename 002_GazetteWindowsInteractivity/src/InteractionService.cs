/*
 * Base for attachable services; subclasses turn a request into a response in Execute.
 */
namespace Gazette.Windows.Interactivity
{
    public abstract class InteractionService : AttachableObject
    {
        protected InteractionService()
        {
        }

        protected internal abstract IInteractionServiceResponse Execute(IInteractionServiceRequest request);
    }
}
