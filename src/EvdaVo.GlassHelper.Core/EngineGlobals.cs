/*
 * Holds the addresses of the engine's name pool and object array.
 */
namespace EvdaVo.GlassHelper.Core;

public sealed record EngineGlobals(ulong NamePool, ulong ObjectArray, int NameLengthShift);
