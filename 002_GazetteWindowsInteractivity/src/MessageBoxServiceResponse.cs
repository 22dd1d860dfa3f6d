/*
 * Holds the MessageBoxResult returned by MessageBox.Show, set once in the constructor.
 */
using System.Windows;

namespace Gazette.Windows.Interactivity
{
    public class MessageBoxServiceResponse : IInteractionServiceResponse
    {
        public MessageBoxServiceResponse(MessageBoxResult result)
        {
            Result = result;
        }

        public MessageBoxResult Result { get; }
    }
}
