/*
 * The game's window through Windows: finds it by the engine's window class, inspects its geometry,
 * focus and input state, asks the game for windowed mode with Alt+Enter, and makes it borderless
 * over its monitor.
 */
using System.ComponentModel;
using EvdaVo.GlassHelper.Core;

namespace EvdaVo.GlassHelper;

internal sealed class Win32GameWindow : IGameWindow
{
    private const string WindowClass = "UnrealWindow";
    private static readonly int[] Keys = [NativeMethods.VK_LBUTTON, NativeMethods.VK_RBUTTON, NativeMethods.VK_MBUTTON,
        NativeMethods.VK_SHIFT, NativeMethods.VK_CONTROL, NativeMethods.VK_MENU, NativeMethods.VK_LWIN, NativeMethods.VK_RWIN];

    /// <summary>
    /// The game's window, or zero while the game is not running.
    /// </summary>
    public static IntPtr Find() => NativeMethods.FindWindow(WindowClass, null);

    /// <summary>
    /// Null when the handle no longer names a window.
    /// </summary>
    public GameWindowState? Inspect(IntPtr window)
    {
        var origin = new NativeMethods.POINT();
        var monitor = new NativeMethods.MONITORINFO { cbSize = System.Runtime.InteropServices.Marshal.SizeOf<NativeMethods.MONITORINFO>() };
        if (!NativeMethods.IsWindow(window) || !NativeMethods.GetClientRect(window, out var client) || !NativeMethods.ClientToScreen(window, ref origin)
            || !NativeMethods.GetMonitorInfo(NativeMethods.MonitorFromWindow(window, NativeMethods.MONITOR_DEFAULTTONEAREST), ref monitor))
            return null;
        long style = NativeMethods.GetWindowLongPtr(window, NativeMethods.GWL_STYLE).ToInt64();
        var area = monitor.rcMonitor;
        return new GameWindowState(
            new WindowArea(origin.X, origin.Y, client.Right - client.Left, client.Bottom - client.Top),
            new WindowArea(area.Left, area.Top, area.Right - area.Left, area.Bottom - area.Top),
            (style & (NativeMethods.WS_CAPTION | NativeMethods.WS_THICKFRAME)) != 0,
            NativeMethods.IsWindowVisible(window),
            NativeMethods.IsIconic(window),
            NativeMethods.GetForegroundWindow() == window,
            Keys.All(key => (NativeMethods.GetAsyncKeyState(key) & 0x8000) == 0));
    }

    /// <summary>
    /// Alt+Enter is the engine's fullscreen toggle; it reaches the game as the foreground window.
    /// </summary>
    public void RequestWindowed(IntPtr window)
    {
        NativeMethods.keybd_event(NativeMethods.VK_MENU, 0, 0, UIntPtr.Zero);
        NativeMethods.keybd_event(NativeMethods.VK_RETURN, 0, 0, UIntPtr.Zero);
        NativeMethods.keybd_event(NativeMethods.VK_RETURN, 0, NativeMethods.KEYEVENTF_KEYUP, UIntPtr.Zero);
        NativeMethods.keybd_event(NativeMethods.VK_MENU, 0, NativeMethods.KEYEVENTF_KEYUP, UIntPtr.Zero);
    }

    public void ApplyBorderless(IntPtr window, WindowArea monitor)
    {
        long style = NativeMethods.GetWindowLongPtr(window, NativeMethods.GWL_STYLE).ToInt64();
        if (style == 0 || NativeMethods.SetWindowLongPtr(window, NativeMethods.GWL_STYLE, new IntPtr(style & ~(NativeMethods.WS_CAPTION | NativeMethods.WS_THICKFRAME))) == IntPtr.Zero)
            throw new Win32Exception();
        if (!NativeMethods.SetWindowPos(window, IntPtr.Zero, monitor.X, monitor.Y, monitor.Width, monitor.Height,
            NativeMethods.SWP_NOZORDER | NativeMethods.SWP_NOOWNERZORDER | NativeMethods.SWP_FRAMECHANGED))
            throw new Win32Exception();
    }
}
