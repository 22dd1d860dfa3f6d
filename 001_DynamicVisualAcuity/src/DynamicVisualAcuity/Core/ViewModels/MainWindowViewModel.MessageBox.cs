/*
 * Asks the view through a service request for a Yes/No warning box and returns true only when the
 * answer is Yes. Any other result, such as closing the box, gives false.
 */
using System.Windows;
using Gazette.Windows.Interactivity;

namespace DynamicVisualAcuity.Core.ViewModels
{
	public partial class MainWindowViewModel
	{
		/// <summary>
		/// メッセージボックスを表示します。
		/// </summary>
		internal bool ShowMessageBox(string message, string caption)
		{
			var request = new MessageBoxServiceRequest();
			request.Message = message;
			request.Caption = caption;
			request.Button = MessageBoxButton.YesNo;
			request.Icon = MessageBoxImage.Exclamation;

			var response = (MessageBoxServiceResponse)RaiseServiceRequested(request);

			return response.Result == MessageBoxResult.Yes;
		}
	}
}
