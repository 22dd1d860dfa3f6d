/*
 * Holds a manager's services; only this assembly can create one.
 */
namespace Gazette.Windows.Interactivity
{
    public sealed class InteractionServiceCollection : AttachableObjectCollection<InteractionService>
    {
        internal InteractionServiceCollection()
        {
        }
    }
}
