// Stand-in for the outside TALLENEX shared library: a native library loaded at run time, its
// functions handed out as delegates. Loading or a missing function throws, as the callers expect.
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace TALLENEX.Shared.Imports
{
    public class UnmanagedLibrary
    {
        private static readonly bool IsWindows = Path.DirectorySeparatorChar == '\\';
        private readonly IntPtr mHandle;

        public UnmanagedLibrary(string fileName)
        {
            mHandle = IsWindows ? LoadLibrary(fileName) : dlopen(fileName, 2);
            if (mHandle == IntPtr.Zero)
            {
                throw new DllNotFoundException(IsWindows ? new Win32Exception().Message + ": " + fileName : Marshal.PtrToStringAnsi(dlerror()));
            }
        }

        public TDelegate GetUnmanagedFunction<TDelegate>(string functionName) where TDelegate : class
        {
            IntPtr function = IsWindows ? GetProcAddress(mHandle, functionName) : dlsym(mHandle, functionName);
            if (function == IntPtr.Zero)
            {
                throw new EntryPointNotFoundException(functionName);
            }
            return (TDelegate)(object)Marshal.GetDelegateForFunctionPointer(function, typeof(TDelegate));
        }

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlerror();
    }
}
