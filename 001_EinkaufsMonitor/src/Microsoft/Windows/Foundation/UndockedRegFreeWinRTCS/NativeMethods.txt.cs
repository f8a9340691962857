/*
 * P/Invoke binding to WindowsAppRuntime_EnsureIsLoaded in Microsoft.WindowsAppRuntime.dll, matched
 * by exact name with Unicode strings; returns its int result.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS 
{
    internal static class NativeMethods
    {
        [DllImport("Microsoft.WindowsAppRuntime.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }
}
