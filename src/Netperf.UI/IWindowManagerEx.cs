using System;
using NetPerf.Common;

namespace Netperf_UI
{
    /// <summary>
    /// The window services the view models use: Caliburn's windows and dialogs, plus a
    /// notification window, message boxes and the file dialogs.
    /// </summary>
    interface IWindowManagerEx : Caliburn.Micro.IWindowManager
    {
        /// <summary>
        /// Shows a message in a window of its own and disables its owner until
        /// <see cref="CloseNotification" />.
        /// </summary>
        void ShowNotification(string message, string title = null, object context = null);

        /// <summary>
        /// Closes the window of <see cref="ShowNotification" />, if any, and enables its owner again.
        /// </summary>
        void CloseNotification();

        /// <summary>
        /// Shows a message box, owned by the view model's window when it has one.
        /// </summary>
        void ShowMessage(string message, object viewModel = null, object context = null);

        /// <summary>
        /// Lets the user choose one file and hands its full path to <paramref name="resultAssigner" />.
        /// </summary>
        void PickAFile(string originalPath, string filterFormat, Action<string> resultAssigner, string title = "Choose file(s) to open");

        /// <summary>
        /// Lets the user choose existing files; none when cancelled.
        /// </summary>
        FilePath[] OpenFiles(string title = "Choose file(s) to open", bool canChooseMultiple = false, string originalPath = null, string filterFormat = "All Files (*.*)|*.*");

        /// <summary>
        /// Lets the user choose a file to save to and hands it to <paramref name="performSaveWork" />;
        /// nothing when cancelled.
        /// </summary>
        void SaveFile(Action<FilePath> performSaveWork, string filterFormat = "All Files (*.*)|*.*", string suggestedPath = null, string title = "Save a File");

        /// <summary>
        /// Lets the user choose a file to save to; null when cancelled.
        /// </summary>
        FilePath SaveFile(string suggestedPath = null, string filterFormat = "All Files (*.*)|*.*", string title = "Save a File");
    }
}
