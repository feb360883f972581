/*
 * Stand-in for Windows and the running game, compiled instead of the program's NativeMethods.cs
 * in builds made with -p:StandIn=true, where user32 and kernel32 can't load. It has the same calls
 * and takes the values and structures of its NativeMethods.Values.cs. The game starts a few seconds
 * after the program first looks for its window: a plain form, titled as a stand-in, shown in
 * exclusive fullscreen over a fixed monitor area on the right of the screen. Window calls answer
 * from that form; Alt+Enter toggles it between exclusive fullscreen and a framed window and
 * writes FullscreenMode (0 or 2) into the game's memory, a StandInGame, which the process calls
 * read and write.
 */
using EvdaVo.GlassHelper.Core;

namespace EvdaVo.GlassHelper;

internal static partial class NativeMethods
{
    private static readonly Rectangle Monitor = new(576, 0, 1024, 576);
    private static readonly TimeSpan StartDelay = TimeSpan.FromSeconds(3);
    private static readonly StandInGame Game = new();
    private static DateTime? firstLook;
    private static Form? game;
    private static bool altDown;
    private static IntPtr foreground;

    internal static IntPtr FindWindow(string? className, string? windowName)
    {
        if (className != "UnrealWindow") return IntPtr.Zero;
        firstLook ??= DateTime.UtcNow;
        if (game is null && DateTime.UtcNow - firstLook >= StartDelay)
        {
            game = new Form
            {
                Text = "Stand-in game (not the real game)",
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.Manual,
                Bounds = Monitor,
                BackColor = Color.FromArgb(48, 30, 24),
            };
            game.Controls.Add(new Label { Text = "Stand-in game: the bar, with three glasses", ForeColor = Color.Wheat, AutoSize = true, Location = new Point(12, 12) });
            game.Show();
            SetForegroundWindow(game.Handle);
        }
        return game is { IsDisposed: false } ? game.Handle : IntPtr.Zero;
    }

    private static Form? Window(IntPtr window) => game is { IsDisposed: false } && game.Handle == window ? game : null;

    internal static uint GetWindowThreadProcessId(IntPtr window, out uint processId)
    {
        processId = (uint)System.Diagnostics.Process.GetCurrentProcess().Id;
        return 1;
    }

    internal static bool IsWindow(IntPtr window) => Window(window) is not null;

    internal static bool IsWindowVisible(IntPtr window) => Window(window)?.Visible ?? false;

    internal static bool IsIconic(IntPtr window) => Window(window)?.WindowState == FormWindowState.Minimized;

    internal static bool GetClientRect(IntPtr window, out RECT rect)
    {
        var size = Window(window)?.ClientSize ?? Size.Empty;
        rect = new RECT { Right = size.Width, Bottom = size.Height };
        return Window(window) is not null;
    }

    internal static bool ClientToScreen(IntPtr window, ref POINT point)
    {
        if (Window(window) is not { } form) return false;
        var screen = form.PointToScreen(new Point(point.X, point.Y));
        point = new POINT { X = screen.X, Y = screen.Y };
        return true;
    }

    internal static IntPtr GetWindowLongPtr(IntPtr window, int index) =>
        Window(window) is not { } form ? IntPtr.Zero
        : new IntPtr(form.FormBorderStyle == FormBorderStyle.None ? 0x90000000 : 0x10000000 | WS_CAPTION | WS_THICKFRAME);

    internal static IntPtr SetWindowLongPtr(IntPtr window, int index, IntPtr value)
    {
        var previous = GetWindowLongPtr(window, index);
        if (Window(window) is { } form)
            form.FormBorderStyle = (value.ToInt64() & (WS_CAPTION | WS_THICKFRAME)) != 0 ? FormBorderStyle.Sizable : FormBorderStyle.None;
        return previous;
    }

    internal static bool SetWindowPos(IntPtr window, IntPtr insertAfter, int x, int y, int width, int height, uint flags)
    {
        if (Window(window) is not { } form) return false;
        form.Bounds = new Rectangle(x, y, width, height);
        return true;
    }

    internal static IntPtr MonitorFromWindow(IntPtr window, uint flags) => new(1);

    internal static bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info)
    {
        info.rcMonitor = info.rcWork = new RECT { Left = Monitor.Left, Top = Monitor.Top, Right = Monitor.Right, Bottom = Monitor.Bottom };
        return true;
    }

    /// <summary>
    /// This process's active form; under an X server without a window manager no form becomes
    /// active, so the window last brought to the foreground answers instead.
    /// </summary>
    internal static IntPtr GetForegroundWindow() => Form.ActiveForm?.Handle ?? foreground;

    internal static bool SetForegroundWindow(IntPtr window)
    {
        if (Control.FromHandle(window) is not Form form) return false;
        form.Activate();
        foreground = window;
        return true;
    }

    internal static short GetAsyncKeyState(int key)
    {
        bool down = key switch
        {
            VK_LBUTTON => (Control.MouseButtons & MouseButtons.Left) != 0,
            VK_RBUTTON => (Control.MouseButtons & MouseButtons.Right) != 0,
            VK_MBUTTON => (Control.MouseButtons & MouseButtons.Middle) != 0,
            VK_SHIFT => (Control.ModifierKeys & Keys.Shift) != 0,
            VK_CONTROL => (Control.ModifierKeys & Keys.Control) != 0,
            VK_MENU => (Control.ModifierKeys & Keys.Alt) != 0,
            _ => false,
        };
        return down ? unchecked((short)0x8000) : (short)0;
    }

    /// <summary>
    /// Alt+Enter, sent to the game as the foreground window, toggles its fullscreen mode.
    /// </summary>
    internal static void keybd_event(byte key, byte scan, uint flags, UIntPtr extraInfo)
    {
        bool up = (flags & KEYEVENTF_KEYUP) != 0;
        if (key == VK_MENU) altDown = !up;
        if (key != VK_RETURN || up || !altDown || game is not { IsDisposed: false } || GetForegroundWindow() != game.Handle) return;
        bool exclusive = MemoryValues.Int32(Game, Game.FullscreenModeAddress) == (int)GameWindowMode.ExclusiveFullscreen;
        game.FormBorderStyle = exclusive ? FormBorderStyle.Sizable : FormBorderStyle.None;
        game.Bounds = exclusive ? new Rectangle(Monitor.X + 112, Monitor.Y + 64, 800, 450) : Monitor;
        Game.Write(Game.FullscreenModeAddress, BitConverter.GetBytes((int)(exclusive ? GameWindowMode.Windowed : GameWindowMode.ExclusiveFullscreen)));
    }

    internal static IntPtr OpenProcess(uint access, bool inheritHandle, uint processId) =>
        processId == (uint)System.Diagnostics.Process.GetCurrentProcess().Id ? new IntPtr(1) : IntPtr.Zero;

    internal static bool K32EnumProcessModules(IntPtr process, IntPtr[] modules, uint size, out uint needed)
    {
        needed = (uint)IntPtr.Size;
        modules[0] = new IntPtr((long)StandInGame.Base);
        return process != IntPtr.Zero;
    }

    internal static bool ReadProcessMemory(IntPtr process, IntPtr address, byte[] buffer, IntPtr size, out IntPtr read)
    {
        read = IntPtr.Zero;
        try { Game.Read((ulong)address.ToInt64(), size.ToInt32()).CopyTo(buffer, 0); }
        catch (IOException) { return false; }
        read = size;
        return true;
    }

    internal static bool WriteProcessMemory(IntPtr process, IntPtr address, byte[] buffer, IntPtr size, out IntPtr written)
    {
        written = IntPtr.Zero;
        try { Game.Write((ulong)address.ToInt64(), buffer.Take(size.ToInt32()).ToArray()); }
        catch (IOException) { return false; }
        written = size;
        return true;
    }

    internal static bool CloseHandle(IntPtr handle) => true;
}
