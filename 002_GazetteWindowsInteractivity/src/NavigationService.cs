/*
 * Service that navigates the Frame it is attached to, answering navigation requests.
 */
using System.Windows.Controls;

namespace Gazette.Windows.Interactivity
{
    public class NavigationService : InteractionService
    {
        public NavigationService()
        {
        }

        /// <summary>
        /// Returns null for any other request type or when not attached to a Frame; otherwise it
        /// wraps the result of Frame.Navigate to the request's SourceUri.
        /// </summary>
        protected internal override IInteractionServiceResponse Execute(IInteractionServiceRequest request)
        {
            NavigationServiceRequest navigationServiceRequest = request as NavigationServiceRequest;
            if (navigationServiceRequest == null)
            {
                return null;
            }
            Frame frame = AssociatedObject as Frame;
            if (frame == null)
            {
                return null;
            }
            return new NavigationServiceResponse(frame.Navigate(navigationServiceRequest.SourceUri));
        }
    }
}
