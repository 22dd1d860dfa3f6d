namespace Gazette.Windows.Interactivity
{
    public class SaveFileDialogServiceResponse : IInteractionServiceResponse
    {
        public SaveFileDialogServiceResponse(bool? result, string fileName)
        {
            Result = result;
            FileName = fileName;
        }

        /// <summary>
        /// True when the user chose a file.
        /// </summary>
        public bool? Result { get; }
        public string FileName { get; }
    }
}
