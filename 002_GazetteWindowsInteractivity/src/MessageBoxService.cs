/*
 * Handles message box requests for an interaction service: it takes a MessageBoxServiceRequest,
 * shows the box and wraps the button the user pressed in a MessageBoxServiceResponse.
 */
using System.Windows;

namespace Gazette.Windows.Interactivity
{
    /// <summary>
    /// Shows a message box owned by the window of the associated object.
    /// </summary>
    public class MessageBoxService : InteractionService
    {
        public MessageBoxService()
        {
        }

        protected internal override IInteractionServiceResponse Execute(IInteractionServiceRequest request)
        {
            // A request of any other type gets a null response, not an exception.
            MessageBoxServiceRequest messageBoxServiceRequest = request as MessageBoxServiceRequest;
            if (messageBoxServiceRequest == null)
            {
                return null;
            }
            // Window.GetWindow returns null when the associated object is not inside a window, and
            // the box is then shown without an owner.
            Window window = Window.GetWindow(AssociatedObject);
            MessageBoxResult result = window != null
                ? MessageBox.Show(window, messageBoxServiceRequest.Message, messageBoxServiceRequest.Caption, messageBoxServiceRequest.Button, messageBoxServiceRequest.Icon)
                : MessageBox.Show(messageBoxServiceRequest.Message, messageBoxServiceRequest.Caption, messageBoxServiceRequest.Button, messageBoxServiceRequest.Icon);
            return new MessageBoxServiceResponse(result);
        }
    }
}
