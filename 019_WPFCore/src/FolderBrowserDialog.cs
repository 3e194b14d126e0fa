/*
 * Lets the user pick a folder, using the shell item dialog in folder-picking mode on Windows Vista
 * or later and the older browse-for-folder dialog otherwise. SelectedPath works both ways: before
 * showing it names the starting folder, and after a successful pick it receives the chosen path.
 * The newer dialog gives true for a pick and false for a cancel; the older dialog's own result is
 * passed through unchanged.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using WELTETIX.WPFCore.Shell;

namespace WELTETIX.WPFCore
{
    public class FolderBrowserDialog
    {
        #region Properties
        [Localizable(false)]
        [Category("Folder Browsing")]
        [Browsable(true)]
        public string SelectedPath { get; set; }

        [Category("Folder Browsing")]
        [Localizable(false)]
        [Browsable(true)]
        public string Title { get; set; }

        [Browsable(true)]
        [Category("Folder Browsing")]
        [DefaultValue(true)]
        [Localizable(false)]
        public bool ShowNewFolderButton { get; set; }
        #endregion

        public Nullable<Boolean> ShowDialog()
        {
            return ShowDialog((Window)null);
        }
        public Nullable<Boolean> ShowDialog(System.Windows.Window owner)
        {
            IntPtr hWndOwner = IntPtr.Zero;
            if (owner != null)
            {
                // WindowInteropHelper.Handle is zero until the owner has a native window, so an
                // owner not yet shown gives an unowned dialog.
                hWndOwner = new WindowInteropHelper(owner).Handle;
            }

            if (OSVersionUtil.IsWindowsVistaOrBetter)
            {
                return ShowDialogVistaStyle(hWndOwner);
            }
            return ShowDialogOldStyle(hWndOwner);
        }

        private bool ShowDialogVistaStyle(IntPtr owner)
        {
            IFileDialog dialog = null;
            try
            {
                dialog = new NativeFileOpenDialog();

                SetDialogProperties(dialog);

                // Show is modal; a negative HRESULT marks failure or cancellation, handled just
                // below.
                int hr = dialog.Show(owner);
                if (hr < 0)
                {
                    const int HR_ERROR_CANCELLED = unchecked((int)0x800704C7); // * HRESULT_FROM_WIN32(ERROR_CANCELLED) http://support.microsoft.com/kb/99010
                    // user cancelled
                    if (hr == HR_ERROR_CANCELLED)
                        return false;
                    // processing error - e.g. "user clicked network drive that is not connected"
                    throw Marshal.GetExceptionForHR(hr);
                }

                // user selected something.
                IShellItem item;
                dialog.GetResult(out item);

                string name;
                // SIGDN_FILESYSPATH asks for a plain file system path, matching the
                // FOS_FORCEFILESYSTEM option set in SetDialogProperties.
                item.GetDisplayName(SIGDN.SIGDN_FILESYSPATH, out name);
                SelectedPath = name;
                return true;

            }
            finally
            {
                // Runs on every exit, including the cancel return and thrown HRESULT exceptions,
                // so the COM dialog is released each time.
                if (dialog != null) Marshal.FinalReleaseComObject(dialog);
            }
        }

        private void SetDialogProperties(IFileDialog dialog)
        {
            // An empty Title leaves the dialog's own default caption.
            if (!string.IsNullOrEmpty(Title))
            {
                dialog.SetTitle(Title);
            }

            // add folder picking options
            dialog.SetOptions (FOS.FOS_PICKFOLDERS | FOS.FOS_FORCEFILESYSTEM | FOS.FOS_FILEMUSTEXIST);

            // set initial folder to browse to.
            if (!string.IsNullOrEmpty(SelectedPath) && Directory.Exists(SelectedPath))
            {
                // Only an existing directory is passed as the start folder; otherwise the dialog
                // opens at its default location.
                dialog.SetFolder (ShellFunctions.CreateItemFromParsingName (SelectedPath));
            }
        }

        private Nullable<Boolean> ShowDialogOldStyle(IntPtr owner)
        {
            ShellBrowseForFolderDialog d = new WELTETIX.WPFCore.Shell.ShellBrowseForFolderDialog();
            // Restricts the result to file system folders, validates names typed into the edit box
            // and uses the newer resizable layout.
            d.DetailsFlags = ShellBrowseForFolderDialog.BrowseInfoFlag.BIF_RETURNONLYFSDIRS
                | ShellBrowseForFolderDialog.BrowseInfoFlag.BIF_VALIDATE
                | ShellBrowseForFolderDialog.BrowseInfoFlag.BIF_NEWDIALOGSTYLE;
            d.hwndOwner = owner;

            // set initial title
            if (!String.IsNullOrEmpty(Title))
            {
                d.Title = Title;
            }

            // onintialized - update the browse dialog to select the folder we want
            d.OnInitialized += new ShellBrowseForFolderDialog.InitializedHandler(OnShellBrowseForFolderDialogInitialized);

            // show dialog
            Nullable<Boolean> result = d.ShowDialog();

            // ensure the selected path exists
            if (result.HasValue && result.Value && Directory.Exists(d.FullName))
            {
                SelectedPath = d.FullName;
            }
            return result;
        }

        private void OnShellBrowseForFolderDialogInitialized(ShellBrowseForFolderDialog sender, ShellBrowseForFolderDialog.InitializedEventArgs args)
        {
            // Runs once the dialog window exists, using its handle to preselect the current
            // SelectedPath.
            sender.SetSelection(args.hwnd, SelectedPath);
        }
    }
}
