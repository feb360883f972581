/*
 * The game's process, opened for reading and writing from its window's process id. Its main
 * module is the first one listed. A failed or short read or write throws IOException.
 */
using System.ComponentModel;
using EvdaVo.GlassHelper.Core;

namespace EvdaVo.GlassHelper;

internal sealed class GameProcess : IGlassMemoryWriter, IDisposable
{
    private readonly IntPtr handle;

    public GameProcess(IntPtr window)
    {
        // The returned thread id is not needed.
        NativeMethods.GetWindowThreadProcessId(window, out uint processId);
        handle = NativeMethods.OpenProcess(NativeMethods.PROCESS_VM_OPERATION | NativeMethods.PROCESS_VM_READ | NativeMethods.PROCESS_VM_WRITE
            | NativeMethods.PROCESS_QUERY_INFORMATION, false, processId);
        if (handle == IntPtr.Zero) throw new Win32Exception();
        // This one-slot buffer, sized in bytes as IntPtr.Size, takes just the first module handle.
        var modules = new IntPtr[1];
        if (!NativeMethods.K32EnumProcessModules(handle, modules, (uint)IntPtr.Size, out _))
        {
            // The exception is built before CloseHandle so it carries the enumeration's error and
            // not one from closing.
            var error = new Win32Exception();
            NativeMethods.CloseHandle(handle);
            throw error;
        }
        ModuleBase = (ulong)modules[0].ToInt64();
    }

    public ulong ModuleBase { get; }

    public byte[] Read(ulong address, int length)
    {
        var buffer = new byte[length];
        if (!NativeMethods.ReadProcessMemory(handle, new IntPtr((long)address), buffer, new IntPtr(length), out var read) || read.ToInt64() != length)
            throw new IOException($"The game's memory at 0x{address:X} could not be read.");
        return buffer;
    }

    public void WriteFloat(ulong address, float value)
    {
        // BitConverter uses the machine's byte order, which on little-endian Windows matches
        // MemoryValues.Float.
        var bytes = BitConverter.GetBytes(value);
        if (!NativeMethods.WriteProcessMemory(handle, new IntPtr((long)address), bytes, new IntPtr(bytes.Length), out var written) || written.ToInt64() != bytes.Length)
            throw new IOException($"The game's memory at 0x{address:X} could not be written.");
    }

    /// <summary>
    /// The form calls this when the game window changes, when attaching fails and when the session
    /// stops.
    /// </summary>
    public void Dispose() => NativeMethods.CloseHandle(handle);
}
