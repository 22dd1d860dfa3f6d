namespace Gazette.Windows.Interactivity
{
    /// <summary>
    /// Marks the answer of a service to a request.
    /// </summary>
    public interface IInteractionServiceResponse
    {
    }
}
