/*
 * Exposes the Windows App Runtime export WindowsAppRuntime_EnsureIsLoaded as a P/Invoke call that
 * returns an int.
 */
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
	using System.Runtime.InteropServices;

	internal static class NativeMethods
	{
		[DllImport("Microsoft.WindowsAppRuntime.dll", EntryPoint = "WindowsAppRuntime_EnsureIsLoaded", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int WindowsAppRuntime_EnsureIsLoaded();
	}
}
