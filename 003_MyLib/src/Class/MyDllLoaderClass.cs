/*
 * Loads a native library by path, hands out its exported functions as delegates, and frees it.
 * Each instance holds one module handle: Load or the path constructor set it, GetProcDelegate
 * resolves names against it, and Free or Dispose release it and zero it. Load errors go to LastErr
 * rather than exceptions, while failed lookups throw.
 */
using System;
using System.Runtime.InteropServices;

namespace MyLib.Class
{
    ///<summary>DLL連携用クラス</summary>
    public class MyDllLoaderClass : IDisposable
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll")]
        internal static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32.dll")]
        internal static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>エラーログ</summary>
        public string LastErr { get; private set; } = "";

        /// <summary>
        /// Zero until a load succeeds and again after Free or Dispose.
        /// </summary>
        IntPtr moduleHandle;

        ///<summary>コンストラクタ</summary>
        public MyDllLoaderClass()
        {
        }

        ///<summary>コンストラクタ</summary>
        public MyDllLoaderClass(string lpFileName)
        {
            // SetLastError on the import keeps the load's own code for Marshal.GetLastWin32Error.
            moduleHandle = LoadLibrary(lpFileName);

            if (moduleHandle == IntPtr.Zero)
            {
                uint errorCode = (uint)Marshal.GetLastWin32Error();
                LastErr = $"GetLastError：{errorCode}";
            }
        }

        ///<summary>DLLロード</summary>
        public bool Load(string lpFileName)
        {
            // A new Load overwrites the held handle, so free a previously loaded module first.
            moduleHandle = LoadLibrary(lpFileName);

            // The error code is read right after the call, before another interop call can
            // overwrite it.
            int errorCode = Marshal.GetLastWin32Error();
            if (moduleHandle == IntPtr.Zero)
            {
                // Unlike the path constructor, which stores only the numeric code, this stores the
                // system's message text.
                LastErr = MyLib.Func.MyWin32API.GetErrorMessage(errorCode);

                return false;
            }

            return true;
        }


        ///<summary>DLL開放</summary>
        public bool Free()
        {
            // The handle is cleared, so a later Dispose does not free it a second time.
            var ret = FreeLibrary(moduleHandle);
            moduleHandle = IntPtr.Zero;
            return ret;
        }


        ///<summary>関数ポインタ取得(GetProcAddress)</summary>
        public T GetProcDelegate<T>(string method) where T : class
        {
            // T must be a delegate type whose signature matches the export; a name that is not
            // exported throws below.
            var intPtr = GetProcAddress(moduleHandle, method);
            if (intPtr == IntPtr.Zero)
            {
                throw new InvalidOperationException("Method handle not found.");
            }

            var proc = Marshal.GetDelegateForFunctionPointer(intPtr, typeof(T)) as T;
            if (proc == null)
            {
                throw new InvalidOperationException("Unable to marshal delegate.");
            }

            return proc;
        }


        public void Dispose()
        {
            FreeLibrary(moduleHandle);

            moduleHandle = IntPtr.Zero;
        }

        [DllImport("kernel32.dll")]
        internal static extern uint GetLastError();
    }
}
