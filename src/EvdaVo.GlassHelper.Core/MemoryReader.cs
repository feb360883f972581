/*
 * The read interface used throughout, plus an internal variant that also writes floats.
 */
namespace EvdaVo.GlassHelper.Core;

internal interface IGlassMemoryWriter : IMemoryReader
{
    void WriteFloat(ulong address, float value);
}

public interface IMemoryReader
{
    byte[] Read(ulong address, int length);
}
