/*
 * Extends Caliburn.Micro's window manager with one modeless notification window, message boxes and
 * file open/save dialogs. Only one notification exists at a time. Its view model and context are
 * kept in fields so CloseNotification can find the same view again, and while it is shown its
 * owner window is disabled to block input. The file helpers turn a suggested path into the
 * dialog's starting folder and file name, and return results as FilePath values. Callback
 * overloads run only when the user confirms.
 */
using System;
using System.Linq;
using NetPerf.Common;
using Netperf_UI.ViewModels;
using System.Windows;
using Microsoft.Win32;
using System.IO;
using Caliburn.Micro;

namespace Netperf_UI
{
    class WindowManagerEx : Caliburn.Micro.WindowManager, IWindowManagerEx
    {
        private Caliburn.Micro.IScreen _notificationWin;
        private object _notificationContext;

        #region IWindowManagerEx

        public void ShowNotification(string message, string title = null, object context = null)
        {
            // Closing first re-enables the previous owner and clears the fields. Without this, a
            // second call would leave the earlier window open and its owner disabled with nothing
            // left to restore it.
            CloseNotification(); //make sure everything is satisfied before creating new win

            _notificationContext = context;
            _notificationWin = new MessageWindowVM(message, title);

            // The window is created as a dialog so Caliburn assigns an owner, yet Show rather than
            // ShowDialog keeps it modeless. Disabling the owner supplies the blocking instead.
            var win = CreateWindow(_notificationWin, true, _notificationContext);
            var owner = InferOwnerOf(win);
            if (owner != null)
                owner.IsEnabled = false;

            win.Show();
        }

        public void CloseNotification()
        {
            if (_notificationWin != null)
            {
                // The view model is deactivated and closed before its window. The view is looked
                // up with the same context used at creation so the matching window is found.
                _notificationWin.Deactivate(true);
                var win = ((Caliburn.Micro.IViewAware)_notificationWin).GetView(_notificationContext) as Window;
                if (win != null)
                {
                    var owner = InferOwnerOf(win);
                    // Re-enabling before closing lets the owner take focus back once the
                    // notification goes away.
                    if (owner != null)
                        owner.IsEnabled = true;
                    win.Close();
                }
                // The fields are cleared even when no window was found, so a later call does
                // nothing.
                _notificationWin = null;
                _notificationContext = null;
            }
        }

        public void ShowMessage(string message, object viewModel = null, object context = null)
        {
            // The box is owned by the view model's window only if the model is view-aware and its
            // view for this context is a Window. Otherwise the box appears unowned.
            var viewAwareVM = viewModel as Caliburn.Micro.IViewAware;
            if (viewAwareVM != null)
            {
                var view = viewAwareVM.GetView(context) as Window;
                if (view != null)
                {
                    MessageBox.Show(view, message);
                    return;
                }
            }
            MessageBox.Show(message);
        }

        public void PickAFile(string originalPath, string filterFormat, Action<string> resultAssigner, string title = "Choose file(s) to open")
        {
            // This allows a single selection only. On cancel, OpenFiles returns an empty array and
            // the callback is skipped.
            var files = OpenFiles(title, false, originalPath, filterFormat);
            if (files.Length > 0)
                resultAssigner(files[0].FullPath);
        }

        public FilePath[] OpenFiles(string title = "Choose file(s) to open", bool canChooseMultiple = false, string originalPath = null, string filterFormat = "All Files (*.*)|*.*")
        {
            // A path with an extension is treated as a file and its folder is used; otherwise the
            // whole path is the folder. For example, C:\data\run.xml starts in C:\data, and
            // C:\data starts in C:\data. A blank path gives null, so the dialog uses its default
            // folder.
            var initDir = String.IsNullOrWhiteSpace(originalPath) ? null : Path.HasExtension(originalPath) ? Path.GetDirectoryName(originalPath) : originalPath;

            var f = new OpenFileDialog()
                    {
                        AddExtension = true,
                        CheckFileExists = true,
                        CheckPathExists = true,
                        RestoreDirectory = true,
                        Multiselect = canChooseMultiple,
                        Title = title,
                        InitialDirectory = initDir,
                        Filter = filterFormat
                    };

            // ShowDialog returns a nullable bool, and both null and false count as cancel.
            if (f.ShowDialog() ?? false)
                return f.FileNames.Select(n => FilePath.Parse(n)).ToArray();

            return new FilePath[0];
        }

        public void SaveFile(Action<FilePath> performSaveWork, string filterFormat = "All Files (*.*)|*.*", string suggestedPath = null, string title = "Save a File")
        {
            var result = SaveFile(suggestedPath, filterFormat, title);
            // A null result means the user cancelled, so no save work runs.
            if (result != null)
                performSaveWork(result);
        }

        public FilePath SaveFile(string suggestedPath = null, string filterFormat = "All Files (*.*)|*.*", string title = "Save a File")
        {
            var initDir = String.IsNullOrWhiteSpace(suggestedPath) ? null : Path.HasExtension(suggestedPath) ? Path.GetDirectoryName(suggestedPath) : suggestedPath;
            var initFile = String.IsNullOrWhiteSpace(suggestedPath) ? null : Path.HasExtension(suggestedPath) ? Path.GetFileName(suggestedPath) : null;

            // The existence checks are off so new file names and folders are accepted.
            // OverwritePrompt still asks before replacing an existing file.
            var d = new SaveFileDialog()
                    {
                        CheckFileExists = false,
                        CheckPathExists = false,
                        CreatePrompt = false,
                        Filter = filterFormat,
                        InitialDirectory = initDir,
                        RestoreDirectory = true,
                        OverwritePrompt = true,
                        Title = title,
                        FileName = initFile
                    };

            if (d.ShowDialog() ?? false)
                return FilePath.Parse(d.FileName);

            return null;
        }
        #endregion
    }
}
