/*
 * Carries the Uri to navigate to as a service request.
 */
using System;

namespace Gazette.Windows.Interactivity
{
    public class NavigationServiceRequest : IInteractionServiceRequest
    {
        public Uri SourceUri { get; set; }
    }
}
