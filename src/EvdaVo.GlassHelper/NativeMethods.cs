/*
 * The program's Windows calls. Builds made with -p:StandIn=true compile stubs/NativeMethods.cs
 * instead.
 */
using System.Runtime.InteropServices;

namespace EvdaVo.GlassHelper;

internal static partial class NativeMethods
{
    /// <summary>
    /// CharSet.Unicode marshals both strings as UTF-16 and binds FindWindowW; a null name matches
    /// any window, and no match returns IntPtr.Zero.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    internal static extern IntPtr FindWindow(string? className, string? windowName);

    /// <summary>
    /// The return value is the window's thread id, and the owning process id comes back through the
    /// out parameter.
    /// </summary>
    [DllImport("user32.dll")]
    internal static extern uint GetWindowThreadProcessId(IntPtr window, out uint processId);

    [DllImport("user32.dll")]
    internal static extern bool IsWindow(IntPtr window);

    [DllImport("user32.dll")]
    internal static extern bool IsWindowVisible(IntPtr window);

    [DllImport("user32.dll")]
    internal static extern bool IsIconic(IntPtr window);

    [DllImport("user32.dll")]
    internal static extern bool GetClientRect(IntPtr window, out RECT rect);

    [DllImport("user32.dll")]
    internal static extern bool ClientToScreen(IntPtr window, ref POINT point);

    /// <summary>
    /// GetWindowLongPtrW is exported only by 64-bit user32.dll, so this binding needs a 64-bit
    /// process.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW", SetLastError = true)]
    internal static extern IntPtr GetWindowLongPtr(IntPtr window, int index);

    /// <summary>
    /// Returns the previous value, so zero means either failure or a previous value of zero;
    /// SetLastError lets the parameterless Win32Exception in ApplyBorderless read the error code.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW", SetLastError = true)]
    internal static extern IntPtr SetWindowLongPtr(IntPtr window, int index, IntPtr value);

    [DllImport("user32.dll", SetLastError = true)]
    internal static extern bool SetWindowPos(IntPtr window, IntPtr insertAfter, int x, int y, int width, int height, uint flags);

    [DllImport("user32.dll")]
    internal static extern IntPtr MonitorFromWindow(IntPtr window, uint flags);

    /// <summary>
    /// info.cbSize must hold the structure's size before the call, as Inspect sets it.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    internal static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info);

    [DllImport("user32.dll")]
    internal static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll")]
    internal static extern bool SetForegroundWindow(IntPtr window);

    /// <summary>
    /// While the key is down, bit 0x8000 is set, which makes the short negative.
    /// </summary>
    [DllImport("user32.dll")]
    internal static extern short GetAsyncKeyState(int key);

    /// <summary>
    /// Synthesized keys go to whichever window has the foreground, so the target must be focused
    /// first.
    /// </summary>
    [DllImport("user32.dll")]
    internal static extern void keybd_event(byte key, byte scan, uint flags, UIntPtr extraInfo);

    /// <summary>
    /// Returns zero on failure; a nonzero handle must be released with CloseHandle.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern IntPtr OpenProcess(uint access, bool inheritHandle, uint processId);

    /// <summary>
    /// size and needed count bytes, not entries, and the first module returned is the executable.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern bool K32EnumProcessModules(IntPtr process, [Out] IntPtr[] modules, uint size, out uint needed);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern bool ReadProcessMemory(IntPtr process, IntPtr address, [Out] byte[] buffer, IntPtr size, out IntPtr read);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern bool WriteProcessMemory(IntPtr process, IntPtr address, byte[] buffer, IntPtr size, out IntPtr written);

    [DllImport("kernel32.dll")]
    internal static extern bool CloseHandle(IntPtr handle);
}
