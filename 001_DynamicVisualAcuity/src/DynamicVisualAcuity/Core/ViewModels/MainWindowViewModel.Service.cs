using System;
using Gazette.Windows.Interactivity;

namespace DynamicVisualAcuity.Core.ViewModels
{
	public partial class MainWindowViewModel : IInteractionServiceRequester
	{
		/// <summary>
		/// サービスが要求されたときに発生します。
		/// </summary>
		public event EventHandler<InteractionServiceRequestedEventArgs> ServiceRequested;

		/// <summary>
		/// サービスを要求して、その応答を返します。
		/// </summary>
		internal IInteractionServiceResponse RaiseServiceRequested(IInteractionServiceRequest request)
		{
			var e = new InteractionServiceRequestedEventArgs(request);

			ServiceRequested?.Invoke(this, e);

			// Null when no service of the view answered.
			return e.Response;
		}
	}
}
