// Stand-in for FolderSelect (FolderSelectDialog): a folder picker over WPF's Microsoft.Win32.OpenFolderDialog.
using System;
using Microsoft.Win32;

namespace FolderSelect
{
    public class FolderSelectDialog
    {
        private readonly OpenFolderDialog dialog = new OpenFolderDialog();

        public string Title
        {
            get { return dialog.Title; }
            set { dialog.Title = value; }
        }

        public string InitialDirectory
        {
            get { return dialog.InitialDirectory; }
            set { dialog.InitialDirectory = value; }
        }

        /// <summary>The chosen folder's full path.</summary>
        public string FileName
        {
            get { return dialog.FolderName; }
        }

        /// <summary>True when a folder was chosen. The dialog takes the active window as owner; the handle is not used.</summary>
        public bool ShowDialog(IntPtr hWndOwner)
        {
            return dialog.ShowDialog() == true;
        }
    }
}
