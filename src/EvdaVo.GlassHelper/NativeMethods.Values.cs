/*
 * The Windows values and structures that the program's Windows calls take, shared by
 * NativeMethods.cs and its stand-in in stubs/.
 */
using System.Runtime.InteropServices;

namespace EvdaVo.GlassHelper;

internal static partial class NativeMethods
{
    /// <summary>
    /// This is the GetWindowLong index of the window style.
    /// </summary>
    internal const int GWL_STYLE = -16;
    /// <summary>
    /// These are the title-bar and resizable-border style bits.
    /// </summary>
    internal const long WS_CAPTION = 0x00C00000, WS_THICKFRAME = 0x00040000;
    /// <summary>
    /// These SetWindowPos flags keep the z-order and apply a style change to the frame.
    /// </summary>
    internal const uint SWP_NOZORDER = 0x0004, SWP_NOOWNERZORDER = 0x0200, SWP_FRAMECHANGED = 0x0020;
    internal const uint MONITOR_DEFAULTTONEAREST = 2;
    internal const uint KEYEVENTF_KEYUP = 0x0002;
    /// <summary>
    /// These are virtual-key codes for mouse buttons, modifier keys, Windows keys and Enter.
    /// </summary>
    internal const int VK_LBUTTON = 0x01, VK_RBUTTON = 0x02, VK_MBUTTON = 0x04, VK_SHIFT = 0x10, VK_CONTROL = 0x11, VK_MENU = 0x12, VK_LWIN = 0x5B, VK_RWIN = 0x5C, VK_RETURN = 0x0D;
    /// <summary>
    /// GameProcess combines these access rights for reading, writing and querying the game's
    /// memory.
    /// </summary>
    internal const uint PROCESS_VM_OPERATION = 0x0008, PROCESS_VM_READ = 0x0010, PROCESS_VM_WRITE = 0x0020, PROCESS_QUERY_INFORMATION = 0x0400;

    /// <summary>
    /// Sequential layout keeps the fields in the order the Windows structures declare.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT { public int Left, Top, Right, Bottom; }

    [StructLayout(LayoutKind.Sequential)]
    internal struct POINT { public int X, Y; }

    /// <summary>
    /// cbSize must hold the structure's size before the structure is passed to Windows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MONITORINFO { public int cbSize; public RECT rcMonitor, rcWork; public uint dwFlags; }
}
