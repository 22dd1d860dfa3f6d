/*
 * Wraps the true or false outcome of a navigation request; the value is set once in the
 * constructor and cannot change.
 */
namespace Gazette.Windows.Interactivity
{
    public class NavigationServiceResponse : IInteractionServiceResponse
    {
        public NavigationServiceResponse(bool result)
        {
            Result = result;
        }

        /// <summary>
        /// Whether the navigation started.
        /// </summary>
        public bool Result { get; }
    }
}
