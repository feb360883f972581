/*
 * Stand-in for Windows, compiled instead of src/NativeMethods.cs in builds made with
 * -p:StandIn=true, where user32 and kernel32 can't load. It answers from this process's forms.
 */
namespace EvdaVo.GlassHelper;

internal static class NativeMethods
{
    internal static IntPtr GetForegroundWindow() => Form.ActiveForm?.Handle ?? IntPtr.Zero;
}
