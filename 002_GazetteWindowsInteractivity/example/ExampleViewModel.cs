using System;
using System.Windows.Input;
using Gazette.Windows.Input;

namespace Gazette.Windows.Interactivity.Example
{
    /// <summary>
    /// Asks the view's NavigationService, through the service manager on the Frame, to show a page.
    /// </summary>
    public class ExampleViewModel : IInteractionServiceRequester
    {
        public event EventHandler<InteractionServiceRequestedEventArgs> ServiceRequested;

        public ICommand NavigateCommand { get; }

        public ExampleViewModel()
        {
            NavigateCommand = new RelayCommand(() =>
            {
                var request = new NavigationServiceRequest { SourceUri = new Uri("Page1.xaml", UriKind.Relative) };
                ServiceRequested?.Invoke(this, new InteractionServiceRequestedEventArgs(request));
            });
        }
    }
}
