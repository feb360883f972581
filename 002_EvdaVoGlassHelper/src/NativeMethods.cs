/*
 * The program's Windows calls. Builds made with -p:StandIn=true compile stubs/NativeMethods.cs
 * instead.
 */
using System.Runtime.InteropServices;

namespace EvdaVo.GlassHelper;

internal static class NativeMethods
{
    [DllImport("user32.dll")]
    internal static extern IntPtr GetForegroundWindow();
}
