using System.Windows;

namespace Gazette.Windows.Interactivity
{
    /// <summary>
    /// Acts on the Window that contains the associated object, as ManageWindowTriggerAction does.
    /// </summary>
    public class WindowManagementService : InteractionService
    {
        public WindowManagementService()
        {
        }

        /// <summary>
        /// Returns null when the request is not a WindowManagementServiceRequest or the associated
        /// object is not inside a Window.
        /// </summary>
        protected internal override IInteractionServiceResponse Execute(IInteractionServiceRequest request)
        {
            WindowManagementServiceRequest windowManagementServiceRequest = request as WindowManagementServiceRequest;
            if (windowManagementServiceRequest == null)
            {
                return null;
            }
            Window window = Window.GetWindow(AssociatedObject);
            if (window == null)
            {
                return null;
            }
            switch (windowManagementServiceRequest.Action)
            {
                case WindowManagementAction.Close:
                    window.Close();
                    break;
            }
            return new WindowManagementServiceResponse();
        }
    }
}
