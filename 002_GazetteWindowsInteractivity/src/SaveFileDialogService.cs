/*
 * Handles save file requests: it copies the request's options onto a SaveFileDialog, shows the
 * dialog modally and returns the dialog result together with the file name.
 */
using System.Windows;
using Microsoft.Win32;

namespace Gazette.Windows.Interactivity
{
    /// <summary>
    /// Shows a save file dialog owned by the window of the associated object.
    /// </summary>
    public class SaveFileDialogService : InteractionService
    {
        public SaveFileDialogService()
        {
        }

        protected internal override IInteractionServiceResponse Execute(IInteractionServiceRequest request)
        {
            // A request of any other type gets a null response, not an exception.
            SaveFileDialogServiceRequest saveFileDialogServiceRequest = request as SaveFileDialogServiceRequest;
            if (saveFileDialogServiceRequest == null)
            {
                return null;
            }
            var dialog = new SaveFileDialog
            {
                AddExtension = saveFileDialogServiceRequest.AddExtension,
                DefaultExt = saveFileDialogServiceRequest.DefaultExt,
                Filter = saveFileDialogServiceRequest.Filter,
                OverwritePrompt = saveFileDialogServiceRequest.OverwritePrompt
            };
            // With no enclosing window the dialog opens without an owner. FileName is returned
            // whatever the result, so callers should check Result before using it.
            Window window = Window.GetWindow(AssociatedObject);
            bool? result = window != null ? dialog.ShowDialog(window) : dialog.ShowDialog();
            return new SaveFileDialogServiceResponse(result, dialog.FileName);
        }
    }
}
