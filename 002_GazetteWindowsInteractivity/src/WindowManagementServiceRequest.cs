/*
 * Names the window action that a WindowManagementService request should perform.
 */
namespace Gazette.Windows.Interactivity
{
    public class WindowManagementServiceRequest : IInteractionServiceRequest
    {
        public WindowManagementAction Action { get; set; }
    }
}
