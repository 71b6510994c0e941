/*
 * Opens Windows Explorer with given files or folders selected, and runs an external command on a
 * path. Paths are checked against the file system and grouped by parent directory. For each
 * parent, the folder is parsed into a shell item ID list (PIDL) through the desktop IShellFolder,
 * bound to its own IShellFolder, and each child name is parsed relative to it.
 * SHOpenFolderAndSelectItems then opens the folder with those items selected. Every PIDL created
 * on that path is released with ILFree in finally blocks, so the caller owns nothing afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace talnenia.Common
{
    public static class ShellHelpers
    {
        /// <summary>
        /// Kept in a static field because BindToObject takes the IID by ref, which needs assignable
        /// storage; it asks for the bound object as IShellFolder.
        /// </summary>
        internal static Guid IID_IShellFolder = typeof(NativeMethods.IShellFolder).GUID;

        /// <summary>
        /// Returns a PIDL relative to parent that the caller must free with ILFree; attributes 0
        /// requests no attribute query and the eaten character count is not used.
        /// </summary>
        internal static IntPtr GetSubPIDL(NativeMethods.IShellFolder parent, string name)
        {
            uint cEaten, attributes = 0;
            IntPtr pidl;
            parent.ParseDisplayName(IntPtr.Zero, null, name, out cEaten, out pidl, ref attributes);
            return pidl;
        }

        /// <summary>
        /// Parsing against the desktop folder yields a full PIDL for an absolute file system path.
        /// </summary>
        internal static IntPtr GetDesktopItemPIDL(string path)
        {
            return GetSubPIDL(NativeMethods.SHGetDesktopFolder(), path);
        }

        internal static NativeMethods.IShellFolder GetSubFolder(NativeMethods.IShellFolder parent, IntPtr pidl)
        {
            NativeMethods.IShellFolder folder;
            // Turns a failing HRESULT from BindToObject into a managed exception instead of
            // returning a null folder.
            Marshal.ThrowExceptionForHR(
                parent.BindToObject(pidl, null, ref IID_IShellFolder, out folder)
                );
            return folder;
        }

        internal static NativeMethods.IShellFolder GetSubFolder(IntPtr pidl)
        {
            return GetSubFolder(NativeMethods.SHGetDesktopFolder(), pidl);
        }

        internal static void OpenFolderAndSelectItems(
            IntPtr folder, IntPtr[] items, bool edit)
        {
            // The bool is passed as the shell's flags argument, 1 when edit is requested and 0
            // otherwise.
            NativeMethods.SHOpenFolderAndSelectItems(folder, items, edit ? 1 : 0);
        }

        /// <summary>
        /// Shows a file or folder in Windows Explorer.
        /// </summary>
        /// <param name="path">Path to file or folder.</param>
        /// <param name="edit">Open folder in edit mode, such as when renaming.</param>
        /// <exception cref="ArgumentNullException"><paramref name="path"/> is null.</exception>
        internal static void ShowFileOrFolder(string path, bool edit = false)
        {
            if (path == null) { throw new ArgumentNullException("path"); }
            // With a null item array the shell opens the parent of the item this PIDL names and
            // selects that item; the PIDL is freed even if the call throws.
            var folder = GetDesktopItemPIDL(path);
            try { OpenFolderAndSelectItems(folder, null, edit); }
            finally { NativeMethods.ILFree(folder); }
        }

        /// <summary>
        /// Lazy iterator, so its checks run only as the result is enumerated. One trailing
        /// separator is removed, e.g. "C:\Temp\" becomes "C:\Temp", so Name is the last segment. A
        /// path that is neither a directory nor a file throws FileNotFoundException.
        /// </summary>
        internal static IEnumerable<FileSystemInfo> PathToFileSystemInfo(IEnumerable<string> paths)
        {
            foreach (string path in paths)
            {
                string fixedPath = path;
                if (fixedPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ||
                    fixedPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    fixedPath = fixedPath.Remove(fixedPath.Length - 1);
                }

                if (Directory.Exists(fixedPath))
                {
                    yield return new DirectoryInfo(fixedPath);
                }
                else
                {
                    if (!File.Exists(fixedPath))
                    {
                        throw new FileNotFoundException(string.Format("{0}", fixedPath), fixedPath);
                    }
                    yield return new FileInfo(fixedPath);
                }
            }
        }

        internal static void OpenFolderAndSelectItems(string folder, ICollection<string> filenames)
        {
            if (filenames == null) { throw new ArgumentNullException("filenames"); }
            // An empty collection returns before any PIDL is allocated.
            if (filenames.Count == 0) { return; }

            var parentPidl = GetDesktopItemPIDL(folder);
            try
            {
                var parent = GetSubFolder(parentPidl);
                // Child names are parsed relative to the bound parent folder, so they must be
                // plain names inside it.
                var filesPidl = filenames.Select(filename => GetSubPIDL(parent, filename)).ToArray();
                try
                {
                    OpenFolderAndSelectItems(parentPidl, filesPidl, false);
                }
                finally
                {
                    // Child PIDLs are freed before the outer finally frees the parent PIDL.
                    foreach (var pidl in filesPidl)
                    {
                        NativeMethods.ILFree(pidl);
                    }
                }
            }
            finally
            {
                NativeMethods.ILFree(parentPidl);
            }
        }

        internal static void ShowFilesOrFolders(params string[] paths)
        {
            ShowFilesOrFolders((IEnumerable<string>)paths);
        }

        internal static void ShowFilesOrFolders(IEnumerable<string> paths)
        {
            if (paths == null) { throw new ArgumentNullException("paths"); }
            ShowFilesOrFolders(PathToFileSystemInfo(paths));
        }

        internal static void ShowFilesOrFolders(IEnumerable<FileSystemInfo> paths)
        {
            if (paths == null) { throw new ArgumentNullException("paths"); }
            // Materializing once makes existence checks run, and throw, before any Explorer window
            // opens.
            var items = paths.ToArray();
            if (items.Count() == 0) { return; }

            // One Explorer call per distinct parent: C:\a\x.txt, C:\a\y.txt and C:\b\z.txt give
            // C:\a with [x.txt, y.txt] and C:\b with [z.txt].
            foreach (var parentDir in items.GroupBy(item => Path.GetDirectoryName(item.FullName)))
            {
                OpenFolderAndSelectItems(
                    Path.GetDirectoryName(parentDir.First().FullName),
                    parentDir.Select(item => item.Name).ToList());
            }
        }

        /// <summary>
        /// Starts a hidden process whose arguments combine mode and path, and returns true only
        /// when it exits with code 0; any exception leaves the result false.
        /// </summary>
        internal static bool RunCommandOnPath(string path, bool option)
        {
            bool succeeded = false;
            try
            {
                string mode = "";
                if (!option)
                {
                    mode = "";
                }
                string arguments = "" + mode + "" + path + "";
                Process process = new Process
                {
                    StartInfo =
                    {
                        FileName = "",
                        Arguments = arguments,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardOutput = true
                    }
                };
                process.Start();
                // The redirected output is read to its end, so a child that writes much never
                // blocks on a full pipe.
                process.StandardOutput.ReadToEnd();
                // Called after the output has been drained, so ExitCode is readable once the
                // process has ended.
                process.WaitForExit();
                succeeded = process.ExitCode == 0;
                process.Close();
            }
            catch
            {
            }
            return succeeded;
        }
    }
}
