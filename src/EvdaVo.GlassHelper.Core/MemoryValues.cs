/*
 * Little-endian reads of pointers and numbers through an IMemoryReader. A failed read's
 * IOException reaches the caller.
 */
using System.Buffers.Binary;

namespace EvdaVo.GlassHelper.Core;

public static class MemoryValues
{
    /// <summary>
    /// A plausible user-space address of the 64-bit game.
    /// </summary>
    public static bool IsPointer(ulong address) => address is >= 0x10000 and <= 0x7FFF_FFFF_FFFF;

    public static ulong Pointer(IMemoryReader memory, ulong address) => BinaryPrimitives.ReadUInt64LittleEndian(memory.Read(address, 8));

    public static int Int32(IMemoryReader memory, ulong address) => BinaryPrimitives.ReadInt32LittleEndian(memory.Read(address, 4));

    public static float Float(IMemoryReader memory, ulong address) => BitConverter.Int32BitsToSingle(Int32(memory, address));

    public static double Double(IMemoryReader memory, ulong address) => BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64LittleEndian(memory.Read(address, 8)));
}
