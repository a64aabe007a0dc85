/*
 * Declares kernel32 entry points and turns a Win32 error code into the system's message text.
 * GetErrorMessage has FormatMessage allocate the text, copies it into a managed string, then
 * releases the native buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace MyLib.Func
{
    public class MyWin32API
        {
        #region APIの使用

        ///<summary>dllの読込み</summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        ///<summary>使用したdllを開放し、参照カウントを消費する</summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// dllの関数を読込み
        /// MyProc=GetProcAddress(MyHandle, "ReceiveMessages"); 
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        #endregion


        [DllImport("kernel32.dll")]
        private static extern int FormatMessage(int dwFlags, IntPtr lpSource,
                                               int dwMessageId, int dwLanguageId,
                                               out IntPtr lpBuffer, int nSize,
                                               IntPtr pArguments);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr hMem);

        public static string GetErrorMessage(int errorCode)
        {
            // Flags are FORMAT_MESSAGE_FROM_SYSTEM, IGNORE_INSERTS and ALLOCATE_BUFFER, so the
            // system allocates the text buffer, freed here by LocalFree, and insert placeholders
            // are left as is.
            var Len = FormatMessage(
                4096 | 512 | 256,
                IntPtr.Zero, errorCode,
                0, out var bufPtr, 0, IntPtr.Zero);

            // Zero means no message exists for the code or the call failed, so null is returned.
            if (Len == 0) return null;

            // Len is the count of characters written, so the copy stops before the terminating
            // null. The text is read as ANSI because the import has no CharSet and binds to the
            // ANSI form.
            var strBuf = Marshal.PtrToStringAnsi(bufPtr, Len);
            LocalFree(bufPtr);
            return strBuf;
        }
    }
}
