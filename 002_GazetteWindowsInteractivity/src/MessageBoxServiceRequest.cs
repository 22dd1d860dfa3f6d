/*
 * Carries the text, caption, button set and icon that MessageBoxService passes straight to
 * MessageBox.Show.
 */
using System.Windows;

namespace Gazette.Windows.Interactivity
{
    public class MessageBoxServiceRequest : IInteractionServiceRequest
    {
        public string Message { get; set; }
        public string Caption { get; set; }
        public MessageBoxButton Button { get; set; }
        public MessageBoxImage Icon { get; set; }
    }
}
