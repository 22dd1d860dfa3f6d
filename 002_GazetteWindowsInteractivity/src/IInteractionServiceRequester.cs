using System;

namespace Gazette.Windows.Interactivity
{
    /// <summary>
    /// A source of service requests, such as a view model. The service manager listens to
    /// ServiceRequested and puts the answer into the event arguments.
    /// </summary>
    public interface IInteractionServiceRequester
    {
        event EventHandler<InteractionServiceRequestedEventArgs> ServiceRequested;
    }

    public class InteractionServiceRequestedEventArgs : EventArgs
    {
        public InteractionServiceRequestedEventArgs(IInteractionServiceRequest request)
        {
            Request = request;
        }

        public IInteractionServiceRequest Request { get; }

        /// <summary>
        /// Stays null when no service answers.
        /// </summary>
        public IInteractionServiceResponse Response { get; set; }
    }
}
