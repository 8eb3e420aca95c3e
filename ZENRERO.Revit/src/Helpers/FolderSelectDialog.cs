using System;
using System.Windows.Forms;

namespace ZENRERO.Revit.Helpers
{
    /// <summary>
    /// Folder picker over the WinForms FolderBrowserDialog. FileName holds the chosen folder after
    /// ShowDialog returns true.
    /// </summary>
    public class FolderSelectDialog
    {
        public string Title { get; set; } = "";
        public string InitialDirectory { get; set; } = "";
        public string FileName { get; set; } = "";

        /// <summary>
        /// owner is a native window handle; IntPtr.Zero shows the dialog without an owner.
        /// </summary>
        public bool ShowDialog(IntPtr owner)
        {
            Logger.LogDebug("FolderSelectDialog.ShowDialog");

            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = Title;
                dialog.SelectedPath = InitialDirectory;
                dialog.ShowNewFolderButton = true;

                DialogResult result = owner == IntPtr.Zero ? dialog.ShowDialog() : dialog.ShowDialog(new OwnerWindow(owner));
                if (result != DialogResult.OK) return false;

                FileName = dialog.SelectedPath;
                return true;
            }
        }

        private class OwnerWindow : IWin32Window
        {
            public OwnerWindow(IntPtr handle) { Handle = handle; }
            public IntPtr Handle { get; }
        }
    }
}
