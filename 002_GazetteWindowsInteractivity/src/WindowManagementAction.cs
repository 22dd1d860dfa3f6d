/*
 * Lists the actions a window management request can ask for.
 */
namespace Gazette.Windows.Interactivity
{
    public enum WindowManagementAction
    {
        Close
    }
}
