// Stand-in for Microsoft.WindowsAPICodePack.Dialogs' CommonOpenFileDialog, which no package
// registry serves: it hands on to WPF's own OpenFolderDialog and OpenFileDialog.
using System;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel,
    }

    public class CommonOpenFileDialog : IDisposable
    {
        public string Title { get; set; }
        public bool RestoreDirectory { get; set; }
        public bool IsFolderPicker { get; set; }
        public string DefaultExtension { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                var folderDialog = new Microsoft.Win32.OpenFolderDialog() { Title = Title };
                if (folderDialog.ShowDialog() != true)
                    return CommonFileDialogResult.Cancel;
                FileName = folderDialog.FolderName;
            }
            else
            {
                // The save button picks its file here too, so a name that does not exist yet is
                // accepted.
                var fileDialog = new Microsoft.Win32.OpenFileDialog()
                {
                    Title = Title,
                    RestoreDirectory = RestoreDirectory,
                    CheckFileExists = false,
                    DefaultExt = DefaultExtension,
                };
                if (fileDialog.ShowDialog() != true)
                    return CommonFileDialogResult.Cancel;
                FileName = fileDialog.FileName;
            }
            return CommonFileDialogResult.Ok;
        }

        public void Dispose()
        {
        }
    }
}
