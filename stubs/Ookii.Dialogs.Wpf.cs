// Stand-in for the Ookii.Dialogs.Wpf package, which NuGet does not serve here. It holds only the
// members that LanreMex calls: the folder dialog hands on to WinForms' FolderBrowserDialog, and
// Win32Resources reads a module's string table through the Win32 API.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; }
        public string SelectedPath { get; set; }

        /// <summary>
        /// Always shows the WinForms FolderBrowserDialog, unlike the Ookii class, which shows the
        /// Vista-style folder picker on systems that support it and falls back to the older dialog
        /// only on those that don't.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = Description;
                dialog.SelectedPath = SelectedPath;
                System.Windows.Forms.NativeWindow ownerWindow = new System.Windows.Forms.NativeWindow();
                ownerWindow.AssignHandle(new WindowInteropHelper(owner).Handle);
                try
                {
                    if (dialog.ShowDialog(ownerWindow) != System.Windows.Forms.DialogResult.OK)
                        return false;
                    SelectedPath = dialog.SelectedPath;
                    return true;
                }
                finally
                {
                    ownerWindow.ReleaseHandle();
                }
            }
        }
    }
}

namespace Ookii.Dialogs.Wpf.Interop
{
    internal class Win32Resources
    {
        private const uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;
        private readonly IntPtr module;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string fileName, IntPtr file, uint flags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int LoadString(IntPtr instance, uint id, StringBuilder buffer, int bufferSize);

        public Win32Resources(string module)
        {
            this.module = LoadLibraryEx(module, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
            if (this.module == IntPtr.Zero)
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        }

        public string LoadString(uint id)
        {
            StringBuilder buffer = new StringBuilder(2048);
            if (LoadString(module, id, buffer, buffer.Capacity) == 0)
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            return buffer.ToString();
        }

        public string FormatString(uint id, params string[] args)
        {
            string text = LoadString(id);
            // Highest numbers first, so %1 does not eat the start of %10.
            for (int i = args.Length; i > 0; i--)
                text = text.Replace("%" + i, args[i - 1]);
            return text;
        }
    }
}
