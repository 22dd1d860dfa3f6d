/*
 * Carries the SaveFileDialog options that SaveFileDialogService copies one for one onto the
 * dialog.
 */
namespace Gazette.Windows.Interactivity
{
    public class SaveFileDialogServiceRequest : IInteractionServiceRequest
    {
        public bool AddExtension { get; set; }
        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public bool OverwritePrompt { get; set; }
    }
}
