namespace Gazette.Windows.Interactivity
{
    /// <summary>
    /// Marks a request that a view model hands to the view's services.
    /// </summary>
    public interface IInteractionServiceRequest
    {
    }
}
