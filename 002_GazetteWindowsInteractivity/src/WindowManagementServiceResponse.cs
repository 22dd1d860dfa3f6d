/*
 * An empty response, returned once the requested window action has run.
 */
namespace Gazette.Windows.Interactivity
{
    public class WindowManagementServiceResponse : IInteractionServiceResponse
    {
    }
}
