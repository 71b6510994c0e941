/*
 * Declares the shell32 interop for opening an Explorer window with items selected. The desktop
 * IShellFolder parses paths into item ID lists, SHOpenFolderAndSelectItems shows them, and ILFree
 * releases each list afterwards; the caller owns every pointer that ParseDisplayName returns.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace talnenia.Common
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Only the first three vtable slots are declared, in their native order; a method added
        /// here must keep that order, or calls would land on the wrong slot.
        /// </summary>
        [ComImport]
        [Guid("000214E6-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IShellFolder
        {
            /// <summary>
            /// Without PreserveSig, a failing HRESULT is thrown as an exception rather than
            /// returned, unlike the two methods below.
            /// </summary>
            void ParseDisplayName(IntPtr hwnd, IBindCtx pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, out uint pchEaten, out IntPtr ppidl, ref uint pdwAttributes);

            [PreserveSig]
            int EnumObjects(IntPtr hwnd, int grfFlags, out IntPtr ppenumIDList);

            [PreserveSig]
            int BindToObject(IntPtr pidl, IBindCtx pbc, [In] ref Guid riid, out IShellFolder ppv);
        }

        /// <summary>
        /// PreserveSig false makes the runtime throw on a failing HRESULT and return the out
        /// interface as the result.
        /// </summary>
        [DllImport("shell32.dll", PreserveSig = false)]
        internal static extern IShellFolder SHGetDesktopFolder();

        [DllImport("shell32.dll", EntryPoint = "SHOpenFolderAndSelectItems")]
        private static extern int SHOpenFolderAndSelectItems(IntPtr pidlFolder, uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, int dwFlags);

        /// <summary>
        /// Null or empty items select the folder's own item.
        /// </summary>
        internal static int SHOpenFolderAndSelectItems(IntPtr pidlFolder, IntPtr[] apidl, int dwFlags)
        {
            // The count is taken from the array itself, so the two cannot disagree; an empty array
            // gives 0, just as null does.
            return SHOpenFolderAndSelectItems(pidlFolder, apidl == null ? 0u : (uint)apidl.Length, apidl, dwFlags);
        }

        [DllImport("shell32.dll")]
        internal static extern void ILFree(IntPtr pidl);
    }
}
