/*
 * Behavior collection attached to its element, constructible only inside this assembly.
 */
namespace Gazette.Windows.Interactivity
{
    public sealed class InteractionBehaviorCollection : AttachableObjectCollection<InteractionBehavior>
    {
        internal InteractionBehaviorCollection()
        {
        }
    }
}
