/*
 * Base class, open only to subclasses, for items of InteractionBehaviorCollection.
 */
namespace Gazette.Windows.Interactivity
{
    public class InteractionBehavior : AttachableObject
    {
        protected InteractionBehavior()
        {
        }
    }
}
