/*
 * Binds through P/Invoke to the native WindowsAppRuntime_EnsureIsLoaded export of
 * Microsoft.WindowsAppRuntime.dll, which takes no arguments and returns an int status.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    internal static class NativeMethods
    {
        [DllImport("Microsoft.WindowsAppRuntime.dll", EntryPoint = "WindowsAppRuntime_EnsureIsLoaded", ExactSpelling = true, CharSet = CharSet.Unicode)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }
}
