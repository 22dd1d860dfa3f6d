/*
 * A public collection of InteractionServiceManager objects; its internal constructor keeps
 * creation inside this assembly.
 */
namespace Gazette.Windows.Interactivity
{
    public sealed class InteractionServiceManagerCollection : AttachableObjectCollection<InteractionServiceManager>
    {
        /// <summary>
        /// Instances come from Interaction.GetServiceManagers.
        /// </summary>
        internal InteractionServiceManagerCollection()
        {
        }
    }
}
