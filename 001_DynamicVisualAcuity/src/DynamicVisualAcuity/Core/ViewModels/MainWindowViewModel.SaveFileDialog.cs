/*
 * Asks the view for a save dialog that appends the given default extension and prompts before
 * overwriting. Returns the chosen path, or null when the dialog result is not true.
 */
using Gazette.Windows.Interactivity;

namespace DynamicVisualAcuity.Core.ViewModels
{
	public partial class MainWindowViewModel
	{
		/// <summary>
		/// ファイル保存ダイアログを表示します。
		/// </summary>
		internal string ShowSaveFileDialog(string extension, string filter)
		{
			var request = new SaveFileDialogServiceRequest();

			request.AddExtension = true;
			request.DefaultExt = extension;
			request.Filter = filter;
			request.OverwritePrompt = true;

			var response = (SaveFileDialogServiceResponse)RaiseServiceRequested(request);

			return response.Result == true ? response.FileName : null;
		}
	}
}
